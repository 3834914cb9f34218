using Godot;

namespace BirdGame.Core;

/// <summary>
/// A piece of UI that takes keyboard and controller focus while it is on top (a popup, a settings
/// panel, the console).
/// </summary>
public interface INavigationOwner
{
    /// <summary>
    /// The control that gets focus when this owner takes over; null leaves focus where it is.
    /// </summary>
    Control? GetDefaultFocusNode();
}

/// <summary>
/// A navigation owner that can say when it stops owning navigation without leaving the tree.
/// </summary>
public interface INavigationOwnerExtended : INavigationOwner
{
    bool IsValidNavigationOwner();
}
