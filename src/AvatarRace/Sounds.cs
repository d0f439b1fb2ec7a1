/*
 * Maps sound identifiers to audio cue names and plays them through the FlatRedBall audio manager.
 * MySounds holds the cue names and turns each PlayerSounds value into one. GameSounds loads shared
 * menu cues plus one level sound per PlayerSounds value, and each AvatarSounds keeps its own
 * instances of the first five, the jump and near-finish sounds. Calls with a PlayerSounds value
 * below 5 use the avatar's own list and all others use GameSounds.LevelSounds, so
 * GameSounds.Initialize has to run before those; every play and stop call swallows exceptions, so
 * a missing cue or a bad index stays silent.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.Audio;

namespace LORDELIO
{
    class MySounds
    {
        public static readonly string almostFinished = "almostFinished";
        public static readonly string almostFinishedRace = "almostFinishedRace";
        public static readonly string BeginRace = "BeginRace";
        public static readonly string BestLap = "BestLap";
        public static readonly string Booster = "Booster";
        public static readonly string Endurance = "Endurance";
        public static readonly string Fall = "Fall";
        public static readonly string Finished = "Finished";
        public static readonly string Hit = "Hit";
        public static readonly string JumpDown = "JumpDown";
        public static readonly string JumpStart = "JumpStart";
        public static readonly string JumpUp = "JumpUp";
        public static readonly string MenuAccept = "MenuAccept";
        public static readonly string MenuLeftRight = "MenuLeftRight";
        public static readonly string MenuReject = "MenuReject";
        public static readonly string MenuUpDown = "MenuUpDown";
        public static readonly string OldSpiceWhistle = "OldSpiceWhistle";
        public static readonly string pickupBooster = "pickupBooster";
        public static readonly string pickupCoin = "pickupCoin";
        public static readonly string pickupPrimary = "pickupPrimary";
        public static readonly string pickupSecondary = "pickupSecondary";
        public static readonly string Ready = "Ready";
        public static readonly string Secondary = "Secondary";
        public static readonly string Start = "Start";
        public static readonly string StartThrow = "StartThrow";
        public static readonly string Throw = "Throw";
        public static readonly string Throw2 = "Throw2";

        /// <summary>
        /// Returns an empty string for any value without a case; GameSounds.Initialize uses this
        /// mapping to build LevelSounds in enum order.
        /// </summary>
        public static string Sound(PlayerSounds Player_Sound)
        {
            switch (Player_Sound)
            {
                case PlayerSounds.JumpStart:
                    return MySounds.JumpStart;
                case PlayerSounds.JumpUp:
                    return MySounds.JumpUp;
                case PlayerSounds.JumpDown:
                    return MySounds.JumpDown;
                case PlayerSounds.almostFinished:
                    return MySounds.almostFinished;
                case PlayerSounds.almostFinishedRace:
                    return MySounds.almostFinishedRace;
                case PlayerSounds.Finished:
                    return MySounds.Finished;
                case PlayerSounds.Ready:
                    return MySounds.Ready;
                case PlayerSounds.Start:
                    return MySounds.Start;
                case PlayerSounds.BestLap:
                    return MySounds.BestLap;
                case PlayerSounds.Booster:
                    return MySounds.Booster;
                case PlayerSounds.Endurance:
                    return MySounds.Endurance;
                case PlayerSounds.Fall:
                    return MySounds.Fall;
                case PlayerSounds.Hit:
                    return MySounds.Hit;
                case PlayerSounds.pickupBooster:
                    return MySounds.pickupBooster;
                case PlayerSounds.pickupCoin:
                    return MySounds.pickupCoin;
                case PlayerSounds.pickupPrimary:
                    return MySounds.pickupPrimary;
                case PlayerSounds.pickupSecondary:
                    return MySounds.pickupSecondary;
                case PlayerSounds.Secondary:
                    return MySounds.Secondary;
                case PlayerSounds.StartThrow:
                    return MySounds.StartThrow;
                case PlayerSounds.Throw:
                    return MySounds.Throw;
                case PlayerSounds.Throw2:
                    return MySounds.Throw2;
            }
            return "";
        }

    }

    public class AvatarSounds
    {
        /// <summary>
        /// Index i holds the sound for PlayerSounds value i, which matches only while the enum's
        /// first five values are JumpStart, JumpUp, JumpDown, almostFinished and
        /// almostFinishedRace, in that order.
        /// </summary>
        private List<Sound> Sounds;

        public AvatarSounds()
        {
            Sounds = new List<Sound>();
            Sounds.Add(AudioManager.GetSound(MySounds.JumpStart));
            Sounds.Add(AudioManager.GetSound(MySounds.JumpUp));
            Sounds.Add(AudioManager.GetSound(MySounds.JumpDown));
            Sounds.Add(AudioManager.GetSound(MySounds.almostFinished));
            Sounds.Add(AudioManager.GetSound(MySounds.almostFinishedRace));

        }

        /// <summary>
        /// Sets the entries to null but keeps the count, so later calls on indexes 0 to 4 throw and
        /// are swallowed by their catch blocks.
        /// </summary>
        public void RemoveAll()
        {
            for (int i = Sounds.Count - 1; i >= 0; i--)
            {
                Sounds[i] = null;
            }
        }
        public void AttachAllTo(FlatRedBall.PositionedObject posObject)
        {

        }

        public void AttachTo(PlayerSounds sound, FlatRedBall.PositionedObject posObject)
        {

        }

        /// <summary>
        /// Values below 5 play this avatar's own instance, so JumpUp plays Sounds[1]; anything from
        /// 5 up is played from the shared LevelSounds list at the same index.
        /// </summary>
        public void Play(PlayerSounds sound)
        {
            try
            {
                if ((int)sound < 5)
                {
                    Sounds[(int)sound].Play();
                }
                else
                {
                    GameSounds.PlaySound((int)sound);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Looks the cue up by name on every call instead of using a stored instance.
        /// </summary>
        public void RePlay(string sound)
        {
            try
            {
                Sound s = AudioManager.GetSound(sound);
                s.Play();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Picks the sound the same way as Play, so a stop reaches the instance that Play started.
        /// </summary>
        public void Stop(PlayerSounds sound)
        {
            try
            {
                ((int)sound < 5 ? Sounds[(int)sound] : GameSounds.LevelSounds[(int)sound]).Stop();
            }
            catch
            {
            }
        }

        public void StopAsAuthored(PlayerSounds sound)
        {
            try
            {
                ((int)sound < 5 ? Sounds[(int)sound] : GameSounds.LevelSounds[(int)sound]).StopAsAuthored();
            }
            catch
            {
            }
        }

        public void StopImmediately(PlayerSounds sound)
        {
            try
            {
                ((int)sound < 5 ? Sounds[(int)sound] : GameSounds.LevelSounds[(int)sound]).StopImmediately();
            }
            catch
            {
            }
        }

    }

    /// <summary>
    /// Sounds holds menu and race-flow cues by position, from 0 for MenuAccept to 8 for Start;
    /// LevelSounds holds one entry per PlayerSounds value.
    /// </summary>
    public class GameSounds
    {
        public static List<Sound> Sounds;
        public static List<Sound> LevelSounds;

        public static void Initialize()
        {
            Sounds = new List<Sound>();
            Sounds.Add(AudioManager.GetSound(MySounds.MenuAccept));
            Sounds.Add(AudioManager.GetSound(MySounds.MenuLeftRight));
            Sounds.Add(AudioManager.GetSound(MySounds.MenuReject));
            Sounds.Add(AudioManager.GetSound(MySounds.MenuUpDown));
            Sounds.Add(AudioManager.GetSound(MySounds.OldSpiceWhistle));
            Sounds.Add(AudioManager.GetSound(MySounds.BeginRace));
            Sounds.Add(AudioManager.GetSound(MySounds.Finished));
            Sounds.Add(AudioManager.GetSound(MySounds.Ready));
            Sounds.Add(AudioManager.GetSound(MySounds.Start));
            LevelSounds = new List<Sound>();
            // 21 matches the 21 cases in MySounds.Sound, so LevelSounds[i] is the sound for
            // (PlayerSounds)i.
            for (int i = 0; i < 21; i++)
            {
                LevelSounds.Add(AudioManager.GetSound(MySounds.Sound((PlayerSounds)i)));
            }
        }

        /// <summary>
        /// An index outside 0 to 20, or a call before Initialize, does nothing.
        /// </summary>
        public static void PlaySound(int sound)
        {
            try
            {
                LevelSounds[sound].Play();
            }
            catch
            {
            }
        }

        public static void RePlay(string sound)
        {
            try
            {
                Sound s = AudioManager.GetSound(sound);
                s.Play();
            }
            catch
            {
            }
        }
    }
}
