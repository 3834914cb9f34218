/*
 * Shows one guidebook section as a tab that opens the section's primary page when pressed.
 * Initialize stores the section and the right page rect, sets the icon, and sets up a background
 * style box with corners rounded on the right only. Every frame, _Process requests a redraw and
 * widens the expandable root while the tab is hovered, focused or selected. _Draw then paints the
 * background behind that root; the selected tab's background is stretched to start at the right
 * page's right edge. Until Initialize runs, a press does nothing.
 */
using BirdGame.Core;
using BirdGame.DesktopUI;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;
using Godot;

namespace BirdGame.Guidebook;

public partial class GuidebookTabButton : Button {
	private readonly CachedNode<Control> _expandableRoot = new("ExpandableRoot");
	private readonly ParentCore _parentCore = new();
	private readonly CachedNode<TextureRect> _textureRect = new("ExpandableRoot/HBoxContainer/IconHolder/TextureRect");

	private GuidebookSection _section;
	private Rect2Provider _rightPageRect = new();
	private StyleBoxFlat _styleBoxFlat = new();

	private GameCoreState CoreState => _parentCore.State(this);

	private Control ExpandableRoot => _expandableRoot.Get(this);

	public void Initialize(GuidebookSection section, Rect2Provider rightPageRect) {
		_section = section;
		_textureRect.Get(this).Texture = section.TabIcon;
		_textureRect.Get(this).Modulate = section.TabColorForeground;
		_styleBoxFlat.BgColor = section.TabColorBackground;
		_styleBoxFlat.DrawCenter = true;
		_styleBoxFlat.CornerRadiusBottomLeft = 0;
		_styleBoxFlat.CornerRadiusTopLeft = 0;
		_styleBoxFlat.CornerRadiusBottomRight = 15;
		_styleBoxFlat.CornerRadiusTopRight = 15;
		_rightPageRect = rightPageRect;
	}

	public override void _Pressed() {
		GuidebookSection section = _section;
		// Skips the press when no section has been set yet.
		if (section != null) {
			CoreState.CurrentGuidebookUiState.GoToPage(section.PrimaryPage);
		}
	}

	public override void _Draw() {
		Rect2 globalRect = ExpandableRoot.GetGlobalRect();
		if (IsSelected()) {
			Rect2 rect = globalRect;
			// When selected, the background starts at the right page's right edge at the tab's own
			// height. Setting End afterwards keeps the tab's far edge, so a page ending at X 400
			// and a tab spanning 420 to 520 give a background from 400 to 520.
			rect.Position = new Vector2(_rightPageRect.Value.End.X, globalRect.Position.Y);
			rect.End = globalRect.End;
			globalRect = rect;
		}
		// Trims 3 px from the top and from the bottom, so a 40 px tall tab gets a 34 px
		// background.
		globalRect = globalRect.GrowIndividual(0f, -3f, 0f, -3f);
		Rect2 localRect = globalRect;
		// Makes the rect relative to the expandable root's global position before drawing.
		localRect.Position = globalRect.Position - ExpandableRoot.GetGlobalRect().Position;
		DrawStyleBox(_styleBoxFlat, localRect);
	}

	public override void _Process(double delta) {
		// Redraws every frame so the background follows the current selection and page rect.
		QueueRedraw();
		if (IsFocusedOrHovered() || IsSelected()) {
			ExpandableRoot.OffsetRight = 25f;
		} else {
			ExpandableRoot.OffsetRight = 0f;
		}
	}

	private bool IsFocusedOrHovered() {
		// In pointer mode the hover state counts; in any other mode focus counts.
		if (CoreState.CurrentNavigationMode == NavigationMode.Pointer) {
			return IsHovered();
		}
		return HasFocus();
	}

	private bool IsSelected() {
		return ReferenceEquals(CoreState.CurrentGuidebookUiState.CurrentSection(), _section);
	}

	private bool ShouldShowExpanded() {
		return HasFocus();
	}
}
