/*
 * Holds the per-entity frame state that AnimationSystem advances: frame count, tick interval,
 * frame size, start column, remaining repeats and step direction.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class AnimationComponent : IComponent
    {
        public int CurrentFrame;
        public int NoFrames = 4;
        public float Speed = 5;
        public float FrameWidth;
        public float FrameHeight;
        public int StartFrame = -1;
        public int Repeat;
        public int Direction = 1;
 
        public AnimationComponent()
        {
        }
    }
}
