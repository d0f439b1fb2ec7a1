// Stand-in for the avatar COLLADA animation data type read by AvatarAnimationReader (MultiCustomAnimation.cs);
// data only, nothing plays or loads it.
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    public class AvatarColladaAnimation
    {
        // one bone's frames
        public class SFrame
        {
            public Vector3[] translation;
            public Quaternion[] rotation;
        }

        public SFrame[] Frames;
        public int NumFrames;

        public AvatarColladaAnimation(SFrame[] frames, int numFrames)
        {
            Frames = frames;
            NumFrames = numFrames;
        }
    }
}
