/*
 * Checks how the game sets itself up: the window, the ten map layers and the pixels they draw,
 * what Restart rebuilds and what it keeps, and how one animation cycles through its frames. Each
 * test runs through Game.Play and stops when its callback returns false.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using AndResistanceWasFutile.Systems;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class WorldTests
    {
        [Fact]
        public void TheGameOpensItsWindowAndDrawsEveryLayer()
        {
            Game.Play((world, frame) =>
            {
                // Ten frames give the window and the layer textures time to set up and draw before
                // anything is checked.
                if (frame < 10)
                    return true;
                Assert.Equal("Escape", world.Renderer.Title);
                Assert.Equal(new Size(640, 480), world.Renderer.ClientSize);
                Assert.Equal(60.0, world.Renderer.TargetUpdateFrequency);
                Assert.Equal(10, world.Map.Layers.Length);
                // A zero TextureId would mean the layer has no texture bound.
                Assert.All(world.Map.Layers, layer => Assert.NotEqual(0, layer.TextureId));

                // One point of a sprite of each layer, with the player at X 0: layer 0 has no
                // offset, layer 1 is shifted by (100, -2), layer 9 by (100, 0) and the rest by
                // (100, 78). Layer 4 holds only the blood that kills copy, out of sight.
                Assert.Equal(0x203060, Game.Pixel(0, 0));
                Assert.Equal(0x7a5230, Game.Pixel(-40, -150));
                Assert.Equal(0xc03030, Game.Pixel(308, -144));
                Assert.Equal(0x40c040, Game.Pixel(108, -160));
                Assert.Equal(0xe0c020, Game.Pixel(258, -180));
                Assert.Equal(0x206020, Game.Pixel(-80, -190));
                Assert.Equal(0x556b2f, Game.Pixel(30, -210));
                Assert.Equal(0xc0c0c8, Game.Pixel(140, 138));
                Assert.Equal(0xf0f0f0, Game.Pixel(-100, 190));
                return false;
            });
        }

        [Fact]
        public void RestartSetsUpLayersSystemsAndEntitiesAgain()
        {
            Game.Play((world, frame) =>
            {
                // Every frame except 5 just keeps running until frame 30, so the game plays 25
                // frames after the restart.
                if (frame != 5)
                    return frame < 30;
                // Records each layer's vertex array id before the restart, for comparison
                // afterwards.
                int[] arrays = world.Map.Layers.Select(layer => layer.VaoId).ToArray();
                var render = SystemManager.GetSystem<RenderSystem>();
                int triggers = ComponentManager.GetEntities<TriggerComponent>().Count;

                world.Restart();

                // The layers keep their vertex arrays across a restart, while the systems are
                // built as new instances.
                Assert.Equal(arrays, world.Map.Layers.Select(layer => layer.VaoId));
                Assert.NotSame(render, SystemManager.GetSystem<RenderSystem>());
                // The trigger count doubles, because Restart adds a new set of entities to the
                // existing ones.
                Assert.Equal(2 * triggers, ComponentManager.GetEntities<TriggerComponent>().Count);
                return true;
            });
        }

        [Fact]
        public void TheRabbitLoopsItsSixFramesSteppingEveryFifthFrame()
        {
            var frames = new List<int>();
            Game.Play((world, frame) =>
            {
                var rabbit = ComponentManager.GetEntities<AnimationComponent>()[1];
                var animation = rabbit.GetComponent<AnimationComponent>();
                // The frame just updated was CurrentFrame - 1; only multiples of Speed step.
                if (frames.Count > 0 && (world.CurrentFrame - 1) % 5 != 0)
                    Assert.Equal(frames.Last(), animation.CurrentFrame);
                frames.Add(animation.CurrentFrame);
                // For example, CurrentFrame 5 gives (5 + 12) * 12 = 204.
                Assert.Equal((animation.CurrentFrame + 12) * 12, rabbit.GetComponent<RenderComponent>().RenderInfo.TextureCoord.X);
                return frame < 70;
            });
            // Over 70 frames, all six frames from 0 to 5 must appear.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, frames.Distinct().OrderBy(f => f));
            // At least one step must wrap from frame 5 back to frame 0, which proves the animation
            // loops.
            Assert.Contains(Enumerable.Range(1, frames.Count - 1), i => frames[i - 1] == 5 && frames[i] == 0);
        }
    }
}
