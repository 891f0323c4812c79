/*
 * Every tenth world frame, each registered entity gains 0.2 DY while DY is below 2, and its DX is
 * halved. For example, DY 1.9 becomes 2.1 and then stops growing, while DX 3 becomes 1.5, then
 * 0.75.
 */
using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Components;

namespace AndResistanceWasFutile.Systems
{
    public class PhysicsSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;
        public PhysicsSystem(World world)
        {
            _world = world;
        }
        public void Update()
        {
            if (_world.CurrentFrame%10 == 0)
            {
                foreach (Entity entity in _entities)
                {
                    entity.GetComponent<VelocityComponent>().DY += entity.GetComponent<VelocityComponent>().DY < 2f ?0.2f: 0f;
                    entity.GetComponent<VelocityComponent>().DX *= 0.5f;
                }
            }
        }

        /// <summary>
        /// Adds e once, ignores c, and registers a fresh VelocityComponent on each call.
        /// </summary>
        public void RegisterEntity(Entity e, params Components.IComponent[] c)
        {
            if (_entities == null) _entities = new List<Entity> { e };
            else if (!_entities.Contains(e)) _entities.Add(e);

            Managers.ComponentManager.RegisterComponent(new Components.VelocityComponent(), e);
        }
    }
}
