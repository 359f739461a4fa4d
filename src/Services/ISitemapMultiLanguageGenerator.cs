namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Services;

/// <summary>
/// Represents a multi-language sitemap generator
/// </summary>
public interface ISitemapMultiLanguageGenerator
{
    /// <summary>
    /// Generate a sitemap
    /// </summary>
    /// <param name="id">Sitemap identifier; pass null to load the first sitemap or sitemap index file</param>
    /// <returns>A task that represents the asynchronous operation; its result is the sitemap XML</returns>
    Task<string> GenerateAsync(int? id);
}
