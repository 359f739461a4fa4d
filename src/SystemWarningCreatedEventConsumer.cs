/*
 * Handles the admin system-warning event by adding one warning when the plugin is enabled and
 * TestDataPlugin reports it as expired or not registered. The message text comes from localized
 * resources, and nothing is added when neither condition holds.
 */
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Areas.Admin.Models.Common;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap
{
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        private readonly ILocalizationService _localizationService;
        private readonly MultiLanguageSitemapSettings _multiLanguageSitemapSettings;
        public SystemWarningCreatedEventConsumer(ILocalizationService localizationService, MultiLanguageSitemapSettings multiLanguageSitemapSettings)
        {
            _localizationService = localizationService;
            _multiLanguageSitemapSettings = multiLanguageSitemapSettings;
        }

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            if (!_multiLanguageSitemapSettings.Enabled)
                return;

            string isExpired = "";
            var td = new TestDataPlugin();
            // Expiry is checked first, and the not-registered message is used only when the plugin
            // is not expired, so each event gets at most one warning.
            if (td.IsExpired)
                isExpired = await _localizationService.GetResourceAsync("Admin.multilanguagesitemap.license.isexpired");
            else
                if (!td.IsRegisted)
                isExpired = await _localizationService.GetResourceAsync("Admin.multilanguagesitemap.license.isnotregisted");

            // When neither condition holds the string stays empty and the handler returns without
            // adding a warning.
            if (string.IsNullOrEmpty(isExpired))
                return;
            // The text is prefixed with the plugin's system name and a colon. DontEncode lets the
            // localized resource text be shown without HTML encoding.
            eventMessage.SystemWarnings.Add(new SystemWarningModel()
            {
                Level = SystemWarningLevel.Warning,
                Text = PluginLog.SystemName + ":" + isExpired,
                DontEncode = true
            });
        }
    }
}
