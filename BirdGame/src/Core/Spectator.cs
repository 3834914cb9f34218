/*
 * Runs a spectator mode that moves a target through nodes supplied by a caller-set generator,
 * raising TargetSet when a target is chosen and ReturnedToPlayer when spectating ends. TargetNext
 * finds nothing and returns false until SetListGenerator has been called.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
    public class Spectator
    {
        public bool IsActive { get; set; }
        public event Action<Node3D> TargetSet;

        private Func<IEnumerable<Node3D>> _listGenerator;
        public void SetTarget(Node3D target)
        {
            // The flag is set before the event fires, so handlers already see IsActive as true.
            IsActive = true;
            TargetSet?.Invoke(target);
        }
        public void SetListGenerator(Func<IEnumerable<Node3D>> listGenerator)
        {
            _listGenerator = listGenerator;
        }
        public bool TargetNext(Node3D current = null, int delta = 1)
        {
            Node3D target = GetNext(current, delta);
            if (target != null)
            {
                SetTarget(target);
                return true;
            }
            return false;
        }
        private Node3D GetNext(Node3D current, int delta)
        {
            IEnumerable<Node3D> list = _listGenerator?.Invoke();
            if (list == null) return null;

            // The generator's output is read once, so the count, the lookup and the indexing all
            // use the same snapshot.
            List<Node3D> enumerable = list.ToList();

            if (!current.IsValid())
            {
                if (enumerable.Count == 0)
                    return null;
                return enumerable.First();
            }

            if (enumerable.Count == 0)
                return null;

            // The index wraps only one step past either end. For example, with three nodes and
            // current at index 2, a delta of 1 gives 3, which becomes 0. A current node missing
            // from the list gives -1 plus 1, which selects the first node.
            int index = enumerable.IndexOf(current) + delta;
            if (index < 0) index = enumerable.Count - 1;
            if (index >= enumerable.Count) index = 0;
            return enumerable[index];
        }
        public void ReturnToPlayer()
        {
            // The flag is cleared before the event fires, so handlers see IsActive as false.
            IsActive = false;
            ReturnedToPlayer?.Invoke();
        }
        public event Action ReturnedToPlayer;
    }
}
