/*
 * Serves the plugin's sitemap as XML. When the plugin setting is on, the action builds a cache key
 * from the requested id, the working language, the customer's role ids and the current store, then
 * returns the cached XML or has the generator build it and caches the result. The debug flag is
 * read once from settings in the constructor and decides whether messages reach the logger.
 */
using MelveVo.Plugin.Misc.MultiLanguageSitemap;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Services;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Customers;
using Nop.Web.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Controllers
{
    /// <summary>
    /// Represents a controller for the multi-language sitemap
    /// </summary>
    public class MultiLanguageSitemapController : BasePublicController
    {
        #region Fields


        private readonly ICustomerService _customerService;
        private readonly ISitemapMultiLanguageGenerator _sitemapMultiLanguageGenerator;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IStaticCacheManager _staticCacheManager;
        private readonly MultiLanguageSitemapSettings _multiLanguageSitemapSettings;
        private readonly ZENDATRALogger _zendaTraLogger;

        /// <summary>
        /// Copied from settings at construction, so a settings change is seen only by controller
        /// instances created after it.
        /// </summary>
        private bool _debugTrace;

        #endregion

        public static CacheKey SitemapMultilanguageModelKey
        {
            // The doubled braces become literal placeholders, giving
            // "<SystemName>.MultiLanguageSitemapController.MultiLanguageSitemapController-{0}-{1}-{2}-{3}"
            // for id, language, role ids and store. The prefix is also passed so that all these
            // entries can be removed together by prefix.
            get => new CacheKey($"{SitemapPrefixCacheKey}{nameof(MultiLanguageSitemapController)}-{{0}}-{{1}}-{{2}}-{{3}}", SitemapPrefixCacheKey);
        }


        public static string SitemapPrefixCacheKey
        {
            // Built from the plugin system name and the controller name, so it is the same on
            // every call.
            get => $"{ZENDATRAPluginDefaults.SystemName}.{nameof(MultiLanguageSitemapController)}.";
        }

        #region Ctor

        public MultiLanguageSitemapController(
            ICustomerService customerService,
        ISitemapMultiLanguageGenerator sitemapMultiLanguageGenerator,
            IStoreContext storeContext,
            IWorkContext workContext,
            IStaticCacheManager staticCacheManager,
            MultiLanguageSitemapSettings multiLanguageSitemapSettings)
        {
            _customerService = customerService;
            _sitemapMultiLanguageGenerator = sitemapMultiLanguageGenerator;
            _storeContext = storeContext;
            _workContext = workContext;
            _staticCacheManager = staticCacheManager;
            _multiLanguageSitemapSettings = multiLanguageSitemapSettings;
            _debugTrace = _multiLanguageSitemapSettings.showDebugInfo; 
            // The logger gets the same flag, so the flag and the logger agree on whether debug
            // output is on.
            _zendaTraLogger = new ZENDATRALogger(_debugTrace);
        }
        #endregion

        #region Logs
        private async Task ZENDATRALogAsync(string message)
        {
            // Returns early when debugging is off, so no logging work is done.
            if (!_debugTrace) return;
            await _zendaTraLogger.LogMessageAsync(message);
        }
        #endregion
        #region Methods

        /// <summary>
        /// Returns the multi-language sitemap as XML
        /// </summary>
        /// <returns>a <see cref="Task"/> representing the sitemap content or a redirect to the home page</returns>
        [CheckAccessClosedStore(ignore: true)]
        [CheckLanguageSeoCode(ignore: true)]
        public virtual async Task<IActionResult> SitemapXml(int? id)
        {
            // When the setting is off, the request goes to the home page instead of getting an
            // empty sitemap.
            if (!_multiLanguageSitemapSettings.Enabled)
                return RedirectToRoute("Homepage");

            // Each part of the key splits the cache. For example, two customers with different
            // role sets in the same store and language get separate entries. The generator runs
            // only on a cache miss.
            var model = await _staticCacheManager.GetAsync(_staticCacheManager
                    .PrepareKeyForDefaultCache(SitemapMultilanguageModelKey, id, await _workContext.GetWorkingLanguageAsync(),
                        await _customerService.GetCustomerRoleIdsAsync(await _workContext.GetCurrentCustomerAsync()),
                        await _storeContext.GetCurrentStoreAsync()),
                async () => await _sitemapMultiLanguageGenerator.GenerateAsync(id));

            // Sends the cached or freshly generated string as XML.
            return Content(model, "text/xml");
        }
        #endregion
    }
}
