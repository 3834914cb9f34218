/*
 * Keeps a row of hotbar cells in step with the save file's inventory, the selected hotbar index,
 * the equipped cosmetics and the active input device. _Ready gathers the HotBarCell children and
 * turns the last one into a fixed guidebook cell. It binds the others to the numbered item actions
 * and then pulls the current state once. _EnterTree and _ExitTree attach and detach the same four
 * event handlers. Cell i in _cells always shows inventory hotbar slot i.
 */
using BirdGame.Core;
using BirdGame.Items;
using BirdGameData.Serialization;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BirdGame.UI;
public partial class ItemHotBar : Control
{
  public override void _Ready()
  {
    foreach (Node node in GetChildren())
    {
      if (node is HotBarCell cell)
      {
        _cells.Add(cell);
      }
    }

    StringName[] actionList = [
      StringNameCache.Item1,
      StringNameCache.Item2,
      StringNameCache.Item3,
      StringNameCache.Item4,
      StringNameCache.Item5,
      StringNameCache.Item6,
      StringNameCache.Item7,
      StringNameCache.Item8,
      StringNameCache.Item9
    ];

    // The guidebook cell is removed from _cells so that list index i lines up with hotbar slot i.
    // With ten child cells, nine remain for the nine item actions.
    if (_cells.Count > 0)
    {
      HotBarCell lastCell = _cells.Last();
      lastCell.SetupAsStaticIcon(_guidebookIcon.GetOrLoad());
      lastCell.SetBoundAction(StringNameCache.Guidebook);
      _cells.Remove(lastCell);
    }

    // Math.Min leaves any extra cells unbound, or any extra actions unused, when the two counts
    // differ.
    for (int i = 0; i < Math.Min(_cells.Count, actionList.Length); i++)
    {
      _cells[i].SetBoundAction(actionList[i]);
    }

    foreach (HotBarCell cell in _cells)
    {
      cell.ShowEmpty();
    }

    // The handlers only fire on later changes, so the current selection and inventory are applied
    // here once.
    OnItemIndexChanged(State.Hotbar.SelectedItemIndex);
    OnInventoryChanged();
    
    _previousButtonIndicator.Get(this).DisplayAction(StringNameCache.PreviousItem);
    _nextButtonIndicator.Get(this).DisplayAction(StringNameCache.NextItem);
    // The controller argument is passed as 0 because OnInputTypeChanged never reads it.
    OnInputTypeChanged((int)ControllerIcons.CI.LastInputType, 0);
  }

  public override void _EnterTree()
  {
    State.Hotbar.SelectedItemIndexChanged += OnItemIndexChanged;
    CoreState.SerializedState.SaveFile.Inventory.InventoryChanged += OnInventoryChanged;
    CoreState.SerializedState.SaveFile.Cosmetics.ValueChanged += OnCosmeticsChanged;
    ControllerIcons.CI.InputTypeChanged += OnInputTypeChanged;
  }

  public override void _ExitTree()
  {
    State.Hotbar.SelectedItemIndexChanged -= OnItemIndexChanged;
    CoreState.SerializedState.SaveFile.Inventory.InventoryChanged -= OnInventoryChanged;
    CoreState.SerializedState.SaveFile.Cosmetics.ValueChanged -= OnCosmeticsChanged;
    ControllerIcons.CI.InputTypeChanged -= OnInputTypeChanged;
  }

  private void OnInputTypeChanged(int inputTypeInt, int controllerInt)
  {
    // The previous and next hints are shown only while the last input came from a gamepad.
    bool gamepad = inputTypeInt == (int)ControllerIcons.InputType.Gamepad;
    _previousButtonIndicator.Get(this).Visible = gamepad;
    _nextButtonIndicator.Get(this).Visible = gamepad;
  }

  private void OnCosmeticsChanged(CosmeticsStructure previous, CosmeticsStructure current)
  {
    // Thumbnails are rebuilt only when the camera or binoculars cosmetic changes, and only for
    // hotbar items of those types. The redraw below runs on every cosmetics change.
    if (previous.Camera != current.Camera
      || previous.Binoculars != current.Binoculars)
    {
      for (int i = 0; i < _cells.Count; i++)
      {
        ClientItem? clientItem = GetItemAtIndex(i);
        bool isPhoto = clientItem?.ItemId.ItemType == WelteVik.Generated.ItemTypeEnum.Camera
          || clientItem?.ItemId.ItemType == WelteVik.Generated.ItemTypeEnum.Binoculars;
        if (isPhoto)
        {
          clientItem!.RegenerateThumbnail(CoreState.ThumbnailGenerator);
        }
      }
    }
    OnInventoryChanged();
  }

  private ClientItem? GetItemAtIndex(int index)
  {
    // An empty slot gives a null item id, and therefore a null item, which makes the cell show as
    // empty.
    var itemId = CoreState.SerializedState.SaveFile.Inventory.GetItemAtHotbarSlot(index);
    return itemId?.ClientItem();
  }

  private void OnInventoryChanged()
  {
    for (int i = 0; i < _cells.Count; i++)
    {
      HotBarCell cell = _cells[i];
      ClientItem? clientItem = GetItemAtIndex(i);
      if (clientItem != null)
      {
        cell.ShowItem(clientItem);
      }
      else
      {
        cell.ShowEmpty();
      }
      // Cells past CurrentHotbarSize are still filled but hidden. For example, with a size of 5
      // only cells 0 to 4 are visible.
      cell.Visible = i < CoreState.SerializedState.SaveFile.Inventory.CurrentHotbarSize;
    }
  }

  private void OnItemIndexChanged(int newIndex)
  {
    foreach (HotBarCell cell in _cells)
    {
      cell.ShowSelectedState(false);
    }
    // Every highlight is cleared first, so an index outside _cells leaves no cell selected.
    if (_cells.IsValidIndex(newIndex))
    {
      _cells[newIndex].ShowSelectedState(true);
    }
  }

  /// <summary>
  /// Each access looks up the state again through the parent owner instead of caching it.
  /// </summary>
  private WorldState State => _worldOwner.State(this);
  private GameCoreState CoreState => _core.State(this);

  /// <summary>
  /// Once _Ready has run, this holds only the item cells. The guidebook cell is not included.
  /// </summary>
  private readonly List<HotBarCell> _cells = new();
  private readonly ParentCore _core = new();
  private readonly CachedResource<Texture2D> _guidebookIcon = new("res://Art/UI/GuidebookIcon.png");
  private readonly CachedNode<HardwareButtonDisplay> _nextButtonIndicator = new("NextItemHint");
  private readonly CachedNode<HardwareButtonDisplay> _previousButtonIndicator = new("PreviousItemHint");
  private readonly ParentWorldOwner _worldOwner = new();
}
