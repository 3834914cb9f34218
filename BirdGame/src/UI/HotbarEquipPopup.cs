using System.Collections.Generic;
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

/// <summary>
/// Asks which hotbar slot an item goes into: one button per slot, showing what the slot holds now.
/// Choosing a slot puts the item there (taking it off any other slot) and closes the popup.
/// </summary>
public partial class HotbarEquipPopup : PopupController
{
    private readonly CachedNode<Container> _slots = new("Panel/VBox/Slots");
    private readonly CachedNode<Label> _title = new("Panel/VBox/Title");
    private readonly List<Button> _slotButtons = new();
    private ItemId _itemId;

    private Inventory Inventory => CoreState.SerializedState.SaveFile.Inventory;

    /// <summary>
    /// Call right after opening, before the popup is shown.
    /// </summary>
    public void Initialize(ItemId itemId)
    {
        _itemId = itemId;
        _title.Get(this).Text = ItemName(itemId);

        _slots.Get(this).QueueFreeAllChildren();
        _slotButtons.Clear();
        for (var slot = 0; slot < Inventory.CurrentHotbarSize; slot++)
        {
            var button = new Button { Name = $"Slot{slot + 1}" };
            var slotIndex = slot;
            button.Pressed += () => EquipInto(slotIndex);
            _slots.Get(this).AddChild(button);
            _slotButtons.Add(button);
        }

        RefreshSlots();
    }

    private void EquipInto(int slot)
    {
        Inventory.SetHotbarSlot(slot, _itemId);
        CoreState.SerializedState.SaveFileDirty = true;
        ClosePopup();
    }

    private void RefreshSlots()
    {
        for (var slot = 0; slot < _slotButtons.Count; slot++)
        {
            var held = Inventory.GetItemAtHotbarSlot(slot);
            _slotButtons[slot].Text = held is { } item ? $"{slot + 1}: {ItemName(item)}" : $"{slot + 1}: -";
        }
    }

    private string ItemName(ItemId itemId) =>
        GameConstants.GetPriceAndName(itemId, CoreState.SerializedState.Settings.Locale).ItemName;

    /// <summary>
    /// The first empty slot, else the first slot.
    /// </summary>
    public override Control? GetDefaultFocusNode()
    {
        for (var slot = 0; slot < _slotButtons.Count; slot++)
        {
            if (Inventory.GetItemAtHotbarSlot(slot) == null)
            {
                return _slotButtons[slot];
            }
        }

        return _slotButtons.Count > 0 ? _slotButtons[0] : null;
    }
}
