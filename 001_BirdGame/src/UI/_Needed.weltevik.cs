// Requested by weltevik: ITooltipOwner's Tooltip is a SecretTooltip (a game class), so the interface
// cannot live in the framework assembly; every implementer and user is in BirdGame.UI.
using WelteVikGodot.Providers;

namespace BirdGame.UI;

/// <summary>A UI root that owns a shared tooltip; descendants find it with CachedAncestor&lt;ITooltipOwner&gt;.</summary>
public partial interface ITooltipOwner
{
    SecretTooltip Tooltip { get; }

    /// <summary>Shows richText in the tooltip next to the rectangle that position gives.</summary>
    void RequestTooltip(Rect2Provider position, string richText);
}
