// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// Footstep sound sets by surface, keyed by uint values with None as 0.
	/// </summary>
	public enum FootstepSoundsEnum : uint
	{
		Fall = 2258410061u,
		Grass = 3729711969u,
		Marsh = 4288208576u,
		None = 0u,
		Snow = 999927629u,
		Stone = 1575378493u,
		Water = 4013988516u,
		Wood = 3352858848u,
		/// <summary>
		/// Shares Water's value, so the two names cannot be told apart at runtime and ToString may
		/// print either.
		/// </summary>
		Underwater = Water,
	}
}
#pragma warning restore CS1591
