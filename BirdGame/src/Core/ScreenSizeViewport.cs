/*
 * Keeps this SubViewport's pixel size equal to the window size times the ViewportScale setting. It
 * recomputes the size once when ready, again on every root window resize, and again whenever that
 * setting changes. The settings subscription is added on tree entry and removed on tree exit.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
///     This node scales itself based on the viewport scale setting. Usually does this on every window resize.
/// </summary>
public partial class ScreenSizeViewport: SubViewport
{
    private readonly ParentWorldOwner _parentWorldOwner = new();
    
    private readonly ParentCore _parentCore = new();
    protected WorldState State =>  _parentWorldOwner.State(this);
    protected GameCoreState CoreState => _parentCore.State(this);
    
    public sealed override void _Ready()
    {
        UpdateViewportScale();
        GetTree().Root.SizeChanged += OnWindowSizeChanged;
        _Ready2();
    }

    /// <summary>
    /// Subclasses put their setup here because _Ready is sealed; it runs after the first resize and
    /// after the resize hook is attached.
    /// </summary>
    public virtual void _Ready2()
    {
        
    }

    private void OnWindowSizeChanged()
    {
        UpdateViewportScale();
    }

    public sealed override void _EnterTree()
    {
        CoreState.SerializedState.Settings.ValueChanged += SettingChanged;
    }

    public sealed override void _ExitTree()
    {
        CoreState.SerializedState.Settings.ValueChanged -= SettingChanged;
    }

    private void SettingChanged(string settingName)
    {
        // Other setting changes are ignored, so only a change to ViewportScale triggers a resize.
        if(settingName == nameof(CoreState.SerializedState.Settings.ViewportScale))
        {
            UpdateViewportScale();
        }
    }

    private void UpdateViewportScale()
    {
        Vector2I screenSize = DisplayServer.WindowGetSize();
        // With scale 0.75 and a 1920x1081 window the product is 1440x810.75, which rounds to
        // 1440x811 rather than truncating to 810.
        Size = (CoreState.SerializedState.Settings.ViewportScale * new Vector2(screenSize.X, screenSize.Y)).Round().ToVector2I();
    }
}
