namespace MelveVo.Plugin.Misc.MultiLanguageSitemap
{
    public static class Constants
    {
        /// <summary>
        /// The hreflang value of the page for every other language
        /// </summary>
        public const string XdefaultLanguage = "x-default";

        /// <summary>
        /// The route value that holds a page's slug
        /// </summary>
        public const string RouteValueName = "SeName";
    }
}
