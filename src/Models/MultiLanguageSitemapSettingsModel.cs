/*
 * Carries the plugin settings between the admin Configure actions and the view. The display names
 * come from localized resource keys. The per-store override flags and the store scope let the view
 * show which values apply to a single store.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Models
{
    /// <summary>
    /// Represents a plugin model
    /// </summary>
    public record MultiLanguageSitemapSettingsModel:BaseNopModel
    {
        #region Ctor
        public MultiLanguageSitemapSettingsModel()
        {
          
        }
        #endregion
        #region Properties
        /// <summary>
        /// The store id the page was built for. 0 means all stores, and in that case no per-store
        /// overrides are loaded.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.Enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Filled only for a single-store scope. On post, it decides whether Enabled is stored for
        /// that store or falls back to the shared value.
        /// </summary>
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.EnabledHreflang")]
        public bool EnabledHreflang { get; set; }
        public bool EnabledHreflang_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.StoreUrl")]
        public string StoreUrl { get; set; }
        /// <summary>
        /// IsRegisted and StoreUrl are filled from the plugin object for display; the POST action
        /// never saves them.
        /// </summary>
        public bool IsRegisted { get; set; }
        #endregion
    }
}
