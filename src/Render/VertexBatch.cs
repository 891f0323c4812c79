namespace Render
{
    /// <summary>
    /// Texture and vertex array of one upload; VaoId stays 0 until Renderer.Render makes the
    /// vertex array, and Size is the most sprites that one upload draws.
    /// </summary>
    public class VertexBatch
    {
        public int TexId;
        public int Size;
        public int VaoId;
    }
}
