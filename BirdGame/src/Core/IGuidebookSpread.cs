using BirdGame.DesktopUI;

namespace BirdGame.Core;

/// <summary>
/// One two-page spread of the guidebook; the type of the spread decides which pages show it.
/// </summary>
public interface IGuidebookSpread
{
    GuidebookSection OwningSection { get; }
}
