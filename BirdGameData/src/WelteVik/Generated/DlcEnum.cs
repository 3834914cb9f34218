// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// None, at zero, is the default; only SupporterPack names an actual pack.
	/// </summary>
	public enum DlcEnum : uint
	{
		None = 0u,
		SupporterPack = 3022658359u,
	}
}
#pragma warning restore CS1591
