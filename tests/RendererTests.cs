/*
 * Draws two sprite batches through a Renderer subclass and reads pixels back. This checks pixel
 * units measured from the window centre with Y up, repeating textures, the batch Size limit and
 * per-layer offset uniforms. The image is a 2x2 PNG written to a temp file.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Render;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class RendererTests
    {
        /// <summary>
        /// Draw calls the protected frame handler directly, so no frame loop is needed; the 640x480
        /// size matches the half sizes that Game.Pixel adds.
        /// </summary>
        private class DrawnRenderer : Renderer
        {
            public DrawnRenderer() : base(640, 480, "Escape")
            {
            }

            public void Draw()
            {
                OnRenderFrame(new FrameEventArgs());
            }
        }

        [Fact]
        public void SpritesAreDrawnInPixelsFromTheCentreWithTheirLayersOffset()
        {
            // A 2x2 image: red and green on top, blue and white below.
            string path = Path.GetTempFileName() + ".png";
            using (var image = new Bitmap(2, 2))
            {
                image.SetPixel(0, 0, Color.Red);
                image.SetPixel(1, 0, Color.Lime);
                image.SetPixel(0, 1, Color.Blue);
                image.SetPixel(1, 1, Color.White);
                image.Save(path);
            }

            using (var renderer = new DrawnRenderer())
            {
                renderer.SetupScreen();
                int program = renderer.SetupShaders();
                int texture = renderer.SetupTexture(path);
                // The texture is loaded before Draw because each frame looks up every batch's
                // TexId among the loaded textures.
                renderer.SetupUniforms(program);

                // Layer 0: a 100x100 sprite whose frame lies one texture width to the right, so it
                // repeats the image; the second sprite is past the batch's Size and is not drawn.
                var layer0 = new VertexBatch { TexId = texture, Size = 1 };
                renderer.Render(layer0, new List<Vertex>
                {
                    new Vertex { Position = new Vector2(-50, -50), Size = new Vector2(100, 100), TextureCoord = new Vector4(2, 0, 4, 2) },
                    new Vertex { Position = new Vector2(100, 100), Size = new Vector2(20, 20), TextureCoord = new Vector4(0, 0, 2, 2) }
                }, BufferUsageHint.DynamicDraw);
                // Render has given the batch a new vertex array id in place of 0.
                Assert.NotEqual(0, layer0.VaoId);
                // Layer 0 moves by (20, 10), so its sprite covers -30..70 in x and -40..60 in y.
                renderer.UpdateUniform(1, "offset", new Vector2(20, 10), 0);

                // Layer 1 has no offset of its own.
                renderer.Render(new VertexBatch { TexId = texture, Size = 1 }, new List<Vertex>
                {
                    new Vertex { Position = new Vector2(-200, -200), Size = new Vector2(10, 10), TextureCoord = new Vector4(0, 1, 1, 2) }
                }, BufferUsageHint.DynamicDraw);
                renderer.Draw();

                // Texture u 2..4 over a 2-pixel repeating image shows the image once, so each
                // 50x50 quarter takes one colour: red at -30..20, 10..60, green to its right, blue
                // and white below.
                Assert.Equal(0xff0000, Game.Pixel(-25, 55));
                Assert.Equal(0x00ff00, Game.Pixel(65, 55));
                Assert.Equal(0x0000ff, Game.Pixel(-25, -35));
                Assert.Equal(0xffffff, Game.Pixel(65, -35));
                // (-32, 0) is left of layer 0's sprite, and (130, 120) is where the second,
                // unuploaded sprite would be drawn with the offset, so both stay the black clear
                // colour.
                Assert.Equal(0, Game.Pixel(-32, 0));
                Assert.Equal(0, Game.Pixel(130, 120));
                // Layer 1 has no offset value, so it gets zero; texture column 0, row 1 fills
                // -200..-190 with blue.
                Assert.Equal(0x0000ff, Game.Pixel(-195, -195));
            }
        }
    }
}
