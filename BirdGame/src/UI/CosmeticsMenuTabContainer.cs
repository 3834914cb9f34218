/*
 * Builds one icon button per cosmetics tab and switches between tabs when a button is pressed or a
 * next/previous tab action fires. Tabs are kept in a list in creation order, with a map to their
 * buttons. Every switch goes through GoToTab, which hides all tabs, shows the target, raises
 * TabChanged, then focuses the tab's default control.
 */
using System;
using System.Collections.Generic;
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

[GlobalClass]
public partial class CosmeticsMenuTabContainer : Control
{
    private readonly List<CosmeticsMenuTab> _allTabs = [];
    private readonly Dictionary<CosmeticsMenuTab, Button> _tabsToButtons = [];

    public CosmeticsMenuTab CurrentTab { get; private set; }

    public event Action<CosmeticsMenuTab> TabChanged;

    public override void _EnterTree()
    {
        // Children placed in the scene are removed, so only buttons made by CreateTabButton
        // remain.
        this.QueueFreeAllChildren();
    }

    public void CreateTabButton(CosmeticsMenuTab tab)
    {
        _allTabs.Add(tab);

        var button = new Button();
        button.Icon = tab.GetNormalIcon();
        button.IconAlignment = HorizontalAlignment.Center;
        button.ExpandIcon = true;
        // The buttons never take focus, so focus stays inside the tab content.
        button.FocusMode = FocusModeEnum.None;
        button.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        button.CustomMinimumSize = new Vector2(0, 64);
        _tabsToButtons[tab] = button;
        button.Pressed += () => GoToTab(tab);
        AddChild(button);

        // The first tab registered becomes current; later tabs start hidden.
        if (CurrentTab == null)
        {
            GoToTab(tab);
        }
        else
        {
            tab.Visible = false;
        }
    }

    public int? GetTabIndex()
    {
        return CurrentTab != null ? _allTabs.IndexOf(CurrentTab) : null;
    }

    public override void _Input(InputEvent inputEvent)
    {
        if (inputEvent.IsActionPressed(StringNameCache.UiPauseMenuNextTab))
        {
            GoToTabOffset(1);
            GetViewport().SetInputAsHandled();
        }
        if (inputEvent.IsActionPressed(StringNameCache.UiPauseMenuPreviousTab))
        {
            GoToTabOffset(-1);
            GetViewport().SetInputAsHandled();
        }
    }

    private void GoToTabOffset(int offset)
    {
        var currentTab = GetTabIndex();
        if (currentTab != null)
        {
            // Wraps around: with 3 tabs, index 0 and offset -1 gives -1+3=2, and index 2 and
            // offset 1 gives 3%3=0.
            var index = currentTab.Value + offset;
            if (index < 0)
            {
                index += _allTabs.Count;
            }
            index = index % _allTabs.Count;

            GoToTab(_allTabs[index]);
        }
    }

    private void GoToTab(CosmeticsMenuTab targetTab)
    {
        foreach (var other in _allTabs)
        {
            _tabsToButtons[other].Disabled = false;
            other.Visible = false;
        }
        CurrentTab = targetTab;

        // The current tab's button is disabled, so it cannot be pressed again.
        _tabsToButtons[targetTab].Disabled = true;
        targetTab.Visible = true;

        TabChanged?.Invoke(targetTab);
        // Focus is requested deferred, after the current processing step.
        CallDeferred(MethodName.GrabFocusOnTab, targetTab);
    }

    private void GrabFocusOnTab(CosmeticsMenuTab targetTab)
    {
        if (targetTab.GetDefaultFocusNode() is Control control)
        {
            control.GrabFocus();
        }
    }
}
