using System.Xml.Linq;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Data;
using Nop.Services.Configuration;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiLanguageSitemap.Tests;

/// <summary>The stand-in host, in memory, on a copy of the sample store data that a test may change before its first request.</summary>
public class Site : WebApplicationFactory<Program>
{
    public static readonly XNamespace Sitemap = "http://www.sitemaps.org/schemas/sitemap/0.9";
    public static readonly XNamespace Xhtml = "http://www.w3.org/1999/xhtml";

    public StoreData Data { get; } = StoreData.Load(Path.Combine(AppContext.BaseDirectory, "store.json"));

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.ConfigureTestServices(s => s.AddSingleton(Data));

    public HttpClient Client(bool followRedirects = true) => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = followRedirects });

    /// <summary>Changes settings as the platform's setting service would.</summary>
    public async Task Change<T>(Action<T> change) where T : ISettings, new()
    {
        var settingService = Services.GetRequiredService<ISettingService>();
        var settings = settingService.LoadSetting<T>();
        change(settings);
        await settingService.SaveSettingAsync(settings);
    }

    public async Task<XDocument> Xml(string url) => XDocument.Parse(await Client().GetStringAsync(url));
}
