// Stand-in for the shop platform's web framework (Nop.Web, Nop.Web.Framework): the members the plug-in uses.
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel;
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name read from the locale resources.</summary>
    public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute
    {
        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResource(resourceKey);
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Sign-in is not rebuilt: the admin area is open, and the visitor's rights come from the store data.</summary>
    public class AuthorizeAdminAttribute : Attribute
    {
    }

    /// <summary>The stand-in has no closed store; the plug-in ignores the check anyway.</summary>
    public class CheckAccessClosedStoreAttribute(bool ignore = false) : Attribute
    {
        public bool Ignore { get; } = ignore;
    }

    /// <summary>The stand-in serves pages with and without a language code; the plug-in ignores the check anyway.</summary>
    public class CheckLanguageSeoCodeAttribute(bool ignore = false) : Attribute
    {
        public bool Ignore { get; } = ignore;
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePluginController : Controller
    {
        protected virtual IActionResult AccessDeniedView() => new ContentResult { StatusCode = 403, Content = "Access denied" };
    }
}

namespace Nop.Web.Controllers
{
    public abstract class BasePublicController : Controller
    {
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public const string HeadHtmlTag = "head_html_tag";
    }

    public static class AdminWidgetZones
    {
        public const string HomepageBottom = "admin_dashboard_bottom";
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; }
        public string Url { get; set; }
        public IList<SiteMapNode> ChildNodes { get; set; } = [];
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        Warning
    }

    public class SystemWarningModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = [];
    }
}
