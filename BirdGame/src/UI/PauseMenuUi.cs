/*
 * A pause menu popup that tracks the tab buttons registered with it and keeps at most one of them
 * selected. It also exposes a child tooltip. Buttons register themselves: the first one is
 * selected and later ones are hidden. The next- and previous-tab actions cycle through the list
 * with wrap-around, the pause action closes the menu while in game, and closing saves the
 * settings.
 */
using BirdGame.Core;
using Godot;
using System;
using System.Collections.Generic;
using WelteVikGodot.Core;
using WelteVikGodot.Extensions;
using WelteVikGodot.Providers;
using static BirdGame.Core.StringNameCache;

namespace BirdGame.UI;

public partial class PauseMenuUi : PopupController, ITooltipOwner
{
    /// <summary>
    /// Null until the first button registers.
    /// </summary>
    private PauseMenuTabButton? _selectedButton;
    /// <summary>
    /// Registration order defines the tab order used by ChangeTab.
    /// </summary>
    private readonly List<PauseMenuTabButton> _tabButtons = new();
    private readonly CachedNode<SecretTooltip> _tooltip = new("Tooltip");
    public SecretTooltip Tooltip => _tooltip.Get(this);

    protected override void OnPopupOpened()
    {
    }

    protected override void OnPopupClosed()
    {
        // Settings changed in the tabs are written once, when the menu closes.
        CoreState.SerializedState.SaveSettings();
    }
    public override void AfterProcess(double delta)
    {

    }

    public override void _Ready()
    {

    }
    
    public void RequestTooltip(Rect2Provider position, string richText)
    {
        _tooltip.Get(this).SetTextAndPosition(position, richText);
    }

    protected override void AfterUnhandledInput(InputEvent inputEvent)
    {
        if (inputEvent.IsActionPressed(StringNameCache.UiPauseMenuNextTab))
        {
            ChangeTab(1);
            GetViewport().SetInputAsHandled();
        }
        
        if (inputEvent.IsActionPressed(StringNameCache.UiPauseMenuPreviousTab))
        {
            ChangeTab(-1);
            GetViewport().SetInputAsHandled();
        }
        
        //Close self
        if (inputEvent.IsActionPressed(StringNameCache.Pause) && CoreState.IsInGame())
        {
            ClosePopup();
            GetViewport().SetInputAsHandled();
        }
    }

    private void ChangeTab(int offset)
    {
        // With nothing selected, stepping starts from the first tab.
        int currentTabIndex = 0;
        if (_selectedButton is not null)
            currentTabIndex = _tabButtons.IndexOf(_selectedButton);

        int newTabIndex = currentTabIndex + offset;
        // C# % keeps the dividend's sign, so negative indices are lifted first, e.g. with 4 tabs,
        // 0 - 1 = -1 becomes 3.
        while (newTabIndex < 0)
        {
            newTabIndex += _tabButtons.Count;
        }

        // Wraps past the end, e.g. with 4 tabs, 3 + 1 = 4 becomes 0.
        newTabIndex %= _tabButtons.Count;

        SelectButton(_tabButtons[newTabIndex]);
    }

    /// <summary>
    /// No default focus here; focus goes to the selected tab's panel through NavigateToPanel.
    /// </summary>
    public override Control? GetDefaultFocusNode() => null;

    public void SelectButton(PauseMenuTabButton pauseMenuTabButton)
    {
        // The old tab is hidden before the new one is shown, so only one panel is visible and only
        // the selected button stays disabled.
        _selectedButton?.HidePanel();
        _selectedButton = pauseMenuTabButton;
        _selectedButton.ShowPanel();
    }

    public void RegisterButton(PauseMenuTabButton button)
    {
        _tabButtons.Add(button);
        
        if (_selectedButton is null)
            SelectButton(button);
        else
            button.HidePanel();
    }
}
