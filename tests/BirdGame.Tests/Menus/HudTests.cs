/*
 * Checks the in-game HUD through input actions alone: hotbar selection by number and by stepping,
 * the third-person toggle, camera scoping and zoom, and the interact prompt near a shop. The
 * second test follows the mouse mode as popups and the loading scrim come and go. Both start from
 * HostGameAfterConsent, which leaves the local player in the world with a new hotbar.
 */
using BirdGame.Core;
using BirdGame.Items;
using Godot;
using Xunit;

namespace BirdGame.Tests.Menus;

public class HudTests
{
    [Fact]
    public void HotbarKeysZoomThirdPersonAndTheInteractPromptWorkFromTheHud()
    {
        using var run = new GameRun();
        var screen = run.HostGameAfterConsent();
        var state = screen.State;
        const string ui = "/root/GameCore/GameScreen/UI/AspectAligned/Inventory/StackedContent/";

        run.Press("item_2");
        // Actions are one-based, indices zero-based: item_2 selects index 1.
        Assert.Equal(1, state.Hotbar.SelectedItemIndex);
        Assert.Equal("Binoculars", run.Node<Label>(ui + "CurrentItemHolder/CurrentItemName").Text);
        run.Press("item_4"); // beyond the three slots of a new hotbar
        Assert.Equal(1, state.Hotbar.SelectedItemIndex);
        // Stepping back wraps: 1 goes to 0, then 0 goes to the last slot, 2.
        run.Press("previous_item");
        run.Press("previous_item");
        Assert.Equal(2, state.Hotbar.SelectedItemIndex);
        // Stepping forward from the last slot wraps to 0.
        run.Press("next_item");
        Assert.Equal(0, state.Hotbar.SelectedItemIndex);

        run.Press("third_person");
        Assert.Equal(ThirdPersonState.CameraBehind, state.LocalPlayerState.DesiredThirdPersonState);

        // Slot 0 of a new hotbar holds the camera, which the zoom steps below need.
        var camera = (CameraItem)state.Hotbar.CurrentItem!;
        run.Press("secondary_action");
        Assert.True(state.LocalPlayerState.IsScoped);
        run.Press("zoom_out");
        var notch = camera.TargetZoomNotchIndex;
        run.Press("zoom_in");
        Assert.Equal(notch + 1, camera.TargetZoomNotchIndex);
        run.Press("third_person"); // ignored while scoped
        Assert.Equal(ThirdPersonState.CameraBehind, state.LocalPlayerState.DesiredThirdPersonState);
        // Pressed a second time, secondary_action leaves the scope.
        run.Press("secondary_action");

        var prompt = run.Node<RichTextLabel>(ui + "InteractContainer/Label");
        Assert.False(prompt.Visible);
        run.WalkUpTo(new ShopInWorld { Name = "Shop" });
        Assert.True(prompt.Visible);
        // The prompt shows the shop's name as its translation key.
        Assert.Contains("shop.name", prompt.GetParsedText());
    }

    [Fact]
    public void TheMouseIsCapturedInGameAndFreeWhileAPopupOrTheLoadingScreenIsUp()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        Assert.Equal(Input.MouseModeEnum.Captured, Input.MouseMode);

        run.Press("pause");
        Assert.NotNull(run.TopPopup);
        Assert.Equal(Input.MouseModeEnum.Visible, Input.MouseMode);
        run.Press("ui_cancel");
        Assert.Null(run.TopPopup);
        Assert.Equal(Input.MouseModeEnum.Captured, Input.MouseMode);

        // The scrim flag is keyed by a string, and removing the same key releases the mouse again.
        run.State.LoadingStatus.AddLoadingScrimFlag("test");
        Assert.Equal(Input.MouseModeEnum.Visible, Input.MouseMode);
        run.State.LoadingStatus.RemoveLoadingScrimFlag("test");
        Assert.Equal(Input.MouseModeEnum.Captured, Input.MouseMode);
    }
}
