/*
 * Scrolls parallax layers to follow a camera entity. Update takes the first registered entity, so
 * RegisterEntity must run before the first Update. For each ParallaxComponent it sends the
 * negated, factor-scaled position to that layer's offset uniform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using NLua;
using OpenTK;

namespace AndResistanceWasFutile.Systems
{
    public class CameraSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;

        public CameraSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            var e = _entities.First();

            foreach (var c in ComponentManager.GetComponents<ParallaxComponent>())
            {
                // Example: X 300 with factor 0.5 gives offset X -150 + 100 = -50; Y gets no extra
                // shift.
                _world.Renderer.UpdateUniform(1, "offset", new Vector2((int)(-e.GetComponent<PositionComponent>().X * c.ParallaxFactorX) + 100, (int)(-e.GetComponent<PositionComponent>().Y * c.ParallaxFactorY)), c.LayerId);
            }
        }
        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
                _entities = new List<Entity> { e };
            else if (!_entities.Contains(e))
                _entities.Add(e);
        }
    }
}
