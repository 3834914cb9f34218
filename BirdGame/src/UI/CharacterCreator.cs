/*
 * Runs a popup where the player edits bird cosmetics. On ready it creates a tab button for each
 * CosmeticsMenuTab found under the content node, binds the body and arm color selectors so that
 * they write into the save file, and defers building the grids. The grid building is queued as
 * closures, and AfterProcess runs one of them per frame. Each frame it also checks which cosmetic
 * button has focus or hover and raises PreviewCosmeticChanged when that changes. Opening the popup
 * records the equipped cosmetics, and closing it compares that snapshot with the current cosmetics
 * to send one equip telemetry event per slot that changed.
 */
using BirdGame.Cosmetic;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class CharacterCreator : PopupController
{
  /// <summary>
  /// Raised with the config of the newly focused button, or with null when no cosmetic button is
  /// focused, so listeners can drop the preview.
  /// </summary>
  public event Action<ICosmeticConfig?>  PreviewCosmeticChanged;
  public event Action<CosmeticTab> TabChanged;

  private readonly CachedNode<CosmeticsMenuTabGrid> _accessoriesTab = new("Panes/RightSide/Content/Accessories");
  private readonly CachedPackedScene<CosmeticButtonAccessory> _accessoryButton = new("res://Scenes/UI/CosmeticButtonAccessory.tscn");
  private readonly CachedPackedScene<CosmeticButtonApparel> _binocularsButton = new("res://Scenes/UI/CosmeticButtonBinoculars.tscn");
  private readonly CachedNode<CosmeticsMenuTabGrid> _binocularsTab = new("Panes/RightSide/Content/Binoculars");
  private readonly CachedNode<ColorSelector> _bodyColorSelector = new("Panes/RightSide/Content/Color/Scroll/Stack/BodyColor");
  private readonly CachedPackedScene<CosmeticButtonApparel> _cameraButton = new("res://Scenes/UI/CosmeticButtonCamera.tscn");
  private readonly CachedNode<CosmeticsMenuTabGrid> _cameraTab = new("Panes/RightSide/Content/Camera");
  /// <summary>
  /// Holds the grid-building closures from SetupGrid. AfterProcess runs at most one per call, so
  /// the eight grids fill over eight frames rather than all at once.
  /// </summary>
  private readonly Queue<Action> _deferredActions = new();
  private readonly CachedPackedScene<CosmeticButtonEye> _eyeButton = new("res://Scenes/UI/CosmeticButtonEye.tscn");
  private readonly CachedNode<ColorSelector> _handColorSelector = new("Panes/RightSide/Content/Color/Scroll/Stack/HandColor");
  private readonly CachedPackedScene<CosmeticButtonApparel> _hatButton = new("res://Scenes/UI/CosmeticButtonHat.tscn");
  private readonly CachedNode<CosmeticsMenuTabGrid> _hatTab = new("Panes/RightSide/Content/Hat");
  private readonly CachedNode<CosmeticsMenuTabGrid> _leftEyeTab = new("Panes/RightSide/Content/LeftEye");
  private readonly CachedPackedScene<CosmeticButtonMouth> _mouthButton = new("res://Scenes/UI/CosmeticButtonMouth.tscn");
  private readonly CachedNode<CosmeticsMenuTabGrid> _mouthTab = new("Panes/RightSide/Content/Mouth");
  private readonly CachedNode<CosmeticsMenuTabGrid> _rightEyeTab = new("Panes/RightSide/Content/RightEye");
  private readonly CachedPackedScene<CosmeticButtonApparel> _shirtButton = new("res://Scenes/UI/CosmeticButtonShirt.tscn");
  private readonly CachedNode<CosmeticsMenuTabGrid> _shirtTab = new("Panes/RightSide/Content/Shirt");
  private readonly CachedNode<CosmeticsMenuTabContainer> _tabs = new("Panes/RightSide/Tabs/TabButtons");
  private readonly CachedNode<SecretTooltip> _tooltip = new("Tooltip");
  private readonly CachedNode<Control> _tabContent = new("Panes/RightSide/Content");

  /// <summary>
  /// The button reported on the last frame, kept so that the preview event fires only when focus
  /// moves to a different button or to none.
  /// </summary>
  private CosmeticButtonBase? _focusedButton;
  /// <summary>
  /// Snapshot taken in OnPopupOpened, and null until the popup first opens.
  /// </summary>
  private CosmeticsStructure? _previousCosmetics;

  public SecretTooltip Tooltip => _tooltip.Get(this);
  private CosmeticsMenuTabGrid MouthTab => _mouthTab.Get(this);
  private CosmeticsMenuTabGrid LeftEyeTab => _leftEyeTab.Get(this);
  private CosmeticsMenuTabGrid RightEyeTab => _rightEyeTab.Get(this);
  private CosmeticsMenuTabGrid ShirtTab => _shirtTab.Get(this);
  private CosmeticsMenuTabGrid HatTab => _hatTab.Get(this);
  private CosmeticsMenuTabGrid CameraTab => _cameraTab.Get(this);
  private CosmeticsMenuTabGrid BinocularsTab => _binocularsTab.Get(this);
  private CosmeticsMenuTabGrid AccessoryTab => _accessoriesTab.Get(this);
  private CosmeticsMenuTabContainer Tabs => _tabs.Get(this);

  public override void _Ready()
  {
    this.Tabs.TabChanged += this.OnTabChanged;
    // Only children that are CosmeticsMenuTab get a tab button. Any other child of the content
    // node is skipped.
    foreach (Node child in this._tabContent.Get(this).GetChildren())
    {
      if (child is CosmeticsMenuTab tab)
      {
        this.Tabs.CreateTabButton(tab);
      }
    }

    this._bodyColorSelector.Get(this).Setup(CoreState.Translated("cosmetics.body_color"), CoreState.SerializedState.SaveFile.Cosmetics.ReadBodyColor());
    this._bodyColorSelector.Get(this).ColorChanged += SetBodyColor;
    this._handColorSelector.Get(this).Setup(CoreState.Translated("cosmetics.arm_color"), CoreState.SerializedState.SaveFile.Cosmetics.ReadHandColor());
    this._handColorSelector.Get(this).ColorChanged += SetHandColor;
    // PopulateGrids runs after the ready pass, and it only enqueues work. The buttons themselves
    // appear later, as AfterProcess drains the queue.
    this.CallDeferred(MethodName.PopulateGrids);
  }

  private void OnTabChanged(CosmeticsMenuTab tab)
  {
    this.TabChanged?.Invoke(tab.Tab);
  }

  protected override void OnPopupOpened()
  {
    this._previousCosmetics = CoreState.SerializedState.SaveFile.Cosmetics.GetStructure();
  }

  protected override void OnPopupClosed()
  {
    // When WorldState is null the change notification is skipped, but the telemetry comparison
    // below still runs.
    CoreState.WorldState?.LocalPlayerState.InvokeCosmeticsChanged();

    // The eight checks below each compare a single slot, so changing a hat and a shirt sends two
    // events.
    var cosmetics = CoreState.SerializedState.SaveFile.Cosmetics.GetStructure();
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.Mouth);
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.Camera);
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.Binoculars);
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.Shirt);
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.Hat);
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.Accessory);
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.LeftEye);
    SendTelemetryEventIfRelevant(cosmetics, c => (uint)c.RightEye);
  }

  public override void AfterProcess(double delta)
  {
    // TryDequeue leaves the queue untouched when it is empty, so once the grids are built this
    // step does nothing.
    if (_deferredActions.TryDequeue(out var action))
    {
      action();
    }

    var oldButton = _focusedButton;

    var newButton = GetViewport().GuiGetFocusOwner() as CosmeticButtonBase;
    // A focus owner that fails its own focused-or-hovered check counts as no focus, which clears
    // the preview.
    if (newButton is not null && !newButton.IsFocusedOrHovered())
    {
      newButton = null;
    }
    _focusedButton = newButton;

    // This is a reference comparison. Moving between two buttons previews the new config, and
    // losing focus sends null.
    if (oldButton != _focusedButton)
    {
      if (_focusedButton is not null)
      {
        ShowDummyWithCosmetic(_focusedButton.GetCosmeticConfig());
      }
      else
      {
        this.ShowDummyWithCosmetic(null);
      }
    }

  }

  public LeftOrRight TabLeftOrRight()
  {
    // When both eye tabs are visible the left one wins. When neither is visible the result still
    // defaults to Left.
    if (LeftEyeTab.IsVisibleInTree() || RightEyeTab.IsVisibleInTree())
    {
      return LeftEyeTab.IsVisibleInTree() ? LeftOrRight.Left : LeftOrRight.Right;
    }

    return LeftOrRight.Left;
  }

  private void ShowNormalCosmetics()
  {
    this.PreviewCosmeticChanged?.Invoke(null);
  }

  private void ShowDummyWithCosmetic(ICosmeticConfig? cosmeticConfig)
  {
    this.PreviewCosmeticChanged?.Invoke(cosmeticConfig);
  }

  private void SendTelemetryEventIfRelevant(CosmeticsStructure current, Func<CosmeticsStructure, ulong> getUid)
  {
    // If the popup was never opened, the default structure stands in for the snapshot, and each
    // slot is compared against its default id.
    var prev = this._previousCosmetics.GetValueOrDefault();

    // The selectors return uint, which is widened to ulong. For example, a hat id of 12 before and
    // 15 now sends one event with ConfigId 15.
    var previousId = getUid(prev);
    var currentId = getUid(current);

    if (previousId != currentId)
    {
      CoreState.Telemetry.Send(new TelemetryEventCosmeticEquipped { ConfigId = currentId });
    }
  }

  private void PopulateGrids()
  {
    // Each call only enqueues one closure, so the grids are built in this order, one per frame.
    this.SetupGrid<CosmeticMouth, CosmeticButtonMouth>(this.MouthTab, pack => pack.MouthConfigs().Select(a => (AnyConfigEnum)a), this._mouthButton);
    this.SetupGrid<CosmeticEye, CosmeticButtonEye>(this.LeftEyeTab, pack => pack.EyeConfigs().Select(a => (AnyConfigEnum)a), this._eyeButton);
    // Both eye tabs use the same eye config list and button scene. They differ only by the tab
    // passed in, which each button receives through SetOwnerTab.
    this.SetupGrid<CosmeticEye, CosmeticButtonEye>(this.RightEyeTab, pack => pack.EyeConfigs().Select(a => (AnyConfigEnum)a), this._eyeButton);
    this.SetupGrid<CosmeticApparel, CosmeticButtonApparel>(this.ShirtTab, pack => pack.ShirtConfigs().Select(a => (AnyConfigEnum)a), this._shirtButton);
    this.SetupGrid<CosmeticApparel, CosmeticButtonApparel>(this.HatTab, pack => pack.HatConfigs().Select(a => (AnyConfigEnum)a), this._hatButton);
    this.SetupGrid<CosmeticApparel, CosmeticButtonApparel>(this.CameraTab, pack => pack.CameraConfigs().Select(a => (AnyConfigEnum)a), this._cameraButton);
    this.SetupGrid<CosmeticApparel, CosmeticButtonApparel>(this.BinocularsTab, pack => pack.BinocularConfigs().Select(a => (AnyConfigEnum)a), this._binocularsButton);
    this.SetupGrid<CosmeticApparel, CosmeticButtonAccessory>(this.AccessoryTab, pack => pack.AccessoryConfigs().Select(a => (AnyConfigEnum)a), this._accessoryButton);
  }

  private void SetupGrid<TConfig, TButton>(CosmeticsMenuTabGrid parent, Func<CosmeticPack, IEnumerable<AnyConfigEnum>> getConfigsFromPack, CachedPackedScene<TButton> buttonTemplate) where TButton : CosmeticButtonBase, ICosmeticButton<TConfig> where TConfig : Config
  {
    // The closure captures the tab, the config getter and the template. The pack list,
    // ConfigServer and Tooltip are read when it runs, not when it is queued.
    _deferredActions.Enqueue(() =>
    {
      foreach (var pack in GameConstants.AllCosmeticPacks())
      {
        var configSet = getConfigsFromPack(pack).ToList();

        // A pack with no configs for this slot gets no grid or header in this tab.
        if (configSet.Count == 0)
        {
          continue;
        }

        // The grid is created before any config is resolved, so a pack whose configs all fail to
        // load still shows an empty titled grid.
        Control grid = parent.CreateGrid(CoreState.Translated(pack.LocalizedName));
        foreach (var cosmetic in configSet)
        {
          // The enum value is cast to its uint id for the lookup. A missing config, or one of a
          // different type, is logged and skipped without stopping the rest of the pack.
          var config = ConfigServer.Instance.GetInstance<TConfig>((uint)cosmetic);
          if (config is null)
          {
            LocalClient.Error($"Could not load cosmetic {cosmetic} as {typeof(TConfig).Name}");
            continue;
          }

          var button = buttonTemplate.LoadAndInstantiate();
          button.SetOwnerTab(parent.Tab);
          button.SetTooltip(Tooltip);
          button.SetOwnerPack(pack.UidAsEnum());
          button.SetConfig(config);
          // Gives every button a 125 by 125 minimum size, whatever its scene specifies.
          button.CustomMinimumSize = new Vector2(125, 125);
          grid.AddChild(button);
        }
      }
    });
  }

  private void SetBodyColor(Color color)
  {
    // ToHtml(false) writes the color as a hex string without an alpha component.
    CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.BodyColor = color.ToHtml(false));
    // Marks the save as changed. Both color setters do this on every change a selector reports.
    CoreState.SerializedState.SaveFileDirty = true;
  }

  private void SetHandColor(Color color)
  {
    CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.HandColor = color.ToHtml(false));
    CoreState.SerializedState.SaveFileDirty = true;
  }

  public override Control? GetDefaultFocusNode()
  {
    // Returns null when no tab is current, leaving the popup without a default focus target.
    return Tabs.CurrentTab?.GetDefaultFocusNode();
  }
}
