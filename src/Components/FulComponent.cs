/*
 * Serializable data holding a fire rate, a health total and a dead flag.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class FulComponent : IComponent
    {
        public int FireRate = 50;
        public int Health = 1000;
        public bool Dead = false;
    }
}
