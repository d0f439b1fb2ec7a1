/*
 * Starts the game. The constructor asks for a 1280x720 back buffer and adds the gamer services
 * component. Initialize brings up FlatRedBall, then the game's data, sounds, animations and fonts,
 * adds two hidden overlay sprites and starts the menu screen. Each Update runs the engine, flags
 * players whose gamer signed out, refreshes the not-playing gamertags when asked, runs the current
 * screen and then records whether the Guide was visible.
 */
using FlatRedBall;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Screens;

namespace AvatarRace
{
    // The start: sets up the graphics, the engine and the Guide, does the start-up no screen does and runs the screens.
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Fields

        GraphicsDeviceManager graphics;

        public static Sprite fade;
        public static Sprite howToPlay;
        /// <summary>
        /// Update only ever sets this to true, once any player's gamer has dropped out of the
        /// signed-in list.
        /// </summary>
        public static bool signedOutAPlayer = false;
        public static string[] notPlaying = new string[] { "", "", "", "" };
        /// <summary>
        /// Starts true so that the first Update fills notPlaying; UpdateNotPlaying sets it back to
        /// false.
        /// </summary>
        public static bool notPlayingNeedsUpdate = true;

        public const string FEATURES = "Unlock the full game:\n" +
            "Competitions of up to 10 races\nUp to 12 skaters\nAll venues and difficulties\nYour own lap counts";

        #endregion

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));
        }

        #region Initialize

        protected override void Initialize()
        {
            base.Initialize();
            FlatRedBallServices.InitializeFlatRedBall(this, graphics);

            // These run after InitializeFlatRedBall because the code from here on loads content
            // and adds sprites through the engine.
            GameData.Initialize();
            GameSounds.Initialize();
            AvatarWrapper.MyAnimations.Initialize(FlatRedBallServices.GetContentManagerByName("Global"));
            MyFonts.Initialize();

            fade = SpriteManager.AddSprite("Content\\fade");
            fade.Visible = false;
            howToPlay = SpriteManager.AddSprite("Content\\howToPlay");
            howToPlay.Visible = false;

            ScreenManager.Start("Screens.gcMenuScreen");
        }

        #endregion

        #region Update and Draw

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            FlatRedBallServices.Update(gameTime);

            foreach (Players player in GameData.Player)
            {
                if (player.gamer != null && !Gamer.SignedInGamers.Contains(player.gamer))
                {
                    signedOutAPlayer = true;
                }
            }
            if (notPlayingNeedsUpdate)
            {
                UpdateNotPlaying();
            }

            ScreenManager.Activity();
            // Recorded after the screens run, so during ScreenManager.Activity wasVisible still
            // holds last frame's value and can be compared with Guide.IsVisible.
            GuideState.wasVisible = Guide.IsVisible;
        }

        // The gamertags of the signed-in gamers who aren't in the game.
        void UpdateNotPlaying()
        {
            // Slot i follows signed-in gamer i, matched to players by gamertag. With two gamers
            // signed in and only the first playing, this gives "", the second gamer's tag, "", "".
            for (int i = 0; i < notPlaying.Length; i++)
            {
                notPlaying[i] = "";
                if (i < Gamer.SignedInGamers.Count &&
                    !GameData.Player.Exists(p => p.gamer != null && p.gamer.Gamertag == Gamer.SignedInGamers[i].Gamertag))
                {
                    notPlaying[i] = Gamer.SignedInGamers[i].Gamertag;
                }
            }
            notPlayingNeedsUpdate = false;
        }

        protected override void Draw(GameTime gameTime)
        {
            FlatRedBallServices.Draw();
            base.Draw(gameTime);
        }

        #endregion
    }
}
