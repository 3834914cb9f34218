/*
 * A non-flying, non-shiny bird built from a species enum and visuals; its species resource is
 * looked up on each access, and its instance id is default.
 */
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;

namespace BirdGame.Birds;

public class VirtualBird(BirdSpeciesEnum uidEnum, BirdVisuals visuals) : IBird
{
	private readonly BirdSpeciesEnum _uidEnum = uidEnum;

	public BirdVisuals Visuals { get; } = visuals;
	public BirdSpecies Resource => _uidEnum.ReadOrDefault();

	public bool IsFlying => false;
    public bool IsShiny => false;

	public BirdInstanceId InstanceId => default;
}
