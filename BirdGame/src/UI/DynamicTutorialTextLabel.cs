/*
 * Fills a 3D label with translated tutorial text for the chosen page, inserting the readable
 * keybind for each action that page mentions. The text is rebuilt when settings are saved or the
 * input type changes. Handlers are added on entering the tree and removed on exiting.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class DynamicTutorialTextLabel : Label3D
{
	private readonly ParentCore _core = new();

	[Export] private TutorialTextPage _page;
	private GameCoreState CoreState => _core.State(this);

	public override void _EnterTree()
	{
		CoreState.SerializedState.SettingsSaved += OnSettingsChanged;
		ControllerIcons.CI.InputTypeChanged += OnInputTypeChanged;
		// Renders the text once immediately, since neither event may fire before the label is
		// seen.
		OnSettingsChanged();
	}

	public override void _ExitTree()
	{
		CoreState.SerializedState.SettingsSaved -= OnSettingsChanged;
		ControllerIcons.CI.InputTypeChanged -= OnInputTypeChanged;
	}
	
	private void OnInputTypeChanged(int inputType, int controller)
	{
		Refresh();
	}

	private void OnSettingsChanged()
	{
		Refresh();
	}

	private void Refresh()
	{
		Text = ChooseText();
	}

	private string ChooseText()
	{
		return _page switch
		{
			TutorialTextPage.HowToReadyCamera => CoreState.Translated(
				"tutorial.page_1", GetBoundName("secondary_action")),
			TutorialTextPage.HowToZoomAndTakePictures => CoreState.Translated(
				"tutorial.page_2", GetBoundName("primary_action"), GetBoundName("zoom_in"), GetBoundName("zoom_out")),
			TutorialTextPage.HowToUseGuidebook => CoreState.Translated(
				"tutorial.page_3", GetBoundName("guidebook")),
			TutorialTextPage.HowToEmote => CoreState.Translated(
				"tutorial.page_4", GetBoundName("emote_wave"), GetBoundName("emote_point")),
			_ => "<???>"
		};
	}

	private string GetBoundName(string action)
	{
		// The first keybind matching the current navigation mode wins, so the order of
		// GetKeybindsForAction decides which one shows. If none match, a translated not-bound text
		// is used.
		foreach (var sa in CoreState.SerializedState.Settings.GetKeybindsForAction(action))
			if (sa.MatchesInputMode(CoreState.CurrentNavigationMode))
				return sa.HumanReadableString();
		return CoreState.Translated("keybind.not_bound");
	}
}
