/*
 * Immutable value pairing a dropdown entry's text and numbers with a selection callback.
 */
using System;

namespace BirdGame.UI
{
    /// <summary>
    /// Record equality compares all five members, including the OnSelect delegate.
    /// </summary>
    public readonly record struct DropdownItem(string Name, string Description, int Id, int Index, Action OnSelect);
}
