/*
 * Shows a titled color picker and re-raises the picker's color changes as ColorChanged. The picker
 * scene is only instantiated on the first frame the selector is visible in the tree, after which
 * processing is switched off so this happens once. Setup may run before that: the starting color
 * is then kept in _deferredColor and applied when the picker is built.
 */
namespace BirdGame.Cosmetic;

using BirdGame.UI;
using Godot;
using WelteVikGodot.Core;

public partial class ColorSelector : Control
{
    private readonly CachedNode<Control> _content = new("Content");
    private readonly CachedPackedScene<ColorPicker> _sparseColorPicker = new("res://Scenes/UI/SparseColorPicker.tscn");
    private readonly CachedNode<Label> _title = new("Title");
    private readonly CachedAncestor<CosmeticsMenuTabColor> _parentColorTab = new();
    private ColorPicker _colorPicker = null!;
    private Color _deferredColor;

    private Control Content => _content.Get(this);

    public event Action<Color>? ColorChanged;

    public override void _Ready() => Content.QueueFreeAllChildren();

    public override void _Process(double delta)
    {
        if (IsVisibleInTree())
        {
            // Lazy init: only instantiate the ColorPicker once the tab is actually visible.
            _colorPicker = _sparseColorPicker.LoadAndInstantiate();
            _colorPicker.Color = _deferredColor;
            AddChild(_colorPicker);
            _colorPicker.ColorChanged += OnColorPickerColorSelected;
            // The first visible control in the picker with full focus mode is offered as default
            // focus to the ancestor color tab; with no such ancestor nothing is set.
            _parentColorTab.GetOrNull(this)?.SetDefaultFocusIfNotAlready(GetFirstFocusNodeOfColorPicker(_colorPicker));
            SetProcess(false);
        }
    }

    private Godot.Control? GetFirstFocusNodeOfColorPicker(ColorPicker colorPicker)
    {
        return colorPicker.GetAllDescendants(true).OfType<Godot.Control>().FirstOrDefault(c => c.IsVisibleInTree() && c.FocusMode == FocusModeEnum.All);
    }

    private void OnColorPickerColorSelected(Color color) => ColorChanged?.Invoke(color);

    public void Setup(string title, Color startingColor)
    {
        _title.Get(this).Text = title;
        // A null picker means it has not been built yet, so the color waits in _deferredColor.
        if (_colorPicker != null)
        {
            _colorPicker.Color = startingColor;
        }
        else
        {
            _deferredColor = startingColor;
        }
    }
}
