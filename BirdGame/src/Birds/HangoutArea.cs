/*
 * Marks an Area3D in the scene as a place where birds hang out, with a perch-point type set in the
 * editor and a Hangout assigned later through SetHangout. When the node is ready it turns off
 * overlap monitoring and both process callbacks, then runs subclass setup in _Ready2. World state
 * is fetched from a ParentWorldOwner on each read.
 */
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using BirdGame.Core;

namespace BirdGame.Birds
{
    // We use inheritance instead of composition for Godot's API
    // NOT FOR METHOD ENCAPSULATION
    public partial class HangoutArea : Area3D
    {
        [Export]
        public PerchPointTypeEnum _perchPointType = PerchPointTypeEnum.None;
        protected WorldState? State => _worldOwner.State(this);
        readonly ParentWorldOwner _worldOwner = new ParentWorldOwner();

        public Hangout? Hangout { get; private set; } = null;

        /// <summary>
        /// Sealed so subclasses cannot skip the disabling steps; they override _Ready2 instead.
        /// </summary>
        public sealed override void _Ready()
        {
            Monitoring = false;
            SetPhysicsProcess(false);
            SetProcess(false);

            _Ready2();
        }

        public virtual void _Ready2()
        {
        }

        public void SetHangout(Hangout hangout)
        {
            Hangout = hangout;
        }

        /// <summary>
        /// Returns null when no non-internal descendant is a CollisionShape3D.
        /// </summary>
        public CollisionShape3D? FirstShapeNode()
        {
            foreach (var node in this.GetAllDescendants(includeInternal: false))
            {
                if (node is CollisionShape3D collider)
                {
                    return collider;
                }
            }
            return null;
        }
    }
}
