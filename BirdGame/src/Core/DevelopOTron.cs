/*
 * Develops the player's film when interacted with. When the local player's body enters the
 * InteractDistanceVolume, the node registers itself as that player's nearest interactable, and it
 * clears that registration on exit. Interacting calls DevelopPhotos on the world state, but only
 * if the save file's film holds at least one photo. The display name comes from a translated key.
 */
using ExTween;
using Godot;
using BirdGame.Player;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class DevelopOTron : Node3D, IPlayerInteractable
{
    private readonly ParentCore _core = new();

    private WorldState State => _worldOwner.State(this);
    private GameCoreState CoreState => _core.State(this);
    
    private readonly CachedNode<Area3D> _interactDistanceVolume = new("InteractDistanceVolume");
    
    private readonly ParentWorldOwner _worldOwner = new();
    
    private Area3D InteractDistanceVolume => _interactDistanceVolume.Get(this);

    public void AppendDisplayName(RichTextLabel label)
    {
        label.AppendText(CoreState.Translated("develop_o_tron.name"));
    }

    public void OnInteract()
    {
        // With no photos, only a local message is printed and DevelopPhotos is not called.
        if (CoreState.SerializedState.SaveFile.Film.PhotoCount() > 0)
        {
            State.DevelopPhotos(false);
        }
        else
        {
            LocalClient.Print("No photos to develop");
        }
    }

    public void AppendNonInteractiveMessage(RichTextLabel label) => AppendDisplayName(label);

    public bool CanInteract() => true;

    public override void _Ready()
    {
        // Monitoring must be on for BodyEntered and BodyExited to fire at all.
        InteractDistanceVolume.Monitoring = true;
        InteractDistanceVolume.BodyEntered += OnBodyEntered;
        InteractDistanceVolume.BodyExited += OnBodyExited;
    }

    private void OnBodyEntered(Node3D body)
    {
        // Only bodies this peer has authority over count, so remote players entering the volume
        // leave this client's nearest interactable unchanged.
        if (body is PlayerController c && c.IsMultiplayerAuthoritySafe())
        {
            State.LocalPlayerState.SetNearestInteractable(this);
        }
    }
    
    private void OnBodyExited(Node3D body)
    {
        if (body is PlayerController c && c.IsMultiplayerAuthoritySafe())
        {
            State.LocalPlayerState.ClearNearestInteractable(this);
        }
    }
}
