/*
 * A read-only view of a bird: its visuals, species, flying and shiny flags, and instance id.
 */
using BirdGame.BirdAi;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;

namespace BirdGame.Birds;

public interface IBird
{
	public BirdVisuals Visuals { get; }
	public BirdSpecies Resource { get; }
	
	public bool IsFlying { get; }
	public bool IsShiny { get; }
	
	public BirdInstanceId InstanceId { get; }
}
