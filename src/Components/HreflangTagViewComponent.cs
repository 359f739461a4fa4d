/*
 * Renders alternate-language link tags for the current page so search engines can find its
 * translations. It does nothing unless the plugin settings enable it. Otherwise it builds a map
 * from hreflang key to relative path, using one of three sources: the request path when the store
 * has one language, the per-language SEO names of the URL record matched by the route slug, or the
 * request path re-prefixed with each language's SEO code. Each entry is then joined to the host
 * URL from GetHostUrl and written as an encoded link element. When debug mode is on, every step is
 * collected in a log message and written through the logger once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Extensions;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Nop.Core;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Web.Framework.Components;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Components
{
    [ViewComponent(Name = "HreflangTag")]
    public class HreflangTagViewComponent : NopViewComponent
    {
        #region Fields
        private readonly ILanguageService _languageService;
        private readonly IUrlRecordService _urlRecordService;
        private readonly IStoreContext _storeContext;
        private readonly LocalizationSettings _localizationSettings;
        private readonly MultiLanguageSitemapSettings _multiLanguageSitemapSettings;
        private readonly ZENDATRALogger _logger;
        /// <summary>
        /// Read once from the settings in the constructor. It decides both whether log text is
        /// built and whether the logger is called.
        /// </summary>
        private bool _isDebugMode;
        #endregion
        #region Ctor
        public HreflangTagViewComponent(ILanguageService languageService,
            IUrlRecordService urlRecordService,
            IStoreContext storeContext,
            LocalizationSettings localizationSettings,
            MultiLanguageSitemapSettings multiLanguageSitemapSettings)
        {
            _languageService = languageService;
            _urlRecordService = urlRecordService;
            _storeContext = storeContext;
            _localizationSettings = localizationSettings;
            _multiLanguageSitemapSettings = multiLanguageSitemapSettings;
            _isDebugMode = _multiLanguageSitemapSettings.showDebugInfo;
            // The logger is created here with the same debug flag rather than injected, so it
            // follows this component's settings.
            _logger = new ZENDATRALogger(_isDebugMode);
        }
        #endregion

        #region Methods
        private async Task AddRenderingStatusToLog(string message)
        {
            // The caller already checks the flag, so this check only repeats that guard.
            if (_isDebugMode)
            {
                await _logger.LogMessageAsync(message);
            }
        }
        private async Task<string> GetHostUrl()
        {
            var hostUri = HttpContext.Request.Host.ToUriComponent();
            var pathBaseUri = HttpContext.Request.PathBase.ToUriComponent();
            var protocol = HttpContext.Request.Scheme;
            var store = await _storeContext.GetCurrentStoreAsync();
            // Store SSL settings override the request scheme, so the link points to https even
            // when the request came in over http.
            if (store.SslEnabled)
            {
                protocol = Uri.UriSchemeHttps;
            }

            // With no Host header, the store's configured URL is used with its scheme removed,
            // because the scheme is added again below.
            if (string.IsNullOrWhiteSpace(hostUri))
            {
                hostUri = store.Url.Replace(@"https://", "").Replace(@"http://", "");
            }

            return $"{protocol}://{hostUri}{pathBaseUri}/";
        }
        #endregion

        #region Components
        /// <summary>  
        /// Invoke view component  
        /// </summary>  
        /// <returns>View component result</returns>  
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone)
        {
            // When the feature is off, the component returns empty content before any store or
            // language lookup.
            if (!_multiLanguageSitemapSettings.EnabledHreflang)
            {
                return Content("");
            }
            var logMessage = new System.Text.StringBuilder();
            if (_isDebugMode)
            {
                logMessage.AppendLine("Rendering Hreflang component");
            }
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            var sb = new System.Text.StringBuilder();
            var hreflangUrls = new Dictionary<string, string>();
            // Languages are limited to the current store. An empty list skips the single-language
            // branch, and no link is emitted unless a fallback path adds one.
            var languages = await _languageService.GetAllLanguagesAsync(storeId: currentStore.Id);
            if (languages.Count == 1)
            {
                //only one language
                if (_isDebugMode)
                {
                    logMessage.AppendLine("Only one language, using raw path");
                }
                hreflangUrls.Add(Constants.XdefaultLanguage, HttpContext.Request.Path.Value);
            }
            else
            {
                //many languages use manage it
                var defaultLanguageId = currentStore.DefaultLanguageId;
                if (defaultLanguageId == 0)
                {
                    // With no store default, the first language is treated as default. An empty
                    // list leaves 0, which matches no language, so no default-keyed entry is added
                    // in that case.
                    defaultLanguageId = languages.FirstOrDefault()?.Id ?? 0;
                }
                if (_isDebugMode)
                {
                    logMessage.AppendLine("Default language resolved");
                }

                // A missing or non-string route value leaves the slug null, which routes the
                // request to the raw-path branch.
                string? slug = RouteData.Values[Constants.RouteValueName] as string;
                if (_isDebugMode)
                {
                    logMessage.AppendLine(String.Format("Slug string {0}",slug));
                }
                UrlRecord urlRecord = null;
                if (!string.IsNullOrWhiteSpace(slug))
                {
                    urlRecord = await _urlRecordService.GetBySlugAsync(slug);
                }
                if (urlRecord is not null)
                {
                    if (_isDebugMode)
                    {
                        logMessage.AppendLine("Got object type from slug");
                    }
                    foreach (var lang in languages)
                    {
                        // Looks up the localized SEO name of the same entity for each language,
                        // with the two flags as passed, so every link points to that entity's page
                        // in the other language.
                        var storeUrl = await _urlRecordService.GetSeNameAsync(urlRecord.EntityId, urlRecord.EntityName, lang.Id, true,false);
                        if (_isDebugMode)
                        {
                            logMessage.AppendLine($"Language {storeUrl} seoname {lang.Id}");
                        }
                        if (!string.IsNullOrWhiteSpace(storeUrl))
                        {
                            storeUrl = "/" + storeUrl;
                            if (_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
                            {
                                // Adds the language's SEO code as a path prefix only when the
                                // store uses language-prefixed URLs.
                                storeUrl = storeUrl.AddLanguageSeoCodeToUrl(Request.PathBase, false, lang);
                            }
                            var seoCode = lang.LanguageCulture.GetLanguage();
                            // The first language whose culture gives a given code wins, and later
                            // languages with the same code are skipped. If the default language is
                            // skipped this way, no default-keyed entry is made.
                            if (!hreflangUrls.ContainsKey(seoCode))
                            {
                                storeUrl = storeUrl.Substring(1); //remove "/" from start, it's added later
                                if (lang.Id == defaultLanguageId)
                                {
                                    // The default language's path is stored twice, under the
                                    // default key and under its own code.
                                    hreflangUrls.Add(Constants.XdefaultLanguage, storeUrl);
                                }
                                hreflangUrls.Add(seoCode, storeUrl);
                                if (_isDebugMode)
                                {
                                    logMessage.AppendLine($"{seoCode} : {storeUrl}");
                                }
                            }
                        }
                    }
                }
                else
                {
                    var rawUrl = HttpContext.Request.Path.Value;
                    if (_isDebugMode)
                    {
                        logMessage.AppendLine($"Using raw url string {rawUrl}");
                    }
                    if (_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
                    {
                        // An already prefixed path has its code removed first, so re-adding each
                        // language's code does not double it.
                        var isLocalizedUrl = await rawUrl.IsLocalizedUrlAsync(Request.PathBase, false);
                        if (isLocalizedUrl.Item1)
                        {
                            rawUrl = rawUrl.RemoveLanguageSeoCodeFromUrl(Request.PathBase, false);
                        }
                        foreach (var lang in languages)
                        {
                            var storeUrl = rawUrl.AddLanguageSeoCodeToUrl(Request.PathBase, false, lang);
                            if (!string.IsNullOrWhiteSpace(storeUrl))
                            {
                                var seoCode = lang.LanguageCulture.GetLanguage();
                                if (!hreflangUrls.ContainsKey(seoCode))
                                {
                                    storeUrl = storeUrl.Substring(1); //remove "/" from start, it's added later
                                    if (lang.Id == defaultLanguageId)
                                    {
                                        hreflangUrls.Add(Constants.XdefaultLanguage, storeUrl);
                                    }
                                    hreflangUrls.Add(seoCode, storeUrl);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without language-prefixed URLs every language shares one path, so only a
                        // single default-keyed entry is emitted.
                        hreflangUrls.Add(Constants.XdefaultLanguage, rawUrl);
                    }
                }
                // check for urls repeated across languages
                if (hreflangUrls.GroupBy(x => x.Value).Where(x => x.Count() > 1).Count() > 1)
                {
                    //primary error disable it, we need to revert back
                    hreflangUrls.Clear();
                    hreflangUrls.Add(Constants.XdefaultLanguage, HttpContext.Request.Path);
                }
            }
            
            var storeSourceUrl = await GetHostUrl();
            foreach (var l in hreflangUrls)
            {
                var url = l.Value;
                // Single-language and fallback paths still start with a slash. It is stripped here
                // so joining with the host URL, which ends in a slash, does not produce a double
                // slash.
                if (url.StartsWith(@"/")) { url = url.Substring(1); }
                // Both the URL and the key are HTML-encoded, and each link ends with a newline.
                sb.AppendFormat(@"<link rel=""alternate"" href=""{0}"" hreflang=""{1}"" />{2}", HtmlEncoder.Default.Encode(storeSourceUrl + url), HtmlEncoder.Default.Encode(l.Key), Environment.NewLine);
                if (_isDebugMode)
                {
                    logMessage.AppendLine(string.Format(@"{0} : {1}",l.Value,l.Key));
                }
            }
            if (_isDebugMode)
            {
                if (sb.Length > 0)
                {
                    logMessage.AppendLine(sb.ToString());
                }
                await AddRenderingStatusToLog(logMessage.ToString());
            }
            // An empty builder means no entry survived, for example when a slug matched but no
            // language had an SEO name, so empty content is returned instead of an empty HTML
            // result.
            if (sb.Length > 0)
            {
                return new HtmlContentViewComponentResult(new HtmlString(sb.ToString()));

            }
            else
            {
                return Content("");
            }
        }
        #endregion
    }
}
