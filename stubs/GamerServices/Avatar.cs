// Stand-in for XNA's Xbox avatar types (Microsoft.Xna.Framework.GamerServices), which exist only on the Xbox:
// descriptions carry nothing, the renderer draws nothing and gives the skeleton's parent table.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Male,
        Female
    }

    // the 71 bones of the avatar skeleton, numbered 0..70; callers cast the other numbers ((AvatarBone)49: right hand)
    public enum AvatarBone
    {
        Root = 0,
        BackLower = 1
    }

    public enum AvatarAnimationPreset
    {
        Stand0,
        Celebrate
    }

    public class AvatarDescription
    {
        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription();
        }

        /// <summary>
        /// bodyType is ignored here; XNA gives a random avatar of that body type.
        /// </summary>
        public static AvatarDescription CreateRandom(AvatarBodyType bodyType)
        {
            return new AvatarDescription();
        }
    }

    // a built-in animation: only a position within a fixed length
    public class AvatarAnimation
    {
        public TimeSpan CurrentPosition { get; set; }
        public TimeSpan Length { get; private set; }

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            // Every preset lasts one second here; XNA gives each preset its own length.
            Length = TimeSpan.FromSeconds(1);
        }
    }

    public class AvatarRenderer : IDisposable
    {
        // parent of each bone (Root has -1); every parent is lower than its child.
        // Legs (2, 3, 5, 6, 10, 11, 15, 16) hang from Root, everything else from BackLower (the upper body).
        static readonly ReadOnlyCollection<int> parentBones = new ReadOnlyCollection<int>(new int[]
        {
            -1, 0, 0, 0, 1, 2, 3, 4, 4, 4,          //  0- 9: root, back lower, legs, back upper, collars, neck
            5, 6, 7, 8, 9, 10, 11, 12, 13, 14,      // 10-19: ankles, shoulders, head, toes, elbows, face
            14, 14, 14, 17, 18, 19, 20, 21, 22, 23, // 20-29: face, wrists, face, left fingers
            23, 23, 23, 23, 23, 29, 30, 31, 32, 34, // 30-39: left fingers, left hold point (33), thumb, finger joints
            35, 36, 37, 38, 39, 24, 24, 24, 24, 24, // 40-49: left finger tips, right fingers, right hold point (49)
            24, 45, 46, 47, 48, 50, 51, 52, 53, 54, // 50-59: right thumb, finger joints, tips
            55, 25, 26, 27, 28, 14, 14, 14, 14, 14, // 60-69: tip, face, head
            14                                      // 70
        });

        public ReadOnlyCollection<int> ParentBones
        {
            get { return parentBones; }
        }

        public AvatarRenderer(AvatarDescription description)
        {
        }

        public void Dispose()
        {
        }
    }
}
