/*
 * Draws a colour-cycling musical note over the nearest tweeting bird of the whistle's species,
 * provided it is within 100 units of the player's feet. SetupWithItem supplies the species from a
 * WhistleItem, and the note stays white while no species is set. Each frame, _Process advances the
 * colour and queues a redraw. _Draw then picks the bird, projects it to the screen and clamps the
 * point to the overlay's bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.Birds;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Items;

public partial class WhistleOverlay : ItemOverlay
{
	private readonly CachedResource<Texture2D> _musicalNoteTexture = new("res://Art/Player/Items/MusicA.png");

	private Color _currentColor;
	private float _elapsed;
	private BirdSpecies? _species;

	private readonly ParentWorldOwner _world = new();
	private WorldState State => _world.State(this);
	private readonly ParentCore _parentCore = new();
	private GameCoreState CoreState => _parentCore.State(this);

	public override void SetupWithItem(ClientItem item)
	{
		if (item is not WhistleItem whistle)
		{
			LocalClient.Error("Tried to use a Whistle Item overlay with something that is not a whistle");
			return;
		}
		_species = whistle.Species;
	}

	public override void _Process(double delta)
	{
		_elapsed += (float) delta;
		if (_species != null)
		{
			// Moves through five colours per second. For example, elapsed 0.7 s gives 3.5, so
			// index 3 and phase 0.5, a colour halfway between entries 3 and 4, wrapped by the
			// array length.
			var colorTimeScaled = _elapsed * 5;
			var currentColorIndex = (int) MathF.Floor(colorTimeScaled);
			var nextPhase = colorTimeScaled - currentColorIndex;

			var currentColor = _species.WhistleColors[currentColorIndex % _species.WhistleColors.Length].ToColor();
			var nextColor = _species.WhistleColors[(currentColorIndex + 1) % _species.WhistleColors.Length].ToColor();
			_currentColor = currentColor.Lerp(nextColor, nextPhase);
		}
		else
		{
			_currentColor = Godot.Colors.White;
		}

		QueueRedraw();
	}

	public override void _Draw()
	{
		var validBirds = GetValidBirds().ToList();
		// Sorting by squared distance puts the nearest bird first without needing square roots.
		validBirds.Sort((left, right) => (left.GlobalPosition - State.LocalPlayerState.FeetPosition).LengthSquared().CompareTo((right.GlobalPosition - State.LocalPlayerState.FeetPosition).LengthSquared()));
		var firstValid = validBirds.FirstOrDefault();
		if (firstValid != null && (firstValid.GlobalPosition - State.LocalPlayerState.FeetPosition).Length() < 100)
		{
			var scale = CoreState.SerializedState.Settings.ViewportScale;
			var screenPosition = State.WorldToScreenPosition(firstValid.GlobalPosition, new Vector2(scale, scale));
			// If the projection gives no screen position, nothing is drawn this frame.
			if (screenPosition == null)
			{
				return;
			}

			var texture = _musicalNoteTexture.GetOrLoad();
			var ensuredPosition = screenPosition.Value;
			// Clamping keeps the note pinned to the overlay edge when the bird is off screen.
			if (ensuredPosition.X < 0) ensuredPosition.X = 0;
			if (ensuredPosition.Y < 0) ensuredPosition.Y = 0;
			if (ensuredPosition.X > Size.X) ensuredPosition.X = Size.X;
			if (ensuredPosition.Y > Size.Y) ensuredPosition.Y = Size.Y;

			// Subtracting half the texture size centres the note on the clamped point.
			DrawTexture(texture, ensuredPosition - texture.GetSize() / 2, _currentColor);
		}
	}

	private IEnumerable<Bird> GetValidBirds()
	{
		var ids = State.BirdAiClient.AllBirdIds();
		foreach (var id in ids)
		{
			var bird = State.BirdAiClient.GetBirdMarionette(id).RealBird;
			if (bird != null && bird.Resource == _species && bird.IsTweeting())
			{
				yield return bird;
			}
		}
	}
}
