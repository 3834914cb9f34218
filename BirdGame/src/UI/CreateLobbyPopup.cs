/*
 * A popup that fills its content area with settings controls built from the preferred lobby
 * settings. On Create, it loads a level and starts hosting with a copy of those settings. Opening
 * the popup clears and rebuilds the controls. Pressing the button passes a callback to the parent
 * core's game loading.
 */
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using Godot.Collections;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;

namespace BirdGame.UI;

[GlobalClass]
public partial class CreateLobbyPopup : PopupController
{
    private readonly CachedNode<Button> _createButton = new("PanelContainer/VBoxContainer/HorizontalStack/VBoxContainer/CreateButton");
    private readonly CachedNode<Control> _root = new("PanelContainer/VBoxContainer/HorizontalStack/VBoxContainer/ScrollContainer/DynamicRoot");
    private readonly CachedNode<SecretTooltip> _tooltip = new("Tooltip");
    private readonly ParentCore _parentCore = new();

    private Control ContentRoot => _root.Get(this);
    private Button CreateButton => _createButton.Get(this);

    public override Control GetDefaultFocusNode()
    {
        return CreateButton;
    }

    public void RequestTooltip(Rect2Provider position, string richText)
    {
        _tooltip.Get(this).SetTextAndPosition(position, richText);
    }

    protected override void OnPopupOpened()
    {
        // Old controls are freed before the rebuild, so reopening the popup does not duplicate
        // them.
        ContentRoot.QueueFreeAllChildren();

        SettingsPanel.BuildReflectionBasedItems(ContentRoot, CoreState.SerializedState.Settings.PreferredLobbySettings, SettingsCategoryType.CreateLobby, CoreState);

        CreateButton.Pressed += OnCreateLobby;
    }

    private void OnCreateLobby()
    {
        var preferred = CoreState.SerializedState.Settings.PreferredLobbySettings;
        // An empty with-expression copies the settings record, so changes made to the preferred
        // settings after the press do not alter what the host starts with.
        var cloneOfLobbySettings = preferred with { };

        // Nothing happens when no parent core is found.
        _parentCore.GetOrNull(this)?.LoadGame(delegate(GameScreen game)
        {
            // Only LocalNetwork uses ENet; every other mode hosts through Steam.
            if (cloneOfLobbySettings.LobbyMode == LobbyMode.LocalNetwork)
            {
                game.World.StartAsENetHost(cloneOfLobbySettings);
            }
            else
            {
                // Public and default to public.
                game.World.StartAsSteamHost(cloneOfLobbySettings);
            }
        }, LevelEnum.TestArea1);
    }

    protected override void OnPopupClosed()
    {
    }

#pragma warning disable CA1822 // Mark members as static
    public override void AfterProcess(double delta)
#pragma warning restore CA1822
    {
    }
}
