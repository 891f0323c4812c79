/*
 * Steps sprite-sheet animations by rewriting the texture coordinates in each animated entity's
 * render vertex. Update walks every entity that ComponentManager lists under AnimationComponent,
 * so each of them also needs a RenderComponent. It advances a frame only on world frames divisible
 * by Speed while Repeat is non-negative. RegisterEntity attaches the given AnimationComponent, or
 * a default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using OpenTK;

namespace AndResistanceWasFutile.Systems
{
    public class AnimationSystem : ISystem
    {
        private World _world;
        private List<Entity> _entities = new List<Entity>();

        public AnimationSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            foreach (var e in
                ComponentManager.GetEntities<AnimationComponent>())
            {
                var ac = e.GetComponent<AnimationComponent>();
                var rc = e.GetComponent<RenderComponent>().RenderInfo;
                // Example: Speed 5 advances on world frames 0, 5 and 10; a Repeat of -1 freezes
                // the animation.
                if (_world.CurrentFrame % ac.Speed != 0 || ac.Repeat < 0)
                    continue;

                ac.CurrentFrame += ac.Direction;

                // A zero frame size is filled once from the current texture coordinate span.
                if (ac.FrameWidth == 0)
                {
                    ac.FrameWidth = rc.TextureCoord.Z - rc.TextureCoord.X;
                }
                if (ac.FrameHeight == 0)
                {
                    ac.FrameHeight = rc.TextureCoord.W - rc.TextureCoord.Y;
                }
                if (ac.CurrentFrame >= ac.NoFrames)
                {
                    ac.CurrentFrame = 0;
                }
                else if (ac.CurrentFrame < 0)
                    ac.CurrentFrame = ac.NoFrames - 1;

                // Example: with StartFrame -1 and CurrentFrame 2, column 1 spans U from FrameWidth
                // to 2*FrameWidth; V always starts at 0.
                var column = ac.CurrentFrame + ac.StartFrame;
                e.GetComponent<RenderComponent>().RenderInfo = new Render.Vertex
                {
                    Position = rc.Position,
                    Size = rc.Size,
                    TextureCoord = new Vector4(column * ac.FrameWidth, 0, column * ac.FrameWidth + ac.FrameWidth, ac.FrameHeight)
                };
                // Each pass through the last frame uses up one repeat, and the check above stops
                // the animation once Repeat falls below zero.
                if (ac.CurrentFrame == ac.NoFrames - 1)
                    ac.Repeat--;
            }
        }

        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
                _entities = new List<Entity>{e};
            else if (!_entities.Contains(e))
                _entities.Add(e);

            ComponentManager.RegisterComponent(c.Length > 0 ? c[0] : new AnimationComponent(), e);
        }
    }
}
