/*
 * Holds the plug-in's admin and licence texts in one fixed table and writes them through the
 * platform's localization service. The static install adds or updates every entry, and uninstall
 * deletes every key. An instance built with a prefix and an overwrite flag adds only the entries
 * whose key starts with that prefix, and, when not overwriting, only those still missing. The
 * service is looked up from the engine on each use, so every call needs the engine to exist
 * already.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap
{
    /// <summary>
    /// Adds and removes the plug-in's locale resources
    /// </summary>
    public class InstallLocaleResources
    {
        /// <summary>
        /// Keys are resource names and values are their English texts. The keys use different
        /// prefixes, so a prefix given to Update covers only part of them.
        /// </summary>
        private static readonly Dictionary<string, string> _resources = new()
        {
            ["Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.Enabled"] = "Enabled",
            ["Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.EnabledHreflang"] = "Hreflang links enabled",
            ["Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.showDebugInfo"] = "Show debug info",
            ["Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.SerialNumber"] = "Serial number",
            ["Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.StoreUrl"] = "Store URL",
            ["Admin.multilanguagesitemap.configure"] = "Multi-language sitemap",
            ["Admin.multilanguagesitemap.license.isexpired"] = "The licence of the multi-language sitemap has expired.",
            ["Admin.multilanguagesitemap.license.isnotregisted"] = "The multi-language sitemap is not registered.",
            ["Plugins.MelveVo.Plugin.Misc.MultiLanguageSitemap.ControlLicenceExpired"] = "The licence has expired.",
            ["Plugins.MelveVo.Plugin.Misc.MultiLanguageSitemap.ControlLicenceRun"] = "The plug-in is not registered for this store.",
        };

        private readonly string _prefix;
        private readonly bool _overwrite;

        /// <param name="prefix">The names of the resources to update start with it</param>
        /// <param name="overwrite">Whether values that are already there are overwritten</param>
        public InstallLocaleResources(string prefix, bool overwrite)
        {
            _prefix = prefix;
            _overwrite = overwrite;
        }

        private static ILocalizationService LocalizationService => EngineContext.Current.Resolve<ILocalizationService>();

        public static Task InstallAsync()
        {
            return LocalizationService.AddOrUpdateLocaleResourceAsync(_resources);
        }

        /// <param name="serialNumber">The serial number the plug-in is uninstalled with; every resource goes, whatever it is</param>
        public static Task UnInstallAsync(string serialNumber)
        {
            return LocalizationService.DeleteLocaleResourcesAsync(_resources.Keys.ToList());
        }

        /// <summary>
        /// Makes sure the resources under the prefix exist
        /// </summary>
        public void Update()
        {
            var localizationService = LocalizationService;
            // Example: the prefix "Admin.MelveVo" matches the five Settings keys, since case is
            // ignored, and none of the three "Admin.multilanguagesitemap" keys. The prefix
            // "Admin." matches eight keys.
            var resources = _resources
                .Where(r => r.Key.StartsWith(_prefix, StringComparison.OrdinalIgnoreCase))
                .Where(r => _overwrite || localizationService.GetResource(r.Key) == r.Key)
                .ToDictionary(r => r.Key, r => r.Value);
            // No call is made when the filters leave nothing, for example when every matching
            // resource already has a value.
            if (resources.Count > 0)
                localizationService.AddOrUpdateLocaleResourceAsync(resources).GetAwaiter().GetResult();
        }
    }
}
