// The base class of this project's avatar wrapper (MyAvatar, MultiCustomAnimation): a positioned object that plays
// its animation layers each frame as a drawable batch and keeps its hit spheres on the body. It draws nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Math.Geometry;

namespace AvatarWrapper
{
    /// <summary>
    /// AvatarInitializer is protected, so a subclass sets up Description, the looping Stand0 preset
    /// and the first sphere centres; until then preset is null and Update skips it.
    /// </summary>
    public class Avatar : PositionedObject, IDrawableBatch
    {
        #region Nested types

        /// <summary>
        /// A Custom layer advances its customAvatarPlayer and can move bones in BonePose, while a
        /// BuiltIn layer only advances the time in its AnimationPC.
        /// </summary>
        public enum AnimationType
        {
            BuiltIn,
            Custom
        }

        // a built-in preset, played by time only
        public class AvatarPCAnimation
        {
            /// <summary>
            /// Starts at zero, and Advance keeps it between zero and the preset's length.
            /// </summary>
            public TimeSpan CurrentPosition;
            public AvatarAnimationPreset AnimationPreset { get; private set; }

            public AvatarPCAnimation(AvatarAnimationPreset preset)
            {
                AnimationPreset = preset;
            }
        }

        #endregion

        #region Fields

        // skeleton bones (the stand-in's numbering, see AvatarRenderer.ParentBones) that carry the hit spheres
        protected const int BoneTorso = 4, BoneLeftFoot = 10, BoneRightFoot = 11, BoneHead = 14, BoneLeftHand = 33, BoneRightHand = 49;

        // bind pose: each bone's offset from its parent (standing, facing -Z, right side +X); the rest sit on their parent
        static readonly Vector3[] bindPose = BindPose();

        public AvatarDescription Description { get; set; }
        public Matrix View, Projection;
        /// <summary>
        /// Scales both World and the whole-body sphere, so at Scale 2 boundingSphere has a radius
        /// of 1.8.
        /// </summary>
        public float Scale = 1;
        /// <summary>
        /// UpdateBodySpheres moves only the Centers of these spheres, and their radii keep whatever
        /// is assigned to these public fields. Torso returns a copy of torso, because
        /// BoundingSphere is a struct.
        /// </summary>
        public BoundingSphere torso, Head, LeftFoot, RightFoot, LeftHand, RightHand;
        public Sphere frbSphere;
        /// <summary>
        /// Returned as UpdateEveryFrame. When false, the batch reports that it needs no per-frame
        /// Update, so the preset, the layers and the spheres stay where they are.
        /// </summary>
        public bool useFRBupdate = true;

        AvatarPCAnimation preset;
        bool presetLoop;
        /// <summary>
        /// Kept in registration order, and in BonePose a later layer overrides an earlier one on a
        /// shared bone.
        /// </summary>
        List<MultiCustomAnimation> layers = new List<MultiCustomAnimation>();

        #endregion

        #region Properties

        public static bool IsPC
        {
            get { return true; }
        }

        public BoundingSphere Torso
        {
            get { return torso; }
        }

        // the whole body, at the avatar's Position
        public BoundingSphere boundingSphere
        {
            get { return new BoundingSphere(Position, 0.9f * Scale); }
        }

        // Forward is the direction of travel
        public Matrix World
        {
            // With XNA's row vectors, a point is scaled, then rotated about the origin, then moved
            // to Position. Putting the translation first would also scale and rotate the offset.
            get { return Matrix.CreateScale(Scale) * RotationMatrix * Matrix.CreateTranslation(Position); }
        }

        public bool UpdateEveryFrame
        {
            get { return useFRBupdate; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Scale is reset before UpdateBodySpheres because the sphere centres go through World,
        /// which uses Scale.
        /// </summary>
        protected void AvatarInitializer(AvatarDescription description)
        {
            Description = description;
            Scale = 1;
            StartAnimation(AvatarAnimationPreset.Stand0, true);
            UpdateBodySpheres();
        }

        static Vector3[] BindPose()
        {
            // Sized by AvatarAnimationReader.BoneCount, so the hand indices 33 and 49 must stay
            // below it.
            Vector3[] b = new Vector3[AvatarAnimationReader.BoneCount];
            b[1] = new Vector3(0, 0.95f, 0);                                        // back lower
            b[2] = new Vector3(-0.1f, 0.9f, 0); b[3] = new Vector3(0.1f, 0.9f, 0);  // hips
            b[4] = new Vector3(0, 0.3f, 0);                                         // back upper
            b[5] = b[6] = new Vector3(0, -0.45f, 0);                                // knees
            b[7] = new Vector3(-0.08f, 0.2f, 0); b[8] = new Vector3(0.08f, 0.2f, 0); // collars
            b[9] = new Vector3(0, 0.25f, 0);                                        // neck
            b[10] = b[11] = new Vector3(0, -0.38f, 0);                              // ankles
            b[12] = new Vector3(-0.12f, 0, 0); b[13] = new Vector3(0.12f, 0, 0);    // shoulders
            b[14] = new Vector3(0, 0.15f, 0);                                       // head
            b[15] = b[16] = new Vector3(0, -0.05f, -0.12f);                         // toes
            b[17] = b[18] = new Vector3(0, -0.28f, 0);                              // elbows
            b[23] = b[24] = new Vector3(0, -0.25f, 0);                              // wrists
            b[BoneLeftHand] = b[BoneRightHand] = new Vector3(0, -0.08f, 0);          // hold points
            return b;
        }

        // no preset clips on the PC: every preset lasts a second (never zero: percentages divide by it)
        public static TimeSpan GetLengthOfCurrentAnimation(AvatarAnimationPreset preset)
        {
            return TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Worked example with length 1 s, position 0.9 s and step 0.3 s: the new position is 1.2
        /// s. Looping gives 0.2 s through the tick modulo, and not looping clamps it to 1 s. A step
        /// longer than several lengths still wraps back into range.
        /// </summary>
        static TimeSpan Advance(AvatarPCAnimation animation, TimeSpan step, bool loop)
        {
            TimeSpan length = GetLengthOfCurrentAnimation(animation.AnimationPreset), position = animation.CurrentPosition + step;
            return position < length ? position : loop ? TimeSpan.FromTicks(position.Ticks % length.Ticks) : length;
        }

        /// <summary>
        /// Replaces the preset and starts it again from zero, and leaves the layers untouched.
        /// </summary>
        public void StartAnimation(AvatarAnimationPreset animationPreset, bool loop)
        {
            preset = new AvatarPCAnimation(animationPreset);
            presetLoop = loop;
        }

        // registers a layer; only an enabled one starts playing
        public void StartAnimation(MultiCustomAnimation animation, bool loop, bool enabled)
        {
            layers.Add(animation);
            animation.Restart(enabled, loop);
        }

        /// <summary>
        /// Re-enables every layer with that name, even a stopped one. The speed scales its clip
        /// time in Update, so 0 freezes the clip while its blend still advances.
        /// </summary>
        public void RestartAnimation(string name, bool loop, double speed)
        {
            foreach (MultiCustomAnimation a in layers)
            {
                if (a.Name == name)
                {
                    a.Restart(true, loop);
                    a.speedFactor = speed;
                }
            }
        }

        // the layer while it plays, else null
        public MultiCustomAnimation MultiAnimationExists(string name)
        {
            foreach (MultiCustomAnimation a in layers)
            {
                // The first match wins. A non-looping layer at or past its end counts as stopped
                // even while enabled.
                if (a.Name == name && a.enabled && (a.isLoopAnimation || a.CurrentPercentage() < 1))
                {
                    return a;
                }
            }
            return null;
        }

        public void StopMultiAnimationLoopNow(string name)
        {
            foreach (MultiCustomAnimation a in layers)
            {
                if (a.Name == name)
                {
                    // The layer stays registered, so RestartAnimation can bring it back.
                    // RemoveAllMultiAnimationsLoopsNow drops layers entirely.
                    a.enabled = false;
                }
            }
        }

        public void StopAllMultiAnimationLoopsNow()
        {
            foreach (MultiCustomAnimation a in layers)
            {
                a.enabled = false;
            }
        }

        public void RemoveAllMultiAnimationsLoopsNow()
        {
            // With no layers left, BonePose falls back to the bind pose for every bone.
            layers.Clear();
        }

        // local transform of a bone in the current pose: the last playing custom layer over it moves it
        Matrix BonePose(int bone)
        {
            // With no playing layer on this bone, only its bind offset remains.
            Matrix pose = Matrix.Identity;
            foreach (MultiCustomAnimation a in layers)
            {
                // This replaces rather than blends, and blendCurrent plays no part here.
                if (a.enabled && a.Type == AnimationType.Custom && a.InfluencedBones.Contains(bone))
                {
                    pose = a.customAvatarPlayer.BoneTransforms[bone];
                }
            }
            // The animated local transform is applied first, then the result is moved by the
            // bone's offset from its parent.
            return pose * Matrix.CreateTranslation(bindPose[bone]);
        }

        public Vector3 GetBonePositionInWorld(AvatarBone bone)
        {
            // The parent table is built on first use.
            if (MultiCustomAnimation.ParentBones == null)
            {
                MultiCustomAnimation.InitializeParentBones();
            }
            Matrix transform = Matrix.Identity;
            // Walks from the bone up through its parents until ParentBones gives a negative index.
            // Multiplying child first and then parent suits XNA's row vectors, so the final
            // Translation is the bone's origin in avatar space.
            for (int b = (int)bone; b >= 0; b = MultiCustomAnimation.ParentBones[b])
            {
                transform *= BonePose(b);
            }
            // World then places that point in the scene, including Scale and rotation.
            return Vector3.Transform(transform.Translation, World);
        }

        void UpdateBodySpheres()
        {
            // The constants are ints in the skeleton's numbering, so they are cast to AvatarBone.
            torso.Center = GetBonePositionInWorld((AvatarBone)BoneTorso);
            Head.Center = GetBonePositionInWorld((AvatarBone)BoneHead);
            LeftFoot.Center = GetBonePositionInWorld((AvatarBone)BoneLeftFoot);
            RightFoot.Center = GetBonePositionInWorld((AvatarBone)BoneRightFoot);
            LeftHand.Center = GetBonePositionInWorld((AvatarBone)BoneLeftHand);
            RightHand.Center = GetBonePositionInWorld((AvatarBone)BoneRightHand);
        }

        #endregion

        #region IDrawableBatch

        // plays the preset and every enabled layer (a non-looping one stops at its end), then moves the spheres
        public void Update()
        {
            // The frame's seconds are turned into ticks, so 1/60 s becomes 166,666 ticks.
            TimeSpan elapsed = TimeSpan.FromTicks((long)(TimeManager.SecondDifference * TimeSpan.TicksPerSecond));
            if (preset != null)
            {
                preset.CurrentPosition = Advance(preset, elapsed, presetLoop);
            }
            foreach (MultiCustomAnimation a in layers)
            {
                if (!a.enabled)
                {
                    continue;
                }
                // A speedFactor of 2 at 1/60 s gives a step of 1/30 s.
                TimeSpan step = TimeSpan.FromTicks((long)(elapsed.Ticks * a.speedFactor));
                if (a.Type == AnimationType.Custom)
                {
                    a.customAvatarPlayer.Update(step, a.isLoopAnimation);
                }
                else
                {
                    a.AnimationPC.CurrentPosition = Advance(a.AnimationPC, step, a.isLoopAnimation);
                }
                // The blend uses the unscaled elapsed time and is clamped at blendTotal.
                a.blendCurrent = a.blendCurrent + elapsed < a.blendTotal ? a.blendCurrent + elapsed : a.blendTotal;
                // The layer stays registered after it ends, so MultiAnimationExists returns null
                // for it while RestartAnimation can still find it.
                if (!a.isLoopAnimation && a.CurrentPercentage() >= 1)
                {
                    a.enabled = false;
                }
            }
            // The spheres are moved after every layer has advanced, so their centres match this
            // frame's pose.
            UpdateBodySpheres();
        }

        public void Draw(Camera camera)
        {
        }

        public void Destroy()
        {
        }

        #endregion
    }
}
