/*
 * A hangout with no scene node, where joining birds soar around a fixed center within a radius.
 */
using BirdGame.Core;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Birds
{
    public class SoarHangout : VirtualHangout
    {
        private readonly Vector3 _center;
        private readonly float _radius;
        public SoarHangout(Vector3 center, float radius) : base() { _center = center; _radius = radius; }
        public override void HostJoin(WorldState state, int birdId)
        {
            state.HostSoarBirdToPosition(birdId, _center, _radius);

        }

        /// <summary>
        /// Never full, so any number of birds can join.
        /// </summary>
        public override bool IsFull(WorldState state) { return false; }
    }
}
