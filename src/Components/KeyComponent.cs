/*
 * Serializable component that stores a single Key string for its entity.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class KeyComponent : IComponent
    {
        public string Key;
    }
}
