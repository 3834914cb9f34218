/*
 * Identifies biomes by fixed uint values; NotSet shares zero with None, the default.
 */
namespace WelteVik.Generated;

public enum BiomeEnum : uint
{
	Blossom = 1190344053U,
	Bluff = 3040353861U,
	Cave = 1197164700U,
	Demo = 1759474129U,
	DemoUpper = 3290584003U,
	Fall = 2333426325U,
	Marsh = 3330238353U,
	None = 0U,
	NotSet = None,
	Snow = 3808529725U,
	Woodland = 687956942U,
}
