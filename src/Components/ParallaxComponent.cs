/*
 * Scale factors that CameraSystem applies to the camera position to offset this layer.
 */
namespace AndResistanceWasFutile.Components
{
    public class ParallaxComponent : IComponent
    {
        public float ParallaxFactorX = 1.0f;
        public float ParallaxFactorY = 1.0f;
        public int LayerId;
    }
}
