/*
 * Flag that CollisionSystem sets when its entity overlaps a block-tagged entity.
 */
namespace AndResistanceWasFutile.Components
{
    public class CollisionComponent : IComponent
    {
        public bool Hit = false;
    }
}
