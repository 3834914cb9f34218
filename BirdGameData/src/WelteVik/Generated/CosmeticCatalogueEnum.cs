// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// None is zero and is therefore the default when no catalogue is set.
	/// </summary>
	public enum CosmeticCatalogueEnum : uint
	{
		BaseCosmetics = 1082749154u,
		FriendlyIndies = 2238233546u,
		None = 0u,
		/// <summary>
		/// SupporterPack here has a different value from DlcEnum.SupporterPack, so the two enums
		/// cannot be cast into each other.
		/// </summary>
		SupporterPack = 1509236035u,
	}
}
#pragma warning restore CS1591
