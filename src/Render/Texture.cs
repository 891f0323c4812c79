namespace Render
{
    /// <summary>
    /// One loaded image: its GL id and its size in pixels.
    /// </summary>
    public class Texture
    {
        public int Id;
        public int Width;
        public int Height;
    }
}
