using Nop.Core.Configuration;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap
{
    /// <summary>
    /// Represents settings of the multi-language sitemap
    /// </summary>
    public class MultiLanguageSitemapSettings : ISettings
    {
        /// <summary>
        /// Gets or sets a enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether hreflang is enabled
        /// </summary>
        public bool EnabledHreflang { get; set; }

        public bool showDebugInfo { get; set; }

        public string SerialNumber { get; set; }
    }
}
