/*
 * A stink bubble whose radius jumps up on request, stinks hangouts in proportion to that radius
 * for 0.15 s, then collapses to zero; the collision sphere and the debug mesh share the radius.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

public partial class VoiceStinkArea : StinkArea
{
    private readonly CachedNode<CollisionShape3D> _shape = new("Shape");
    private readonly CachedNode<MeshInstance3D> _mesh = new("Shape/Mesh");

    private SphereShape3D _sphere = new();
    private SphereMesh _debugSphereMesh = new();
    private float _cooldown;

    private readonly ParentWorldOwner _parentWorldOwner = new();
    public WorldState State => _parentWorldOwner.State(this);

    public override void _Ready2()
    {
        _shape.Get(this).Shape = _sphere;
        _mesh.Get(this).Mesh = _debugSphereMesh;
    }

    public override void _PhysicsProcess(double delta)
    {

        if (_cooldown > 0)
        {
            _cooldown -= (float)delta;
            foreach (Hangout hangout in HangoutsInArea())
            {
                // Stink per second is five times the radius; for example, radius 2 at 60 fps gives
                // about 0.17 per frame.
                hangout.ApplyStink(_sphere.Radius*(float)delta*5);
            }
        }
        else
        {
            SetRadiusDirect(0);
        }

        _mesh.Get(this).Visible = State.Debug.ShowVoiceBubbleEnabled;
    }

    public void SetSizeAndPosition(float radius)
    {
        // Smaller requests are ignored, so the radius only grows until the cooldown ends and
        // resets it.
        if (radius > _sphere.Radius)
        {
            _cooldown = 0.15f;
            SetRadiusDirect(radius);
        }
    }

    private void SetRadiusDirect(float radius)
    {
        if (radius < 0) radius = 0;

        _debugSphereMesh.Radius = radius;
        _debugSphereMesh.Height = radius * 2;
       
        _sphere.Radius = radius;

        float thickness = 0.5f;
        Vector3 relPos = Position;
        // Puts the sphere's center at radius plus thickness along -Z, so its near edge stays
        // thickness away from the parent's origin.
        relPos.Z = -radius - thickness;
        Position = relPos;
    }
}
