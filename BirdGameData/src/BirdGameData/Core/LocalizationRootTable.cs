using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// Every translated text, by slug and locale, and the locales on offer.
/// </summary>
[SerializedTypeId("LocalizationRootTable")]
public class LocalizationRootTable : Config
{
    [JsonProperty("locales")] public LocaleEnum[] Locales { get; set; } = [];

    [JsonProperty("fallback_locale")] public LocaleEnum FallbackLocale { get; set; } = LocaleEnum.English;

    /// <summary>
    /// Slug, then locale, then text, e.g. "develop.total_value" → English → "Total".
    /// </summary>
    [JsonProperty("text")] public Dictionary<string, Dictionary<LocaleEnum, string>> Text { get; set; } = new();

    /// <summary>
    /// The configured locales; the fallback locale alone when none are configured.
    /// </summary>
    public IEnumerable<LocaleEnum> AvailableLocales(bool includeRandomLocale = true)
    {
        var locales = Locales.Length > 0 ? Locales : [FallbackLocale];
        return locales.Where(a => includeRandomLocale || a != LocaleEnum.RandomLocale);
    }

    public LocalizedStringReference GetReferenceFromId(uint id)
    {
        return new LocalizedStringReference(id);
    }

    /// <summary>
    /// The text of a slug in a locale, else in the fallback locale. When neither has it, the slug
    /// itself, with NoSlug for an unknown slug and NoTranslationForLocale for a known one.
    /// </summary>
    public TranslatedString Lookup(string? slug, LocaleEnum locale)
    {
        if (string.IsNullOrEmpty(slug))
        {
            return new TranslatedString(string.Empty, TranslationResult.NoSlug);
        }

        if (!Text.TryGetValue(slug, out var byLocale))
        {
            return new TranslatedString(slug, TranslationResult.NoSlug);
        }

        if (byLocale.TryGetValue(locale, out var text) || byLocale.TryGetValue(FallbackLocale, out text))
        {
            return new TranslatedString(text, TranslationResult.Success);
        }

        return new TranslatedString(slug, TranslationResult.NoTranslationForLocale);
    }
}
