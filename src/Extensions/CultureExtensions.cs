namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Extensions
{
    public static class CultureExtensions
    {
        /// <summary>
        /// Gets the hreflang language of a culture name, such as "en" of "en-US"
        /// </summary>
        public static string GetLanguage(this string culture)
        {
            return culture.Split('-')[0].ToLowerInvariant();
        }
    }
}
