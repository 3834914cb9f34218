/*
 * Holds the root object of the player's save, serialized with Newtonsoft.Json under the snake_case
 * names in the attributes. It collects every photo name that the camera roll, film, guidebook,
 * scrapbook and point-of-interest lists refer to, which PhotographDb uses to find unused photo
 * files. It also works out film capacity from the inventory upgrade level and carries out
 * purchases against the wallet.
 */
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;


public class SaveFile
{
	[JsonProperty("format_version")]
	public SaveFileVersionHistory FormatVersion { get; set; } = SaveFileVersionHistory.FullGameLaunch;
	
	[JsonProperty("has_seen_telemetry_consent")]
	public bool HasFinishedTelemetryFlow { get; set; }
	
	[JsonProperty("cosmetics")]
	public Cosmetics Cosmetics { get; set; } = new();
	
	[JsonProperty("guidebook")]
	public SerializedGuidebook Guidebook { get; set; } = new();
	
	[JsonProperty("film")]
	public SerializedFilm Film { get; set; } = new();

	[JsonProperty("camera_roll")]
	public CameraRoll CameraRoll { get; set; } = new();
	
	[JsonProperty("scrapbook")]
	public Scrapbook Scrapbook { get; set; } = new();
	
	[JsonProperty("history")]
	public History History { get; } = new();
	
	[JsonProperty("purchased_items")]
	public PurchasedCosmetics PurchasedCosmetics { get; } = new();
	
	[JsonProperty("wallet")]
	public Wallet Wallet { get; } = new();
	
	[JsonProperty("inventory")]
	public Inventory Inventory { get; } = new();
	
	[JsonProperty("telemetry_player_id")]
	public string TelemetryTrackingId { get; set; } = Guid.NewGuid().ToString();

	[JsonProperty("recently_added_guidebook_photos")]
	public HashSet<GuidebookPhotoId> RecentlyAddedGuidebookPhotos { get; } = new();

	[JsonProperty("dlc_celebrated")]
	public HashSet<uint> DlcCelebrated { get; set; } = new();

	[JsonProperty("progress")]
	public SerializedProgression Progression { get; set; } = new();

	/// <summary>
	/// Steam ids of players this player banned from their lobbies.
	/// </summary>
	[JsonProperty("banned_ids")]
	public HashSet<ulong> BannedIds { get; } = new();

	public int FilmCapacity()
	{
		// Starts at 10 and adds 5 for each upgrade level, so level 2 gives 20 shots.
		return 10 + Inventory.GetUpgradeLevel(EquipmentUpgradeEnum.CameraFilmCapacity) * 5;
	}
	
	/// <summary>
	/// Names come without the ".json" extension and can repeat when one photo is used in several
	/// places.
	/// </summary>
	private IEnumerable<string> GetAllUsedPhotoNames()
	{
		foreach (var inCameraRoll in CameraRoll.Content)
		{
			yield return inCameraRoll;
		}
		foreach (var inFilm in Film.Content)
		{
			yield return inFilm;
		}
		
		foreach (var inGuidebook in Guidebook.SerializedTable.Values)
		{
			if (inGuidebook is not null)
			{
				// Entries can be null, so only filled guidebook slots give a name.
				yield return inGuidebook.Value.PhotoFileName;
			}
		}
		foreach (var inScrapbook in Scrapbook.Content.Values)
		{
			if (inScrapbook != null)
			{
				yield return inScrapbook;
			}
		}
		foreach (var inPointOfInterest in Guidebook.PointOfInterestToPhotos.Values)
		{
			yield return inPointOfInterest;
		}
	}

	public IEnumerable<string> GetAllUsedPhotoFileNames()
	{
		// Adds the extension so the names match the entries from PhotographDb.GetAllPhotoFiles.
		return GetAllUsedPhotoNames().Select(a => a + ".json");
	}

	public void BuyItem(IBuyableCosmetic buyable)
	{
		// The price comes off the wallet first, and then the item grants itself to this save.
		Wallet.Currency -= buyable.Price;
		buyable.Grant(this);
	}

	public static void SetupDefault(SaveFile saveFile)
	{
	}
}
