/*
 * Describes one drawable layer: its Vao and texture ids, source path, dimensions, sprite size and
 * sprite vertex list.
 */
using System.Collections.Generic;

namespace AndResistanceWasFutile.Graphics
{
    public class Layer
    {
        public int VaoId;
        public int TextureId;

        public string Path;

        public int Height;
        public int Width;

        public int SpriteHeight;
        public int SpriteWidth;

        public List<Render.Vertex> Sprites;
    }
}
