using System.Drawing;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheGameOpensItsWindowAndDrawsEveryLayer()
        {
            Game.Play((world, frame) =>
            {
                if (frame < 10)
                    return true;
                Assert.Equal("Escape", world.Renderer.Title);
                Assert.Equal(new Size(640, 480), world.Renderer.ClientSize);
                Assert.Equal(60.0, world.Renderer.TargetUpdateFrequency);
                Assert.Equal(10, world.Map.Layers.Length);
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
    }
}
