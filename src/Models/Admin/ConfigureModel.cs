/*
 * Carries the plugin's settings between the admin configuration page and the settings store.
 * ActiveStoreScopeConfiguration and the _OverrideForStore flags mark which values apply to one
 * store rather than to all stores.
 */
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Models.Admin
{
    /// <summary>
    /// Represents a configuration model
    /// </summary>
    public record ConfigureModel : BaseNopModel
    {
        #region Properties

        /// <summary>
        /// The store whose settings are being edited.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.Enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Set when Enabled should be saved for the selected store only.
        /// </summary>
        public bool Enabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.EnabledHreflang")]
        public bool EnabledHreflang { get; set; }
        public bool EnabledHreflang_OverrideForStore { get; set; }

        /// <summary>
        /// Has no per-store override flag, unlike Enabled and EnabledHreflang.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.SerialNumber")]
        public string? SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.MultiLanguageSitemap.Settings.StoreUrl")]
        public string? StoreUrl { get; set; }
        /// <summary>
        /// Has no display-name attribute, unlike the other settings here.
        /// </summary>
        public bool IsRegisted {get; set; }

        #endregion
    }
}
