// Stand-in for the avatar COLLADA animation data type read by AvatarAnimationReader (MultiCustomAnimation.cs);
// it keeps nothing, as nothing plays or loads it.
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

        public AvatarColladaAnimation(SFrame[] frames, int numFrames)
        {
        }
    }
}
