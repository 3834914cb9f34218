/*
 * Holds one button's strength for this frame and the last, from which press and release edges are
 * derived.
 */
namespace BirdGame.Core;

public readonly record struct InputButtonState(
	float PreviousStrength,
	float CurrentStrength,
	bool HeardPress)
{
	public static InputButtonState Empty { get; } = new(0, 0, false);
	
	public float Strength => CurrentStrength;
	public bool IsPressed => CurrentStrength > 0;
	/// <summary>
	/// A just-press needs the heard-press flag as well as a rise from zero strength.
	/// </summary>
	public bool WasJustPressed => HeardPress && IsPressed && PreviousStrength == 0;
	public bool WasJustReleased => !IsPressed && PreviousStrength > 0;
}
