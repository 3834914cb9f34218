/*
 * Immutable record bundling one session player's id, name, ping and volume.
 */
namespace BirdGame.Core
{
    public record SessionPlayerData(ulong SteamId, string Name, long Ping, float Volume);
}
