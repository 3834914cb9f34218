/*
 * Draws one hotbar slot: item icon, selection highlight, consumable count and the hardware button
 * bound to it. ShowItem stores the item and its thumbnail, and _Process then runs every frame to
 * finish a thumbnail that was still empty and to refresh the consumable count from the save file's
 * inventory. ShowEmpty and SetupAsStaticIcon reset or override the visuals without going through
 * an item.
 */
using System.Collections.Generic;
using BirdGame.Core;
using BirdGame.Items;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class HotBarCell : Control
{
    public NinePatchProgressBar ProgressBar => _progressBar.Get(this);
    public Control SelectedBacker => _selectedBacker.Get(this);
    public TextureRect ItemIcon => _itemIcon.Get(this);
    public Control Border => _border.Get(this);
    public Label QuantityCountLabel => _quantityCountLabel.Get(this);

    /// <summary>
    /// Child node paths are relative to this cell, so renaming nodes in the cell's scene must be
    /// mirrored here.
    /// </summary>
    private readonly CachedNode<NinePatchProgressBar> _progressBar = new("Stack/ProgressBar");
    private readonly CachedNode<Control> _selectedBacker = new("Stack/Item/SelectedBacker");

    private readonly CachedNode<TextureRect> _itemIcon = new("Stack/Item/Aspect/Icon");
    private readonly CachedNode<Control> _border = new("Stack/Item/Border");
    private readonly CachedNode<Label> _quantityCountLabel = new("Stack/Item/Aspect/Aligner/Wrapper/QuantityCount");
    private readonly CachedNode<HardwareButtonDisplay> _hardwareButtonDisplay = new("Stack/HStack/ButtonDisplay");
    private readonly ParentCore _core = new ParentCore();
    private string _boundAction;
    private ClientItem _item;
    /// <summary>
    /// Holds a thumbnail that was still empty when the item was shown, so it can be shown once it
    /// has content.
    /// </summary>
    private Image _pendingImage;

    private GameCoreState CoreState => _core.State(this);

    private float _totalTime;

    #region functions

    /// <summary>
    /// Starts with no selection, count or icon visible until ShowItem or SetupAsStaticIcon is
    /// called.
    /// </summary>
    public override void _EnterTree()
    {
        SelectedBacker.Visible = false;
        QuantityCountLabel.Visible = false;
        ItemIcon.Visible = false;
    }

    public override void _ExitTree()
    {
    }

    public override void _Process(double delta)
    {
        // Checked every frame; the image stays pending until it is no longer empty, then is shown
        // once and dropped.
        if (_pendingImage != null && !_pendingImage.IsEmpty())
        {
            ShowImageAsItemIcon(_pendingImage);
            _pendingImage = null;
        }

        if (_item == null)
        {
            return;
        }

        // The count is read from the inventory each frame, so the label follows consumption
        // without any explicit update call.
        if (_item.ItemId.IsConsumable())
        {
            QuantityCountLabel.Text = CoreState.SerializedState.SaveFile.Inventory.GetConsumableQuantity(_item.ItemId)
                .ToString();
        }
    }

    /// <summary>
    /// Hides border and progress bar and shows a fixed texture, for cells that show no item.
    /// </summary>
    public void SetupAsStaticIcon(Texture2D texture)
    {
        Border.Visible = false;
        ProgressBar.Visible = false;
        ItemIcon.Visible = true;
        ItemIcon.Texture = texture;
    }

    public void SetBoundAction(string actionName)
    {
        _boundAction = actionName;

        SetLabelToBoundAction();
    }

    /// <summary>
    /// Does nothing until an action name has been bound.
    /// </summary>
    private void SetLabelToBoundAction()
    {
        if (_boundAction != null)
        {
            _hardwareButtonDisplay.Get(this).DisplayAction(_boundAction);
        }
    }

    public void ShowEmpty()
    {
        _pendingImage = null;

        ItemIcon.Visible = false;

        // Only the progress bar's content is hidden, not the bar itself.
        ProgressBar.SetContentVisible(false);

        QuantityCountLabel.Visible = false;
    }

    public void ShowItem(ClientItem item)
    {
        var img = item.Thumbnail(CoreState.ThumbnailGenerator);
        // An empty thumbnail is kept for _Process to retry; a ready one is shown now and clears
        // any older pending image.
        if (img.IsEmpty())
        {
            _pendingImage = img;
        }
        else
        {
            _pendingImage = null;
            ShowImageAsItemIcon(img);
        }

        QuantityCountLabel.Visible = item.ItemId.IsConsumable();

        _item = item;
    }


    private void ShowImageAsItemIcon(Image image)
    {
        ItemIcon.Texture = ImageTexture.CreateFromImage(image);
        ItemIcon.Visible = true;
    }

    public void ShowSelectedState(bool isSelected)
    {
        SelectedBacker.Visible = isSelected;
    }

    #endregion
}
