/*
 * Builds multilingual XML sitemaps for the current store. Each page becomes a group of
 * per-language absolute URLs, and each URL in a group is written as its own url element carrying
 * xhtml:link alternates for every variant in that group. GenerateAsync first loads the store's
 * languages and base location into instance fields, and the URL helpers then read those fields, so
 * the helpers only give correct results after that call has run. GenerateUrlsAsync collects groups
 * from sitemap route pages, categories, manufacturers, products, product tags, topics and custom
 * URLs, each gated by settings. The groups are then cut into chunks that keep groups times
 * languages below the 50,000-URL protocol limit. The caller gets one chunk by its 1-based id, an
 * index of all chunks, or the only chunk.
 */
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Extensions;
using MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain.Blogs;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Forums;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.News;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Topics;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Seo;
using Nop.Services.Topics;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Nop.Data;
namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Services;

/// <summary>
/// Represents a default sitemap generator
/// </summary>
public class SitemapMultiLanguageGenerator : ISitemapMultiLanguageGenerator
{
    #region Constants

    private const string XML_DATE_FORMAT = "yyyy-MM-dd";
    /// <summary>
    /// Per-file URL limit of the sitemap protocol; GenerateAsync divides it by the language count
    /// because each group can expand into one url element per language.
    /// </summary>
    private const int MAX_URLS_IN_SITEMAP = 50000;

    #endregion

    #region Fields

    private readonly IStoreContext _storeContext;
    private readonly ICategoryService _categoryService;
    private readonly IProductService _productService;
    private readonly IManufacturerService _manufacturerService;
    private readonly ITopicService _topicService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IWebHelper _webHelper;
    private readonly IUrlHelperFactory _urlHelperFactory;
    private readonly IActionContextAccessor _actionContextAccessor;
    private readonly SitemapSettings _sitemapSettings;
    private readonly SitemapXmlSettings _sitemapXmlSettings;
    private readonly BlogSettings _blogSettings;
    private readonly NewsSettings _newsSettings;
    private readonly IProductTagService _productTagService;
    private readonly ForumSettings _forumSettings;
    private readonly ILanguageService _languageService;
    private readonly LocalizationSettings _localizationSettings;
    private readonly MultiLanguageSitemapSettings _multiLanguageSitemapSettings;
    /// <summary>
    /// Read once from the plugin settings in the constructor, so a settings change only takes
    /// effect on a new instance.
    /// </summary>
    private readonly bool _showDebugInfo;
    private readonly ZENDATRALogger _logger;
    /// <summary>
    /// Store base address without its trailing slash, set at the start of each
    /// GenerateAsync(Stream, int?) call; helpers prepend it to route paths that begin with a slash.
    /// </summary>
    private string _storeLocation;
    /// <summary>
    /// Languages of the current store, loaded at the start of each GenerateAsync(Stream, int?)
    /// call; every per-entity helper loops over this list to build one URL per language.
    /// </summary>
    private IList<Language> _languages;

    #endregion

    #region Ctor
    public SitemapMultiLanguageGenerator(
        IStoreContext storeContext,
        ICategoryService categoryService,
        IProductService productService,
        IManufacturerService manufacturerService,
        ITopicService topicService,
        IUrlRecordService urlRecordService,
        IWebHelper webHelper,
        IUrlHelperFactory urlHelperFactory,
        IActionContextAccessor actionContextAccessor,
        SitemapSettings sitemapSettings,
        SitemapXmlSettings sitemapXmlSettings,
        BlogSettings blogSettings,
        NewsSettings newsSettings,
        ForumSettings forumSettings,
        IProductTagService productTagService,
        ILanguageService languageService,
        LocalizationSettings localizationSettings,
        MultiLanguageSitemapSettings multiLanguageSitemapSettings)
    {
        _storeContext = storeContext;
        _categoryService = categoryService;
        _productService = productService;
        _manufacturerService = manufacturerService;
        _topicService = topicService;
        _urlRecordService = urlRecordService;
        _webHelper = webHelper;
        _urlHelperFactory = urlHelperFactory;
        _actionContextAccessor = actionContextAccessor;
        _sitemapSettings = sitemapSettings;
        _sitemapXmlSettings = sitemapXmlSettings;
        _blogSettings = blogSettings;
        _newsSettings = newsSettings;
        _productTagService = productTagService;
        _forumSettings = forumSettings;
        _languageService = languageService;
        _localizationSettings = localizationSettings;
        _multiLanguageSitemapSettings = multiLanguageSitemapSettings;
        // The logger gets the same flag, and LogMessageAsync also checks it, so debug output is
        // produced only when the setting is on.
        _showDebugInfo = _multiLanguageSitemapSettings.showDebugInfo;
        _logger = new ZENDATRALogger(_showDebugInfo);
    }
    #endregion

    #region Nested classes

    /// <summary>
    /// Represents an item of the sitemap
    /// </summary>
    protected class MultiLanguageUrl
    {
        #region Ctor

        /// <summary>
        /// Holds the language variants of one page; WriteSitemapAsync writes each entry as a url
        /// element and lists all entries of the same group as its alternates.
        /// </summary>
        public MultiLanguageUrl(IList<SitemapUrl> sitemapUrls)
        {
            SitemapUrls = sitemapUrls;
        }

        #endregion

        #region Fields

        /// <summary>
        /// sitemapUrls
        /// </summary>
        public IList<SitemapUrl> SitemapUrls;

        #endregion
    }

    /// <summary>
    /// One language variant of a page: the absolute address and the language's culture code, which
    /// is later turned into the hreflang attribute.
    /// </summary>
    protected class SitemapUrl
    {
        #region Ctor

        public SitemapUrl(string href,string hreflang)
        {
            Href = href;
            Hreflang = hreflang;
        }

        #endregion

        #region Properties

        public string Href { get; set; }
        public string Hreflang { get; set; }

        #endregion
    }

    #endregion

    #region Utilities
    /// <summary>
    /// Wrapper that skips the logger call entirely when debug output is off.
    /// </summary>
    private async Task LogMessageAsync(string message)
    {
        if (_showDebugInfo)
        {
            await _logger.LogMessageAsync(message);
        }
    }
    /// <summary>
    /// Turns a route-generated path into an absolute URL for a given language. With SEO-friendly
    /// language URLs on, any language prefix already in the path is removed first, so a path
    /// generated under the request's language is not prefixed twice, and then the target language's
    /// prefix is added. A null or whitespace input is returned unchanged and gets no store
    /// location, which lets the callers drop it.
    /// </summary>
    private async Task<string> GetMultyLanguageUrlAsync(Language language, string url)
    {
        if(!string.IsNullOrWhiteSpace(url))
        {
            if (_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
            {
                var (isLocalized, _) = await url.IsLocalizedUrlAsync("", false);
                //remove language prefix
                if (isLocalized)
                {
                    url = url.RemoveLanguageSeoCodeFromUrl("", false);
                }
                //add language prefix
                url = url.AddLanguageSeoCodeToUrl("", false, language);
            }
            // The prefix step can change the path, so emptiness is checked again before the base
            // address is prepended.
            if (!string.IsNullOrWhiteSpace(url))
            {
                url = _storeLocation + url;
            }
        }
        return url;
    }
    /// <summary>
    /// Get URL helper
    /// </summary>
    /// <returns>URL helper</returns>
    protected virtual IUrlHelper GetUrlHelper()
    {
        // Bound to the current action context, so route URLs are generated relative to the request
        // that asked for the sitemap.
        return _urlHelperFactory.GetUrlHelper(_actionContextAccessor.ActionContext);
    }

    /// <summary>
    /// Get HTTP protocol
    /// </summary>
    /// <returns>HTTP protocol</returns>
    protected virtual async Task<string> GetHttpProtocolAsync()
    {
        // The scheme follows the store's SSL flag, which makes the index entries absolute URLs
        // with the right protocol.
        var currentStore = await _storeContext.GetCurrentStoreAsync();

        return currentStore.SslEnabled
            ? Uri.UriSchemeHttps
            : Uri.UriSchemeHttp;
    }

    /// <summary>
    /// Get MultyLanguage URL
    /// </summary>
    /// <param name="parentUrl">Parent URL</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<MultiLanguageUrl> GetMultiLanguageUrlsAsync(string parentUrl)
    {
        var sitemapUrls = new List<SitemapUrl>();
        // The prefix is removed once, before the loop, so each language adds its own prefix to the
        // same bare path.
        if (_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
        {
            var (isLocalized, _) = await parentUrl.IsLocalizedUrlAsync("", false);
            //remove language prefix
            if (isLocalized)
            {
                parentUrl = parentUrl.RemoveLanguageSeoCodeFromUrl("", false);
            }
        }
        foreach (var language in _languages)
        {
            string url = parentUrl;
            if (_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
            {
                //add language prefix
                url = url.AddLanguageSeoCodeToUrl("", false, language);
            }
            // An empty result, such as the bare home path, becomes "/" so that the site root is
            // still listed under the base address.
            if (string.IsNullOrWhiteSpace(url))
            {
                url = "/";
            }
            url = _storeLocation + url;
            // Duplicates are compared case-insensitively, and the first language wins. With
            // language prefixes off, every language yields the same address, so the group holds
            // one entry tagged with the first language's culture.
            if (!sitemapUrls.Any(u => u.Href.Equals(url, StringComparison.InvariantCultureIgnoreCase)))
            {
                sitemapUrls.Add(new SitemapUrl(url, language.LanguageCulture));
            }
        }
        return new MultiLanguageUrl(sitemapUrls);
    }

    /// <summary>
    /// Generate URLs for the sitemap
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IList<MultiLanguageUrl>> GenerateUrlsAsync()
    {
        // The order in which groups are added here is the order used when GenerateAsync splits
        // them into numbered chunks, so reordering it moves pages between sitemap files.
        var sitemapUrls = new List<MultiLanguageUrl>();
        var urlHelper = GetUrlHelper();

        // The sitemap route pages and, further down, the custom URLs are added only when language
        // prefixes are on, because without prefixes every language would share one address.
        if (_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
        {
            var commonUrl = urlHelper.RouteUrl("CommonSitemap");
            sitemapUrls.Add(await GetMultiLanguageUrlsAsync(commonUrl));

            var productsUrl = urlHelper.RouteUrl("ProductsSitemap");
            sitemapUrls.Add(await GetMultiLanguageUrlsAsync(productsUrl));

            var categoriesUrl = urlHelper.RouteUrl("CategoriesSitemap");
            sitemapUrls.Add(await GetMultiLanguageUrlsAsync(categoriesUrl));
            if (_newsSettings.Enabled)
            {
                var newsUrl = urlHelper.RouteUrl("NewsSitemap");
                sitemapUrls.Add(await GetMultiLanguageUrlsAsync(newsUrl));
            }
            if (_blogSettings.Enabled)
            {
                var blogUrl = urlHelper.RouteUrl("BlogSitemap");
                sitemapUrls.Add(await GetMultiLanguageUrlsAsync(blogUrl));
            }
            if (_forumSettings.ForumsEnabled)
            {
                var forumsUrl = urlHelper.RouteUrl("ForumsSitemap");
                sitemapUrls.Add(await GetMultiLanguageUrlsAsync(forumsUrl));
            }
        }
        //categories
        if (_sitemapSettings.SitemapIncludeCategories)
        {
            // Categories are added depth-first: each parent comes before its children, as the
            // recursion in GetCategoryUrlsAsync produces them.
            sitemapUrls.AddRange(await GetCategoryUrlsAsync());
        }
        //manufacturers
        if (_sitemapSettings.SitemapIncludeManufacturers)
        {
            sitemapUrls.AddRange(await GetManufacturerUrlsAsync());
        }
        //products
        if (_sitemapSettings.SitemapIncludeProducts)
        {
            sitemapUrls.AddRange(await GetProductUrlsAsync());
        }
        //product tags
        if (_sitemapSettings.SitemapIncludeProductTags)
        {
            sitemapUrls.AddRange(await GetProductTagUrlsAsync());
        }
        //topics
        sitemapUrls.AddRange(await GetTopicUrlsAsync());
        //custom URLs
        if (_localizationSettings.SeoFriendlyUrlsForLanguagesEnabled)
        {
            // Topics above are always collected, with no setting check, and only topics flagged
            // IncludeInSitemap are kept. Custom URLs from the XML sitemap settings go through the
            // same fixed-path grouping as the route pages.
            sitemapUrls.AddRange(await GetCustomUrlsAsync());
        }
        return sitemapUrls;
    }

    /// <summary>
    /// Get category URLs for the sitemap
    /// </summary>
    /// <param name="parentCategoryId">Parent category identifier</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IEnumerable<MultiLanguageUrl>> GetCategoryUrlsAsync(int parentCategoryId = 0)
    {
        var urlHelper = GetUrlHelper();

        var multiLanguageUrls = new List<MultiLanguageUrl>();

        //categories
        var categories = await _categoryService.GetAllCategoriesByParentCategoryIdAsync(parentCategoryId);
        foreach (var category in categories)
        {
            var sitemapUrls = new List<SitemapUrl>();
            foreach (var language in _languages)
            {
                // The search-engine name is looked up per language, so a localized slug gives a
                // different path even when language prefixes are off.
                string url = urlHelper.RouteUrl("Category", new { SeName = await _urlRecordService.GetSeNameAsync(category, language.Id) });
                url = await GetMultyLanguageUrlAsync(language, url);
                if (!string.IsNullOrWhiteSpace(url) &&
                    !sitemapUrls.Any(u => u.Href.Equals(url, StringComparison.InvariantCultureIgnoreCase)))
                {
                    sitemapUrls.Add(new SitemapUrl(url, language.LanguageCulture));
                }
            }
            // A group is kept only when it has at least two distinct addresses; a category whose
            // URL is the same in every language gets no entry of its own, but its children are
            // still visited.
            if (sitemapUrls.Count > 1)
            {
                multiLanguageUrls.Add(new MultiLanguageUrl(sitemapUrls));
            }
            //child categories
            multiLanguageUrls.AddRange(await GetCategoryUrlsAsync(category.Id));
        }
        return multiLanguageUrls;
    }

    /// <summary>
    /// Get manufacturer URLs for the sitemap
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IEnumerable<MultiLanguageUrl>> GetManufacturerUrlsAsync()
    {
        var urlHelper = GetUrlHelper();

        // Manufacturers are limited to the current store. Each is kept only if its addresses
        // differ across languages; otherwise the lambda returns null and the Where below removes
        // it.
        var manufacturers = await _manufacturerService.GetAllManufacturersAsync(storeId: (await _storeContext.GetCurrentStoreAsync()).Id);
        return await manufacturers
            .SelectAwait(async manufacturer =>
            {
                var sitemapUrls = new List<SitemapUrl>();
                foreach (var language in _languages)
                {
                    string url = urlHelper.RouteUrl("Manufacturer", new { SeName = await _urlRecordService.GetSeNameAsync(manufacturer, language.Id) });
                    url = await GetMultyLanguageUrlAsync(language, url);
                    if (!string.IsNullOrWhiteSpace(url) &&
                        !sitemapUrls.Any(u => u.Href.Equals(url, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        sitemapUrls.Add(new SitemapUrl(url, language.LanguageCulture));
                    }
                }
                if(sitemapUrls.Count <= 1)
                {
                    return null;
                }
                return new MultiLanguageUrl(sitemapUrls);
            })
            .Where(u => u != null)
            .ToListAsync();
    }

    /// <summary>
    /// Get product URLs for the sitemap
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IEnumerable<MultiLanguageUrl>> GetProductUrlsAsync()
    {
        var urlHelper = GetUrlHelper();

        // Only products visible individually in the current store are included, ordered by
        // creation date, which fixes their order across chunks. Each uses the same
        // at-least-two-distinct-addresses rule as the other entities.
        var products = await _productService.SearchProductsAsync(
            storeId: (await _storeContext.GetCurrentStoreAsync()).Id,
            visibleIndividuallyOnly: true,
            orderBy: ProductSortingEnum.CreatedOn);
        return await products
            .SelectAwait(async product =>
            {
                var sitemapUrls = new List<SitemapUrl>();
                foreach (var language in _languages)
                {
                    string url = urlHelper.RouteUrl("Product", new { SeName = await _urlRecordService.GetSeNameAsync(product, language.Id) });
                    url = await GetMultyLanguageUrlAsync(language, url);
                    if (!string.IsNullOrWhiteSpace(url) &&
                        !sitemapUrls.Any(u => u.Href.Equals(url, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        sitemapUrls.Add(new SitemapUrl(url, language.LanguageCulture));
                    }
                }
                if (sitemapUrls.Count <= 1)
                {
                    return null;
                }
                return new MultiLanguageUrl(sitemapUrls);
            })
            .Where(u => u != null)
            .ToListAsync();
    }

    /// <summary>
    /// Get product tags URLs for the sitemap
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IEnumerable<MultiLanguageUrl>> GetProductTagUrlsAsync()
    {
        var urlHelper = GetUrlHelper();

        // Product tags are fetched without a store filter and grouped per language like the other
        // entities.
        var productTags = await _productTagService.GetAllProductTagsAsync();
        return await productTags
            .SelectAwait(async productTag =>
            {
                var sitemapUrls = new List<SitemapUrl>();
                foreach (var language in _languages)
                {
                    string url = urlHelper.RouteUrl("ProductsByTag", new { SeName = await _urlRecordService.GetSeNameAsync(productTag, language.Id) });
                    url = await GetMultyLanguageUrlAsync(language, url);
                    if (!string.IsNullOrWhiteSpace(url) &&
                        !sitemapUrls.Any(u => u.Href.Equals(url, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        sitemapUrls.Add(new SitemapUrl(url, language.LanguageCulture));
                    }
                }
                if (sitemapUrls.Count <= 1)
                {
                    return null;
                }
                return new MultiLanguageUrl(sitemapUrls);
            })
            .Where(u => u != null)
            .ToListAsync();
    }

    /// <summary>
    /// Get topic URLs for the sitemap
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IEnumerable<MultiLanguageUrl>> GetTopicUrlsAsync()
    {
        var urlHelper = GetUrlHelper();

        // Topics are filtered by the current store, and then by their IncludeInSitemap flag,
        // before their language groups are built.
        var topics = await _topicService.GetAllTopicsAsync((await _storeContext.GetCurrentStoreAsync()).Id);
        return await topics
            .Where(t => t.IncludeInSitemap)
            .SelectAwait(async topic =>
            {
                var sitemapUrls = new List<SitemapUrl>();
                foreach (var language in _languages)
                {
                    string url = urlHelper.RouteUrl("Topic", new { SeName = await _urlRecordService.GetSeNameAsync(topic, language.Id) });
                    url = await GetMultyLanguageUrlAsync(language, url);
                    if (!string.IsNullOrWhiteSpace(url) &&
                        !sitemapUrls.Any(u => u.Href.Equals(url, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        sitemapUrls.Add(new SitemapUrl(url, language.LanguageCulture));
                    }
                }
                if (sitemapUrls.Count <= 1)
                {
                    return null;
                }
                return new MultiLanguageUrl(sitemapUrls);
            })
            .Where(u => u != null)
            .ToListAsync();
    }

    /// <summary>
    /// Get custom URLs for the sitemap
    /// </summary>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task<IEnumerable<MultiLanguageUrl>> GetCustomUrlsAsync()
    {
        // Each configured custom URL becomes one group through GetMultiLanguageUrlsAsync, so no
        // entry is dropped here even if it yields a single address.
        return await _sitemapXmlSettings.SitemapCustomUrls
            .SelectAwait(async customUrl => await GetMultiLanguageUrlsAsync(customUrl))
            .ToListAsync();
    }

    /// <summary>
    /// Write sitemap index
    /// </summary>
    /// <param name="stream">Stream</param>
    /// <param name="sitemapNumber">Number of sitemaps</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task WriteSitemapIndexAsync(Stream stream, int sitemapNumber)
    {
        var urlHelper = GetUrlHelper();

        // The writer is disposed when the method ends, which flushes the XML into the stream.
        await using var writer = new XmlTextWriter(stream, Encoding.UTF8)
        {
            Formatting = Formatting.Indented
        };

        writer.WriteStartDocument();
        writer.WriteStartElement("sitemapindex");
        // Namespace declarations are written as plain attributes so that the document matches the
        // urlset files, which need the xhtml prefix.
        writer.WriteAttributeString("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
        writer.WriteAttributeString("xmlns:xhtml", "http://www.w3.org/1999/xhtml");

        // Entries are numbered from 1 to sitemapNumber, matching the 1-based id that GenerateAsync
        // accepts for a single chunk.
        for (var i = 1; i <= sitemapNumber; i++)
        {
            // The route is generated with an explicit protocol, so each loc holds an absolute URL
            // with the id filled in.
            var url = await XmlHelper.XmlEncodeAsync(urlHelper.RouteUrl("sitemapmultilanguages-indexed.xml", new { Id = i }, await GetHttpProtocolAsync()));

            writer.WriteStartElement("sitemap");
            writer.WriteElementString("loc", url);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    /// <summary>
    /// Write sitemap
    /// </summary>
    /// <param name="stream">Stream</param>
    /// <param name="sitemapUrls">The list of sitemap URLs</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    protected virtual async Task WriteSitemapAsync(Stream stream, IList<MultiLanguageUrl> sitemapUrls)
    {
        await using var writer = new XmlTextWriter(stream, Encoding.UTF8)
        {
            Formatting = Formatting.Indented
        };

        writer.WriteStartDocument();
        writer.WriteStartElement("urlset");
        writer.WriteAttributeString("xmlns", "http://www.sitemaps.org/schemas/sitemap/0.9");
        writer.WriteAttributeString("xmlns:xhtml", "http://www.w3.org/1999/xhtml");
        // For a group of three languages, this writes three url elements, and each one repeats the
        // same three xhtml:link alternates, its own address included, which gives nine link
        // elements.
        foreach (var parentUrl in sitemapUrls)
        {
            foreach (var item in parentUrl.SitemapUrls)
            {
                writer.WriteStartElement("url");

                var url = await XmlHelper.XmlEncodeAsync(item.Href);

                writer.WriteElementString("loc", url);

                foreach (var languageUrl in parentUrl.SitemapUrls)
                {
                    writer.WriteStartElement("xhtml:link");
                    var href = await XmlHelper.XmlEncodeAsync(languageUrl.Href);
                    writer.WriteAttributeString("rel", "alternate");
                    // The hreflang value comes from the culture code through the GetLanguage
                    // extension, not from the culture code as stored.
                    writer.WriteAttributeString("hreflang", languageUrl.Hreflang.GetLanguage());
                    writer.WriteAttributeString("href", href);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        writer.WriteEndElement();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Generate a sitemap
    /// </summary>
    /// <param name="id">Sitemap identifier; pass null to load the first sitemap or sitemap index file</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task<string> GenerateAsync(int? id)
    {
        // The same stream-based overload fills an in-memory buffer, which is then decoded as
        // UTF-8. Nothing is written for an invalid id or an empty URL list, and that gives an
        // empty string.
        await using var stream = new MemoryStream();

        await GenerateAsync(stream, id);

        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// Generate a sitemap
    /// </summary>
    /// <param name="stream">Stream</param>
    /// <param name="id">Sitemap identifier; pass null to load the first sitemap or sitemap index file</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task GenerateAsync(Stream stream, int? id)
    {
        // Both the languages and the base address are taken from the current store, and they must
        // be set before GenerateUrlsAsync runs, because every helper reads them.
        _languages = await _languageService.GetAllLanguagesAsync(storeId: (await _storeContext.GetCurrentStoreAsync()).Id);
        // The last character is cut off next, on the assumption from the inline comment that it is
        // the trailing slash; the helpers then append paths that start with "/".
        _storeLocation = _webHelper.GetStoreLocation((await _storeContext.GetCurrentStoreAsync()).SslEnabled);
        //set _storeLocation = without ending /
        _storeLocation = _storeLocation[..^1];
        int countlang = _languages.Count();
        // A store with no languages produces no output and also avoids dividing by zero below.
        if (countlang == 0)
        {
            return;
        }
        var sitemapUrls = await GenerateUrlsAsync();

        //divide URLs by groups
        var maxUrlsNumber = (MAX_URLS_IN_SITEMAP / countlang) - 1;

        // Groups are numbered and cut into chunks of maxUrlsNumber by integer division of their
        // index. Example: with 3 languages, maxUrlsNumber is 50000/3 − 1 = 16665. 40,000 groups
        // then map to chunk keys 0, 1 and 2, which gives three sitemaps of at most 16665 × 3 url
        // elements each.
        var sitemaps = sitemapUrls
            .Select((url, index) => new { Index = index, Value = url })
            .GroupBy(group => group.Index / maxUrlsNumber)
            .Select(group => group.Select(url => url.Value).ToList()).ToList();

        if (_showDebugInfo)
        {
            await LogMessageAsync($"GenerateAsync. id = {id}, sitemapUrls = {sitemapUrls.Count()}, sitemaps = {sitemaps.Count()}, countlang = {countlang}, maxUrlsNumber = {maxUrlsNumber}");
        }

        if (!sitemaps.Any())
        {
            return;
        }

        // A given id selects a single chunk, 1-based. An id of 0, or one above the chunk count,
        // writes nothing.
        if (id != null)
        {
            if (id == 0 || id > sitemaps.Count)
            {
                return;
            }

            await WriteSitemapAsync(stream, sitemaps.ElementAt(id.Value - 1));
            return;
        }

        // Without an id, a list that reaches the chunk size gets an index pointing at every chunk,
        // even when it fills exactly one chunk; a smaller list is written directly as the first
        // and only sitemap.
        if (sitemapUrls.Count >= maxUrlsNumber)
        {
            await WriteSitemapIndexAsync(stream, sitemaps.Count);
            return;
        }

        await WriteSitemapAsync(stream, sitemaps.First());
    }

    #endregion
}
