// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// Game languages keyed by uint values; None is 0, the default of an unset field.
	/// </summary>
	public enum LocaleEnum : uint
	{
		ChineseSimplified = 153734008u,
		English = 632594830u,
		French = 3773531450u,
		German = 1348086716u,
		Japanese = 4228018646u,
		None = 0u,
		Polish = 2821021376u,
		PortugueseBrazil = 2049019904u,
		/// <summary>
		/// Has its own value, distinct from every language entry, so code can check for it
		/// directly.
		/// </summary>
		RandomLocale = 1176497046u,
		Russian = 2900432950u,
		Spanish = 3178793665u,
	}
}
#pragma warning restore CS1591
