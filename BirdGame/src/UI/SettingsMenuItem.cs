/*
 * Builds one settings row from a label and a single widget: a dropdown, a button (plain,
 * full-width or On/Off toggle) or a slider, chosen by whichever Initialize method is called. Each
 * Initialize method first hides every widget and then shows only its own, so the last one called
 * decides the row's mode. Child nodes are fetched through cached wrappers at fixed relative paths.
 * Each frame, if tooltip text is set and the row is focused (keyboard/controller) or hovered
 * (mouse), the row asks the nearest tooltip-owning ancestor to show it. GetDefaultFocusNode and
 * DebugInfo both work from which widget is visible.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;


namespace BirdGame.UI;

public partial class SettingsMenuItem : Control
{
	private readonly CachedNode<Label> _label = new("LabelContainer/Label");
	private readonly CachedNode<Control> _labelContainer = new("LabelContainer");
	
	private readonly CachedNode<OptionButton> _dropdown = new("List/DropdownContainer/Dropdown");
	private readonly CachedNode<Control> _dropdownContainer = new("List/DropdownContainer");
	private readonly CachedNode<Label> _dropdownLabel = new("List/DropdownContainer/Label");
	
	private readonly CachedNode<Button> _button = new("List/Button");
	private readonly CachedNode<SecretSlider> _slider = new("List/SecretSlider");

	private readonly CachedAncestor<ITooltipOwner> _tooltipOwner = new();
	private readonly ParentCore _core = new();

	private string? _tooltipText;

	private GameCoreState CoreState => _core.State(this);

	private Label Label => _label.Get(this);
	private Control LabelContainer => _labelContainer.Get(this);
	private OptionButton Dropdown => _dropdown.Get(this);
	private Control DropdownContainer => _dropdownContainer.Get(this);
	private Label DropdownLabel => _dropdownLabel.Get(this);
	public Button Button => _button.Get(this);
	public SecretSlider Slider => _slider.Get(this);
	
	/// <summary>
	/// The label is left as it is, so after this call only the label shows until the caller reveals
	/// its own widget.
	/// </summary>
	private void HideEverything()
	{
		DropdownContainer.Hide();
		Slider.Hide();
		Button.Hide();
	}

	/// <summary>
	/// With the label container hidden, the widget list is the only visible part of the row.
	/// </summary>
	private void MakeFullWidth()
	{
		LabelContainer.Visible = false;
	}
	
	public void SetLabel(string label)
	{
		Label.Text = label;
	}

	public void InitializeDropdown(int startingIndex, IEnumerable<DropdownItem> items)
	{
		HideEverything();
		DropdownContainer.Show();
		Dropdown.Clear();

		// The items are copied into a list once, so the selection handler and UpdateDescription
		// both read the same list.
		var itemList = items.ToList();

		foreach (var item in itemList)
		{
			Dropdown.AddItem(item.Name, item.Id);
		}

		// The selected position is matched against each item's Index to find the item. Its
		// OnSelect callback runs if it has one, and then the description label is updated.
		Dropdown.ItemSelected += index =>
		{
			var  item = itemList.FirstOrDefault(a => a.Index == index);
			item.OnSelect?.Invoke();
			
			UpdateDescription((int)index);
		};

		Dropdown.Selected = startingIndex;
		// The description is set directly for the starting index, so the label is correct before
		// any user selection.
		UpdateDescription(startingIndex);
		
		return;

		void UpdateDescription(int index)
		{
			// This reads by list position, so index must be between 0 and the item count minus
			// one. A null or whitespace description hides the label.
			var dropdownItem = itemList[index];
			var description = dropdownItem.Description;
			DropdownLabel.Text = description;
			DropdownLabel.Visible = !string.IsNullOrWhiteSpace(description);
		}
	}

	public sealed override void _Process(double delta)
	{
		if (_tooltipText is null) return;
		if (!IsFocusedOrHovered()) return;

		var globalRect = GetGlobalRect();
		// For example, a row at x=100 with width 300 gives a zero-width anchor at x=400 with the
		// row's Y and height. The tooltip therefore appears to the right of the row.
		var tooltipRect = globalRect with
		{
			Position = globalRect.Position with { X = globalRect.End.X },
			Size = globalRect.Size with { X = 0 }
		};

		var rect2Provider = new Rect2Provider(tooltipRect);
		// Nothing is requested when no tooltip owner ancestor exists. The request repeats every
		// frame while the row stays focused or hovered.
		_tooltipOwner.GetOrNull(this)?.RequestTooltip(rect2Provider, _tooltipText);
	}

	/// <summary>
	/// In keyboard/controller navigation mode, returns whether any control has focus.
	/// In mouse navigation mode, returns whether any control is hovered.
	/// </summary>
	public bool IsFocusedOrHovered()
	{
		if (CoreState.CurrentNavigationMode == NavigationMode.Mouse)
		{
			return IsAnyPartHovered();
		}
		
		return AnyPartHasFocus();
	}

	private bool AnyPartHasFocus()
	{
		// The slider's focus is checked on its inner GodotSlider, which is also the node that
		// GetDefaultFocusNode returns for slider rows.
		return Button.HasFocus() || Dropdown.HasFocus() || Slider.GodotSlider.HasFocus();
	}

	private bool IsAnyPartHovered()
	{
		return Button.IsHovered() || Dropdown.IsHovered() || Slider.IsHovered();
	}
	
	public void InitializeToggle(bool startingState, Action<bool> onToggle)
	{
		HideEverything();
		Button.Show();
		
		// The closure captures currentState, so each press flips the row's own copy, updates the
		// button text and then reports the new value.
		var currentState = startingState;
		
		ShowButtonAsToggle(startingState);
		
		Button.Pressed += () =>
		{
			currentState = currentState is false;
			ShowButtonAsToggle(currentState);
			onToggle.Invoke(currentState);
		};
	}

	public void InitializeButton(string text, Action onPressed)
	{
		HideEverything();
		Button.Show();

		Button.Text = text;
		Button.Pressed += onPressed;
	}

	/// <summary>
	/// Updates button label. Use only for not full width menu items.
	/// </summary>
	public void UpdateButtonText(string text)
	{
		Button.Text = text;
	}
	
	public void InitializeAsSlider(float startingValue, SettingsRangeAttribute settingsRangeAttribute, Action<float> onNewValueAssigned)
	{
		HideEverything();
		Slider.Show();

		// The range attribute supplies the slider values, and its starting value is replaced by
		// the current setting before Setup.
		var values = settingsRangeAttribute.GetSliderValues();
		values.StartingValue = startingValue;
		Slider.Setup(values);
		
		Slider.ValueAssigned += onNewValueAssigned;
	}

	/// <summary>
	/// Changes button label to "On" or "Off". Works both for toggle and full button.
	/// </summary>
	public void ShowButtonAsToggle(bool state)
	{
		if (state)
		{
			Button.Text = CoreState.Translated("settings.on");
			return;
		}
		
		Button.Text = CoreState.Translated("settings.off");
	}

	public void InitializeFullButton(Action action)
	{
		// The button caption is taken from the label's current text, so SetLabel must be called
		// before this.
		MakeFullWidth();
		InitializeButton(Label.Text, action);
	}
	
	public Control? GetDefaultFocusNode()
	{
		// Checks run in priority order: dropdown, then button, then slider. A row with none
		// visible returns null.
		if (Dropdown.IsVisibleInTree())
		{
			return Dropdown;
		}
		
		if (Button.IsVisibleInTree())
		{
			return Button;
		}

		if (Slider.IsVisibleInTree())
		{
			return Slider.GodotSlider;
		}
	
		return null;
	}
	
	public void AddTooltip(TranslatedString description)
	{
		// A failed translation clears any earlier tooltip, so _Process stops requesting one.
		if (description.Result == TranslationResult.Failure)
		{
			_tooltipText = null;
			return;
		}
		
		_tooltipText = description.Content;
	}
	
	public string DebugInfo()
	{
		// For example, a row labelled "Volume" set up as a slider gives "Volume: Slider", and a
		// three-item dropdown gives "Label: Dropdown (3)".
		var str = string.Empty;
		
		str += Label.Text + ": ";
		
		if (Dropdown.IsVisibleInTree())
		{
			str += $"Dropdown ({Dropdown.ItemCount})";
		}
		
		if (Button.Visible)
		{
			str += $"Button ({Button.Text})";
		}

		if (Slider.Visible)
		{
			str += "Slider";
		}
		
		return str;
	}
}
