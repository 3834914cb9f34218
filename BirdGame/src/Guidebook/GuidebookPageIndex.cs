/*
 * Builds a guidebook index page as a grid with one row per bird species: a name button that opens
 * that bird's page, four pose star cells and a shiny-sighting cell. Initialize clears the grid and
 * refills it based on the current spread: birds that prefer a biome spread's biome, or all birds
 * ordered for the current level (Forest when there is no world state) on the top-level spread.
 * Each entry in _columns pairs a header builder with a cell builder, so header and row cells are
 * added in the same order. After each Initialize, the first _Process call defers a scroll to the
 * top and only then turns follow-focus back on.
 */
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using Godot.Collections;
using WelteVik.Generated;
using WelteVikGodot.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BirdGame.Guidebook
{
	[GlobalClass]
	public partial class GuidebookPageIndex : GuidebookPage
	{
		public override void Initialize(LeftOrRight side)
		{
			// Resetting this makes the next _Process schedule a scroll to the top, even when the
			// top-level list below is reused.
			_hasUpdatedOnce = false;
			// Follow-focus is off until ScrollToTop runs, so the scroll position is not moved by
			// focus while the page is being set up.
			_scrollContainer.Get(this).FollowFocus = false;

			var state = CoreState.CurrentGuidebookUiState;
			// The top-level list does not depend on a biome, so one already built is kept as it
			// is.
			if (state.CurrentPage is GuidebookSpreadTopLevel && _hasInitializedAsTopLevel)
			{
				return;
			}

			ClearAndAddHeader();

			// Cleared here so that after a biome list is built, the next top-level visit rebuilds
			// instead of reusing the grid.
			_hasInitializedAsTopLevel = false;
			if (state.CurrentPage is GuidebookSpreadBiome biome)
			{
				foreach (var bird in GameConstants.AllBirdData.AllBirdSpeciesInEntireGameSorted())
				{
					if (bird.PreferredBiomes.Contains(biome.Biome.UidAsEnum()))
					{
						AddRow(bird);
					}
				}
			}
			if (state.CurrentPage is GuidebookSpreadTopLevel)
			{
				_hasInitializedAsTopLevel = true;
				foreach (var bird in GameConstants.AllBirdData
					.AllBirdSpeciesSortedForLevel(CoreState.WorldState?.CurrentLevel ?? LevelEnum.Forest))
				{
					AddRow(bird);
				}
			}
		}

		public override void _Process(double delta)
		{
			// Runs once per Initialize; the scroll is deferred so it happens after the current
			// processing step.
			if (!_hasUpdatedOnce)
			{
				CallDeferred(MethodName.ScrollToTop);
				_hasUpdatedOnce = true;
			}
		}

		private void ScrollToTop()
		{
			_scrollContainer.Get(this).SetVScroll(0);
			_scrollContainer.Get(this).FollowFocus = true;
		}

		private GridContainer Grid => _grid.Get(this);
		private readonly CachedNode<GridContainer> _grid = new($"VBoxContainer/ScrollContainer/Grid");
		private readonly CachedNode<ScrollContainer> _scrollContainer = new($"VBoxContainer/ScrollContainer");
		/// <summary>
		/// Six columns, so each row adds six children to the grid, and the header adds six as well.
		/// </summary>
		private readonly Column[] _columns = [
			new(
				(self) =>
				{
					self.AddEmptyCell();
				},
				(self, bird) =>
				{
					self.AddBirdButtonCell(bird);
				}
			),
			new(
				(self) =>
				{
					self.AddIconCell("res://Art/UI/PoseFront.png");
				},
				(self, bird) =>
				{
					self.AddStarsCell(bird, GuidebookPose.Front);
				}
			),
			new(
				(self) =>
				{
					self.AddIconCell("res://Art/UI/PoseFlying.png");
				},
				(self, bird) =>
				{
					self.AddStarsCell(bird, GuidebookPose.Flying);
				}
			),
			new(
				(self) =>
				{
					self.AddIconCell("res://Art/UI/PoseSide.png");
				},
				(self, bird) =>
				{
					self.AddStarsCell(bird, GuidebookPose.Side);
				}
			),
			new(
				(self) =>
				{
					self.AddIconCell("res://Art/UI/PoseBack.png");
				},
				(self, bird) =>
				{
					self.AddStarsCell(bird, GuidebookPose.Back);
				}
			),
			new(
				(self) =>
				{
					self.AddIconCell("res://Art/UI/Sparkle.png");
				},
				(self, bird) =>
				{
					self.AddShinyCell(bird);
				}
			)
		];

		private Button? _firstButton;
		private bool _hasInitializedAsTopLevel;
		private bool _hasUpdatedOnce;

		private void ClearAndAddHeader()
		{
			// Children are queue-freed rather than removed at once; _firstButton is reset so the
			// first button of the new rows becomes the default focus.
			Grid.QueueFreeAllChildren();
			_firstButton = null;
			foreach (var (addHeader, _) in _columns)
			{
				addHeader(this);
			}
		}
		private void AddRow(BirdSpecies bird)
		{
			foreach (var (_, addCell) in _columns)
			{
				addCell(this, bird);
			}
		}
		private Button AddBirdButtonCell(BirdSpecies bird)
		{
			var button = new Button()
			{
				CustomMinimumSize = new Vector2(200, 0),
				Text = CoreState.Translated(bird.BirdNameLocalized),
				TextOverrunBehavior = TextServer.OverrunBehavior.TrimEllipsis,
				SizeFlagsHorizontal = SizeFlags.ExpandFill,
			};
			button.Pressed += () =>
			{
				CoreState.CurrentGuidebookUiState.GoToBirdPage(bird, startAfterCurrent: true);
			};
			// Only the first button added since the last clear is kept.
			if (!_firstButton.IsValid())
			{
				_firstButton = button;
			}
			Grid.AddChild(button);
			return button;
		}

		private RichTextLabel AddRichTextCell()
		{
			var label = new RichTextLabel()
			{
				FitContent = true,
				ScrollActive = false,
				AutowrapMode = TextServer.AutowrapMode.Off,
				HorizontalAlignment = HorizontalAlignment.Center,
				BbcodeEnabled = true,
				FocusMode = FocusModeEnum.None,
			};
			Grid.AddChild(label);
			return label;
		}

		private Control AddEmptyCell()
		{
			var control = new Control();
			Grid.AddChild(control);
			return control;
		}

		private void AddShinyCell(BirdSpecies bird)
		{
			var label = AddRichTextCell();

			// Sightings are keyed by the species enum cast to uint; a missing key yields 0, which
			// shows a dot.
			var seenAmount =
				CoreState.SerializedState.SaveFile.History.ShinySightings
				.GetValueOrDefault((uint)bird.UidAsEnum());
			if (seenAmount > 0)
			{
				label.AppendText(GetCheckmarkBbCode());
			}
			else
			{
				label.AppendText(".");
			}
		}
		private RichTextLabel AddIconCell(string path)
		{
			var label = AddRichTextCell();
			label.AppendText($"[img width=32 height=32 color=222222]{path}[/img]");
			return label;
		}
		private void AddStarsCell(BirdSpecies bird, GuidebookPose pose)
		{
			var key = new GuidebookKey(bird.UidAsEnum(), pose);
			var entry = CoreState.SerializedState.SaveFile.Guidebook.GetValueOrDefault(key);
			var hasAllStarsForBird = false;
			// When the bird's obtained star count equals the total possible, every star cell in
			// its row is drawn orange instead.
			if (CoreState.SerializedState.SaveFile.Guidebook.CountObtainedStarsForBird(bird.UidAsEnum())
				== CoreState.SerializedState.SaveFile.Guidebook.TotalPossibleStarsForBird())
			{
				hasAllStarsForBird = true;
			}
			var amount = entry?.StarCount ?? 0;
			var hasData = entry?.HasData ?? false;
			var label = AddRichTextCell();

			if (amount > 0)
			{
				var starColorBackground = Color.FromHtml("222222");
				var starColorFilled = Colors.DodgerBlue;
				// The tint moves from dark grey toward blue by amount / 3, e.g. 1 star is one
				// third of the way and 3 stars is full blue.
				var starColor = starColorBackground.Lerp(starColorFilled, amount / 3f);
				if (hasAllStarsForBird)
				{
					starColor = Colors.DarkOrange;
				}

				// The texture is chosen by star count, e.g. StarsCompact2.png for two stars.
				var path = $"res://Art/UI/StarsCompact{amount}.png";
				label.AddImage(path.LoadTyped<Texture2D>(),
					width: 32, height: 32, starColor);
			}
			else if (hasData)
			{
				// An entry with data but no stars shows 0; no entry at all shows a dot.
				label.AppendText("0");
			}
			else
			{
				label.AppendText(".");
			}
		}

		private static string GetCheckmarkBbCode()
		{
			return "[img width=32 height=32 color=222222]res://Art/UI/IconYesWhite.png[/img]";
		}

		public override Control? GetDefaultFocusNode()
		{
			// Null when no rows were added.
			return _firstButton;
		}

		/// <summary>
		/// Positional, so the foreach loops can deconstruct each column into its header and cell
		/// actions.
		/// </summary>
		private readonly record struct Column(
			Action<GuidebookPageIndex> AddHeader,
			Action<GuidebookPageIndex, BirdSpecies> AddCell)
		{
			public Action<GuidebookPageIndex> AddHeader { get; init; } = AddHeader;
			public Action<GuidebookPageIndex, BirdSpecies> AddCell { get; init; } = AddCell;
		}
	}
}
