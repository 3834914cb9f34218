/*
 * A debug spectator camera that follows a target, turns with the mouse and switches targets with
 * the move_left and move_right actions. Mouse velocity is sampled in _Process and applied in
 * _PhysicsProcess, where the position also eases toward the target. It frees itself when
 * spectating returns to the player or no target is found.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class SpectateCamera : Node3D
{
    private readonly CachedNode<Camera3D> _camera = new("ZSwivel/Camera3D");
    private readonly ParentCore _core = new();
    private Node3D? _target;

    private Vector2 _lastMouseVelocity;
    private readonly CachedNode<Node3D> _zSwivel = new("ZSwivel");
    private readonly ParentWorldOwner _worldOwner = new();

    private GameCoreState CoreState => _core.State(this);
    private WorldState State => _worldOwner.State(this);

    public override void _EnterTree()
    {
        // Subscribing in _EnterTree and unsubscribing in _ExitTree keeps the event from calling
        // QueueFree on a node that has left the tree.
        State.Debug.Spectator.ReturnedToPlayer += QueueFree;
    }

    public override void _ExitTree()
    {
        State.Debug.Spectator.ReturnedToPlayer -= QueueFree;
    }

    public override void _PhysicsProcess(double delta)
    {
        if (_lastMouseVelocity.Length() != 0)
        {
            // Camera local rotation allows arbitrary pitch, which doesn't do what we want,
            // so we have "ZSwivel", which doesn't control yaw. Hax!
            RotateY(-_lastMouseVelocity.X);
            _zSwivel.Get(this).RotateZ(-_lastMouseVelocity.Y);
        }

        if (_target.IsValid())
        {
            // No spaz.
            GlobalPosition = GlobalPosition.Lerp(_target!.GlobalPosition, 0.15f);
        }
    }

    public override void _Process(double delta)
    {
        // The 0.006 factor turns mouse velocity into the radians used by the rotations in
        // _PhysicsProcess.
        _lastMouseVelocity = CoreState.Input.NormalWorld.GetLastMouseVelocity() * 0.006f;
        if (_target.IsValid())
        {
            if (CoreState.Input.NormalWorld.IsActionJustPressed("move_right"))
            {
                State.Debug.Spectator.TargetNext(_target!);
            }

            if (CoreState.Input.NormalWorld.IsActionJustPressed("move_left"))
            {
                State.Debug.Spectator.TargetNext(_target!, -1);
            }
        }
        else
        {
            // With no valid target, a first target is requested, and if that fails, control
            // returns to the player and this camera is removed.
            if (!State.Debug.Spectator.TargetNext())
            {
                State.Debug.Spectator.ReturnToPlayer();
                QueueFree();
            }
        }
    }

    public void SetTarget(Node3D target) => _target = target;
    
    public void SetCameraToActive()
    {
        // Current is local only, so being sure all other cameras are deactivates is helpful when spectating.
        GetViewport().GetCamera3D().Current = false;
        _camera.Get(this).MakeCurrent();
    }
}
