using System.Net;
using Nop.Core.Domain.Localization;
using MelveVo.Plugin.Misc.MultiLanguageSitemap;

namespace MultiLanguageSitemap.Tests;

public class SitemapTests
{
    private static List<(string Loc, string[] Links)> Urls(System.Xml.Linq.XDocument xml) =>
        xml.Root.Elements(Site.Sitemap + "url").Select(u => (u.Element(Site.Sitemap + "loc").Value,
            u.Elements(Site.Xhtml + "link").Select(l => $"{l.Attribute("hreflang").Value} {l.Attribute("href").Value}").ToArray())).ToList();

    [Fact]
    public async Task Sitemap_lists_every_language_url_of_each_page_with_the_alternates()
    {
        using var site = new Site();
        var urls = Urls(await site.Xml("/sitemapmultilanguages.xml"));

        var expected = new[] { "sitemap", "sitemap/products", "sitemap/categories", "sitemap/blog" }
            .SelectMany(p => new[] { $"en/{p}", $"de/{p}" })
            .Concat(["en/computers", "de/computer", "en/notebooks", "de/laptops-de", "en/books", "de/buecher", "en/apple", "de/apfel",
                "en/cookbook", "de/kochbuch", "en/laptop-pro", "de/laptop-pro-de", "en/gift", "de/geschenk", "en/about-us", "de/ueber-uns",
                "en/contactus", "de/contactus"]);
        Assert.Equal(expected.Select(p => "http://localhost/" + p), urls.Select(u => u.Loc));
        var category = urls.Single(u => u.Loc.EndsWith("/de/computer"));
        Assert.Equal(["en http://localhost/en/computers", "de http://localhost/de/computer"], category.Links);
        Assert.All(urls, u => Assert.Equal(2, u.Links.Length));
    }
}
