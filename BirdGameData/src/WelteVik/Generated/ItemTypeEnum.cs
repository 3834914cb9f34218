// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// Binoculars and Camera here differ in value from the same names in
	/// EquipmentUpgradeCategoryEnum.
	/// </summary>
	public enum ItemTypeEnum : uint
	{
		Binoculars = 4847958u,
		Camera = 2123443225u,
		None = 0u,
		Seeds = 1931675675u,
		Whistle = 1122122102u,
		SelfieStick = 1944003949u,
		ShinyBell = 3719383372u,
		WarpTotem = 2405252647u,
		/// <summary>
		/// Other names the game's code uses for the item types above (same uids).
		/// </summary>
		Bird = Whistle,
		Seed = Seeds,
		seedSpreader = Seeds,
		binoculars = Binoculars,
		camera = Camera,
		selfieStick = SelfieStick,
	}
}
#pragma warning restore CS1591
