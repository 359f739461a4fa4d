// Stand-in storefront of the shop platform: the home page, the sitemap pages and the slug pages, with and without a language code.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Localization;
using Nop.Services.Localization;
using Nop.Services.Seo;

namespace Host.Controllers;

public class StorefrontController(LocalizationSettings localizationSettings, IUrlRecordService urlRecordService) : Controller
{
    public async Task<IActionResult> Page()
    {
        var path = Request.Path.Value;
        if (localizationSettings.SeoFriendlyUrlsForLanguagesEnabled && (await path.IsLocalizedUrlAsync(Request.PathBase, false)).IsLocalized)
            path = path.RemoveLanguageSeoCodeFromUrl(Request.PathBase, false);
        var page = path.Trim('/');
        if (!Platform.StorefrontRoutes.Any(r => r.Template == page))
        {
            if (await urlRecordService.GetBySlugAsync(page) == null)
                return NotFound();
            RouteData.Values["SeName"] = page;
        }
        return View("~/Views/Page.cshtml", page);
    }
}
