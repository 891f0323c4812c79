/*
 * Serializable component pairing a Blueprint entity with a number of Copies.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class SpawnComponent : IComponent
    {
        public Entity Blueprint;
        public int Copies;
    }
}
