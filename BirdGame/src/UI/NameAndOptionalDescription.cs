namespace BirdGame.UI;

/// <summary>
/// A translated display name, with a description when there is one (e.g. one option of a settings
/// dropdown).
/// </summary>
public record NameAndOptionalDescription(string Name, string? Description);
