/*
 * Shows one table entry as a label, a button, a slider or a fixed-height spacer, with its child
 * nodes found by name through CachedNode. Each Display method first hides all five children,
 * including the image, and then shows just the one it sets up, so calls can switch a cell between
 * kinds in any order. AppliedSteamId is written by the owning column and read back to decide
 * whether a cell can keep its current control.
 */
using System;
using System.Runtime.InteropServices;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class TableCell : Control
{
    private readonly CachedNode<Button> _button = new("Button");
    private readonly CachedNode<Label> _label = new("Label");
    private readonly CachedNode<SecretSlider> _slider = new("SecretSlider");
    private readonly CachedNode<Control> _spacer = new("Spacer");

    private readonly CachedNode<TextureRect> _textureRect = new("Image");
    private Callable? _previousButtonCallable;
    public TextureRect TextureRect => _textureRect.Get(this);
    public Label Label => _label.Get(this);
    public Button Button => _button.Get(this);
    public SecretSlider SecretSlider => _slider.Get(this);
    public Control Spacer => _spacer.Get(this);

    /// <summary>
    /// Names the control whose height a spacer copies.
    /// </summary>
    public enum SpacerElement
    {
        Slider,
        Button,
        Label
    }
    
    /// <summary>
    /// Stays zero until a column records a nonzero player id, and keeps the last such id after
    /// that.
    /// </summary>
    public ulong AppliedSteamId { get; set; }

    public void DisplayText(string text)
    {
        HideEverything();
        
        Label.Visible = true;
        Label.Text = text;
    }

    public void DisplayButton(string buttonText, Action onPressed)
    {
        HideEverything();
        
        Button.Visible = true;
        Button.Text = buttonText;
        
        // On the first call nothing is stored yet, so no disconnect is attempted.
        if (_previousButtonCallable != null)
            Button.Disconnect(BaseButton.SignalName.Pressed, _previousButtonCallable.Value);
        
        _previousButtonCallable = Callable.From(onPressed);
        
        Button.Pressed += onPressed;
    }

    public void DisplaySlider(SliderValues sliderValues, Action<float> onValueAssigned)
    {
        HideEverything();

        SecretSlider.Visible = true;
        SecretSlider.Setup(sliderValues);
        SecretSlider.SetCallable(onValueAssigned);
    }

    /// <summary>
    /// Keeps the row as tall as the hidden control would have been; for example, if the button
    /// currently measures 31 pixels high, the spacer gets a 31 pixel minimum height. An enum value
    /// outside the three named ones throws.
    /// </summary>
    public void DisplaySpacerInSubstituteForElement(SpacerElement element)
    {
        var size = element switch
        {
            SpacerElement.Slider => SecretSlider.Size.Y,
            SpacerElement.Button => Button.Size.Y,
            SpacerElement.Label => Label.Size.Y,
            _ => throw new ArgumentOutOfRangeException(nameof(element), element, null)
        };
        
        DisplaySpacerExactPixels(size);
    }
    
    public void DisplaySpacerExactPixels(float size)
    {
        HideEverything();
        
        // Width is zero so only the height is forced and the container still decides the width.
        Spacer.CustomMinimumSize = new Vector2(0, size);
        Spacer.Visible = true;
    }

    private void HideEverything()
    {
        Label.Visible = false;
        TextureRect.Visible = false;
        Button.Visible = false;
        SecretSlider.Visible = false;
        Spacer.Visible = false;
    }
}
