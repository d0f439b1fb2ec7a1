using System;
using System.Reflection;
using AvatarRace;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using FlatRedBall.Math;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarsSkate.Tests
{
    // One Game1 for all tests, started as Program starts it, then stepped a frame (1/60 s of game time) at a time
    // without waiting for the clock; the keyboard is fed through the FlatRedBall stand-in.
    public sealed class GameHarness : IDisposable
    {
        /// <summary>
        /// With 10,000,000 ticks a second over 60, a frame is 166,666 ticks, so 60 frames come 40
        /// ticks short of one second.
        /// </summary>
        static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        /// <summary>
        /// Update and Draw are protected, so they are called through reflection. This steps the
        /// game without Run's loop or the real clock.
        /// </summary>
        static readonly MethodInfo UpdateMethod = typeof(Game).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly MethodInfo DrawMethod = typeof(Game).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance);
        TimeSpan totalTime = TimeSpan.FromSeconds(1);

        public Game1 Game { get; private set; }

        public GameHarness()
        {
            Game = new Game1();
            // Runs the game's first frame as starting it would, without entering Run's loop.
            // FirstScreen is whatever screen that frame started.
            Game.RunOneFrame();
            FirstScreen = Current;
        }

        // the screen the game's first frame ran
        public Screen FirstScreen { get; private set; }

        public Screen Current
        {
            get { return ScreenManager.CurrentScreen; }
        }

        // The texts the current screen holds (its protected mTexts).
        public PositionedObjectList<Text> Texts
        {
            // mTexts is declared on Screen, so it is looked up there and read from whichever
            // screen is current.
            get { return (PositionedObjectList<Text>)typeof(Screen).GetField("mTexts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Current); }
        }

        // The displayed text of the current screen's text of that name.
        public string Text(string name)
        {
            return Texts.FindByName(name).DisplayText;
        }

        // Leaves whatever screen is running and starts again on the main menu, as the game starts.
        public void ToMainMenu()
        {
            // Keys are released first, so nothing held reaches the new menu.
            InputManager.Keyboard.SimulatedState = new KeyboardState();
            // The running screen is destroyed before the menu starts, and CurrentMenu and status
            // are set as they are at a game start.
            Current.Destroy();
            GameData.CurrentMenu = "Main";
            GameData.status = GameStatus.Loading;
            ScreenManager.Start("Screens.gcMenuScreen");
            Frames(2);
        }

        // Main menu -> Practice -> the setup screen, once its avatars have loaded and its opening has ended. With no
        // profile signed in, Practice signs one in on pad One first and the menu starts again on its first row.
        public void ToPracticeSetup()
        {
            ToMainMenu();
            // Up to two passes, because the first may only sign a profile in and bring the menu
            // back on its first row.
            for (int i = 0; i < 2 && Current.GetType().Name == "gcMenuScreen"; i++)
            {
                Press(Keys.Down);
                Press(Keys.Enter);
            }
            Until(() => Current.GetType().Name == "gcSetupAvatarScreen" && !Game1.fade.Visible);
        }

        // From the setup screen: START (or, after the results, the next race loading), then Enter on the how-to-play
        // card, then the countdown.
        public void StartRace(bool fromSetup = true)
        {
            if (fromSetup)
            {
                Until(() => !Game1.fade.Visible);
                Press(Keys.Enter);
            }
            Until(() => Current.GetType().Name == "MatterhornScreen");
            // Two frames let the race screen come up before Enter dismisses the how-to-play card.
            Frames(2);
            Press(Keys.Enter);
            Until(() => Race.startedRace);
        }

        // draw: false skips Draw (long races draw now and then only: the GL under xvfb renders each drawn frame in
        // software, some ms each, queued and paid later)
        public void Frames(int count, bool draw = true)
        {
            for (int i = 0; i < count; i++)
            {
                // Time is advanced before Update, so every frame reports exactly FrameTime
                // elapsed, whatever the real time taken.
                totalTime += FrameTime;
                GameTime time = new GameTime(totalTime, FrameTime);
                UpdateMethod.Invoke(Game, new object[] { time });
                if (draw)
                {
                    DrawMethod.Invoke(Game, new object[] { time });
                }
            }
        }

        // Holds the keys down for one frame, then lets them go for a few (the menus ignore repeats within 0.1 s).
        public void Press(params Keys[] keys)
        {
            InputManager.Keyboard.SimulatedState = new KeyboardState(keys);
            Frames(1);
            InputManager.Keyboard.SimulatedState = new KeyboardState();
            // Eight frames is 8/60 s, about 0.133 s. That is past the menus' 0.1 s repeat window,
            // so the next Press counts.
            Frames(8);
        }

        // Runs frames until the condition holds; fails after the given number of frames.
        public void Until(Func<bool> condition, int maxFrames = 600)
        {
            // The condition is checked before each frame, so one already true costs no frame. The
            // default of 600 frames is 10 s of game time.
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Frames(1);
            }
            Assert.True(condition(), "condition not reached");
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    /// <summary>
    /// All "Game" tests share one Game1. The assembly runs them one at a time, because the game's
    /// state (GameData, ScreenManager, the simulated keyboard) is static.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHarness>
    {
    }
}
