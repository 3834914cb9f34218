/*
 * Tracks which hotbar slot of an inventory is selected, wrapping selections that go past either
 * end, notifying listeners, and reading the item in that slot.
 */
using System;
using BirdGame.Items;
using BirdGameData.Serialization;

namespace BirdGame.Core;

public class Hotbar
{
    private readonly Inventory _inventory;
    private int _selectedItemIndex;
    public Hotbar(Inventory inventory)
    {
        _inventory = inventory;
    }

    public int SelectedItemIndex
    {
        get => _selectedItemIndex;
        set
        {
            // With a hotbar size of 5, setting 5 or 7 gives 0 and setting -1 gives 4.
            if (value > _inventory.CurrentHotbarSize - 1)
            {
                value = 0;
            }

            if (value < 0)
            {
                value = _inventory.CurrentHotbarSize - 1;
            }

            _selectedItemIndex = value;
            // Raised on every set, even when the index is unchanged.
            SelectedItemIndexChanged?.Invoke(value);
        }
    }

    public ClientItem? CurrentItem
    {
        get
        {
            var itemId = _inventory.GetItemAtHotbarSlot(SelectedItemIndex);
            // An empty slot gives a null item.
            return itemId?.ClientItem();
        }
    }

    public event Action<int>? SelectedItemIndexChanged;
}
