/*
 * Keeps the set of apparel the player owns and raises ItemGranted after each grant.
 */
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

public class PurchasedCosmetics
{
	[JsonProperty("bought_apparel")]
	public readonly HashSet<AnyConfigEnum> BoughtApparel = new();

	public bool HasBoughtApparel(AnyConfigEnum uid)
	{
		return BoughtApparel.Contains(uid);
	}
	
	public void GrantApparel(AnyConfigEnum uid)
	{
		BoughtApparel.Add(uid);
		// Raised even when the item was already owned and the set did not change.
		ItemGranted?.Invoke();
	}
	public event Action? ItemGranted;

	public void DebugClear()
	{
		LocalClient.Print("Unpurchased All Apparel");
		BoughtApparel.Clear();
	}
}
