/*
 * Drives the plug-in's admin settings page over HTTP: showing and saving values, store-scoped
 * overrides, the permission check, the debug log, and the menu and Configure links. After a save,
 * the tests check the stored setting rows and the public effects, the sitemap redirect and the
 * hreflang links, so the page is tested together with the code that reads the settings.
 */
using System.Net;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.MultiLanguageSitemap;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger;

namespace MultiLanguageSitemap.Tests;

public class SettingsTests
{
    private const string Configure = "/Admin/MultiLanguageSitemapSettings/Configure";

    /// <summary>
    /// Posts the name and value pairs as a form; fields that are left out are not sent. The
    /// response is returned unread, so a caller can check either the status or the page.
    /// </summary>
    public static async Task<HttpResponseMessage> Save(HttpClient client, params (string, string)[] fields) =>
        await client.PostAsync(Configure, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

    [Fact]
    public async Task Settings_page_shows_the_settings_and_saves_them_for_the_jobs()
    {
        using var site = new Site();
        var client = site.Client();

        var page = await client.GetStringAsync(Configure);
        foreach (var label in new[] { "Enabled", "Hreflang links enabled", "Show debug info", "Serial number", "Store URL" })
            Assert.Contains($">{label}</label>", page);
        // [^>] keeps the match inside one tag, so the checked attribute must belong to the Enabled
        // input.
        Assert.Matches(@"checked=""checked""[^>]+id=""Enabled""", page);
        Assert.Contains(@"id=""SerialNumber"" name=""SerialNumber"" type=""text"" value=""DEMO""", page);
        Assert.Contains(@"<span id=""StoreUrl"">http://localhost/</span>", page);
        Assert.Contains("The plug-in is not registered for this store.", page);

        // An empty serial number is saved as an empty value, not dropped, as the page and the
        // stored row below confirm.
        var saved = await (await Save(client, ("Enabled", "false"), ("EnabledHreflang", "false"), ("SerialNumber", ""))).Content.ReadAsStringAsync();
        Assert.Contains("The configuration has been updated.", saved);

        page = await client.GetStringAsync(Configure);
        Assert.DoesNotMatch(@"checked=""checked""[^>]+id=""Enabled""", page);
        Assert.Contains(@"id=""SerialNumber"" name=""SerialNumber"" type=""text"" value=""""", page);
        Assert.Equal("", site.Data.Settings.Single(s => s.Name == "multilanguagesitemapsettings.serialnumber").Value);
        Assert.Equal(HttpStatusCode.Redirect, (await site.Client(followRedirects: false).GetAsync("/sitemapmultilanguages.xml")).StatusCode);
        Assert.Empty(await HreflangTests.Links(site, "/de/computer"));
    }

    [Fact]
    public async Task Store_scope_override_saves_and_clears_the_store_value()
    {
        using var site = new Site();
        // A second store makes overrides possible; store-scoped values land on store id 1, the row
        // StoreValue reads.
        site.Data.Stores.Add(new() { Id = 2, Url = "http://second.example/", DefaultLanguageId = 1 });
        var client = site.Client();
        string StoreValue() => site.Data.Settings.SingleOrDefault(s => s.Name == "multilanguagesitemapsettings.enabled" && s.StoreId == 1)?.Value;

        // With the override ticked, False is saved for store 1 only, and that alone makes the
        // sitemap redirect.
        await Save(client, ("Enabled", "false"), ("Enabled_OverrideForStore", "true"), ("EnabledHreflang", "true"));
        Assert.Equal("False", StoreValue());
        Assert.Matches(@"checked=""checked""[^>]+id=""Enabled_OverrideForStore""", await client.GetStringAsync(Configure));
        Assert.Equal(HttpStatusCode.Redirect, (await site.Client(followRedirects: false).GetAsync("/sitemapmultilanguages.xml")).StatusCode);

        // Unticking deletes the store row instead of saving False, so the enabled value for all
        // stores applies again and the sitemap answers.
        await Save(client, ("Enabled", "false"), ("Enabled_OverrideForStore", "false"), ("EnabledHreflang", "true"));
        Assert.Null(StoreValue());
        Assert.DoesNotMatch(@"checked=""checked""[^>]+id=""Enabled_OverrideForStore""", await client.GetStringAsync(Configure));
        Assert.Equal(HttpStatusCode.OK, (await site.Client(followRedirects: false).GetAsync("/sitemapmultilanguages.xml")).StatusCode);
    }

    [Fact]
    public async Task Visitor_without_ManageSettings_is_denied()
    {
        using var site = new Site();
        // Without ManageSettings every settings action answers 403, the save changes nothing, and
        // the admin page shows nothing of the plug-in.
        site.Data.Visitor.Permissions.Clear();
        var client = site.Client(followRedirects: false);

        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync(Configure)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Save(client, ("Enabled", "false"))).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/Admin/MultiLanguageSitemapSettings/GetLogFile")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/Admin/MultiLanguageSitemapSettings/ClearLogFile")).StatusCode);
        Assert.Equal("True", site.Data.Settings.Single(s => s.Name == "multilanguagesitemapsettings.enabled").Value);
        Assert.DoesNotContain("MelveVo", await client.GetStringAsync("/Admin"));
    }

    [Fact]
    public async Task Debug_log_holds_the_trace_and_is_downloaded_and_cleared()
    {
        using var site = new Site();
        var client = site.Client(followRedirects: false);
        // A logger is built only to find the log path; deleting the file first makes the download
        // start from no file.
        var logFile = new ZENDATRALogger(true).GetLogFilePath();
        if (File.Exists(logFile))
            File.Delete(logFile);
        var download = await client.GetAsync("/Admin/MultiLanguageSitemapSettings/GetLogFile");
        Assert.Equal(Configure + "?isSucceded=false", download.Headers.Location.OriginalString);

        // Model binding ignores case, so showDebugInfo sets the debug option; the two requests
        // below then write their traces to the log.
        await Save(client, ("Enabled", "true"), ("EnabledHreflang", "true"), ("showDebugInfo", "true"));
        await client.GetStringAsync("/sitemapmultilanguages.xml");
        await client.GetStringAsync("/de/computer");
        var log = await client.GetStringAsync("/Admin/MultiLanguageSitemapSettings/GetLogFile");
        // 13 is the number of pages in the sample data.
        Assert.Contains("GenerateAsync. id = , sitemapUrls = 13", log);
        Assert.Contains("Rendering Hreflang component", log);

        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Admin/MultiLanguageSitemapSettings/ClearLogFile")).StatusCode);
        // After clearing, the download answers with an empty body, not the redirect given when no
        // file exists.
        Assert.Equal("", await client.GetStringAsync("/Admin/MultiLanguageSitemapSettings/GetLogFile"));
    }

    [Fact]
    public async Task Admin_menu_entry_and_Configure_link_open_the_settings_page()
    {
        using var site = new Site();
        var client = site.Client();
        var admin = await client.GetStringAsync("/Admin");

        // The menu entry links by relative path, the Configure link by absolute URL; both must
        // open the same page.
        var menuEntry = Regex.Match(admin, @"<li><a href=""([^""]+)"">Multi-language sitemap</a></li>").Groups[1].Value;
        var configure = Regex.Match(admin, @"<a id=""configure"" href=""([^""]+)""").Groups[1].Value;
        Assert.Equal(Configure, menuEntry);
        Assert.Equal("http://localhost" + Configure, configure);
        Assert.Contains(">Serial number</label>", await client.GetStringAsync(menuEntry));
        Assert.Contains(">Serial number</label>", await client.GetStringAsync(configure));
    }
}
