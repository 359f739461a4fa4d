// Stand-in web host of the shop platform: loads the plug-in from its Plugins folder as the platform would,
// registers the stand-in services and the settings classes, and serves the storefront and admin pages below.
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.FileProviders;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Configuration;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Topics;
using Nop.Web.Framework.Mvc.Routing;

var builder = WebApplication.CreateBuilder(args);
var pluginFolder = Path.Combine(AppContext.BaseDirectory, "Plugins", "MelveVo.MultiLanguageSitemap");
var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(Path.Combine(pluginFolder, "plugin.json")));
// Loads the assembly by name through the host's own probing rather than from pluginFolder, as
// nopCommerce does; the folder only supplies plugin.json.
var pluginTypes = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName)).GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
IEnumerable<T> Create<T>() => pluginTypes.Where(typeof(T).IsAssignableFrom).Select(Activator.CreateInstance).Cast<T>();

var services = builder.Services;
services.AddSingleton(_ => StoreData.Load(Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["StoreData"])));
services.AddHttpContextAccessor();
services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
services.AddSingleton<IStoreContext, StoreContext>();
services.AddSingleton<IWorkContext, WorkContext>();
services.AddSingleton<IWebHelper, WebHelper>();
services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
services.AddSingleton<ISettingService, SettingService>();
services.AddSingleton<ILanguageService, LanguageService>();
services.AddSingleton<ILocalizationService, LocalizationService>();
services.AddSingleton<IUrlRecordService, UrlRecordService>();
services.AddSingleton<CatalogService>();
services.AddSingleton<ICategoryService>(sp => sp.GetRequiredService<CatalogService>());
services.AddSingleton<IManufacturerService>(sp => sp.GetRequiredService<CatalogService>());
services.AddSingleton<IProductService>(sp => sp.GetRequiredService<CatalogService>());
services.AddSingleton<IProductTagService>(sp => sp.GetRequiredService<CatalogService>());
services.AddSingleton<ITopicService, TopicService>();
services.AddSingleton<ICustomerService, CustomerService>();
services.AddSingleton<IPermissionService, PermissionService>();
services.AddSingleton<INotificationService, NotificationService>();
services.AddSingleton<IStoreService, StoreService>();
//settings classes are read anew for the current store whenever they are asked for
foreach (var type in typeof(ISettings).Assembly.GetTypes().Concat(pluginTypes).Where(t => t.IsClass && typeof(ISettings).IsAssignableFrom(t)))
    services.AddTransient(type, sp => sp.GetRequiredService<ISettingService>().LoadSetting(type, sp.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result.Id));
foreach (var consumer in pluginTypes)
    foreach (var contract in consumer.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddTransient(contract, consumer);
var pluginType = pluginTypes.Single(typeof(BasePlugin).IsAssignableFrom);
services.AddSingleton(sp => { var plugin = (BasePlugin)ActivatorUtilities.CreateInstance(sp, pluginType); plugin.PluginDescriptor = descriptor; return plugin; });
services.AddControllersWithViews()
    .AddApplicationPart(pluginType.Assembly)
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
var startups = Create<INopStartup>().OrderBy(s => s.Order).ToList();
startups.ForEach(s => s.ConfigureServices(services, builder.Configuration));

var app = builder.Build();
EngineContext.Create(app.Services);
startups.ForEach(s => s.Configure(app));
foreach (var routeProvider in Create<IRouteProvider>().OrderByDescending(p => p.Priority))
    routeProvider.RegisterRoutes(app);
app.MapAreaControllerRoute("Admin", "Admin", "Admin/{controller=Home}/{action=Index}");
foreach (var (name, template) in Platform.StorefrontRoutes)
    app.MapControllerRoute(name, template, new { controller = "Storefront", action = "Page" });
//stand-in for the vendor's licence server: it registers no serial number, whatever is asked
app.MapGet("/licence", () => Results.Json(new { registered = false, expired = false }));
// Runs the plug-in's install on every start, so its install steps repeat on each run, unlike
// nopCommerce, which keeps the installed state between starts.
await Platform.InstallAsync(app.Services.GetRequiredService<BasePlugin>());
app.Run();

public partial class Program;

/// <summary>The platform's part: the storefront routes, installing the plug-in and rendering its widget.</summary>
public static class Platform
{
    public static readonly (string Name, string Template)[] StorefrontRoutes =
    [
        ("Homepage", ""), ("CommonSitemap", "sitemap"), ("ProductsSitemap", "sitemap/products"), ("CategoriesSitemap", "sitemap/categories"),
        ("NewsSitemap", "sitemap/news"), ("BlogSitemap", "sitemap/blog"), ("ForumsSitemap", "sitemap/forums"),
        ("Product", "{SeName}"), ("Category", "{SeName}"), ("Manufacturer", "{SeName}"), ("ProductsByTag", "{SeName}"), ("Topic", "{SeName}"),
        ("LanguagePrefixed", "{**path}")
    ];

    public static async Task InstallAsync(BasePlugin plugin)
    {
        await plugin.InstallAsync();
        plugin.PluginDescriptor.Installed = true;
    }

    public static async Task UninstallAsync(BasePlugin plugin)
    {
        await plugin.UninstallAsync();
        plugin.PluginDescriptor.Installed = false;
    }

    /// <summary>The view components of the active widget plug-ins for a zone.</summary>
    public static async Task<List<string>> WidgetComponentsAsync(IServiceProvider services, string zone)
    {
        var plugin = services.GetRequiredService<BasePlugin>();
        if (!plugin.PluginDescriptor.Installed || plugin is not IWidgetPlugin widget ||
            !services.GetRequiredService<WidgetSettings>().ActiveWidgetSystemNames.Contains(plugin.PluginDescriptor.SystemName) ||
            !(await widget.GetWidgetZonesAsync()).Contains(zone))
            return [];
        return [widget.GetWidgetViewComponentName(zone)];
    }
}
