// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// Eye styles keyed by uint values; the numbers follow no order, so comparing them says nothing
	/// about the letters A to P.
	/// </summary>
	public enum CosmeticEyeEnum : uint
	{
		EyeA = 348034179u,
		EyeB = 2288045844u,
		EyeC = 2320110067u,
		EyeD = 1867141499u,
		EyeE = 1762051473u,
		EyeF = 3477269602u,
		EyeG = 849303176u,
		EyeH = 1016940498u,
		EyeI = 2424018003u,
		EyeJ = 1763143552u,
		EyeK = 669857399u,
		EyeL = 1080130811u,
		EyeM = 2667424795u,
		EyeN = 3210079594u,
		EyeO = 801877777u,
		EyeP = 503695825u,
		/// <summary>
		/// Zero, so an unset field of this type reads as None.
		/// </summary>
		None = 0u,
	}
}
#pragma warning restore CS1591
