/*
 * A shop placed in the world that the player can interact with. When the player this peer controls
 * enters its volume, the shop becomes that player's nearest interactable, and interacting opens a
 * shop popup set to the exported biome. On ready, the biome's roof texture, if it has one,
 * replaces the roof mesh's first surface material.
 */
using BirdGame.Player;
using BirdGame.UI;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class ShopInWorld : Node3D, IPlayerInteractable
{
    [Export] private BiomeEnum _biome;
    
    private readonly CachedNode<Area3D> _interactDistanceVolume = new("InteractDistanceVolume");
    private readonly CachedNode<MeshInstance3D> _roof = new("shop/Roof");

    private readonly CachedPackedScene<ShopPopup> _shopPopup = new("res://Scenes/UI/ShopPopup.tscn");

    private readonly ParentCore _core = new();
    private readonly ParentWorldOwner _worldOwner = new();
    
    private GameCoreState CoreState => _core.State(this);
    private WorldState State => _worldOwner.State(this);
    private Area3D InteractDistanceVolume => _interactDistanceVolume.Get(this);

    public void AppendDisplayName(RichTextLabel label)
    {
        label.AppendText(CoreState.Translated("shop.name"));
    }

    public void OnInteract()
    {
        // The popup is opened first and the biome is then set on the instance it returns.
        var shop = CoreState.PopupManager.OpenPopup(_shopPopup, this);
        shop.SetBiome(_biome);
    }

    public void AppendNonInteractiveMessage(RichTextLabel label)
    {
        // Nothing non-interactive.
        AppendDisplayName(label);
    }

    public bool CanInteract() => true;

    public override void _Ready()
    {
        // Monitoring must be on for the volume to raise BodyEntered and BodyExited.
        InteractDistanceVolume.Monitoring = true;
        InteractDistanceVolume.BodyEntered += OnBodyEntered;
        InteractDistanceVolume.BodyExited += OnBodyExited;
        
        // A biome without a roof texture leaves the roof's own material in place.
        var shopTexture = _biome.ReadOrDefault().ShopRoofTexture.CachedResource.GetOrLoadOrNull();
        if (shopTexture != null)
        {
            var mat = new StandardMaterial3D();
            mat.AlbedoTexture = shopTexture;
            _roof.Get(this).SetSurfaceOverrideMaterial(0, mat);
        }
    }

    private void OnBodyEntered(Node3D body)
    {
        // Only a player controller that passes the multiplayer authority check updates the local
        // player state, so other bodies and other players leave the prompt unchanged.
        if (body is PlayerController playerController && playerController.IsMultiplayerAuthoritySafe())
        {
            State.LocalPlayerState.SetNearestInteractable(this);
        }
    }

    private void OnBodyExited(Node3D body)
    {
        if (body is PlayerController playerController && playerController.IsMultiplayerAuthoritySafe())
        {
            State.LocalPlayerState.ClearNearestInteractable(this);
        }
    }
}
