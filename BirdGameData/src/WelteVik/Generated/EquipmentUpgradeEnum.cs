// This code is auto-generated, don't manually edit it.
#pragma warning disable CS1591

using System;
using Component = WelteVik.Runtime.Component;
using GodotArray = Godot.Collections.Array;
namespace WelteVik.Generated
{
	/// <summary>
	/// ScrapbookPage has none of the Binoculars, Camera or Inventory prefixes, so a category cannot
	/// be read off its name alone.
	/// </summary>
	public enum EquipmentUpgradeEnum : uint
	{
		BinocularsHighlightBirds = 193799287u,
		BinocularsHighlightLifers = 4176874944u,
		BinocularsHighlightPlayers = 1091046780u,
		BinocularsHighlightShinies = 2688577850u,
		/// <summary>
		/// This small value is still a full identifier; magnitude carries no meaning in these
		/// enums.
		/// </summary>
		CameraFilmCapacity = 2576991u,
		CameraIdentifyBird = 1911774488u,
		CameraShowPoses = 1836381538u,
		CameraZoomLevel = 62433716u,
		InventoryIncreaseCapacity = 1529179307u,
		None = 0u,
		ScrapbookPage = 4273985996u,
		/// <summary>
		/// Names the game's code uses for the upgrades above (same uids).
		/// </summary>
		Birding = BinocularsHighlightBirds,
		Lifer = BinocularsHighlightLifers,
		PeoplePower = BinocularsHighlightPlayers,
		ShinyDetector = BinocularsHighlightShinies,
		CameraBirdPreview = CameraIdentifyBird,
		CameraMoreNotches = CameraZoomLevel,
		GuidebookNeighborPreview = CameraShowPoses,
		StartingGuidebookPages = ScrapbookPage,
	}
}
#pragma warning restore CS1591
