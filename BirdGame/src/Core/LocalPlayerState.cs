/*
 * Holds the local player's client-side state and acts as an event hub between systems. Most
 * methods only raise an event, so the actual work happens in whatever handlers subscribe. The
 * Interactable and IsGuidebook3DModelVisible setters raise their change events on every
 * assignment, even when the value is unchanged. The camera mode is derived from
 * DesiredThirdPersonState and IsScoped together, not stored on its own.
 */
using BirdGame.Items;
using BirdGame.Player;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class LocalPlayerState
{
    public readonly Vector3Provider FacePosition = new();
    public readonly Vector3Provider FacingDirection = new();
    public readonly Vector3Provider FeetPosition = new();

    public ValueProvider<PlayerSpawnPoint?> PlayerSpawnPointProvider { get; } = new(null);

    public ThirdPersonState DesiredThirdPersonState { get; set; }

    public bool IsScoped { get; set; }

    /// <summary>
    /// Being scoped forces first person: with CameraBehind desired and IsScoped true, this is
    /// false.
    /// </summary>
    public bool ShouldBeThirdPerson => !IsScoped && DesiredThirdPersonState != ThirdPersonState.FirstPerson;
    private bool _isGuidebook3DModelVisible;
    private IPlayerInteractable? _underlyingInteractable;

    public event Action<BiomeEnum[]>? BiomeChanged;

    public void SetNearestInteractable(IPlayerInteractable interactable)
    {
        Interactable = interactable;
    }

    /// <summary>
    /// Clears only when the given instance is the one currently held, by reference. A stale clear
    /// from an object that was already replaced by a newer SetNearestInteractable call therefore
    /// leaves the newer one in place.
    /// </summary>
    public void ClearNearestInteractable(IPlayerInteractable interactable)
    {
        if (ReferenceEquals(Interactable, interactable))
        {
            Interactable = null;
        }
    }

    public event Action<bool>? GuidebookModelVisibilityChanged;
    public IPlayerInteractable? Interactable
    {
        get => _underlyingInteractable;
        // Raises InteractableChanged for every assignment, including null and repeats of the same
        // object.
        private set
        {
            _underlyingInteractable = value;
            InteractableChanged?.Invoke(value);
        }
    }

    public event Action<IPlayerInteractable?>? InteractableChanged;

    public bool IsGuidebook3DModelVisible
    {
        get => _isGuidebook3DModelVisible;
        set
        {
            _isGuidebook3DModelVisible = value;
            GuidebookModelVisibilityChanged?.Invoke(value);
        }
    }

    public int PlayerId { get; set; }

    public event Action<Vector3, float>? PlayerWarpRequested;

    public void WarpPlayer(Vector3 newPosition, float facingDirection)
    {
        PlayerWarpRequested?.Invoke(newPosition, facingDirection);
    }

    /// <summary>
    /// Returns whatever the provider holds, which is null until something sets a spawn point.
    /// </summary>
    public PlayerSpawnPoint? GetNextSpawnPoint()
    {
        return PlayerSpawnPointProvider.Value;
    }

    public event Action<ClientItem>? DoItemAnimationRequested;

    public void DoItemAnimation(ClientItem item)
    {
        DoItemAnimationRequested?.Invoke(item);
    }

    public void InvokeBiomeChanged(BiomeEnum[] occupiedBiomes)
    {
        BiomeChanged?.Invoke(occupiedBiomes);
    }

    public void ToggleThirdPerson()
    {
        // Cycles FirstPerson → CameraBehind → CameraInFront → FirstPerson. Any other value is
        // kept. The event below fires in either case.
        DesiredThirdPersonState = DesiredThirdPersonState switch
        {
            ThirdPersonState.FirstPerson => ThirdPersonState.CameraBehind,
            ThirdPersonState.CameraBehind => ThirdPersonState.CameraInFront,
            ThirdPersonState.CameraInFront => ThirdPersonState.FirstPerson,
            _ => DesiredThirdPersonState
        };
        ThirdPersonStateUpdated?.Invoke();
    }

    public event Action? ThirdPersonStateUpdated;

    public void InvokeCosmeticsChanged()
    {
        CosmeticsChanged?.Invoke();
    }

    public event Action? CosmeticsChanged;

    public void InvokeExit()
    {
        Exited?.Invoke();
    }

    public event Action? Exited;
}
