/*
 * On a primary-action press, lets the local player spend one warp totem to teleport to the warp
 * point of the totem's biome, with particles and a sound at both ends. The item animation plays on
 * every press. An empty stack or a biome not unlocked in this world plays an error sound, and a
 * biome without a warp point stops silently. In each of these cases nothing is spent.
 */
using System.Linq;
using BirdGame.BirdAi;
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Items;

public class WarpTotemItem : ClientItem
{
	private readonly BiomeEnum _biome;

	public WarpTotemItem(AnyConfigEnum biome) : base(null, new ItemId(ItemTypeEnum.WarpTotem, biome))
	{
		_biome = (BiomeEnum)biome;
	}

	public override void Process(float dt, SecretInput input, Settings settings, Inventory inventory, WorldState state, GameCoreState coreState)
	{
		if (input.IsActionJustPressed(StringNameCache.PrimaryAction))
		{
			state.LocalPlayerState.DoItemAnimation(this);
			if (inventory.GetConsumableQuantity(ItemId) <= 0)
			{
				state.PlayErrorSound();
				return;
			}
			if (!state.Progression.BiomesUnlockedInThisWorld().Contains(_biome))
			{
				state.PlayErrorSound();
				return;
			}

			var warpPoint = state.BirdAiClient.GetWarpPointOfBiome(_biome);
			if (warpPoint == null)
			{
				return;
			}

			var color = _biome.ReadOrDefault().PrimaryColor.ToColor();
			state.BirdAiClient.ClientRequestCommand(new SpawnPlayerParticlesCommand()
			{
				PlayerId = state.LocalPlayerState.PlayerId,
				Position = state.LocalPlayerState.FeetPosition,
				Color = color
			});
			state.BirdAiClient.ClientRequestCommand(new SpawnOneOffSoundCommand()
			{
				Position = warpPoint.Value.Position,
				SoundPath = "res://Art/Sounds/Tortatix/sfx_ui_loadingscreen_out.wav"
			});
			// The first particle burst is requested before this call, so it uses the feet position
			// from before the warp; the second burst uses the destination.
			state.LocalPlayerState.WarpPlayer(warpPoint.Value.Position, warpPoint.Value.Rotation);
			state.BirdAiClient.ClientRequestCommand(new SpawnPlayerParticlesCommand()
			{
				PlayerId = state.LocalPlayerState.PlayerId,
				Position = warpPoint.Value.Position,
				Color = color
			});
			state.BirdAiClient.ClientRequestCommand(new SpawnOneOffSoundCommand()
			{
				Position = warpPoint.Value.Position,
				SoundPath = "res://Art/Sounds/Tortatix/sfx_ui_loadingscreen_out.wav"
			});

			// Spending comes last, so a totem is only used up once the warp has gone through.
			inventory.SpendQuantity(ItemId, 1);
		}
	}

	public override bool ShouldShowOverlay() => false;

	public override Texture2D? SecondaryButtonTexture() => null;
}
