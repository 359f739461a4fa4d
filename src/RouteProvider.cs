/*
 * Maps two URL patterns to the SitemapXml action of the MultiLanguageSitemap controller: one plain
 * sitemap file name and one numbered variant.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace MelveVo.Plugin.Misc.MultiLanguageSitemap
{
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            endpointRouteBuilder.MapControllerRoute("sitemapmultilanguages.xml",
                 "sitemapmultilanguages.xml",
                 new { controller = "MultiLanguageSitemap", action = "SitemapXml" });

            // The {Id:min(0)} constraint matches only integers of zero or more. For example,
            // sitemapmultilanguages-2.xml passes Id=2 to the same action, while a negative number
            // or non-numeric text does not match this route.
            endpointRouteBuilder.MapControllerRoute("sitemapmultilanguages-indexed.xml",
                 "sitemapmultilanguages-{Id:min(0)}.xml",
                 new { controller = "MultiLanguageSitemap", action = "SitemapXml" });
        }

        /// <summary>
        /// Gets a priority of route provider
        /// </summary>
        public int Priority => 100;
    }
}
