/*
 * Contract for systems: a per-frame Update and entity registration with optional components.
 */
using AndResistanceWasFutile.Components;

namespace AndResistanceWasFutile.Systems
{
    public interface ISystem
    {
        void Update();

        void RegisterEntity(Entity e, params IComponent[] c);
    }
}
