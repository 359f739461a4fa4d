/*
 * Checks the alternate-language link tags the plug-in writes into public pages, by fetching each
 * page from a fresh in-memory site and reading the tags back with a regular expression; each test
 * builds its own site, so changed settings or store data stay within that test.
 */
using System.Text.RegularExpressions;
using MelveVo.Plugin.Misc.MultiLanguageSitemap;

namespace MultiLanguageSitemap.Tests;

public class HreflangTests
{
    /// <summary>
    /// Returns each tag as "hreflang href" in page order, or an empty array when there is none; the
    /// pattern expects this exact attribute order and spacing.
    /// </summary>
    public static async Task<string[]> Links(Site site, string url) =>
        Regex.Matches(await site.Client().GetStringAsync(url), @"<link rel=""alternate"" href=""([^""]+)"" hreflang=""([^""]+)"" />")
            .Select(m => $"{m.Groups[2].Value} {m.Groups[1].Value}").ToArray();

    [Fact]
    public async Task Slug_page_links_each_language_slug_and_the_default_as_x_default()
    {
        using var site = new Site();

        Assert.Equal(["x-default http://localhost/en/computers", "en http://localhost/en/computers", "de http://localhost/de/computer"],
            await Links(site, "/de/computer"));
    }

    [Fact]
    public async Task Home_page_and_pages_without_language_urls_or_a_second_language()
    {
        using var site = new Site();
        Assert.Equal(["x-default http://localhost/en/", "en http://localhost/en/", "de http://localhost/de/"], await Links(site, "/"));

        // With language codes in URLs switched off, the home page keeps only its x-default link,
        // while a product page still lists one unprefixed link per language slug.
        await site.Change<Nop.Core.Domain.Localization.LocalizationSettings>(s => s.SeoFriendlyUrlsForLanguagesEnabled = false);
        Assert.Equal(["x-default http://localhost/"], await Links(site, "/"));
        Assert.Equal(["x-default http://localhost/laptop-pro", "en http://localhost/laptop-pro", "de http://localhost/laptop-pro-de"],
            await Links(site, "/laptop-pro-de"));

        // With one language left, only the x-default link remains.
        site.Data.Languages.RemoveAt(1);
        Assert.Equal(["x-default http://localhost/laptop-pro"], await Links(site, "/laptop-pro"));
    }

    [Fact]
    public async Task Hreflang_disabled_renders_no_links()
    {
        using var site = new Site();
        await site.Change<MultiLanguageSitemapSettings>(s => s.EnabledHreflang = false);

        Assert.Empty(await Links(site, "/de/computer"));
    }
}
