/*
 * Keeps a tab container's tabs icon-only and marks the current tab with a selected icon. Titles
 * and icons are rewritten when the node becomes ready, on every tab switch and on every locale
 * change, so the icons always track the current selection.
 */
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.UI;

[ScriptPath("res://Scripts/UI/TabContainerWithCustomNames.cs")]
public partial class TabContainerWithCustomNames : TabContainer
{
    private readonly ParentCore _core = new();
    private GameCoreState CoreState => _core.State(this);
    
    /// <summary>
    /// Subscribing on tree entry pairs with the locale unsubscription on exit, so a removed
    /// container stops reacting to locale changes.
    /// </summary>
    public override void _EnterTree()
    {
        CoreState.SerializedState.Settings.LocaleChanged += OnLocaleChanged;
        TabChanged += OnTabChanged;
    }

    public override void _ExitTree()
    {
        CoreState.SerializedState.Settings.LocaleChanged -= OnLocaleChanged;
    }

    private void OnLocaleChanged()
    {
        RefreshNames();
    }

    public override void _Ready()
    {
        PerfClamps.Start("tab_container_ready");
        RefreshNames();
        CurrentTab = 0;
        PerfClamps.End("tab_container_ready");
    }
    
    private void RefreshNames()
    {
        // The child index is used directly as the tab index, so each child is taken to be one tab.
        // Children that don't implement ITabWithCustomName keep whatever title and icon they
        // already had.
        Godot.Collections.Array<Node> children = GetChildren();
        for (int i = 0; i < children.Count; i++)
        {
            if (children[i] is not ITabWithCustomName tab)
            {
                continue;
            }
            
            // The title is cleared so that the tab shows only its icon.
            SetTabTitle(i, string.Empty);
            
            // Only the current tab gets the selected icon; every other custom tab falls back to
            // its normal icon.
            if (i == CurrentTab)
            {
                SetTabIcon(i, tab.GetSelectedIcon());
            }
            else
            {
                SetTabIcon(i, tab.GetNormalIcon());
            }
        }
    }

    private void OnTabChanged(long tab)
    {
        RefreshNames();
    }
}
