/*
 * Moves each positioned entity by its velocity and holds the player at Y -260. Every tenth frame,
 * it strips and untags blood that has fallen below Y -254. It does the same for dead enemies whose
 * DX and DY are both under 0.1, then flushes the tag manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using Render;

namespace AndResistanceWasFutile.Systems
{
    public class PositionSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;

        private int _removedBlood=0;
        public PositionSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            // Visits every entity holding a PositionComponent, registered here or not, and each
            // must also hold a VelocityComponent. Y decreases by DY and X by DX.
            foreach (Entity entity in ComponentManager.GetEntities<PositionComponent>())
                {
                entity.GetComponent<PositionComponent>().Y -= entity.GetComponent<VelocityComponent>().DY;
                entity.GetComponent<PositionComponent>().X -= entity.GetComponent<VelocityComponent>().DX;
            }
            // Set after the movement loop, so the player's vertical velocity never carries over
            // between frames.
            TagManager.GetEntityByName("player").GetComponent<PositionComponent>().Y = -260;
            if (_world.CurrentFrame % 10 == 0)
            {
                foreach (Entity entity in TagManager.GetEntitiesByTag("blood"))
                {
                    if (entity.GetComponent<PositionComponent>().Y < -254)
                    {
                        // Losing position, render and animation drops the blood out of the
                        // movement loop and the layer rebuild.
                        ComponentManager.RemoveComponent<PositionComponent>(entity);
                        ComponentManager.RemoveComponent<RenderComponent>(entity);
                        ComponentManager.RemoveComponent<AnimationComponent>(entity);
                        
                        TagManager.SafeRemoveEntity(entity);
                        _removedBlood++;

                    }
                }

                foreach (Entity entity in TagManager.GetEntitiesByTag("enemies"))
                {
                    // The test is signed, so DX -2 counts as slow. Position and velocity are not
                    // removed, so the body keeps being moved.
                    if (entity.GetComponent<VelocityComponent>().DX < 0.1 && entity.GetComponent<VelocityComponent>().DY < 0.1 &&entity.GetComponent<FulComponent>().Dead)
                    {
                        ComponentManager.RemoveComponent<ScriptComponent>(entity);
                        ComponentManager.RemoveComponent<SolidComponent>(entity);
                        ComponentManager.RemoveComponent<CollisionComponent>(entity);
                        ComponentManager.RemoveComponent<RenderComponent>(entity);
                        ComponentManager.RemoveComponent<AnimationComponent>(entity);
                        
                        TagManager.SafeRemoveEntity(entity);

                    }
                }
                // SafeRemoveEntity runs while the tag lists are iterated, and Flush is called once
                // after both loops.
                TagManager.Flush();
            }
        }
        public void RegisterEntity(Entity e, params Components.IComponent[] c)
        {
            if (_entities == null) _entities = new List<Entity> { e };
            else if (!_entities.Contains(e)) _entities.Add(e);

            Managers.ComponentManager.RegisterComponent(new Components.VelocityComponent(), e);
        }
    }
}
