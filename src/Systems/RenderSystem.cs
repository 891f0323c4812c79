/*
 * Each frame, each rendered entity's position is copied into its vertex. The map layers are then
 * rebuilt from all render components, so the layer sprite lists follow the component state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Render;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Texture = Render.Texture;

namespace AndResistanceWasFutile.Systems
{
    public class RenderSystem : ISystem
    {
        private readonly World _world;
        private List<Entity> _entities;

        public RenderSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            foreach (Entity entity in ComponentManager.GetEntities<RenderComponent>())
            {
                Vertex renderInfo =ComponentManager.GetComponent<RenderComponent>(entity).RenderInfo;
                var position = ComponentManager.GetComponent<PositionComponent>(entity);
                // The new Vertex keeps size and texture coordinate but takes its position from the
                // entity's PositionComponent.
                ComponentManager.GetComponent<RenderComponent>(entity).RenderInfo = new Vertex
                {
                    Size = renderInfo.Size,
                    TextureCoord = renderInfo.TextureCoord,
                    Position = new Vector2(position.X, position.Y)
                };
            }
            RebuildLayerSprites();
        }

        public void RebuildLayerSprites()
        {
            // Only layers that currently have a render component are replaced. A layer whose last
            // component was removed keeps its previous sprite list.
            foreach (var id in ComponentManager.GetComponents<RenderComponent>().GroupBy(p => p.LayerId).Select(p => p.Key))
                _world.Map.Layers[id].Sprites = ComponentManager.GetComponents<RenderComponent>()
                    .Where(p => p.LayerId == id)
                    .Select(p => p.RenderInfo).ToList();
        }

        public void RegisterEntity(Entity e, params Components.IComponent[] c)
        {
            if (_entities == null) _entities = new List<Entity> { e };
            else if (!_entities.Contains(e)) _entities.Add(e);

            // c[0] must be the RenderComponent, and it is registered first because the new
            // PositionComponent reads its RenderInfo position back through e. Calling with no
            // components throws.
            ComponentManager.RegisterComponent(c[0], e);
            ComponentManager.RegisterComponent(new PositionComponent{X = e.GetComponent<RenderComponent>().RenderInfo.Position.X,Y = e.GetComponent<RenderComponent>().RenderInfo.Position.Y}, e);
        }
    }
}
