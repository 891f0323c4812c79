/*
 * CollisionSystem applies Component to Entity on the player's first overlap, cloning each entry if
 * Clone is set.
 */
using System.Collections.Generic;
using AndResistanceWasFutile.Managers;

namespace AndResistanceWasFutile.Components
{
    public class TriggerComponent : IComponent
    {
        public int Hit;
        public bool Clone = false;
        public List<IComponent> Component;
        public Entity Entity;
    }
}
