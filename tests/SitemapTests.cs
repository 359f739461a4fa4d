/*
 * Reads the multi-language sitemap as XML and checks which URLs it lists and which alternates each
 * URL carries. It covers how a catalogue over the per-file limit splits into an index and numbered
 * pages, the listing when language codes are off, and the redirect when the sitemap is disabled.
 */
using System.Net;
using Nop.Core.Domain.Localization;
using MelveVo.Plugin.Misc.MultiLanguageSitemap;

namespace MultiLanguageSitemap.Tests;

public class SitemapTests
{
    /// <summary>
    /// Pairs each url element's loc with its xhtml:link alternates as "hreflang href", keeping
    /// document order.
    /// </summary>
    private static List<(string Loc, string[] Links)> Urls(System.Xml.Linq.XDocument xml) =>
        xml.Root.Elements(Site.Sitemap + "url").Select(u => (u.Element(Site.Sitemap + "loc").Value,
            u.Elements(Site.Xhtml + "link").Select(l => $"{l.Attribute("hreflang").Value} {l.Attribute("href").Value}").ToArray())).ToList();

    [Fact]
    public async Task Sitemap_lists_every_language_url_of_each_page_with_the_alternates()
    {
        using var site = new Site();
        var urls = Urls(await site.Xml("/sitemapmultilanguages.xml"));

        // Each of the 13 pages appears once per language, the English URL directly before the
        // German one, for 26 entries.
        var expected = new[] { "sitemap", "sitemap/products", "sitemap/categories", "sitemap/blog" }
            .SelectMany(p => new[] { $"en/{p}", $"de/{p}" })
            .Concat(["en/computers", "de/computer", "en/notebooks", "de/laptops-de", "en/books", "de/buecher", "en/apple", "de/apfel",
                "en/cookbook", "de/kochbuch", "en/laptop-pro", "de/laptop-pro-de", "en/gift", "de/geschenk", "en/about-us", "de/ueber-uns",
                "en/contactus", "de/contactus"]);
        Assert.Equal(expected.Select(p => "http://localhost/" + p), urls.Select(u => u.Loc));
        var category = urls.Single(u => u.Loc.EndsWith("/de/computer"));
        Assert.Equal(["en http://localhost/en/computers", "de http://localhost/de/computer"], category.Links);
        // Sitemap alternates name only the two languages, with no x-default entry, unlike the page
        // link tags.
        Assert.All(urls, u => Assert.Equal(2, u.Links.Length));
    }

    [Fact]
    public async Task Catalogue_past_the_limit_makes_an_index_whose_pages_hold_their_own_part()
    {
        using var site = new Site();
        //13 pages of the sample and 25,000 products: with two languages one file takes 24,999
        for (var id = 100; id < 25100; id++)
        {
            site.Data.Products.Add(new() { Id = id });
            site.Data.UrlRecords.Add(new() { EntityName = "Product", EntityId = id, Slug = $"product-{id}" });
        }
        var client = site.Client();

        var index = await site.Xml("/sitemapmultilanguages.xml");
        Assert.Equal("sitemapindex", index.Root.Name.LocalName);
        var pages = index.Root.Elements(Site.Sitemap + "sitemap").Select(s => s.Element(Site.Sitemap + "loc").Value).ToList();
        // Pages are numbered from 1; as the -0 and -3 requests show, a number outside the pages
        // gives an empty body.
        Assert.Equal(["http://localhost/sitemapmultilanguages-1.xml", "http://localhost/sitemapmultilanguages-2.xml"], pages);

        var first = Urls(await site.Xml(pages[0]));
        var second = Urls(await site.Xml(pages[1]));
        // Of 13 + 25,000 = 25,013 pages, the first file takes 24,999 and the second the remaining
        // 14, each in two languages, with no URL repeated across files.
        Assert.Equal(2 * 24999, first.Count);
        Assert.Equal(2 * 14, second.Count);
        Assert.Empty(first.Select(u => u.Loc).Intersect(second.Select(u => u.Loc)));
        Assert.Equal("", await client.GetStringAsync("/sitemapmultilanguages-0.xml"));
        Assert.Equal("", await client.GetStringAsync("/sitemapmultilanguages-3.xml"));
    }

    [Fact]
    public async Task Without_language_urls_only_pages_whose_slugs_differ_are_listed_unprefixed()
    {
        using var site = new Site();
        // Removing the localization settings turns language URLs off; removing the German
        // manufacturer slug leaves that page with one slug for both languages.
        site.Data.Settings.RemoveAll(s => s.Name.StartsWith("LocalizationSettings"));
        site.Data.UrlRecords.RemoveAll(r => r.EntityName == "Manufacturer" && r.LanguageId == 2);

        var locs = Urls(await site.Xml("/sitemapmultilanguages.xml")).Select(u => u.Loc.Replace("http://localhost/", ""));

        // Only entries whose slugs differ between the languages are listed, so every entry that
        // shares one URL drops out.
        Assert.Equal(["computers", "computer", "notebooks", "laptops-de", "books", "buecher", "cookbook", "kochbuch",
            "laptop-pro", "laptop-pro-de", "gift", "geschenk", "about-us", "ueber-uns"], locs);
    }

    [Fact]
    public async Task Disabled_sitemap_redirects_to_the_home_page()
    {
        using var site = new Site();
        await site.Change<MultiLanguageSitemapSettings>(s => s.Enabled = false);

        var response = await site.Client(followRedirects: false).GetAsync("/sitemapmultilanguages.xml");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/", response.Headers.Location.OriginalString);
    }
}
