/*
 * Shows a two-choice prompt on the layer of the camera picked by the static Camera, as three
 * centred captions, and takes its answer from key or pad pushes. Initialize reads the static Text,
 * Yes and No and raises isUp. Each Activity call then toggles the choice, answers or cancels.
 * Answer writes the static Result and marks the activity finished, so the parent screen destroys
 * the popup, and its captions go with mTexts.
 */
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
    // A Yes/No popup: the caller sets the statics, loads it with LoadPopup and reads Result once isUp is false.
    // Answered with the controller pad or the keyboard: Left/Right/Up/Down move, Enter chooses, Escape/Back cancels.
    public class DialogScreen : Screen
    {
        #region Fields

        public static bool use3D;
        public static PlayerIndex controller;
        // index into SpriteManager.Cameras: the dialog shows on that camera's layer
        public static int Camera;
        public static string Text, Yes, No;
        public static bool isUp;
        public static DlgResult Result;

        bool yesSelected = true;
        FlatRedBall.Graphics.Text yesText, noText;

        #endregion

        public DialogScreen()
            : base("DialogScreen")
        {
        }

        /// <summary>
        /// Result goes back to None here and nowhere else in this file, so call this before
        /// LoadPopup to tell a fresh answer from an old one.
        /// </summary>
        public static void ResetTexts()
        {
            Text = "Are you sure?";
            Yes = "Yes";
            No = "No";
            Result = DlgResult.None;
        }

        public override void Initialize()
        {
            isUp = true;
            AddText(Text, 0, 5);
            yesText = AddText(Yes, -5, -5);
            noText = AddText(No, 5, -5);
            // Runs once before the first frame so that Yes starts highlighted, matching
            // yesSelected = true.
            Highlight();
            base.Initialize();
        }

        FlatRedBall.Graphics.Text AddText(string caption, float x, float y)
        {
            FlatRedBall.Graphics.Text text = new FlatRedBall.Graphics.Text(MyFonts.FindByName("Traktor"));
            text.DisplayText = caption;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.X = x;
            text.Y = y;
            TextManager.AddText(text, SpriteManager.Cameras[Camera].Layer);
            mTexts.Add(text);
            return text;
        }

        // the chosen caption in yellow
        void Highlight()
        {
            yesText.Blue = yesSelected ? 0 : 1;
            noText.Blue = yesSelected ? 1 : 0;
        }

        bool Pushed(Keys key)
        {
            return InputManager.Keyboard.KeyPushed(key) || ControllerInput.IsEquivalentPressed(key, controller);
        }

        void Answer(DlgResult result)
        {
            Result = result;
            isUp = false;
            // The parent's Activity checks this right after the call returns and destroys the
            // popup in the same frame.
            IsActivityFinished = true;
        }

        public override void Activity(bool firstTimeCalled)
        {
            // This chain takes one action per frame. With only two choices, any direction flips
            // the selection, so pushing Left and Enter together only flips it.
            if (Pushed(Keys.Left) || Pushed(Keys.Right) || Pushed(Keys.Up) || Pushed(Keys.Down))
            {
                yesSelected = !yesSelected;
                Highlight();
            }
            else if (Pushed(Keys.Enter))
            {
                Answer(yesSelected ? DlgResult.Yes : DlgResult.No);
            }
            else if (Pushed(Keys.Escape) || Pushed(Keys.Back))
            {
                Answer(DlgResult.Cancel);
            }
            base.Activity(firstTimeCalled);
        }

        // also when its screen goes before it is answered
        public override void Destroy()
        {
            isUp = false;
            base.Destroy();
        }
    }
}
