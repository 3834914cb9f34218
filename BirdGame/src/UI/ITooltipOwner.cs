using WelteVikGodot.Providers;

namespace BirdGame.UI;

/// <summary>
/// A UI root that owns a shared tooltip (the pause menu, the guidebook, the shop, the character
/// creator); controls under it find it with CachedAncestor&lt;ITooltipOwner&gt;.
/// </summary>
public interface ITooltipOwner
{
    SecretTooltip Tooltip { get; }

    /// <summary>
    /// Shows richText in the tooltip next to the rectangle that position gives.
    /// </summary>
    void RequestTooltip(Rect2Provider position, string richText);
}
