// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// Mouth styles keyed by uint values, sixteen lettered members plus None, and no two members
	/// share a value.
	/// </summary>
	public enum CosmeticMouthEnum : uint
	{
		MouthA = 3587483543u,
		MouthB = 4049734416u,
		MouthC = 1144994456u,
		MouthD = 3032437365u,
		MouthE = 2102920544u,
		MouthF = 2671169291u,
		MouthG = 1437983085u,
		MouthH = 1980668300u,
		MouthI = 3303325554u,
		MouthJ = 3004871786u,
		MouthK = 575534693u,
		MouthL = 195258637u,
		MouthM = 2056570340u,
		MouthN = 3367809248u,
		MouthO = 4049326206u,
		MouthP = 1773249864u,
		/// <summary>
		/// Zero, the default for a field of this type.
		/// </summary>
		None = 0u,
	}
}
#pragma warning restore CS1591
