// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// Members match the prefixes in EquipmentUpgradeEnum, but the values are unrelated, so a
	/// category has to be mapped explicitly.
	/// </summary>
	public enum EquipmentUpgradeCategoryEnum : uint
	{
		Binoculars = 332934666u,
		Camera = 2785997709u,
		Inventory = 1452796838u,
		None = 0u,
		/// <summary>
		/// The shop's utility counter sells the inventory upgrades.
		/// </summary>
		utility = Inventory,
	}
}
#pragma warning restore CS1591
