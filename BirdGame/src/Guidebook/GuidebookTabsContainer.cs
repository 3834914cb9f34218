/*
 * Builds the guidebook tab strip: Initialize clears existing tabs, then creates one tab button for
 * each section that is not hidden. All the tabs share the same right page rect.
 */
using BirdGame.Core;
using BirdGame.DesktopUI;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;
using Godot;

namespace BirdGame.Guidebook;

public partial class GuidebookTabsContainer : Control {
	private readonly ParentCore _parentCore = new();
	private readonly CachedPackedScene<GuidebookTabButton> _tabPrefab = new("res://Scenes/UI/GuidebookTab.tscn");

	private GameCoreState CoreState => _parentCore.State(this);

	private WorldState State => CoreState?.WorldState;

	public void Initialize(Rect2Provider rightPageRect) {
		// QueueFree is deferred, so the old tabs stay children until the end of the frame.
		this.QueueFreeAllChildren();
		if (State != null) {
			foreach (GuidebookSection item in CoreState.CurrentGuidebookUiState.AllSectionsExcludingHidden()) {
				GuidebookTabButton tab = _tabPrefab.LoadAndInstantiate();
				tab.Initialize(item, rightPageRect);
				AddChild(tab);
			}
		}
	}
}
