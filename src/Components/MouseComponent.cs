/*
 * Serializable component holding a single Left flag for its entity.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class MouseComponent : IComponent
    {
        public bool Left;
    }
}
