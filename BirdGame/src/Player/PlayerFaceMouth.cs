/*
 * Animates a mouth sprite. Each SetMouthOpenAmount call above 0.01 shows the open texture and
 * stretches the sprite vertically. Once 0.15 seconds pass without another call, _Process eases the
 * height back to rest and swaps in the closed texture when it is near rest.
 */
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Player;

public partial class PlayerFaceMouth : PlayerFacePart
{
	private CosmeticMouth _mouth;
	private bool _mouthIsOpen;
	private float _mouthOpenTimer;
	private Vector3 _startingScale;

	public override void _Ready2()
	{
		_startingScale = Scale;
	}

	public void SetMouthOpenAmount(float amount)
	{
		if (amount < 0.01)
		{
			return;
		}

		_mouthOpenTimer = 0.15f;

		if (_mouth != null)
		{
			Texture = _mouth.Open;
		}

		// An amount of 0.05 gives scaleY 1.0, so a rest height of 1 targets 2, which is the clamp
		// maximum.
		var scaleY = amount * 20;
		SetMouthScale(_startingScale.Y + _startingScale.Y * scaleY);
	}

	private void SetMouthScale(float targetY)
	{
		// Height is clamped to 0..2, and width narrows by a quarter of the height gain but never
		// below half the rest width.
		targetY = Mathf.Clamp(targetY, min: 0, max: 2);
		var minX = _startingScale.X * 0.5f;

		var scaleDelta = targetY - _startingScale.Y;
		var xScaleDelta = scaleDelta * 0.25f;

		var scale = _startingScale;
		scale.Y = targetY;
		scale.X = Mathf.Max(_startingScale.X - xScaleDelta, minX);

		Scale = scale;
	}

	public override void _Process(double delta)
	{
		_mouthOpenTimer -= (float) delta;

		if (_mouthOpenTimer <= 0)
		{
			var currentScaleY = Scale.Y;
			// Each frame closes 5% of the remaining gap to the rest height.
			SetMouthScale(float.Lerp(currentScaleY, _startingScale.Y, 0.05f));

			if (Mathf.Abs(Scale.Y - _startingScale.Y) < 0.1f)
			{
				if (_mouth != null)
				{
					Texture = _mouth.Closed;
				}
			}
		}
	}

	public void SetMouth(CosmeticMouth mouth)
	{
		_mouth = mouth;

		Texture = mouth.Closed;
	}

	protected override void OnCosmeticsApplied(CosmeticsStructure cosmeticsStructure)
	{
		SetMouth(cosmeticsStructure.Mouth.ReadOrDefault());
	}
}
