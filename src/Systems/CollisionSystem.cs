/*
 * Detects overlaps between render rectangles and applies their effects. Each Update first tests
 * the entity named "player" against every trigger entity; on the first overlap it copies the
 * trigger's component list onto the trigger's target entity. Then, every fifth world frame, it
 * tests each collision entity against all block-tagged entities, copying the block's vertical
 * speed and setting Hit. RegisterEntity gives each registered entity solid and collision
 * components.
 */
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using OpenTK;

namespace AndResistanceWasFutile.Systems {
    public class CollisionSystem : ISystem {
        private List<Entity> _entities;
        private World _world;

        public CollisionSystem(World world) {
            _world = world;
        }

        public void Update() {
            // Throws if no entity is registered under the name player, since the name map is
            // indexed directly.
            var player = TagManager.GetEntityByName("player");

            foreach (var entity in ComponentManager.GetEntities<TriggerComponent>()) {
                // The box test skips unless the player's X lies strictly between trigger X minus
                // width and X plus width, and its Y lies strictly between trigger Y and Y plus
                // height.
                if (player.GetComponent<RenderComponent>().RenderInfo.Position.X <= entity.GetComponent<RenderComponent>().RenderInfo.Position.X - entity.GetComponent<RenderComponent>().RenderInfo.Size.X
                    || player.GetComponent<RenderComponent>().RenderInfo.Position.X >= entity.GetComponent<RenderComponent>().RenderInfo.Position.X + entity.GetComponent<RenderComponent>().RenderInfo.Size.X
                    || player.GetComponent<RenderComponent>().RenderInfo.Position.Y <= entity.GetComponent<RenderComponent>().RenderInfo.Position.Y
                    || player.GetComponent<RenderComponent>().RenderInfo.Position.Y >= entity.GetComponent<RenderComponent>().RenderInfo.Position.Y + entity.GetComponent<RenderComponent>().RenderInfo.Size.Y)
                    continue;

                var t = entity.GetComponent<TriggerComponent>();
                // Post-increment: the first overlap sees Hit 0 and applies the components; later
                // overlaps only raise the count.
                if (t.Hit++ < 1) {
                    foreach (var component in entity.GetComponent<TriggerComponent>().Component) {
                        // With Clone set, the target receives DeepClone results instead of the
                        // listed instances themselves.
                        if (entity.GetComponent<TriggerComponent>().Clone)
                            ComponentManager.SetComponent(entity.GetComponent<TriggerComponent>().Entity,
                                component.DeepClone());
                        else
                            ComponentManager.SetComponent(entity.GetComponent<TriggerComponent>().Entity, component);
                    }
                }
            }


            // Block checks run only on world frames divisible by 5, for example 0, 5 and 10.
            if (_world.CurrentFrame % 5 == 0) {
                foreach (var entity in ComponentManager.GetEntities<CollisionComponent>()) {
                    foreach (var block in TagManager.GetEntitiesByTag("block")) {
                        if (entity.GetComponent<RenderComponent>().RenderInfo.Position.X <= block.GetComponent<RenderComponent>().RenderInfo.Position.X - block.GetComponent<RenderComponent>().RenderInfo.Size.X
                            || entity.GetComponent<RenderComponent>().RenderInfo.Position.X >= block.GetComponent<RenderComponent>().RenderInfo.Position.X + block.GetComponent<RenderComponent>().RenderInfo.Size.X
                            || entity.GetComponent<RenderComponent>().RenderInfo.Position.Y <= block.GetComponent<RenderComponent>().RenderInfo.Position.Y
                            || entity.GetComponent<RenderComponent>().RenderInfo.Position.Y >= block.GetComponent<RenderComponent>().RenderInfo.Position.Y + block.GetComponent<RenderComponent>().RenderInfo.Size.Y)
                            continue;

                        // Both the entity and the block must have a VelocityComponent; Hit stays
                        // true because nothing here resets it.
                        entity.GetComponent<VelocityComponent>().DY = block.GetComponent<VelocityComponent>().DY;
                        entity.GetComponent<CollisionComponent>().Hit = true;
                    }
                }
            }
        }

        public void RegisterEntity(Entity e, params IComponent[] c) {
            if (_entities == null)
                _entities = new List<Entity> {e};
            else if (!_entities.Contains(e))
                _entities.Add(e);
            // Each registered entity gets fresh SolidComponent and CollisionComponent instances;
            // on a repeat call, the existing ones stay in the entity's component map.
            ComponentManager.RegisterComponent(new SolidComponent(), e);
            ComponentManager.RegisterComponent(new CollisionComponent(), e);
        }
    }
}
