/*
 * Lets a player open the character creator from a spot in the world. When a player controller that
 * passes the multiplayer authority check enters the interact volume, this object registers as the
 * local player's nearest interactable, and unregisters when that player leaves. Interacting opens
 * the creator popup through the core popup manager.
 */
using BirdGame.Player;
using BirdGame.UI;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class CosmeticsInWorld : Node3D, IPlayerInteractable
{
    readonly ParentCore _core = new();
    readonly CachedNode<Area3D> _interactDistanceVolume = new("InteractDistanceVolume");
    readonly ParentWorldOwner _worldOwner = new();
    readonly CachedPackedScene<CharacterCreator> _cosmeticsPopup = new("res://Scenes/UI/CharacterCreator.tscn");

    GameCoreState CoreState => _core.State(this);
    WorldState State => _worldOwner.State(this);
    Area3D InteractDistanceVolume => _interactDistanceVolume.Get(this);

    public override void _Ready()
    {
        // The handlers are wired in _Ready, so the InteractDistanceVolume child must exist by
        // then.
        InteractDistanceVolume.BodyEntered += OnBodyEntered;
        InteractDistanceVolume.BodyExited += OnBodyExited;
    }

    private void OnBodyEntered(Node3D body)
    {
        // Bodies of other kinds, or players that fail the authority check, leave the local state
        // unchanged.
        if (body is PlayerController player && player.IsMultiplayerAuthoritySafe())
        {
            State.LocalPlayerState.SetNearestInteractable(this);
        }
    }

    private void OnBodyExited(Node3D body)
    {
        if (body is PlayerController player && player.IsMultiplayerAuthoritySafe())
        {
            State.LocalPlayerState.ClearNearestInteractable(this);
        }
    }

    public void AppendDisplayName(RichTextLabel label)
    {
        label.AppendText(CoreState.TranslatedFromId(WelteVik.Generated.LocalizationTableIds.UI__character_customization));
    }

    public void OnInteract()
    {
        CoreState.PopupManager.OpenPopup(_cosmeticsPopup, this, null);
    }

    public void AppendNonInteractiveMessage(RichTextLabel label)
    {
    }

    public bool CanInteract()
    {
        return true;
    }

}
