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
	}
}
#pragma warning restore CS1591
