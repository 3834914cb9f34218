// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// None, at zero, is the default and names no level.
	/// </summary>
	public enum LevelEnum : uint
	{
		DemoMap = 2643322065u,
		GooseLake = 853044554u,
		None = 0u,
		/// <summary>
		/// Names the game's code uses: the full game's level, and no level.
		/// </summary>
		Forest = GooseLake,
		TestArea1 = GooseLake,
		NotSet = None,
	}
}
#pragma warning restore CS1591
