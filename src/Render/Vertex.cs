using OpenTK;

namespace Render
{
    /// <summary>
    /// One sprite: it covers Position to Position + Size, and TextureCoord is (x0, y0, x1, y1) in
    /// texture pixels with (x0, y0) at the frame's top left.
    /// </summary>
    public struct Vertex
    {
        public Vector2 Position;
        public Vector2 Size;
        public Vector4 TextureCoord;
    }
}
