/*
 * Opens the upgrade popup for the utility category when its child button is pressed. Each frame,
 * while the button is hovered in mouse navigation or focused otherwise, it pushes a translated
 * tooltip to the nearest ancestor that owns a tooltip.
 */
using Godot;
using BirdGame.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;
using WelteVik.Generated;

namespace BirdGame.UI;

public partial class ShopUtilityUpgradeButton : Control
{
    private readonly CachedNode<Button> _button = new CachedNode<Button>("Button");
    private readonly ParentCore _core = new ParentCore();
    private readonly CachedPackedScene<ShopUpgradePopup> _shopUpgradePopup = new("res://Scenes/UI/UpgradePopup.tscn");
    private readonly CachedAncestor<ITooltipOwner> _tooltipOwner = new();

    private Button Button => _button.Get(this);
    private BirdGame.Core.GameCoreState CoreState => _core.State(this);

    public override void _EnterTree()
    {
        // Paired with the unsubscribe in _ExitTree, so leaving and re-entering the tree never
        // attaches OnPressed twice.
        Button.Pressed += OnPressed;
    }

    public override void _ExitTree()
    {
        Button.Pressed -= OnPressed;
    }

    private void OnPressed()
    {
        CoreState.PopupManager.OpenPopup<ShopUpgradePopup>(_shopUpgradePopup, this, Button).Initialize(
            EquipmentUpgradeCategoryEnum.utility);
    }

    public override void _Process(double delta)
    {
        var tooltipOwner = _tooltipOwner.GetOrNull(this);
        if (ButtonHasFocusOrIsHovered(Button))
        {
            // A lambda is passed instead of a fixed rect, so the button's global rect is read when
            // the provider is queried.
            var rect = new Rect2Provider(() => Button.GetGlobalRect());
            // With no tooltip-owning ancestor the null-conditional skips the call, so no tooltip
            // is set.
            tooltipOwner?.Tooltip.SetTextAndPosition(rect, UpgradeButtonTooltipText());
        }
    }

    private string UpgradeButtonTooltipText()
    {
        return CoreState.TranslatedFromId(LocalizationTableIds.RT_UPGRADE_TOOL_BTN);
    }

    private bool ButtonHasFocusOrIsHovered(Button button)
    {
        // In mouse navigation only hovering counts; in any other mode only focus counts.
        if (CoreState.CurrentNavigationMode == NavigationMode.Mouse)
        {
            return button.IsHovered();
        }

        return button.HasFocus();
    }
}
