/*
 * Position and size of an entity; CameraSystem reads X and Y from its camera entity.
 */
namespace AndResistanceWasFutile.Components
{
    public class PositionComponent : IComponent
    {
        public float X;
        public float Y;
        public int Width;
        public int Height;
    }
}
