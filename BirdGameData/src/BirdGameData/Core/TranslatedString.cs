/*
 * Pairs a translated string with a result flag, and can be used wherever a string is expected
 * through implicit conversion.
 */
namespace BirdGameData.Core;

/// <summary>
/// Wraps a string translation with some additional success context.
/// </summary>
/// <param name="Content"></param>
/// <param name="Result"></param>
public readonly record struct TranslatedString(string Content, TranslationResult Result = TranslationResult.Success)
{
    /// <summary>
    /// The conversion keeps only the content and drops the result flag.
    /// </summary>
    public static implicit operator string(TranslatedString translatedString)
    {
        return translatedString.Content;
    }

    public static TranslatedString operator +(TranslatedString a, TranslatedString b)
    {
        // Joins the contents and sets Success whatever either side's result was, so Unknown +
        // Newline gives "???" and a newline, flagged Success.
        return new TranslatedString(a.Content + b.Content, TranslationResult.Success);
    }

    public static TranslatedString Unknown { get; } = new TranslatedString("???", TranslationResult.Unknown);
    public static TranslatedString Newline { get; } = new TranslatedString("\n", TranslationResult.Success);
    public static TranslatedString Empty { get; } = new TranslatedString("", TranslationResult.Success);
    
    public override string ToString()
    {
        return Content;
    }
}
