/*
 * Movement deltas; CollisionSystem copies a block's DY onto an entity touching it.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class VelocityComponent : IComponent
    {
        public float DX;
        public float DY;
    }
}
