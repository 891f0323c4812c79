/*
 * Layer id plus the vertex data that AnimationSystem rewrites and CollisionSystem reads for
 * bounds.
 */
namespace AndResistanceWasFutile.Components
{
    public class RenderComponent : IComponent
    {
        public int LayerId;
        public Render.Vertex RenderInfo;
    }
}
