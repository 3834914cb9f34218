// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// LocalizationTable is the only table; None, at zero, is the default.
	/// </summary>
	public enum LocalizationRootTableEnum : uint
	{
		LocalizationTable = 3607430511u,
		None = 0u,
	}
}
#pragma warning restore CS1591
