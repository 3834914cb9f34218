/*
 * Fills the inventory page with one ShopButton per unlocked item, in the order
 * AllUnlockedItemsSorted returns. Each Initialize first clears the flow container, so repeated
 * calls rebuild the list instead of adding to it. The first button created is returned as the
 * default focus node.
 */
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Guidebook;

public partial class GuidebookPageInventory : GuidebookPage
{
    private readonly CachedPackedScene<ShopButton> _shopButtonPrefab = new("res://Scenes/UI/ShopButton.tscn");
    private readonly CachedNode<Control> _container = new("ScrollContainer/VBoxContainer/FlowContainer");
    private ShopButton _firstButton;

    public override void Initialize(LeftOrRight side)
    {
        _container.Get(this).QueueFreeAllChildren();
        _firstButton = null;
        foreach (var item in CoreState.SerializedState.SaveFile.Inventory.AllUnlockedItemsSorted())
        {
            var button = _shopButtonPrefab.LoadAndInstantiate();
            _container.Get(this).AddChild(button);
            // The button is added to the container before it is initialized with its item.
            button.Initialize(item, false);
            // Only the first created button is kept; it becomes the default focus target, and with
            // no unlocked items the field stays null.
            if (_firstButton == null)
            {
                _firstButton = button;
            }
        }
    }

    public override Control GetDefaultFocusNode()
    {
        return _firstButton;
    }
}
