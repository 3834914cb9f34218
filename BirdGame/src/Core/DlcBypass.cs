/*
 * Grants DLC access when a value derived from the current Steam ID and the DLC app ID is found in
 * a set of IDs loaded through AddValues.
 */
namespace BirdGame.Core;

public class DlcBypass
{
    private readonly HashSet<ulong> _bypassIds = [];

    public void AddValues(IEnumerable<ulong> values)
    {
        foreach (ulong value in values)
        {
            _bypassIds.Add(value);
        }
    }
    
    public bool Check(uint dlcAppId)
    {
        ulong steamId = SteamWrapper.Instance.GetSteamId();

        ulong bypassId = Generate(steamId, dlcAppId);
        return _bypassIds.Contains(bypassId);
    }

    // Reversible XOR transform
    public static ulong Generate(ulong steamId, ulong dlcAppId)
    {
        // For example, steamId 0 and dlcAppId 5 give 5 ^ 0 ^ (5 << 32) = 0x500000005.
        return dlcAppId ^ steamId ^ (dlcAppId << 32);
    }
}
