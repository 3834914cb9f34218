using System.Globalization;
using BirdGameData.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelteVik.Generated;

namespace BirdGameData.Core;

/// <summary>
/// Points at one translatable text, by numeric id (a LocalizationTableIds value) or by slug. In
/// config JSON it is written as the id, e.g. 1257569411, or as the slug, e.g. "develop.total_value".
/// </summary>
[JsonConverter(typeof(LocalizedStringReferenceConverter))]
public class LocalizedStringReference
{
    private readonly string? _slug;

    public LocalizedStringReference(uint id)
    {
        Id = id;
    }

    public LocalizedStringReference(string slug)
    {
        _slug = slug;
    }

    /// <summary>
    /// 0 for a reference made from a slug.
    /// </summary>
    public uint Id { get; }

    public string? Slug => _slug ?? SerializationConstants.GetIdTable().GetSlug(Id);

    /// <summary>
    /// The text in the locale, with {0}, {1}... filled from the arguments. Arguments that are
    /// themselves texts are translated into the same locale. A text that is missing from the tables
    /// shows its slug, followed by the arguments in brackets.
    /// </summary>
    public TranslatedString Translated(LocaleEnum locale, params object[] templateArguments)
    {
        var found = SerializationConstants.GetLocTable().Lookup(Slug, locale);
        var arguments = templateArguments
            .Select(a => a switch
            {
                LocalizedStringReference reference => reference.Translated(locale).Content,
                TranslatedString translated => translated.Content,
                _ => a
            })
            .ToArray();

        if (arguments.Length == 0)
        {
            return found;
        }

        if (found.Result != TranslationResult.Success)
        {
            return found with { Content = $"{found.Content} ({string.Join(", ", arguments)})" };
        }

        try
        {
            return found with { Content = string.Format(CultureInfo.InvariantCulture, found.Content, arguments) };
        }
        catch (FormatException)
        {
            return found;
        }
    }

    public TranslatedString TranslatedWithFallbackLocale(params object[] templateArguments)
    {
        return Translated(SerializationConstants.GetLocTable().FallbackLocale, templateArguments);
    }

    public override string ToString() => Slug ?? Id.ToString();
}

/// <summary>
/// Reads a reference from a number (id), a string (slug) or an object with "id" or "slug".
/// </summary>
public class LocalizedStringReferenceConverter : JsonConverter<LocalizedStringReference>
{
    public override void WriteJson(JsonWriter writer, LocalizedStringReference? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
        }
        else if (value.Id != 0)
        {
            writer.WriteValue(value.Id);
        }
        else
        {
            writer.WriteValue(value.Slug);
        }
    }

    public override LocalizedStringReference? ReadJson(JsonReader reader, Type objectType,
        LocalizedStringReference? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        return token.Type switch
        {
            JTokenType.Null => null,
            JTokenType.Integer => new LocalizedStringReference(token.Value<uint>()),
            JTokenType.String => new LocalizedStringReference(token.Value<string>()!),
            JTokenType.Object when token["id"] is { } id => new LocalizedStringReference(id.Value<uint>()),
            JTokenType.Object when token["slug"] is { } slug => new LocalizedStringReference(slug.Value<string>()!),
            _ => throw new JsonSerializationException($"Cannot read a text reference from {token}")
        };
    }
}
