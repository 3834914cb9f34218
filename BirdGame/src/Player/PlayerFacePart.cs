/*
 * On ready, subscribes the subclass cosmetics handler to a PlayerController's CosmeticsApplied
 * event when _player yields one, then runs _Ready2 for subclass setup.
 */
using BirdGameData.Serialization;
using Godot;
using Godot.Bridge;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public abstract partial class PlayerFacePart : Sprite3D
{
    
    private readonly CachedAncestor<PlayerController> _player = new();

    protected abstract void OnCosmeticsApplied(CosmeticsStructure cosmeticsStructure);
    /// <summary>
    /// Sealed so subclasses override _Ready2 instead and cannot skip the subscription.
    /// </summary>
    public override sealed void _Ready()
    {
        if (_player.GetOrNull(this) is { } player)
        {
            player.CosmeticsApplied += OnCosmeticsApplied;
        }

        _Ready2();
    }

    public virtual void _Ready2()
    {
        
    }
}
