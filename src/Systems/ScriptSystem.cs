/*
 * Every tenth frame, runs a Lua Update for each entity with a ScriptComponent. The interpreter is
 * built on first visit: Dump is exposed, the script file is loaded, and the script's Add receives
 * the entity's components plus three of the player's, each keyed by type name. Update is then
 * cached and called on this and later passes.
 */
using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using NLua;

namespace AndResistanceWasFutile.Systems
{
    public class ScriptSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;

        public ScriptSystem(World world)
        {
            _world = world;
        }
        public void Update()
        {
            if (_world.CurrentFrame % 10 == 0)
            {
                foreach (var entity in ComponentManager.GetEntities<ScriptComponent>())
                {
                    if (entity.GetComponent<ScriptComponent>().Lua == null)
                    {
                        entity.GetComponent<ScriptComponent>().Lua = new Lua();
                        // GetMethod without binding flags finds Dump because it is a public
                        // method.
                        entity.GetComponent<ScriptComponent>().Lua.RegisterFunction("Dump", this, this.GetType().GetMethod("Dump"));
                        entity.GetComponent<ScriptComponent>().Lua.DoFile(entity.GetComponent<ScriptComponent>().ScriptPath);
                        // Keys are bare type names, such as "PositionComponent". The script must
                        // define Add and Update.
                        foreach (var component in ComponentManager.GetComponentsOnEntity(entity))
                        {
                            entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call(new object[] { component.GetType().Name, component });
                        }
                        // Player components get a "player" prefix, such as
                        // "playerPositionComponent", so they don't collide with the entity's own
                        // keys.
                        entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call(new object[] { "player" + ComponentManager.GetComponent<PositionComponent>("player").GetType().Name, ComponentManager.GetComponent<PositionComponent>("player") });
                        entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call(new object[] { "player" + ComponentManager.GetComponent<AnimationComponent>("player").GetType().Name, ComponentManager.GetComponent<AnimationComponent>("player") });
                        entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call(new object[] { "player" + ComponentManager.GetComponent<FulComponent>("player").GetType().Name, ComponentManager.GetComponent<FulComponent>("player") });
                        entity.GetComponent<ScriptComponent>().UpdateFunction = entity.GetComponent<ScriptComponent>().Lua.GetFunction("Update");
                    }
                    entity.GetComponent<ScriptComponent>().UpdateFunction.Call(new object[0]);
                }
            }
        }

        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null) _entities = new List<Entity> { e };
            else if (!_entities.Contains(e)) _entities.Add(e);

            // c[0] is required and becomes the entity's ScriptComponent.
            ComponentManager.RegisterComponent(c[0], e);
        }

        public void Dump(string text)
        {
            Console.WriteLine("out: " + text);
        }
    }
}
