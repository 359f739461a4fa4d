/*
 * Checks that uninstalling the plug-in from the admin area removes its settings, locale resources,
 * hreflang links and sitemap, and that installing brings them back. It also checks that the
 * dashboard warns while the plug-in is enabled but not registered. Besides reading pages, the
 * tests count rows directly in the store data the site holds.
 */
using System.Net;

namespace MultiLanguageSitemap.Tests;

public class InstallTests
{
    /// <summary>
    /// A resource under any of these name prefixes counts as the plug-in's own.
    /// </summary>
    private static readonly string[] ResourcePrefixes = ["Admin.MelveVo.", "Admin.multilanguagesitemap.", "Plugins.MelveVo."];

    private static int PluginResources(Site site) => site.Data.Resources.Count(r => ResourcePrefixes.Any(p => r.Name.StartsWith(p)));

    /// <summary>
    /// Keeps the part after the first dot, sorted by name: a row
    /// "multilanguagesitemapsettings.enabled" with value True gives "enabled=True".
    /// </summary>
    private static string[] PluginSettings(Site site) =>
        site.Data.Settings.Where(s => s.Name.StartsWith("multilanguagesitemapsettings.")).OrderBy(s => s.Name).Select(s => $"{s.Name.Split('.')[1]}={s.Value}").ToArray();

    [Fact]
    public async Task Uninstall_removes_resources_settings_and_widget_and_install_restores_them()
    {
        using var site = new Site();
        var client = site.Client(followRedirects: false);
        string[] defaults = ["enabled=True", "enabledhreflang=True", "serialnumber=DEMO", "showdebuginfo=False"];
        Assert.Equal(defaults, PluginSettings(site));
        Assert.Equal(2 * 10, PluginResources(site));
        Assert.Equal(3, (await HreflangTests.Links(site, "/de/computer")).Length);

        await client.PostAsync("/Admin/Home/Uninstall", null);
        Assert.Empty(PluginSettings(site));
        Assert.Equal(0, PluginResources(site));
        Assert.Empty(await HreflangTests.Links(site, "/de/computer"));
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/sitemapmultilanguages.xml")).StatusCode);
        //the settings page makes sure its own licence messages exist, and only those
        var page = await client.GetStringAsync("/Admin/MultiLanguageSitemapSettings/Configure");
        Assert.Contains("The plug-in is not registered for this store.", page);
        // The label shows the raw resource key, so opening the page did not restore the other
        // resources.
        Assert.Contains(">Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.Enabled</label>", page);

        await client.PostAsync("/Admin/Home/Install", null);
        Assert.Equal(defaults, PluginSettings(site));
        Assert.Equal(2 * 10, PluginResources(site));
        Assert.Equal(3, (await HreflangTests.Links(site, "/de/computer")).Length);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/sitemapmultilanguages.xml")).StatusCode);
    }

    [Fact]
    public async Task Admin_warns_that_the_plugin_is_not_registered_while_it_is_enabled()
    {
        using var site = new Site();
        var client = site.Client();
        const string warning = "Admin/MultiLanguageSitemapSettings:The multi-language sitemap is not registered.";
        Assert.Contains(warning, await client.GetStringAsync("/Admin"));

        // Saving a serial number does not register the plug-in here: the page still shows the
        // unregistered message and a disabled checkbox, and the dashboard warning stays.
        var page = await (await SettingsTests.Save(client, ("Enabled", "true"), ("SerialNumber", "ABCD-1234-EFGH"))).Content.ReadAsStringAsync();
        Assert.Contains("The plug-in is not registered for this store.", page);
        Assert.Contains(@"<input type=""checkbox"" id=""IsRegisted"" disabled  />", page);
        Assert.Contains(warning, await client.GetStringAsync("/Admin"));

        // The warning goes away only once the plug-in is disabled.
        await SettingsTests.Save(client, ("Enabled", "false"));
        Assert.DoesNotContain("not registered", await client.GetStringAsync("/Admin"));
    }
}
