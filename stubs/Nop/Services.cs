// Stand-in for the shop platform's services (Nop.Services): the members the plug-in calls, working in memory on the store data the host loads.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Seo;
using Nop.Core.Domain.Topics;
using Nop.Core.Infrastructure;
using Nop.Data;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T LoadSetting<T>(int storeId = 0) where T : ISettings, new();
        object LoadSetting(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings) where T : ISettings;
        Task DeleteSettingAsync<T>() where T : ISettings;
        bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings;
        void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings;
        void SaveSettingOverridablePerStore<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings;
        void ClearCache();
    }

    /// <summary>Settings are named "class.property"; a store's own value overrides that of store 0.</summary>
    public class SettingService(StoreData data) : ISettingService
    {
        public T LoadSetting<T>(int storeId = 0) where T : ISettings, new() => (T)LoadSetting(typeof(T), storeId);

        public object LoadSetting(Type type, int storeId = 0)
        {
            var settings = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var setting = Find(Key(type, property.Name), storeId) ?? (storeId > 0 ? Find(Key(type, property.Name), 0) : null);
                if (setting != null)
                    property.SetValue(settings, property.PropertyType == typeof(List<string>)
                        ? setting.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
                        : TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.Value));
            }
            return settings;
        }

        /// <summary>
        /// Always saves under store 0, whereas nopCommerce's version takes a store id.
        /// </summary>
        public Task SaveSettingAsync<T>(T settings) where T : ISettings
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                Set(Key(typeof(T), property.Name), 0, property.GetValue(settings));
            return Task.CompletedTask;
        }

        public Task DeleteSettingAsync<T>() where T : ISettings
        {
            lock (data.Settings)
                data.Settings.RemoveAll(s => s.Name.StartsWith(typeof(T).Name + ".", StringComparison.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }

        public bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings =>
            Find(Key(keySelector), storeId) != null;

        public void SaveSetting<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings =>
            Set(Key(keySelector), storeId, keySelector.Compile()(settings));

        public void SaveSettingOverridablePerStore<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings
        {
            if (overrideForStore || storeId == 0)
                SaveSetting(settings, keySelector, storeId);
            else
                lock (data.Settings)
                    data.Settings.RemoveAll(s => s.StoreId == storeId && s.Name.Equals(Key(keySelector), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The stand-in keeps no settings cache: every load reads the store data.</summary>
        public void ClearCache()
        {
        }

        private static string Key(Type type, string property) => $"{type.Name}.{property}".ToLowerInvariant();

        private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector) => Key(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

        private Setting Find(string key, int storeId)
        {
            lock (data.Settings)
                return data.Settings.FirstOrDefault(s => s.StoreId == storeId && s.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        private void Set(string key, int storeId, object value)
        {
            var text = value is IEnumerable<string> list ? string.Join(",", list) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            lock (data.Settings)
            {
                var setting = Find(key, storeId);
                if (setting == null)
                    data.Settings.Add(new Setting { Name = key, StoreId = storeId, Value = text });
                else
                    setting.Value = text;
            }
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService
    {
        Task<IList<Language>> GetAllLanguagesAsync(int storeId = 0);
    }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        string GetResource(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources);
        Task DeleteLocaleResourcesAsync(IList<string> resourceNames);
    }

    /// <summary>Every language serves every store: the stand-in has no store mappings.</summary>
    public class LanguageService(StoreData data) : ILanguageService
    {
        public Task<IList<Language>> GetAllLanguagesAsync(int storeId = 0) => Task.FromResult<IList<Language>>(data.Languages);
    }

    /// <summary>Resources of the working language; a missing one reads as its name.</summary>
    public class LocalizationService(StoreData data, IWorkContext workContext) : ILocalizationService
    {
        public Task<string> GetResourceAsync(string resourceKey) => Task.FromResult(GetResource(resourceKey));

        public string GetResource(string resourceKey)
        {
            var languageId = workContext.GetWorkingLanguageAsync().Result?.Id;
            lock (data.Resources)
                return data.Resources.FirstOrDefault(r => r.LanguageId == languageId && r.Name.Equals(resourceKey, StringComparison.OrdinalIgnoreCase))?.Value ?? resourceKey;
        }

        /// <summary>Adds or updates the resources in every language.</summary>
        public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources)
        {
            await DeleteLocaleResourcesAsync(resources.Keys.ToList());
            lock (data.Resources)
                data.Resources.AddRange(data.Languages.SelectMany(l => resources.Select(r => new LocaleStringResource { Name = r.Key, Value = r.Value, LanguageId = l.Id })));
        }

        public Task DeleteLocaleResourcesAsync(IList<string> resourceNames)
        {
            lock (data.Resources)
                data.Resources.RemoveAll(r => resourceNames.Contains(r.Name, StringComparer.OrdinalIgnoreCase));
            return Task.CompletedTask;
        }
    }

    /// <summary>Language SEO codes as the first segment of a URL's path; unless isRawPath, the URL starts with the path base.</summary>
    public static class LocalizedUrlExtensions
    {
        public static async Task<(bool IsLocalized, Language Language)> IsLocalizedUrlAsync(this string url, PathString pathBase, bool isRawPath)
        {
            var code = Local(url, pathBase, isRawPath).TrimStart('/').Split('/', '?')[0];
            var languages = await EngineContext.Current.Resolve<ILanguageService>().GetAllLanguagesAsync();
            var language = languages.FirstOrDefault(l => l.UniqueSeoCode.Equals(code, StringComparison.OrdinalIgnoreCase));
            return (language != null, language);
        }

        public static string RemoveLanguageSeoCodeFromUrl(this string url, PathString pathBase, bool isRawPath)
        {
            var path = Local(url, pathBase, isRawPath);
            var next = path.IndexOf('/', 1);
            return Base(pathBase, isRawPath) + (next < 0 ? "/" : path[next..]);
        }

        public static string AddLanguageSeoCodeToUrl(this string url, PathString pathBase, bool isRawPath, Language language) =>
            $"{Base(pathBase, isRawPath)}/{language.UniqueSeoCode}{Local(url, pathBase, isRawPath)}";

        private static string Base(PathString pathBase, bool isRawPath) => isRawPath ? "" : pathBase.Value ?? "";

        private static string Local(string url, PathString pathBase, bool isRawPath)
        {
            var basePath = Base(pathBase, isRawPath);
            return basePath.Length > 0 && url.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? url[basePath.Length..] : url;
        }
    }
}

namespace Nop.Services.Seo
{
    public interface IUrlRecordService
    {
        Task<UrlRecord> GetBySlugAsync(string slug);
        Task<string> GetSeNameAsync(int entityId, string entityName, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true);
        Task<string> GetSeNameAsync<T>(T entity, int? languageId = null) where T : BaseEntity;
    }

    /// <summary>Slugs of language 0 are the standard ones; a language's own slug wins where there is one.</summary>
    public class UrlRecordService : IUrlRecordService
    {
        private readonly StoreData _data;
        private readonly Lazy<Dictionary<string, UrlRecord>> _bySlug;
        private readonly Lazy<Dictionary<(string, int, int), string>> _byEntity;

        public UrlRecordService(StoreData data)
        {
            _data = data;
            // Only active records are indexed, so an inactive slug gives null here, while
            // nopCommerce can still return an inactive record for that slug.
            _bySlug = new(() => data.UrlRecords.Where(r => r.IsActive).DistinctBy(r => r.Slug.ToLowerInvariant())
                .ToDictionary(r => r.Slug, StringComparer.OrdinalIgnoreCase));
            _byEntity = new(() => data.UrlRecords.Where(r => r.IsActive).DistinctBy(r => (r.EntityName.ToLowerInvariant(), r.EntityId, r.LanguageId))
                .ToDictionary(r => (r.EntityName.ToLowerInvariant(), r.EntityId, r.LanguageId), r => r.Slug));
        }

        public Task<UrlRecord> GetBySlugAsync(string slug) => Task.FromResult(_bySlug.Value.GetValueOrDefault(slug));

        public Task<string> GetSeNameAsync(int entityId, string entityName, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true)
        {
            var name = entityName.ToLowerInvariant();
            string slug = null;
            // Counts every language, where nopCommerce counts only published ones, so any store
            // data with two or more languages leads to a lookup of the localized slug.
            if (languageId > 0 && !(ensureTwoPublishedLanguages && _data.Languages.Count < 2))
                slug = _byEntity.Value.GetValueOrDefault((name, entityId, languageId.Value));
            if (string.IsNullOrEmpty(slug) && returnDefaultValue)
                slug = _byEntity.Value.GetValueOrDefault((name, entityId, 0));
            return Task.FromResult(slug ?? "");
        }

        public Task<string> GetSeNameAsync<T>(T entity, int? languageId = null) where T : BaseEntity =>
            GetSeNameAsync(entity.Id, typeof(T).Name, languageId);
    }
}

namespace Nop.Services.Catalog
{
    public interface ICategoryService
    {
        Task<IList<Category>> GetAllCategoriesByParentCategoryIdAsync(int parentCategoryId);
    }

    public interface IManufacturerService
    {
        Task<IList<Manufacturer>> GetAllManufacturersAsync(int storeId = 0);
    }

    public interface IProductService
    {
        Task<IList<Product>> SearchProductsAsync(int storeId = 0, bool visibleIndividuallyOnly = false, ProductSortingEnum orderBy = ProductSortingEnum.CreatedOn);
    }

    public interface IProductTagService
    {
        Task<IList<ProductTag>> GetAllProductTagsAsync();
    }

    /// <summary>One catalogue for every store: the stand-in has no store mappings.</summary>
    public class CatalogService(StoreData data) : ICategoryService, IManufacturerService, IProductService, IProductTagService
    {
        public Task<IList<Category>> GetAllCategoriesByParentCategoryIdAsync(int parentCategoryId) =>
            Task.FromResult<IList<Category>>(data.Categories.Where(c => c.ParentCategoryId == parentCategoryId).ToList());

        public Task<IList<Manufacturer>> GetAllManufacturersAsync(int storeId = 0) => Task.FromResult<IList<Manufacturer>>(data.Manufacturers);

        public Task<IList<Product>> SearchProductsAsync(int storeId = 0, bool visibleIndividuallyOnly = false, ProductSortingEnum orderBy = ProductSortingEnum.CreatedOn) =>
            Task.FromResult<IList<Product>>(data.Products.Where(p => !visibleIndividuallyOnly || p.VisibleIndividually).OrderByDescending(p => p.CreatedOnUtc).ToList());

        public Task<IList<ProductTag>> GetAllProductTagsAsync() => Task.FromResult<IList<ProductTag>>(data.ProductTags);
    }
}

namespace Nop.Services.Topics
{
    public interface ITopicService
    {
        Task<IList<Topic>> GetAllTopicsAsync(int storeId);
    }

    public class TopicService(StoreData data) : ITopicService
    {
        /// <summary>
        /// storeId is ignored and every topic is returned, whereas nopCommerce filters topics by
        /// store and by publication.
        /// </summary>
        public Task<IList<Topic>> GetAllTopicsAsync(int storeId) => Task.FromResult<IList<Topic>>(data.Topics);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Task<int[]> GetCustomerRoleIdsAsync(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// Reads role ids kept on the customer object itself, where nopCommerce reads the
        /// customer's role mappings from the database.
        /// </summary>
        public Task<int[]> GetCustomerRoleIdsAsync(Customer customer) => Task.FromResult(customer.RoleIds.ToArray());
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string ManageSettings = "ManageSettings";
    }

    public interface IPermissionService
    {
        bool Authorize(string permission);
        Task<bool> AuthorizeAsync(string permission);
    }

    /// <summary>The visitor holds the rights that the store data gives it.</summary>
    public class PermissionService(IWorkContext workContext) : IPermissionService
    {
        public bool Authorize(string permission) => workContext.GetCurrentCustomerAsync().Result.Permissions.Contains(permission);

        public Task<bool> AuthorizeAsync(string permission) => Task.FromResult(Authorize(permission));
    }
}

namespace Nop.Services.Messages
{
    public interface INotificationService
    {
        void SuccessNotification(string message, bool encode = true);
        void ErrorNotification(string message, bool encode = true);
    }

    public record Notification(string Type, string Message, bool Encode);

    /// <summary>Notifications of the current request, shown by the host's _ConfigurePlugin layout.</summary>
    public class NotificationService(IHttpContextAccessor http) : INotificationService
    {
        /// <summary>
        /// Notifications are kept in HttpContext.Items, so they last only for the current request,
        /// whereas nopCommerce keeps them in TempData so that they survive a redirect.
        /// </summary>
        public static List<Notification> Get(HttpContext context) => (List<Notification>)(context.Items["notifications"] ??= new List<Notification>());

        public void SuccessNotification(string message, bool encode = true) => Get(http.HttpContext).Add(new("success", message, encode));

        public void ErrorNotification(string message, bool encode = true) => Get(http.HttpContext).Add(new("error", message, encode));
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
    }

    public class StoreService : IStoreService
    {
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }
}

namespace Nop.Services.Plugins
{
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string FileName { get; set; }
        public bool Installed { get; set; }
    }

    public abstract class BasePlugin
    {
        public PluginDescriptor PluginDescriptor { get; set; }

        public virtual string GetConfigurationPageUrl() => null;

        public virtual Task InstallAsync() => Task.CompletedTask;

        public virtual Task UninstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        string GetWidgetViewComponentName(string widgetZone);
        bool HideInWidgetList { get; }
    }
}

namespace Nop.Services.Common
{
    public interface IMiscPlugin
    {
    }
}
