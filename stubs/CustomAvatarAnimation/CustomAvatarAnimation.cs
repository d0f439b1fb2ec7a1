// Stand-in for the custom avatar animation library (keyframed avatar clips) that MultiCustomAnimation.cs uses;
// its content isn't in the project, so a missing clip loads as an empty one of 1 second (the parameterless ctor).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    // one bone's local transform from Time on
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    public class CustomAvatarAnimationData
    {
        public string Name = "";
        public TimeSpan Length = TimeSpan.FromSeconds(1);
        public List<Keyframe> Keyframes = new List<Keyframe>();
    }

    public class CustomAvatarAnimationPlayer
    {
        #region Fields

        const int BoneCount = 71;

        TimeSpan length;
        List<Keyframe> keyframes;
        TimeSpan currentPosition;
        Matrix[] boneTransforms = new Matrix[BoneCount];

        #endregion

        #region Properties

        public TimeSpan Length
        {
            get { return length; }
        }

        // setting it seeks: the bone transforms follow at once
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                for (int b = 0; b < BoneCount; b++)
                {
                    boneTransforms[b] = Matrix.Identity;
                }
                // keyframes are in time order: the last one of each bone up to now holds
                foreach (Keyframe keyframe in keyframes)
                {
                    if (keyframe.Time > currentPosition)
                    {
                        break;
                    }
                    boneTransforms[keyframe.Bone] = keyframe.Transform;
                }
            }
        }

        // local transform of each of the 71 bones
        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        #endregion

        #region Methods

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            this.length = length;
            this.keyframes = keyframes;
            BoneTransforms = new ReadOnlyCollection<Matrix>(boneTransforms);
            CurrentPosition = TimeSpan.Zero;
        }

        public void Update(TimeSpan elapsedTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedTime;
            if (position >= length)
            {
                position = loop ? TimeSpan.FromTicks(position.Ticks % length.Ticks) : length;
            }
            CurrentPosition = position;
        }

        #endregion
    }
}
