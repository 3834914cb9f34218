/*
 * A pause-menu tab button that owns one settings panel and shows that panel only while the tab is
 * selected. In _Ready it hides its panel, then either hides itself (in-game-only outside a game)
 * or subscribes to presses and registers with the ancestor PauseMenuUi. After that, PauseMenuUi
 * calls HidePanel and ShowPanel. The first ShowPanel and every locale change queue a deferred
 * rebuild of a dynamic panel, and ShowPanel also defers handing navigation to the panel.
 */
namespace BirdGame.UI;

using Godot;
using BirdGame.Core;
using WelteVikGodot.Core;

public partial class PauseMenuTabButton : SoundEffectButton
{
    private readonly ParentCore _core = new();
    
    private GameCoreState CoreState => _core.State(this);
    
    private readonly CachedAncestor<PauseMenuUi> _pauseMenu = new();
    
    /// <summary>
    /// When set, outside a game the button hides itself and never registers, so it cannot be
    /// selected.
    /// </summary>
    [Export] private bool _inGameOnly;
    [Export] private SettingsPanel? _ownedPanel;

    /// <summary>
    /// Delays the panel's first build until the tab is first shown; later rebuilds come from locale
    /// changes.
    /// </summary>
    private bool _hasInitializedOnce;
    
    public override void _Ready()
    {
        HidePanel();
        if (_inGameOnly && !_core.State(this).IsInGame())
        {
            Hide();
            return;
        }

        Pressed += OnPressed;
        _pauseMenu.GetOrNull(this)?.RegisterButton(this);
    }

    public override void _EnterTree()
    {
        // Paired with the removal in _ExitTree, so a button out of the tree stops receiving locale
        // events.
        CoreState.SerializedState.Settings.LocaleChanged += DoInitializationDeferred;
    }

    public override void _ExitTree()
    {
        CoreState.SerializedState.Settings.LocaleChanged -= DoInitializationDeferred;
    }

    void DoInitializationDeferred()
    {
        // Deferred so the rebuild runs after the current call returns.
        CallDeferred(MethodName.InitializePanelIfDynamic);
    }
    
    private void InitializePanelIfDynamic()
    {
        // Static panels and missing or invalid panels are left as they are.
        if (!_ownedPanel.IsValid() || !_ownedPanel.IsDynamic) return;
        
        // Clears the old items first so repeated rebuilds do not stack duplicates.
        _ownedPanel.ItemsRoot.QueueFreeAllChildren();
        _ownedPanel.DoExtraStuffEarly();
        
        SettingsPanel.BuildReflectionBasedItems(
            root:_ownedPanel.ItemsRoot, 
            settings:CoreState.SerializedState.Settings, 
            category: _ownedPanel.Category,
            coreState:CoreState
        );
        
        _ownedPanel.DoExtraStuffLate();
        _ownedPanel.IsInitialized = true;
    }
    
    private void OnPressed()
    {
        _pauseMenu.GetOrNull(this)?.SelectButton(this);
    }

    public void HidePanel()
    {
        // Re-enabled when deselected; ShowPanel disables it so pressing the current tab again does
        // nothing.
        Disabled = false;
        if (_ownedPanel is not null)
            _ownedPanel.Visible = false;
    }

    public void ShowPanel()
    {
        Disabled = true;
        if (_ownedPanel is not null)
            _ownedPanel.Visible = true;

        if (!_hasInitializedOnce)
        {
            _hasInitializedOnce = true;
            DoInitializationDeferred();
        }
        
        // Deferred calls run in queue order, so on first show this runs after the rebuild queued
        // just above.
        CallDeferred(MethodName.NavigateToPanel);
        
    }

    public void NavigateToPanel()
    {
        CoreState.FocusState.SetNavigationOwner(_ownedPanel);
    }

}
