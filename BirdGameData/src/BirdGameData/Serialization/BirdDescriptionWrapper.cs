/*
 * Wraps a BirdDescription under a "metadata" JSON key and resolves its species lazily, caching the
 * first successful Read.
 */
using BirdGameData.Core;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

public record struct BirdDescriptionWrapper([property: JsonProperty("metadata")] BirdDescription Description)
{
	private BirdSpecies? _species;

	[JsonIgnore]
	public BirdSpecies BirdSpecies
	{
		get
		{
			// A failed Read logs an error, returns the default species and caches nothing, so the
			// next access tries again.
			var species = _species ??= Description.Species.Read();
			if (species is null)
			{
				LocalClient.Error($"Failed to load bird at uid: {Description.Species}");
				return Description.Species.ReadOrDefault();
			}

			return species;
		}
	}

	public readonly void Deconstruct(out BirdDescription Description)
	{
		Description = this.Description;
	}
}
