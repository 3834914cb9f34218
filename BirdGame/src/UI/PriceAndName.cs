/*
 * Immutable value pairing an item's integer price with its translated name.
 */
using BirdGameData.Core;

namespace BirdGame.UI;

/// <summary>
/// Record equality compares Price and ItemName member by member.
/// </summary>
public readonly record struct PriceAndName(int Price, TranslatedString ItemName);
