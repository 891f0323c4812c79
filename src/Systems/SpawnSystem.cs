/*
 * Each frame, every spawner whose Copies count is still positive emits one enemy by deep-cloning
 * its blueprint. The clone is tagged, given mouse and Ful components, and registered with the
 * collision, render (layer 2), position, physics, script and animation systems. It is then offset
 * and given velocity at random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;

namespace AndResistanceWasFutile.Systems
{
    public class SpawnSystem : ISystem
    {
        private World _world;

        private List<Entity> _entities=new List<Entity>();

        private Random r=new Random();
        public SpawnSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            foreach (var entity in ComponentManager.GetEntities<SpawnComponent>())
            {
                // Post-decrement: with Copies 2, enemies spawn while it reads 2 and then 1. After
                // that it keeps falling below zero each frame without spawning.
                if (entity.GetComponent<SpawnComponent>().Copies-- > 0)
                {
                    Entity copy = entity.GetComponent<SpawnComponent>().Blueprint.DeepClone();

                    TagManager.RegisterEntityTag("enemies", copy);

                    ComponentManager.RegisterComponent(new MouseComponent(), copy);
                    ComponentManager.RegisterComponent(new FulComponent(), copy);

                    Managers.SystemManager.GetSystem<CollisionSystem>().RegisterEntity(copy);
                    // Render registration creates the clone's PositionComponent from the blueprint
                    // sprite's position, so the offsets below apply on top of it.
                    Managers.SystemManager.GetSystem<RenderSystem>().RegisterEntity(copy, new RenderComponent{LayerId = 2,RenderInfo = entity.GetComponent<SpawnComponent>().Blueprint.GetComponent<RenderComponent>().RenderInfo});
                    Managers.SystemManager.GetSystem<PositionSystem>().RegisterEntity(copy);
                    Managers.SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(copy);
                    Managers.SystemManager.GetSystem<ScriptSystem>().RegisterEntity(copy, new ScriptComponent{ScriptPath = System.IO.Path.Combine(Application.StartupPath, "enemy.txt")});
                    Managers.SystemManager.GetSystem<AnimationSystem>().RegisterEntity(copy, new AnimationComponent{NoFrames = 4,Speed = 10f,StartFrame = 0,Repeat = 100000,CurrentFrame=0});
                    // Random.Next excludes its upper bound. Y gains 0 to 39, X gains -80 to -41
                    // plus the spawner's X, DY is -1 or 0, and DX is 1 or 2.
                    copy.GetComponent<PositionComponent>().Y += r.Next(0,40);
                    copy.GetComponent<PositionComponent>().X += r.Next(-80,-40)+entity.GetComponent<PositionComponent>().X;
                    copy.GetComponent<VelocityComponent>().DY = r.Next(-1,1);
                    copy.GetComponent<VelocityComponent>().DX = r.Next(1, 3);

                    
                }
            }
        }
        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null) _entities = new List<Entity> { e };
            else if (!_entities.Contains(e)) _entities.Add(e);

            // With no component given, a default spawn component is registered.
            ComponentManager.RegisterComponent((c.Length>0)?c[0]:new SpawnComponent(), e);
        }
    }
}
