// Stand-in for the shop platform's core (Nop.Core, Nop.Data): the members the plug-in calls, in memory over the store data the host loads.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    /// <summary>
    /// Imitates, in memory over the store data the host loads, the platform core members the
    /// plug-in calls: store and work context, web helper, cache, settings and the engine that
    /// resolves services.
    /// </summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        int ActiveStoreScopeConfiguration { get; }
    }

    public interface IWorkContext
    {
        Task<Language> GetWorkingLanguageAsync();
        Task<Customer> GetCurrentCustomerAsync();
    }

    public interface IWebHelper
    {
        string GetStoreLocation(bool? useSsl = null);
    }

    /// <summary>The store of the request's host name, else the first store; the admin's store scope comes from the host setting AdminStoreScope.</summary>
    public class StoreContext(Nop.Data.StoreData data, IHttpContextAccessor http, IConfiguration configuration) : IStoreContext
    {
        public Task<Store> GetCurrentStoreAsync()
        {
            var host = http.HttpContext?.Request.Host.Host;
            return Task.FromResult(data.Stores.FirstOrDefault(s => string.Equals(new Uri(s.Url).Host, host, StringComparison.OrdinalIgnoreCase)) ?? data.Stores[0]);
        }

        /// <summary>
        /// Unlike nopCommerce, which keeps the chosen scope per admin customer, every request here
        /// gets the one configured value; fewer than two stores gives 0 in both.
        /// </summary>
        public int ActiveStoreScopeConfiguration => data.Stores.Count < 2 ? 0 : configuration.GetValue<int>("AdminStoreScope");
    }

    /// <summary>The working language is the store's default one; the customer is the store data's visitor.</summary>
    public class WorkContext(Nop.Data.StoreData data, IStoreContext storeContext) : IWorkContext
    {
        /// <summary>
        /// Ignores the URL language code, the customer's saved language and the browser language,
        /// which nopCommerce checks before falling back to the store default.
        /// </summary>
        public async Task<Language> GetWorkingLanguageAsync()
        {
            var store = await storeContext.GetCurrentStoreAsync();
            return data.Languages.FirstOrDefault(l => l.Id == store.DefaultLanguageId) ?? data.Languages.FirstOrDefault();
        }

        public Task<Customer> GetCurrentCustomerAsync() => Task.FromResult(data.Visitor);
    }

    public class WebHelper(IHttpContextAccessor http, IStoreContext storeContext) : IWebHelper
    {
        public string GetStoreLocation(bool? useSsl = null)
        {
            var request = http.HttpContext?.Request;
            if (request == null)
                return storeContext.GetCurrentStoreAsync().Result.Url;
            var scheme = useSsl == null ? request.Scheme : useSsl.Value ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
            return $"{scheme}://{request.Host}{request.PathBase}/";
        }
    }

    /// <summary>
    /// XmlEncodeAsync here only strips invalid characters and returns the text unescaped, unlike
    /// nopCommerce, which also escapes markup characters such as &amp; and &lt;.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>Makes a text safe for an XML writer: drops the characters that XML does not allow (the writer escapes the rest).</summary>
        public static Task<string> XmlEncodeAsync(string text) =>
            Task.FromResult(text == null ? null : string.Concat(text.Where(XmlConvert.IsXmlChar)));
    }

    public static class AsyncEnumerableExtensions
    {
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> selector)
        {
            foreach (var item in source)
                yield return await selector(item);
        }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey(string key, params string[] prefixes)
    {
        public string Key { get; } = key;
        public string[] Prefixes { get; } = prefixes;
    }

    public interface IStaticCacheManager
    {
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
    }

    /// <summary>Keeps each value for the life of the host.</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new();

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            _items[key.Key] = result;
            return result;
        }

        /// <summary>Puts the parameters into the key's placeholders: an entity by its Id, a list of ids joined.</summary>
        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(string.Format(cacheKey.Key, cacheKeyParameters.Select(p => p switch
            {
                BaseEntity entity => entity.Id,
                IEnumerable<int> ids => string.Join(",", ids),
                _ => p
            }).ToArray()), cacheKey.Prefixes);
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);
        void Configure(IApplicationBuilder application);
        int Order { get; }
    }

    public class NopEngine(IServiceProvider root)
    {
        /// <summary>Resolves from the current request's services, else from the host's.</summary>
        public T Resolve<T>() where T : class =>
            (new HttpContextAccessor().HttpContext?.RequestServices ?? root).GetRequiredService<T>();
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        public static void Create(IServiceProvider services) => Current = new NopEngine(services);
    }
}

namespace Nop.Data
{
    /// <summary>The store data file that the host loads: all the platform's data, in memory.</summary>
    public class StoreData
    {
        public List<Store> Stores { get; set; } = [];
        public List<Language> Languages { get; set; } = [];
        public List<Nop.Core.Domain.Catalog.Category> Categories { get; set; } = [];
        public List<Nop.Core.Domain.Catalog.Manufacturer> Manufacturers { get; set; } = [];
        public List<Nop.Core.Domain.Catalog.Product> Products { get; set; } = [];
        public List<Nop.Core.Domain.Catalog.ProductTag> ProductTags { get; set; } = [];
        public List<Nop.Core.Domain.Topics.Topic> Topics { get; set; } = [];
        public List<Nop.Core.Domain.Seo.UrlRecord> UrlRecords { get; set; } = [];
        public List<Setting> Settings { get; set; } = [];
        public List<LocaleStringResource> Resources { get; set; } = [];
        public Customer Visitor { get; set; } = new();

        public static StoreData Load(string path) => JsonSerializer.Deserialize<StoreData>(File.ReadAllText(path));
    }

    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }

    public class LocaleStringResource
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int LanguageId { get; set; }
    }
}
