/*
 * Adds a nopCommerce plugin that puts a configure link in the admin menu, renders one view
 * component in two widget zones, and sets up or removes its own data. ManageSiteMapAsync places
 * the link under the admin menu's "Contact" node and creates a parent node first if that node is
 * missing. InstallAsync installs locale resources, saves default settings and activates the
 * widget. UninstallAsync removes the locale resources, deletes the settings and deactivates the
 * widget. Both call the base method last. Services other than the two injected ones are resolved
 * through EngineContext when each method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap
{
    public class MultiLanguageSitemapPlugin : BasePlugin, IMiscPlugin, IWidgetPlugin, IAdminMenuPlugin
    {
        private readonly IWebHelper _webHelper;
        private readonly ISettingService _settingService;

        public MultiLanguageSitemapPlugin(ISettingService settingService, IWebHelper webHelper)
        {
            _settingService = settingService;
            _webHelper = webHelper;
        }

        public override string GetConfigurationPageUrl()
        {
            
            // The URL is the store location followed by the plugin's system name and "/Configure".
            return _webHelper.GetStoreLocation() + PluginLog.SystemName + "/Configure";
        }

        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            // Users without the ManageSettings permission see no change, because the method
            // returns before it touches rootNode.
            if (!await EngineContext.Current.Resolve<IPermissionService>().AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return;


            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            // The link is added under an existing top-level node whose system name is "Contact".
            // If there is no such node, a new node titled with PluginLog.Title is created and
            // appended to the root, so later steps always have a parent.
            var companyNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "Contact");
            if (companyNode == null)
            {
                companyNode = new SiteMapNode
                {
                    Title = PluginLog.Title,
                    ControllerName = "",
                    ActionName = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", null } },
                    SystemName = PluginLog.Title,
                    IconClass = "fa-cogs"
                };
                rootNode.ChildNodes.Add(companyNode);
            }

            // Controller and action are left empty and the target is given only through Url. It
            // uses the same system name and "/Configure" suffix as GetConfigurationPageUrl, but
            // without the store location.
            var configureNode = new SiteMapNode()
            {
                Title = await localizationService.GetResourceAsync("Admin.multilanguagesitemap.configure"),
                ControllerName = "",
                ActionName = "",
                Url = PluginLog.SystemName + "/Configure",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", null } },
                SystemName = "multilanguagesitemap.configure",
                IconClass = "fa-dot-circle-o",
            };
            companyNode.ChildNodes.Add(configureNode);
            // The children are sorted again by title after the append, so the new entry takes its
            // alphabetical place among the nodes already under the parent.
            companyNode.ChildNodes = companyNode.ChildNodes.OrderBy(p => p.Title).ToList();
        }

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            
            // Both the public head HTML tag zone and the admin homepage bottom zone render the
            // same view component.
            return Task.FromResult<IList<string>>(new List<string> { PublicWidgetZones.HeadHtmlTag, AdminWidgetZones.HomepageBottom });
        }

        /// <summary>
        /// Gets name of a view component for displaying widget
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component name</returns>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            // Any non-null zone gets "HreflangTag", including zones not returned by
            // GetWidgetZonesAsync.
            if (widgetZone == null)
                throw new ArgumentNullException(nameof(widgetZone));
            return "HreflangTag";
        }

        /// <summary>
        /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
        /// </summary>
        public bool HideInWidgetList => true;

        /// <summary>
        /// Install plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            //locales
            await InstallLocaleResources.InstallAsync();


            // The defaults turn on both the sitemap and hreflang, turn debug output off, and take
            // the serial number from TestDataPlugin.
            var settings = new MultiLanguageSitemapSettings()
            {
                Enabled = true,
                EnabledHreflang = true,
                SerialNumber = TestDataPlugin.SerialNumberDemo,
                showDebugInfo = false
            };
            await _settingService.SaveSettingAsync(settings);

            //widget
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // The Contains check keeps the system name from being listed twice on a repeated
            // install, and the widget settings are saved only when the list actually changed.
            if (!widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Add(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }

            await base.InstallAsync();
        }


        /// <summary>
        /// Uninstall plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            //locales
            await InstallLocaleResources.UnInstallAsync(TestDataPlugin.UnSerialNumberDemo);

            //settings
            await _settingService.DeleteSettingAsync<MultiLanguageSitemapSettings>();

            //widget
            var widgetSettings = EngineContext.Current.Resolve<WidgetSettings>();
            // This mirrors the install step: the widget settings are saved only if the name was
            // present and has been removed.
            if (widgetSettings.ActiveWidgetSystemNames.Contains(PluginDescriptor.SystemName))
            {
                widgetSettings.ActiveWidgetSystemNames.Remove(PluginDescriptor.SystemName);
                await _settingService.SaveSettingAsync(widgetSettings);
            }

            await base.UninstallAsync();
        }
    }
}
