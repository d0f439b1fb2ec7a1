using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using FlatRedBall;
using FlatRedBall.Instructions;
using FlatRedBall.Input;
using FlatRedBall.Graphics;
using FlatRedBall.Graphics.Model;
using FlatRedBall.Graphics.Animation;
using FlatRedBall.Graphics.Particle;
using FlatRedBall.Math.Geometry;
using FlatRedBall.Math.Splines;
using FlatRedBall.Utilities;

using CustomAvatarAnimation;

using AvatarWrapper;

namespace AvatarWrapper
{
    // current animations for the players       
    public class MultiCustomAnimation
    {                
        /// <summary>
        /// name of the animation object
        /// </summary>
        public string Name;

        /// <summary>
        /// is this animation object turned on
        /// </summary>
        public bool enabled;

        /// <summary>
        /// the current animation that is playing, either a custom animation from CustomAvatarAnimation.CustomAvatarAnimationData class or from XNA
        /// </summary>
        public CustomAvatarAnimation.CustomAvatarAnimationData customAvatarData;

        /// <summary>
        /// Only the custom Initialize creates this player. BuiltIn animations use Animation or
        /// AnimationPC instead.
        /// </summary>
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer customAvatarPlayer;

        /// <summary>
        /// The BuiltIn Initialize creates only one of these two, chosen by Avatar.IsPC. Every
        /// position method below makes the same test to pick which one to read.
        /// </summary>
        public Microsoft.Xna.Framework.GamerServices.AvatarAnimation Animation;
        public Avatar.AvatarPCAnimation AnimationPC;

        /// <summary>
        /// Type decides which animation source the position, percentage and end methods read. A
        /// value other than BuiltIn or Custom makes them return zero or do nothing.
        /// </summary>
        public Avatar.AnimationType Type;

        /// <summary>
        /// list of bones that are influenced by this animation, index of bones
        /// </summary>
        public List<int> InfluencedBones;

        /// <summary>
        /// the top bone of the influenced portion in this animator
        /// </summary>
        public AvatarBone topBone;

        /// <summary>
        /// should this animation loop?
        /// </summary>
        public bool isLoopAnimation;

        /// <summary>
        /// speed factor at which the animation is played
        /// </summary>
        public double speedFactor = 1.0;

        /// <summary>
        /// is the animation ending blend?
        /// </summary>
        public bool endBlend;

        /// <summary>
        /// current blend time
        /// </summary>
        public TimeSpan blendCurrent = TimeSpan.Zero;

        /// <summary>
        /// total blend time
        /// </summary>
        public TimeSpan blendTotal = TimeSpan.FromMilliseconds(333.0);
        /// <summary>
        /// This is the value the two-argument Restart puts back into blendTotal. Nothing assigns it
        /// after construction, so it stays at 333 ms even if blendTotal is changed.
        /// </summary>
        private TimeSpan blendOriginal = TimeSpan.FromMilliseconds(333.0);

        /// <summary>
        /// Bone structure for a CustomAvatarAnimation
        /// </summary>
        public static ReadOnlyCollection<int> ParentBones;

        /// <summary>
        /// used to hack in the animation for playing once and fading out if needed
        /// </summary>
        public bool alreadyStartedEndNow;

        #region Enabling and Disabling Animations
        /// <summary>
        /// helper function to enable/disbale this animation and reset all the previous values to the animation's current state
        /// </summary>
        /// <param name="enable">enable this animation in the animator</param>
        /// <param name="loopAnimation">should this animation loop, or end?</param>
        public void Restart(bool enable, bool loopAnimation)
        {
            // Speed goes back to 1.0 and blendTotal back to blendOriginal. The overloads below
            // keep whatever speed and blend the caller passes.
            enabled = enable;
            isLoopAnimation = loopAnimation;

            endBlend = false;
            // Clearing this lets EndAnimationNow jump to the end again during the new play.
            alreadyStartedEndNow = false;

            speedFactor = 1.0;

            blendCurrent = TimeSpan.Zero;
            blendTotal = blendOriginal;
            
            // Rewinds to the start of the animation. The animation object for the current Type
            // must already exist.
            SetPercentageTo(0);
        }

        /// <summary>
        /// helper function to enable/disbale this animation and reset all the previous values to the animation's current state
        /// </summary>
        /// <param name="enable">enable this animation in the animator</param>
        /// <param name="TopBone">the top bone of the influenced portion in this animator</param>
        /// <param name="LoopAnimation">should this animation loop, or end?</param>
        public void Restart(bool enable, AvatarBone TopBone, bool LoopAnimation, double _speedFactor,TimeSpan BlendTotal)
        {
            enabled = enable;            
            endBlend = false;
            alreadyStartedEndNow = false;

            speedFactor = _speedFactor;
            blendCurrent = TimeSpan.Zero;

            // ParentBones must already be set here, because FindInfluencedBones reads its Count.
            // The Initialize methods set it the first time one is called.
            InfluencedBones = FindInfluencedBones(TopBone, ParentBones);
            topBone = TopBone;
            isLoopAnimation = LoopAnimation;

            blendTotal = BlendTotal;

            SetPercentageTo(0);
        }

        /// <summary>
        /// helper function to enable/disbale this animation and reset all the previous values to the animation's current state
        /// </summary>
        /// <param name="enable">enable this animation in the animator</param>
        /// <param name="LoopAnimation">should this animation loop, or end?</param>
        public void Restart(bool enable,  bool LoopAnimation, double _speedFactor, TimeSpan BlendTotal)
        {
            enabled = enable;
            endBlend = false;
            alreadyStartedEndNow = false;

            speedFactor = _speedFactor;
            blendCurrent = TimeSpan.Zero;            

            isLoopAnimation = LoopAnimation;

            blendTotal = BlendTotal;

            SetPercentageTo(0);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// This leaves every field at its default, with no animation object. An Initialize method
        /// has to run before any Restart or position call.
        /// </summary>
        public MultiCustomAnimation()
        {
        }

        /// <summary>
        /// XNA Avatar Animation Constructor
        /// </summary>
        /// <param name="name">object name</param>
        /// <param name="avatarPreset">avatar animation preset to preview in mouse rotation only mode</param>
        /// <param name="TopBone">the top bone of the influenced portion in this animator</param>
        /// <param name="LoopAnimation">should this animation loop, or end?</param>
        public MultiCustomAnimation(string name, AvatarAnimationPreset avatarPreset, AvatarBone TopBone,  bool LoopAnimation,  TimeSpan BlendTotal)
        {
            Initialize(name, avatarPreset, TopBone, LoopAnimation, BlendTotal);
        }
        public MultiCustomAnimation(string name, AvatarAnimationPreset avatarPreset, AvatarBone TopBone, bool LoopAnimation)
        {
            // The blendTotal passed here still holds its field initializer, so this constructor
            // gives a 333 ms blend.
            Initialize(name, avatarPreset, TopBone, LoopAnimation, blendTotal);
        }
        public void Initialize(string name, AvatarAnimationPreset avatarPreset, AvatarBone TopBone, bool LoopAnimation, TimeSpan BlendTotal)
        {
            Name = name;
            Type = Avatar.AnimationType.BuiltIn;

            // Only the source matching the platform is created; the other stays unset.
            if (!Avatar.IsPC)
            {
                Animation = new AvatarAnimation(avatarPreset);
            }
            else
            {
                AnimationPC = new Avatar.AvatarPCAnimation(avatarPreset);
            }

            // ParentBones is static and shared by every instance, so it is built at most once.
            if (ParentBones == null)
            {
                InitializeParentBones();
            }
            InfluencedBones = FindInfluencedBones(TopBone, ParentBones);
            topBone = TopBone;

            isLoopAnimation = LoopAnimation;

            blendTotal = BlendTotal;
        }

        /// <summary>
        /// CustomAvatarAnimation Constructor
        /// </summary>
        /// <param name="name">object name</param>
        /// <param name="avatarData">the custom animation that will replace the runtime animation</param>
        /// <param name="TopBone">the top bone of the influenced portion in this animator</param>
        /// <param name="LoopAnimation">should this animation loop, or end?</param>
        /// <param name="_speedFactor">speed factor of the animation</param>
        public MultiCustomAnimation(string name, CustomAvatarAnimation.CustomAvatarAnimationData avatarData, AvatarBone TopBone, bool LoopAnimation,  double _speedFactor)
        {
            // speedFactor is passed before Initialize assigns it, so this constructor plays at 1.0
            // speed with the default 333 ms blend.
            Initialize(name, avatarData, TopBone, LoopAnimation, _speedFactor, blendTotal);
        }
        public MultiCustomAnimation(string name, CustomAvatarAnimation.CustomAvatarAnimationData avatarData, AvatarBone TopBone, bool LoopAnimation,  double _speedFactor, TimeSpan BlendTotal)
        {
            Initialize(name, avatarData, TopBone, LoopAnimation, _speedFactor, BlendTotal);
        }

        public MultiCustomAnimation(string name, CustomAvatarAnimation.CustomAvatarAnimationData avatarData, AvatarBone TopBone, bool LoopAnimation)
        {
            Initialize(name, avatarData, TopBone, LoopAnimation, speedFactor, blendTotal);
        }
        public void Initialize(string name, CustomAvatarAnimation.CustomAvatarAnimationData avatarData, AvatarBone TopBone, bool LoopAnimation, double _speedFactor, TimeSpan BlendTotal)
        {
            speedFactor = _speedFactor;
            
            Name = name;
            Type = Avatar.AnimationType.Custom;
            
            customAvatarData = avatarData;

            // avatarData must not be null, since its Name, Length and Keyframes are read here.
            customAvatarPlayer = new CustomAvatarAnimationPlayer(avatarData.Name, avatarData.Length, avatarData.Keyframes);

            if (ParentBones == null)
            {
                InitializeParentBones();
            }
            InfluencedBones = FindInfluencedBones(TopBone, ParentBones);
            topBone = TopBone;

            isLoopAnimation = LoopAnimation;

            blendTotal = BlendTotal;
        }
        #endregion

        /// <summary>
        /// helper function to intialize the ParentBones of the avatar
        /// </summary>
        public static void InitializeParentBones()
        {
            // The random avatar exists only to get a renderer whose ParentBones can be read.
            // Nothing else from it is kept.
            AvatarDescription avatarDescription = AvatarDescription.CreateRandom();
            AvatarRenderer avatarRenderer = new AvatarRenderer(avatarDescription);

            ParentBones = avatarRenderer.ParentBones;
            // The renderer is disposed once its ParentBones collection has been stored.
            avatarRenderer.Dispose();
        }

        /// <summary>
        /// updates the animation blend up to a passed in max blend
        /// </summary>
        /// <param name="milliseconds">the blending time in milliseconds</param>
        /// <param name="currentAlso">should the current time be reset?</param>
        public void FixBlendTotal(int milliseconds, bool currentAlso)
        {
            // Example: FixBlendTotal(200, true) sets both blendTotal and blendCurrent to 200 ms.
            // With false, only the total changes.
            blendTotal = TimeSpan.FromMilliseconds(milliseconds);

            if (currentAlso)
                blendCurrent = blendTotal;
        }

        /// <summary>
        /// forces the animation to the end and will not loop
        /// </summary>
        public void EndAnimationNow()
        {
            
            // The jump to the end happens once per play. Restart clears the flag again.
            if (!alreadyStartedEndNow)
            {
                switch (Type)
                {
                    case Avatar.AnimationType.BuiltIn:
                        if (!Avatar.IsPC)
                        {
                            Animation.CurrentPosition = Animation.Length;
                        }
                        else
                        {
                            // On PC the length comes from Avatar.GetLengthOfCurrentAnimation for
                            // the preset, not from the animation object.
                            AnimationPC.CurrentPosition = Avatar.GetLengthOfCurrentAnimation(AnimationPC.AnimationPreset);
                        }
                        break;
                    case Avatar.AnimationType.Custom:
                        customAvatarPlayer.CurrentPosition = customAvatarPlayer.Length;
                        break;
                }
                alreadyStartedEndNow = true;
            }
        }

        /// <summary>
        /// calculates how much time is left until the end of this animation
        /// </summary>
        /// <param name="adjustForSpeedFactor">if the animation is running at 50% it's speed, _speedFactor = .5, how much more time will be left in real time</param>
        /// <returns>how much more time (in seconds) is left in this animation</returns>
        public double SecondsLeftInAnimation(bool adjustForSpeedFactor)
        {
            // This stays 0 for a Type that is neither BuiltIn nor Custom.
            double seconds = 0;

            switch (Type)
            {
                case Avatar.AnimationType.BuiltIn:
                    if (!Avatar.IsPC)
                    {
                        seconds = Animation.Length.TotalSeconds - Animation.CurrentPosition.TotalSeconds;
                    }
                    else
                    {
                        seconds = Avatar.GetLengthOfCurrentAnimation(AnimationPC.AnimationPreset).TotalSeconds - AnimationPC.CurrentPosition.TotalSeconds;
                    }
                    break;
                case Avatar.AnimationType.Custom:
                    seconds = customAvatarPlayer.Length.TotalSeconds - customAvatarPlayer.CurrentPosition.TotalSeconds;
                    break;
            }

            // adjust if the running speed of the animation is not 1.0 (1x speed)
            if (adjustForSpeedFactor)            
                seconds /= speedFactor;

            // Example: 2 s left at speedFactor 0.5 gives 4 s of real time. A speedFactor of 0
            // gives infinity under double division.
            return seconds;
        }

        /// <summary>
        /// calculates how much time is left until the a certain percentage of animation has been played
        /// e.g. if the animation is playing at 50% speed and we've already played 20% of a whole animaiton in 5 seconds, we will need 1.5 more seconds at 50% speed to hit 35%
        /// <param name="percent">[between 0 and 1]the percentage threshold we need to play this animation through</param>
        /// <param name="adjustForSpeedFactor">if the animation is running at 50% it's speed, _speedFactor = .5, how much more time will be left in real time</param>
        /// <returns>how much more time (in seconds) will be take to get to the threshold percentage</returns>
        public double SecondsLeftToPercentage(double percent, bool adjustForSpeedFactor)
        {
            // Example: a 10 s animation at 2 s with percent 0.35 gives 3.5 - 2 = 1.5 s, or 3 s at
            // speedFactor 0.5. The result is negative once the position has passed the threshold.
            double seconds = 0;

            switch (Type)
            {
                case Avatar.AnimationType.BuiltIn:
                    if (!Avatar.IsPC)
                    {
                        seconds = Animation.Length.TotalSeconds * percent - Animation.CurrentPosition.TotalSeconds;
                    }
                    else
                    {
                        seconds = Avatar.GetLengthOfCurrentAnimation(AnimationPC.AnimationPreset).TotalSeconds * percent - AnimationPC.CurrentPosition.TotalSeconds;
                    }
                    break;
                case Avatar.AnimationType.Custom:
                    seconds = customAvatarPlayer.Length.TotalSeconds * percent - customAvatarPlayer.CurrentPosition.TotalSeconds;
                    break;
            }

            // adjust if the running speed of the animation is not 1.0 (1x speed)
            if (adjustForSpeedFactor)
                seconds /= speedFactor;

            return seconds;
        }

        /// <summary>
        /// calculates the total time that this animation has been running in seconds
        /// </summary>
        /// <returns>running time of this animation</returns>
        public TimeSpan CurrentPosition()
        {
            switch (Type)
            {
                case Avatar.AnimationType.BuiltIn:
                    if (!Avatar.IsPC)
                    {
                        return Animation.CurrentPosition;
                    }
                    return AnimationPC.CurrentPosition;                    
                case Avatar.AnimationType.Custom:
                    return customAvatarPlayer.CurrentPosition;                    
            }

            // Reached only for a Type that is neither BuiltIn nor Custom.
            return TimeSpan.Zero;
            
        }

        /// <summary>
        /// calculates the amount of the animation that has been played
        /// </summary>
        /// <returns>percent of the animation that has been played</returns>
        public double CurrentPercentage()
        {

            switch (Type)
            {
                case Avatar.AnimationType.BuiltIn:
                    if (!Avatar.IsPC)
                    {
                        // Example: 500 ms into a 2000 ms animation gives 0.25. A zero length gives
                        // NaN or infinity instead of a fraction.
                        return Animation.CurrentPosition.TotalMilliseconds / Animation.Length.TotalMilliseconds;
                    }
                    return AnimationPC.CurrentPosition.TotalMilliseconds / Avatar.GetLengthOfCurrentAnimation(AnimationPC.AnimationPreset).TotalMilliseconds;
                case Avatar.AnimationType.Custom:
                    return customAvatarPlayer.CurrentPosition.TotalMilliseconds / customAvatarPlayer.Length.TotalMilliseconds;
            }
            
            return 0;
        }

        /// <summary>
        /// percent is a fraction of the length and is not clamped. Example: 0.5 of a 2000 ms
        /// animation sets the position to 1000 ms.
        /// </summary>
        public void SetPercentageTo(double percent)
        {
            switch (Type)
            {
                case Avatar.AnimationType.BuiltIn:
                    if (!Avatar.IsPC)
                    {
                        Animation.CurrentPosition = TimeSpan.FromMilliseconds(Animation.Length.TotalMilliseconds * percent);
                    }
                    else
                    {
                        AnimationPC.CurrentPosition = TimeSpan.FromMilliseconds(Avatar.GetLengthOfCurrentAnimation(AnimationPC.AnimationPreset).TotalMilliseconds * percent);
                    }
                    break;
                case Avatar.AnimationType.Custom:
                    customAvatarPlayer.CurrentPosition = TimeSpan.FromMilliseconds(customAvatarPlayer.Length.TotalMilliseconds * percent);
                    break;
            }
        }

        /// <summary>
        /// iterates through the bones to find which bones are influenced in a particular multi-animation
        /// </summary>
        /// <param name="avatarBone">the top bone that can be influenced</param>
        /// <param name="parentBones">the array of parents</param>
        /// <returns>a list of the influenced bones</returns>
        public static List<int> FindInfluencedBones(AvatarBone avatarBone, ReadOnlyCollection<int> parentBones)
        {
            // The top bone itself is always the first entry of the result.
            List<int> influencedBones = new List<int>();
                        
            influencedBones.Add((int)avatarBone);
            
            // A single forward pass adds a bone once its parent is already listed. So it finds
            // only descendants whose parent index is lower than their own. Example: top bone 5,
            // bone 8 with parent 5, then bone 12 with parent 8 gives [5, 8, 12].
            for (int bone = influencedBones[0] + 1; bone < parentBones.Count; ++bone)
            {
                if (influencedBones.Contains(parentBones[bone]))
                {
                    influencedBones.Add(bone);
                }
            }

            return influencedBones;
        }
    }

    public class MyAnimations
    {
        /// <summary>
        /// This prefix is joined directly to each asset name, so it has to keep its trailing
        /// separator.
        /// </summary>
        public static string path = @"Animations\";

        static public string strWalk = "Walk";
        static public string strRun = "Run";
        static public string strJump = "Jump";
        static public string strFall = "Fall";
        static public string strThrow = "Throw";

        static public CustomAvatarAnimationData Faint;
        static public CustomAvatarAnimationData Jump;
        static public CustomAvatarAnimationData Kick;
        static public CustomAvatarAnimationData Punch;
        static public CustomAvatarAnimationData Walk;
        static public CustomAvatarAnimationData Run;
        static public CustomAvatarAnimationData Climb;
        static public CustomAvatarAnimationData Crawl;
        static public CustomAvatarAnimationData PickUp;
        static public CustomAvatarAnimationData Pull;
        static public CustomAvatarAnimationData Push;
        static public CustomAvatarAnimationData SitIdle;
        static public CustomAvatarAnimationData Steer;
        static public CustomAvatarAnimationData StrafeLeft;
        static public CustomAvatarAnimationData StrafeRight;
        static public CustomAvatarAnimationData SwimFreestyle;
        static public CustomAvatarAnimationData SwimUnderwater;
        static public CustomAvatarAnimationData SwingBat;
        static public CustomAvatarAnimationData SwingClub;
        static public CustomAvatarAnimationData SwingHammer;
        static public CustomAvatarAnimationData Throw;
        
        /// <summary>
        /// Only Walk, Jump, SwimFreestyle and Throw are loaded here. The other fields stay null
        /// until assigned elsewhere.
        /// </summary>
        static public void Initialize(ContentManager Content)
        {
            Walk = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>(path + "walk");

            Jump = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>(path + "Jump");

            SwimFreestyle =  Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>(path + "Swim Freestyle");

            Throw = Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>(path + "Throw");
        }

        /// <summary>
        /// The result is null for any entry that has not been loaded and for any value not listed.
        /// Passing that null to a MultiCustomAnimation constructor fails when avatarData.Name is
        /// read.
        /// </summary>
        static public CustomAvatarAnimation.CustomAvatarAnimationData GetCustomAAData( AnimationsInOrder anim)
        {
            switch (anim)
            {
                case AnimationsInOrder.Climb:
                    return Climb;
                case AnimationsInOrder.Crawl:
                    return Crawl;
                case AnimationsInOrder.Faint:
                    return Faint;
                case AnimationsInOrder.Jump:
                    return Jump;
                case AnimationsInOrder.Kick:
                    return Kick;
                case AnimationsInOrder.PickUp:
                    return PickUp;
                case AnimationsInOrder.Pull:
                    return Pull;
                case AnimationsInOrder.Punch:
                    return Punch;
                case AnimationsInOrder.Push:
                    return Push;
                case AnimationsInOrder.Run:
                    return Run;
                case AnimationsInOrder.SitIdle:
                    return SitIdle;
                case AnimationsInOrder.Steer:
                    return Steer;
                case AnimationsInOrder.StrafeLeft:
                    return StrafeLeft;
                case AnimationsInOrder.StrafeRight:
                    return StrafeRight;
                case AnimationsInOrder.SwimFreestyle:
                    return SwimFreestyle;
                case AnimationsInOrder.SwimUnderwater:
                    return SwimUnderwater;
                case AnimationsInOrder.SwingBat:
                    return SwingBat;
                case AnimationsInOrder.SwingClub:
                    return SwingClub;
                case AnimationsInOrder.SwingHammer:
                    return SwingHammer;
                case AnimationsInOrder.Throw:
                    return Throw;
                case AnimationsInOrder.Walk:
                    return Walk;
                default:
                    return null;
                }            
        }
    }

    public class AvatarAnimationReader : Microsoft.Xna.Framework.Content.ContentTypeReader<AvatarColladaAnimation>
    {
        /// <summary>
        /// The reader always reads this many bone blocks, whatever the stream holds.
        /// </summary>
        public const int BoneCount = 71;

        protected override AvatarColladaAnimation Read(ContentReader input, AvatarColladaAnimation existingInstance)
        {
            // numFrames sets the length of every bone's rotation and translation arrays.
            int numFrames = input.ReadInt32();
            AvatarColladaAnimation.SFrame[] frames = new AvatarColladaAnimation.SFrame[BoneCount];
            Matrix matrix;
            // This value is only tested for being above zero. At zero, no bone blocks are read and
            // the BoneCount slots of frames are left unfilled.
            int numFramesRead = input.ReadInt32();
            if (numFramesRead > 0)
            {
                for (int b = 0; b < frames.Length; b++)
                {
                    // This must not exceed numFrames: the extra matrices would not be read, and
                    // the next bone's count would come from the middle of them. A shorter bone is
                    // padded from this count up to numFrames.
                    int numFramesPerBone = input.ReadInt32();
                    frames[b] = new AvatarColladaAnimation.SFrame();
                    frames[b].translation = new Vector3[numFrames];
                    frames[b].rotation = new Quaternion[numFrames];
                    for (int f = 0; f < numFrames; f++)
                    {
                        if (f < numFramesPerBone)
                        {
                            matrix = input.ReadMatrix();
                            // Only rotation and translation are kept from each matrix.
                            frames[b].rotation[f] = Quaternion.CreateFromRotationMatrix(matrix);
                            frames[b].translation[f] = matrix.Translation;
                        }
                        else
                        {
                            // The padding frames hold the identity rotation at the origin.
                            frames[b].rotation[f] = Quaternion.Identity;
                            frames[b].translation[f] = Vector3.Zero;
                        }
                    }
                }
            }
            
            return new AvatarColladaAnimation(frames, numFrames);
        }
    }    
}
