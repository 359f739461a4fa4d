/*
 * Serves the admin settings page for the multi-language sitemap plugin. The GET action builds a
 * model from the stored settings for the active store scope. The POST action writes the submitted
 * values back, clears the settings cache, refreshes the plugin's registration state and then
 * re-renders the page through the GET action. The GET action always ends with the licence check,
 * which adds error notifications. Two more actions clear or download the log file kept by the
 * logger, which the constructor creates from the debug setting.
 */
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.IO;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Controllers
{
    [AuthorizeAdmin]
    [Area(AreaNames.Admin)]
    public class MultiLanguageSitemapSettingsController : BasePluginController
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;

        private readonly IStoreService _storeService;

        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;
        private readonly TestDataPlugin _myPlugin;
        /// <summary>
        /// Read once in the constructor, so saving a new debug value in the POST action does not
        /// change logging for this controller instance.
        /// </summary>
        private bool _showDebugInfo;
        ZENDATRALogger _logger;
        #endregion

        #region Ctor

        public MultiLanguageSitemapSettingsController(ISettingService settingService, 
            IPermissionService permissionService,
            ILocalizationService localizationService,
            INotificationService notificationService,
                        IStoreService storeService,
            IWorkContext workContext,
            IStoreContext storeContext
            )
        {
            this._settingService = settingService;
            this._permissionService = permissionService;
            this._localizationService = localizationService;
            this._notificationService = notificationService;
            this._storeService = storeService;
           
            this._workContext = workContext;
            this._storeContext = storeContext;
            this._myPlugin = new TestDataPlugin();
            // Loaded with no store id, so the debug flag comes from the settings for the default
            // scope, not the active store.
            MultiLanguageSitemapSettings settings = _settingService.LoadSetting<MultiLanguageSitemapSettings>();
            _showDebugInfo = settings.showDebugInfo;
            _logger = new ZENDATRALogger(_showDebugInfo);
        }


        #endregion
        #region private methods
        private void TraceLog(string Message)
        {
            // The logger also receives this flag at construction; messages are dropped here
            // whenever debug info is off.
            if (this._showDebugInfo)
            {
                _logger.LogMessage(Message);
            }

        }

        private void ShowErrorNotification(string Message, bool encode = true)
        {
            _notificationService.ErrorNotification(Message, encode);
        }

        private void ShowSuccessNotification(string Message, bool encode = true)
        {
            _notificationService.SuccessNotification(Message, encode);
        }

        //Ściezka dostepu do akcji 
        private string GetViewPath(string viewName)
        {
            // For example, "Configure" gives
            // ~/Plugins/MelveVo.MultiLanguageSitemap/Views/MultiLanguageSitemapSettings/Configure.cshtml.
            return "~/Plugins/MelveVo.MultiLanguageSitemap/Views/MultiLanguageSitemapSettings/" + viewName + ".cshtml";
        }

        private void CheckLicence()
        {
            // Expiry is tested first, so an expired plugin shows only the expiry message and never
            // the unregistered one as well.
            if (this._myPlugin.IsExpired)
            {
                ShowErrorNotification(_localizationService.GetResource("Plugins.MelveVo.Plugin.Misc.MultiLanguageSitemap.ControlLicenceExpired"));

            }
            else
            {
                if (!this._myPlugin.IsRegisted)
                {
                    ShowErrorNotification(_localizationService.GetResource("Plugins.MelveVo.Plugin.Misc.MultiLanguageSitemap.ControlLicenceRun"));

                }
            }
        }
        #endregion

        #region Methods
        public IActionResult Configure()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // Updates the plugin's locale resources on every page load, so the resource keys used
            // by the view and notifications are present.
            var installer = new InstallLocaleResources("Plugins.MelveVo.Plugin.Misc.MultiLanguageSitemap", false);
            installer.Update();

            var activeStoreScopeConfiguration = _storeContext.ActiveStoreScopeConfiguration;
            var multiLanguageSitemapSettings = _settingService.LoadSetting<MultiLanguageSitemapSettings>(activeStoreScopeConfiguration);

            var model = new MultiLanguageSitemapSettingsModel();

            model.ActiveStoreScopeConfiguration = activeStoreScopeConfiguration;

                model.Enabled = multiLanguageSitemapSettings.Enabled;
                model.EnabledHreflang = multiLanguageSitemapSettings.EnabledHreflang;
                model.showDebugInfo = multiLanguageSitemapSettings.showDebugInfo;
                model.SerialNumber = multiLanguageSitemapSettings.SerialNumber;
                model.IsRegisted = this._myPlugin.IsRegisted;
                model.StoreUrl=this._myPlugin.StoreUrl;
                // Scope 0 means all stores; the override flags only mean something for a single
                // store, so at 0 they keep their default of false.
                if (activeStoreScopeConfiguration > 0)
                {
                    model.Enabled_OverrideForStore = _settingService.SettingExists(multiLanguageSitemapSettings, x => x.Enabled, activeStoreScopeConfiguration);
                    model.EnabledHreflang_OverrideForStore = _settingService.SettingExists(multiLanguageSitemapSettings, x => x.EnabledHreflang, activeStoreScopeConfiguration);

            }
            CheckLicence();
            return View(GetViewPath("Configure"), model);
        }

        [HttpPost]
        public IActionResult Configure(MultiLanguageSitemapSettingsModel model)
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            //save settings
            if (!ModelState.IsValid)
            {
                // The page is rebuilt from the stored settings, so values from the invalid post
                // are not shown again.
                return Configure();
            }

                var activeStoreScopeConfiguration = _storeContext.ActiveStoreScopeConfiguration;
                var multiLanguageSitemapSettings = _settingService.LoadSetting<MultiLanguageSitemapSettings>(activeStoreScopeConfiguration);
                multiLanguageSitemapSettings.Enabled = model.Enabled;
                multiLanguageSitemapSettings.EnabledHreflang = model.EnabledHreflang;
                multiLanguageSitemapSettings.showDebugInfo = model.showDebugInfo;
                // A null or empty serial becomes "", and "  ABC  " is saved as "ABC".
                multiLanguageSitemapSettings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" :model.SerialNumber.Trim();
                // Store id 0 saves the debug flag and serial number for all stores, whatever scope
                // is active; clearCache is false here because the cache is cleared once after all
                // saves.
                _settingService.SaveSetting(multiLanguageSitemapSettings, x => x.showDebugInfo, 0, false);
                _settingService.SaveSetting(multiLanguageSitemapSettings, x => x.SerialNumber, 0, false);
                // With the override box ticked, or with the all-stores scope, the value is saved
                // for the active scope. Otherwise the store-specific value is removed, so the
                // store falls back to the shared value.
                _settingService.SaveSettingOverridablePerStore(multiLanguageSitemapSettings, x => x.Enabled, model.Enabled_OverrideForStore, activeStoreScopeConfiguration, false);
                _settingService.SaveSettingOverridablePerStore(multiLanguageSitemapSettings, x => x.EnabledHreflang, model.EnabledHreflang_OverrideForStore, activeStoreScopeConfiguration, false);
     
                //now clear settings cache
                _settingService.ClearCache();

                // Runs after the saves and the cache clear, so the IsRegisted and StoreUrl values
                // read by Configure() below come from the refreshed state.
                _myPlugin.RefreshRegister();




                ShowSuccessNotification(_localizationService.GetResource("Admin.Configuration.Updated"));

                // Returns the GET result directly instead of redirecting, so the success
                // notification and any licence errors appear in this same response.
                return Configure();
        }

        public IActionResult ClearLogFile()
        {
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            _logger.ClearLogFile();
            // Configure takes no parameters, so isSucceded only ends up in the redirect's query
            // string.
            return RedirectToAction(nameof(Configure), "MultiLanguageSitemapSettings", new { isSucceded = "true" });
        }

        public IActionResult GetLogFile()
        {
           
            if (!_permissionService.Authorize(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();
            string logFile = _logger.GetLogFilePath();
            if (System.IO.File.Exists(logFile))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(logFile);
                // The whole file is read into memory and sent as a download under its own file
                // name; a missing file redirects with isSucceded set to false instead.
                return File(bytes, "application/text", Path.GetFileName(logFile));
            }
            else
            {
                return RedirectToAction(nameof(Configure), "MultiLanguageSitemapSettings", new { isSucceded = "false" });

            }
        }
        #endregion
    }
}
