// Stand-in for the shop platform's domain classes (Nop.Core.Domain): the members the plug-in and the host use.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Url { get; set; }
        public bool SslEnabled { get; set; }
        public int DefaultLanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string LanguageCulture { get; set; }
        public string UniqueSeoCode { get; set; }
    }

    public class LocalizationSettings : ISettings
    {
        public bool SeoFriendlyUrlsForLanguagesEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Seo
{
    public class UrlRecord : BaseEntity
    {
        public int EntityId { get; set; }
        public string EntityName { get; set; }
        public string Slug { get; set; }
        /// <summary>
        /// Starts true here, unlike nopCommerce, where a new record is inactive until this is set.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public int LanguageId { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Category : BaseEntity
    {
        public int ParentCategoryId { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
    }

    public class Product : BaseEntity
    {
        /// <summary>
        /// Starts true here, unlike nopCommerce, where this property starts false.
        /// </summary>
        public bool VisibleIndividually { get; set; } = true;
        public DateTime CreatedOnUtc { get; set; }
    }

    public class ProductTag : BaseEntity
    {
    }

    public enum ProductSortingEnum
    {
        CreatedOn = 15
    }
}

namespace Nop.Core.Domain.Topics
{
    public class Topic : BaseEntity
    {
        public bool IncludeInSitemap { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    /// <summary>The visitor; its rights come from the store data, as sign-in is not rebuilt.</summary>
    public class Customer : BaseEntity
    {
        public List<int> RoleIds { get; set; } = [];
        public List<string> Permissions { get; set; } = [];
    }
}

namespace Nop.Core.Domain.Common
{
    public class SitemapSettings : ISettings
    {
        public bool SitemapIncludeCategories { get; set; }
        public bool SitemapIncludeManufacturers { get; set; }
        public bool SitemapIncludeProducts { get; set; }
        public bool SitemapIncludeProductTags { get; set; }
    }

    public class SitemapXmlSettings : ISettings
    {
        public List<string> SitemapCustomUrls { get; set; } = [];
    }
}

namespace Nop.Core.Domain.Blogs
{
    public class BlogSettings : ISettings
    {
        public bool Enabled { get; set; }
    }
}

namespace Nop.Core.Domain.News
{
    public class NewsSettings : ISettings
    {
        public bool Enabled { get; set; }
    }
}

namespace Nop.Core.Domain.Forums
{
    public class ForumSettings : ISettings
    {
        public bool ForumsEnabled { get; set; }
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = [];
    }
}
