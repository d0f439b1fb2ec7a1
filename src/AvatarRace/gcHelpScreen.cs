/*
 * Shows the how-to-play screen. Initialize loads its scene, stretches the background over the
 * camera view and fills in the title texts, and Activity goes back to the main menu when Enter or
 * Escape is pressed on the keyboard or any controller.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.Audio;
using FlatRedBall.Graphics;
using FlatRedBall.Graphics.Animation;
using System.Xml.Serialization;
using FlatRedBall.Gui;
using FlatRedBall.Net;
using FlatRedBall.Screens;
using LORDELIO;
#endregion

namespace Screens
{
    class gcHelpScreen : Screen
    {
        /// <summary>
        /// Initialize sets both limits to the Y of the single Proceed entry, so the menu has only
        /// one position.
        /// </summary>
        private float maxMenuY = 1000;
        private float minMenuY = -1000;

        public gcHelpScreen()
            : base("gcHelpScreen")
        {
        }

        // this function will be called from the base class whenever entering
        // this screen whether we've gone to it previously or if it's new
        public override void Initialize()
        {
            LoadScene("Content\\gcHelpScreen", mLayer);

            // first set up the background
            FlatRedBall.Sprite sprite = null;
            sprite = mSprites.FindByName("background1");
            // FlatRedBall scales are half-extents, so half the orthogonal width and height make
            // the sprite cover the whole view.
            sprite.ScaleX = SpriteManager.Camera.OrthogonalWidth / 2;
            sprite.ScaleY = SpriteManager.Camera.OrthogonalHeight / 2;
            sprite.Y = 0;
            sprite.X = 0;
            sprite.Z = -10;

            mTexts.FindByName("Title").DisplayText = GameData.title;
            mTexts.FindByName("TagLine").DisplayText = GameData.tagline;
            mTexts.FindByName("Status").DisplayText = "HOW TO PLAY";

            mTexts.FindByName("Proceed").DisplayText = "Back to Main Menu";
            minMenuY = mTexts.FindByName("Proceed").Y;
            maxMenuY = mTexts.FindByName("Proceed").Y;

            // Every text in the scene, including the ones filled in above, gets the Arial font
            // from MyFonts.
            for (int i = 0; i < mTexts.Count; i++)
            {
                mTexts[i].Font = MyFonts.FindByName("Arial");
            }

            base.Initialize();
        }

        /// <summary>
        /// reload true restarts this screen; false goes to the menu screen with the Main menu
        /// selected. Activity only uses the false path.
        /// </summary>
        private void ActivityIsOver(bool reload)
        {
            // when done close this screen down

            if (reload)
            {
                NextScreen = "Screens.gcHelpScreen";
            }
            else
            {
                NextScreen = "Screens.gcMenuScreen";
                GameData.CurrentMenu = "Main";
            }
            IsActivityFinished = true;
            NextScreen = NextScreen;
        }

        private void BackOneScreen()
        {
            // back out one screen to the host menus
            GameData.CurrentMenu = "Main";
            IsActivityFinished = true;
            NextScreen = "Screens.gcMenuScreen";
            NextScreen = NextScreen;
        }

        /// <summary>
        /// Enter is checked first, so pressing both keys in the same frame takes the Enter path;
        /// both paths end on the menu screen with the Main menu.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
        {
            if (InputManager.Keyboard.KeyPushed(Keys.Enter) ||
                ControllerInput.IsEquivalentPressed(Keys.Enter, Controller.Any))
            {
                ActivityIsOver(false);
            }
            else if (InputManager.Keyboard.KeyPushed(Keys.Escape) ||
                ControllerInput.IsEquivalentPressed(Keys.Escape, Controller.Any))
            {
                BackOneScreen();
            }

            base.Activity(firstTimeCalled);
        }

        // this function will be called from the base class when the screen is being destroyed through ChangeScreen
        public override void Destroy()
        {
            base.Destroy();
        }
    }
}
