/*
 * Empty marker component; CollisionSystem attaches one to each entity it registers.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class SolidComponent : IComponent
    {
    }
}
