/*
 * Drives the game's menus: it loads a scene, builds a vertical list of menu texts for the menu
 * named in GameData.CurrentMenu, and moves a highlighted selector over them with keyboard or
 * controller input. Each frame Activity reads input, debounces it through lastKeyPressed, and
 * hands Enter, Left and Right to ProcessMenu, which matches the selected item's display text and
 * either changes a GameData setting in place or ends the screen with a NextScreen. Moving between
 * menus reuses this same screen: CurrentMenu is changed and the screen is reloaded, so Initialize
 * and SetupScreen rebuild everything from GameData. Trial mode adds a purchase item and a buy
 * dialog, and Guide state is polled so sign-in and marketplace overlays can close back into the
 * menu.
 */
using System.Collections.Generic;
using System.Linq;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using FlatRedBall.Math;
using FlatRedBall.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using FlatRedBall.Particle;
using LORDELIO;

namespace Screens
{
    /// <summary>
    /// Holds only per-instance UI state; menu contents and settings live in GameData, so each
    /// reloaded instance rebuilds itself from there.
    /// </summary>
    internal class gcMenuScreen : Screen
    {
        
        #region Fields
        /// <summary>
        /// True while the help pages are shown. The How item sets it in ProcessMenu, and it is
        /// cleared when the pages cycle back to page 0. While it is true, Activity routes input to
        /// page flipping instead of the menu.
        /// </summary>
        bool showHelp;
        /// <summary>
        /// Current help page: 1 and 2 show help1 and help2, and 0 means close. Activity wraps -1 to
        /// 2 and 3 to 0, then resets this to 1 on closing.
        /// </summary>
        int helpscreen = 1;
        /// <summary>
        /// True from when the buy dialog is loaded until its result has been handled. While it is
        /// true, Activity skips all menu input and waits for DialogScreen.isUp to go false.
        /// </summary>
        bool dialogOpen = false;
        float timeToRepeat = 100;
        
        
        bool startedInTrial = false;
        /// <summary>
        /// TimeManager time, in seconds, of the last accepted menu input. Up, Down and ProcessMenu
        /// all compare against it, so any input within 0.1 seconds of the previous accepted one is
        /// ignored.
        /// </summary>
        double lastKeyPressed;

        // Camera Settings
        Vector3 mOldCameraPosition;
        /// <summary>
        /// These fields, with mOldCameraPosition above, hold a snapshot of every camera motion
        /// value and the projection settings. CameraChanges fills them before it resets the camera,
        /// and ResetCameraToOriginal reads them back.
        /// </summary>
        Vector3 mOldCameraVelocity;
        Vector3 mOldCameraRotation;
        Vector3 mOldCameraAcceleration;
        Vector3 mOldCameraRotVel;
        Vector3 mOldCameraRelativePos;
        Vector3 mOldCameraRelativeAccel;
        Vector3 mOldCameraRelativeVel;
        Vector3 mOldCameraRelativeRot;
        Vector3 mOldCameraRelativeRotVel;
        float mFieldOfView;
        bool mOrthogonal;

        /// <summary>
        /// Y of the first menu item, the top end of the selector's range; SetupScreen overwrites
        /// this default only when a menu is found. Moving up past it wraps to minMenuY.
        /// </summary>
        float maxMenuY = 1000;
        /// <summary>
        /// Y of the last menu item added, including the trial purchase item, which is the bottom
        /// end of the range. Moving down past it wraps to maxMenuY.
        /// </summary>
        float minMenuY = -1000;

        #endregion

        public gcMenuScreen()
            : base("gcMenuScreen")
        {
        }

        #region Initialize

        /// <summary>
        /// Builds the screen for whatever menu GameData.CurrentMenu names. The order matters: the
        /// camera is reset before the background is sized from it. SetupScreen runs before the
        /// highlight is placed and before the font loop, so the cloned menu texts are already in
        /// mTexts when fonts are set. base.Initialize comes last.
        /// </summary>
        public override void Initialize()
        {
            //Loading the Screen

            LoadScene("Content\\gcMenuScreen", mLayer);

            startedInTrial = GameData.IsTrialMode;

            // change the camera position for showing the menu
            CameraChanges();

            // Load the Tracks into the TrackSet
            TrackSet.Initialize("Content\\gcTracks.gct", false);

            Sprite bk = null;
            // Set the background picture to fit the screen
            bk = mSprites.FindByName("background1");
            // A sprite's ScaleX and ScaleY are half its width and height, so half the camera's
            // orthogonal extent makes the background span the full view. Z -10 keeps it behind the
            // menu texts.
            bk.ScaleX = SpriteManager.Camera.OrthogonalWidth / 2.0f;
            bk.ScaleY = SpriteManager.Camera.OrthogonalHeight / 2.0f;
            bk.Y = 0;
            bk.X = 0;
            bk.Z = -10;

            // Show the Title
            Text title;
            // The loaded scene must contain texts named Title and TagLine, because their labels
            // are set straight from the FindByName results.
            title = mTexts.FindByName("Title");
            title.DisplayText = GameData.title;

            // Show the Tagline
            Text tagline;
            tagline = mTexts.FindByName("TagLine");
            tagline.DisplayText = GameData.tagline;

            // Load up menus and highlighter
            SetupScreen();

            // Activate the Highlighter
            Sprite selector = mSprites.FindByName("selector");
            // A second sprite is added as a highlight bar behind the selector, with its half-width
            // taken from the tagline length. For example, with a text Scale of 1 and a
            // 19-character tagline, ScaleX is 1 * 20 / 2 = 10, so the bar is 20 units wide.
            Sprite newS = SpriteManager.AddSprite("Content\\highlight");
            newS.Position = selector.Position;
            newS.ScaleX = tagline.Scale * (tagline.DisplayText.Length + 1) / 2f;
            newS.ScaleY = selector.ScaleY;
            // Shifting right by the half-width puts the bar's left edge at the selector's center,
            // so the bar extends rightward across the item text.
            newS.X += newS.ScaleX;
            // Both sprites move 200 units left to match the shift SetupScreen applies to the menu
            // texts. Z -1 places the bar one unit further from the camera than the selector.
            selector.X -= 200f;
            newS.X -= 200f;
            newS.Z -= 1;
            // Attaching with changeRelative true keeps the current offset, so the bar follows the
            // selector as Activity moves its Y between items.
            newS.AttachTo(selector, true);
            mSprites.Add(newS);

            // Change all of the fonts
            for (int i = 0; i < mTexts.Count; i++)
            {
                // Every text, including the clones SetupScreen added, gets the Traktor font. The
                // TagLine is then switched to GingerMint, so that override must stay after this
                // loop.
                mTexts[i].Font = MyFonts.FindByName("Traktor");
            }

            mTexts.FindByName("TagLine").Font = MyFonts.FindByName("GingerMint");

            base.Initialize();
        }

        #endregion

        #region Menu stuff

        /// <summary>
        /// Fills the menu from GameData.GameMenu. The scene's Menu text becomes the first item, and
        /// each further item is a clone placed menuLineSize lower, so item i sits at firstY -
        /// menuLineSize * i. For example, with the first item at Y 8 and a line size of 2, three
        /// items land at 8, 6 and 4, making maxMenuY 8 and minMenuY 4. If no menu matches
        /// CurrentMenu, nothing is built and the Y bounds keep their defaults.
        /// </summary>
        private void SetupScreen()
        {
            // find the proper menu
            Menus curMenu = null;
            if (GameData.GameMenu.Menu.Count > 0)
            {
                // FindMenuNumber gives -1 when the name is not found, so the index is used only
                // when it is non-negative.
                int index = GameData.GameMenu.FindMenuNumber(GameData.CurrentMenu);
                if (index > -1)
                {
                    curMenu = GameData.GameMenu.Menu[index];
                }
            }

            if (curMenu != null)
            {
                Text menuText = mTexts.FindByName("Menu");

                // Set up the menu items
                // Display first element
                menuText.DisplayText = curMenu.items[0].DisplayText;
                // Each text's Name is the item's Name rather than its label. ProcessMenu later
                // finds texts such as Races or Sound by these names to rewrite their labels.
                menuText.Name = curMenu.items[0].Name;
                menuText.Red = 1;
                menuText.Blue = 1;
                menuText.Green = 1;
                // The first item moves 200 units left. The clones copy this position, which
                // matches the selector's shift in Initialize.
                menuText.X -= 200f;
                // Set the top menu possible
                maxMenuY = menuText.Y;
                // Generate other menu items
                int i = 1;
                Text temp;
                for (; i < curMenu.items.Count; i++)
                {
                    temp = menuText.Clone();
                    temp.Y -= GameData.menuLineSize * i;
                    temp.DisplayText = curMenu.items[i].DisplayText;
                    temp.Name = curMenu.items[i].Name;

                    // In trial mode, every Competition item except the last is drawn grey and
                    // semi-transparent. Item 0 is the original text and is never greyed. With four
                    // items, items 1 and 2 are grey and item 3 stays white.
                    if (GameData.IsTrialMode && GameData.CurrentMenu == "Competition" && i < (curMenu.items.Count - 1))
                    {
                        temp.Red = 0.75f;
                        temp.Green = 0.75f;
                        temp.Blue = 0.75f;
                        temp.Alpha = 0.75f;
                    }

                    // TextManager.AddText registers the clone for drawing, and mTexts keeps it
                    // with the screen. minMenuY follows each new item and ends at the lowest one.
                    mTexts.Add(TextManager.AddText(temp));
                    minMenuY = temp.Y;
                }

                if (GameData.IsTrialMode)
                {
                    // Trial mode appends a BUY NOW item on the Main and Competition menus only.
                    // Its text and name are both BUY NOW, which ProcessMenu matches to open the
                    // marketplace.
                    if (GameData.CurrentMenu == "Main" || GameData.CurrentMenu == "Competition")
                    {
                        temp = menuText.Clone();
                        temp.Y -= GameData.menuLineSize * i;
                        temp.DisplayText = "BUY NOW";
                        temp.Name = "BUY NOW";

                        mTexts.Add(TextManager.AddText(temp));
                        minMenuY = temp.Y;
                    }
                }

                // Process for reoccuring screens
                if (GameData.CurrentMenu == "Main")
                {
                    // Process SoundVolume
                    if (GameData.SoundVolume > 0)
                        mTexts.FindByName("Sound").DisplayText = "Sound FX: ON";
                    else
                        mTexts.FindByName("Sound").DisplayText = "Sound FX: OFF";
                }
            }
        }

        #endregion

        #region Camera

        /// <summary>
        /// Saves the shared camera's position, motion, rotation, relative values, field of view and
        /// projection mode. It then puts the camera at Z 40 with no motion or rotation, a 45 degree
        /// perspective view and world units rather than pixels. The scene positions and the
        /// 200-unit shifts elsewhere in this screen are laid out for this camera, whatever state
        /// the previous screen left it in.
        /// </summary>
        void CameraChanges()
        {
            mFieldOfView = SpriteManager.Camera.FieldOfView;
            mOrthogonal = SpriteManager.Camera.Orthogonal;
            mOldCameraPosition.X = SpriteManager.Camera.X;
            mOldCameraPosition.Y = SpriteManager.Camera.Y;
            mOldCameraPosition.Z = SpriteManager.Camera.Z;
            mOldCameraVelocity.X = SpriteManager.Camera.XVelocity;
            mOldCameraVelocity.Y = SpriteManager.Camera.YVelocity;
            mOldCameraVelocity.Z = SpriteManager.Camera.ZVelocity;
            mOldCameraRotation.X = SpriteManager.Camera.RotationX;
            mOldCameraRotation.Y = SpriteManager.Camera.RotationY;
            mOldCameraRotation.Z = SpriteManager.Camera.RotationZ;
            mOldCameraAcceleration.X = SpriteManager.Camera.XAcceleration;
            mOldCameraAcceleration.Y = SpriteManager.Camera.YAcceleration;
            mOldCameraAcceleration.Z = SpriteManager.Camera.ZAcceleration;
            mOldCameraRotVel.X = SpriteManager.Camera.RotationXVelocity;
            mOldCameraRotVel.Y = SpriteManager.Camera.RotationYVelocity;
            mOldCameraRotVel.Z = SpriteManager.Camera.RotationZVelocity;
            mOldCameraRelativePos.X = SpriteManager.Camera.RelativeX;
            mOldCameraRelativePos.Y = SpriteManager.Camera.RelativeY;
            mOldCameraRelativePos.Z = SpriteManager.Camera.RelativeZ;
            mOldCameraRelativeAccel.X = SpriteManager.Camera.RelativeXAcceleration;
            mOldCameraRelativeAccel.Y = SpriteManager.Camera.RelativeYAcceleration;
            mOldCameraRelativeAccel.Z = SpriteManager.Camera.RelativeZAcceleration;
            mOldCameraRelativeVel.X = SpriteManager.Camera.RelativeXVelocity;
            mOldCameraRelativeVel.Y = SpriteManager.Camera.RelativeYVelocity;
            mOldCameraRelativeVel.Z = SpriteManager.Camera.RelativeZVelocity;
            mOldCameraRelativeRot.X = SpriteManager.Camera.RelativeRotationX;
            mOldCameraRelativeRot.Y = SpriteManager.Camera.RelativeRotationY;
            mOldCameraRelativeRot.Z = SpriteManager.Camera.RelativeRotationZ;
            mOldCameraRelativeRotVel.X = SpriteManager.Camera.RelativeRotationXVelocity;
            mOldCameraRelativeRotVel.Y = SpriteManager.Camera.RelativeRotationYVelocity;
            mOldCameraRelativeRotVel.Z = SpriteManager.Camera.RelativeRotationZVelocity;

            // Velocities and accelerations are zeroed along with the positions, so motion left
            // from the previous screen cannot drift the menu view.
            SpriteManager.Camera.X = 0;
            SpriteManager.Camera.Y = 0;
            SpriteManager.Camera.Z = 40f;
            SpriteManager.Camera.XVelocity = 0;
            SpriteManager.Camera.YVelocity = 0;
            SpriteManager.Camera.ZVelocity = 0;
            SpriteManager.Camera.RotationX = 0;
            SpriteManager.Camera.RotationY = 0;
            SpriteManager.Camera.RotationZ = 0;
            SpriteManager.Camera.XAcceleration = 0;
            SpriteManager.Camera.YAcceleration = 0;
            SpriteManager.Camera.ZAcceleration = 0;
            SpriteManager.Camera.RotationXVelocity = 0;
            SpriteManager.Camera.RotationYVelocity = 0;
            SpriteManager.Camera.RotationZVelocity = 0;
            SpriteManager.Camera.RelativeX = 0;
            SpriteManager.Camera.RelativeY = 0;
            SpriteManager.Camera.RelativeZ = 0;
            SpriteManager.Camera.RelativeXAcceleration = 0;
            SpriteManager.Camera.RelativeYAcceleration = 0;
            SpriteManager.Camera.RelativeZAcceleration = 0;
            SpriteManager.Camera.RelativeXVelocity = 0;
            SpriteManager.Camera.RelativeYVelocity = 0;
            SpriteManager.Camera.RelativeZVelocity = 0;
            SpriteManager.Camera.RelativeRotationX = 0;
            SpriteManager.Camera.RelativeRotationY = 0;
            SpriteManager.Camera.RelativeRotationZ = 0;
            SpriteManager.Camera.RelativeRotationXVelocity = 0;
            SpriteManager.Camera.RelativeRotationYVelocity = 0;
            SpriteManager.Camera.RelativeRotationZVelocity = 0;
            // FieldOfView is set in radians; MathHelper.ToRadians(45) is about 0.785.
            SpriteManager.Camera.FieldOfView = MathHelper.ToRadians(45);
            SpriteManager.Camera.Orthogonal = false;
            SpriteManager.Camera.UsePixelCoordinates(false);
        }

        // Reset the camera to what it was prior to this screen
        void ResetCameraToOriginal()
        {
            // Each value comes from the snapshot taken by CameraChanges, so this restores
            // meaningful values only after that method has run on this instance.
            SpriteManager.Camera.X = mOldCameraPosition.X;
            SpriteManager.Camera.Y = mOldCameraPosition.Y;
            SpriteManager.Camera.Z = mOldCameraPosition.Z;
            SpriteManager.Camera.XVelocity = mOldCameraVelocity.X;
            SpriteManager.Camera.YVelocity = mOldCameraVelocity.Y;
            SpriteManager.Camera.ZVelocity = mOldCameraVelocity.Z;
            SpriteManager.Camera.RotationX = mOldCameraRotation.X;
            SpriteManager.Camera.RotationY = mOldCameraRotation.Y;
            SpriteManager.Camera.RotationZ = mOldCameraRotation.Z;
            SpriteManager.Camera.XAcceleration = mOldCameraAcceleration.X;
            SpriteManager.Camera.YAcceleration = mOldCameraAcceleration.Y;
            SpriteManager.Camera.ZAcceleration = mOldCameraAcceleration.Z;
            SpriteManager.Camera.RotationXVelocity = mOldCameraRotVel.X;
            SpriteManager.Camera.RotationYVelocity = mOldCameraRotVel.Y;
            SpriteManager.Camera.RotationZVelocity = mOldCameraRotVel.Z;
            SpriteManager.Camera.RelativeX = mOldCameraRelativePos.X;
            SpriteManager.Camera.RelativeY = mOldCameraRelativePos.Y;
            SpriteManager.Camera.RelativeZ = mOldCameraRelativePos.Z;
            SpriteManager.Camera.RelativeXAcceleration = mOldCameraRelativeAccel.X;
            SpriteManager.Camera.RelativeYAcceleration = mOldCameraRelativeAccel.Y;
            SpriteManager.Camera.RelativeZAcceleration = mOldCameraRelativeAccel.Z;
            SpriteManager.Camera.RelativeXVelocity = mOldCameraRelativeVel.X;
            SpriteManager.Camera.RelativeYVelocity = mOldCameraRelativeVel.Y;
            SpriteManager.Camera.RelativeZVelocity = mOldCameraRelativeVel.Z;
            SpriteManager.Camera.RelativeRotationX = mOldCameraRelativeRot.X;
            SpriteManager.Camera.RelativeRotationY = mOldCameraRelativeRot.Y;
            SpriteManager.Camera.RelativeRotationZ = mOldCameraRelativeRot.Z;
            SpriteManager.Camera.RelativeRotationXVelocity = mOldCameraRelativeRotVel.X;
            SpriteManager.Camera.RelativeRotationYVelocity = mOldCameraRelativeRotVel.Y;
            SpriteManager.Camera.RelativeRotationZVelocity = mOldCameraRelativeRotVel.Z;
            SpriteManager.Camera.FieldOfView = mFieldOfView;
            SpriteManager.Camera.Orthogonal = mOrthogonal;
        }

        #endregion

        #region Utility

        /// <summary>
        /// Returns the display text of the first text in mTexts whose Y equals y exactly, or an
        /// empty string when none does. The exact float match relies on the selector moving in the
        /// same menuLineSize steps, from the same start, as the items were placed. An empty result
        /// matches none of ProcessMenu's Contains checks, so Enter then does nothing. Non-menu
        /// texts such as Title are also in mTexts and would match if they shared that Y.
        /// </summary>
        string GetMenuItemAtY(float y)
        {
            for (int i = 0; i < mTexts.Count; i++)
            {
                if (y == mTexts[i].Y)
                {
                    return mTexts[i].DisplayText;
                }
            }
            return "";
        }

        string GetMenuItemAtMouse()
        {
            using (System.Collections.Generic.IEnumerator<Text> enumerator = mTexts.GetEnumerator())
            {
                while (enumerator.MoveNext());
            }
            return "";
        }

        #endregion

        #region Process Menu Selections

        /// <summary>
        /// Acts on the item under the selector for one key. Enter triggers the item or steps a
        /// setting forward, while Left and Right step settings down and up. Items are told apart by
        /// substrings of their display text, tested in order, so the first matching branch wins.
        /// The whole call is skipped within 0.1 seconds of the last accepted input.
        /// </summary>
        void ProcessMenu(Keys key, bool getFromMouse)
        {
            if (TimeManager.CurrentTime > lastKeyPressed + 0.1)
            {
                switch (key)
                {
                    case Keys.Enter:
                        // get the text value of the menu item at the selector's position
                        string proc = "";
                        if(getFromMouse)
                        {
                            proc = GetMenuItemAtMouse();
                        }
                        else
                        {
                            proc = GetMenuItemAtY(mSprites.FindByName("selector").Y);
                        }

                        // Play Now, Accept Options and Player Setup all lead to ActivityIsOver,
                        // which chooses the next screen from CurrentMenu and the game type.
                        if (proc.Contains("Play Now") || proc.Contains("Accept Options") || proc.Contains("Player Setup"))
                        {
                            // Leaving the Main menu resets usingController and calls
                            // SetControllingPlayer(true) before ActivityIsOver reads
                            // usingController to look up the signed-in gamer.
                            if (GameData.CurrentMenu == "Main")
                            {
                                GameData.usingController = false;
                                ControllerInput.SetControllingPlayer(true);
                            }
                            // Any exception thrown while playing the sound is discarded, so the
                            // menu action below it still runs; the same pattern recurs for every
                            // sound in this screen.
                            try
                            {
                                if (GameData.SoundVolume > 0)
                                    GameSounds.Sounds[0].Play();
                            }
                            catch { }

                            ActivityIsOver();
                        }
                        else if (proc.Contains("Practice"))
                        {
                            if (GameData.CurrentMenu == "Main")
                            {
                                GameData.usingController = false;
                                ControllerInput.SetControllingPlayer(true);
                            }
                            try
                            {
                                if (GameData.SoundVolume > 0)
                                    GameSounds.Sounds[0].Play();
                            }
                            catch { }

                            GoToPractice();
                        }
                        else if (proc.Contains("Editor"))
                        {
                            GoToTrackEditor();
                        }
                        else if (proc.Contains("Settings"))
                        {
                            try
                            {
                                if (GameData.SoundVolume > 0)
                                    GameSounds.Sounds[0].Play();
                            }
                            catch { }

                            AnotherMenu("Settings");
                        }
                        else if (proc.Contains("How"))
                        {
                            try
                            {
                                if(GameData.SoundVolume > 0)
                                    GameSounds.Sounds[0].Play();
                            }
                            catch { }

                            // Toggling showHelp switches Activity from menu input to the help
                            // pages on its next call.
                            showHelp = !showHelp;
                        }
                        else if (proc.Contains("Credits"))
                        {
                            try
                            {
                                if (GameData.SoundVolume > 0)
                                    GameSounds.Sounds[0].Play();
                            }
                            catch { }

                            // The credits open as a popup over this screen, and Activity ignores
                            // menu input while CreditsScreen.isUp is true.
                            LoadPopup("Screens.CreditsScreen",true);
                        }
                        else if (proc.Contains("BUY NOW"))
                        {
                            // Opens the marketplace for the controlling player. When the Guide
                            // closes, Activity rebuilds the menu if the game is no longer in trial
                            // mode.
                            GuideState.RunGuideScreen(GuideScreen.ShowMarketplace, GameData.controllingPlayer, null);
                        }
                        else if (proc.Contains("Sound"))
                        {
                            // The sound setting is a two-state toggle: exactly 100 becomes 0, and
                            // any other value becomes 100. A confirmation sound plays only when
                            // turning sound on. Left and Right below perform the same toggle.
                            if (GameData.SoundVolume == 100)
                            {
                                GameData.SoundVolume = 0;
                                mTexts.FindByName("Sound").DisplayText = "Sound FX: OFF";
                            }
                            else
                            {
                                GameData.SoundVolume = 100;
                                mTexts.FindByName("Sound").DisplayText = "Sound FX: ON";
                                try
                                {
                                    if (GameData.SoundVolume > 0)
                                        GameSounds.Sounds[0].Play();
                                }
                                catch { }
                            }
                        }
                        else if (proc.Contains("Races"))
                        {
                            // Enter steps Races forward as Right does. The label is rebuilt from
                            // GameData.numRounds, so it shows whatever value ChangeNumRounds
                            // settled on.
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.ChangeNumRounds(true);
                            mTexts.FindByName("Races").DisplayText = "Number of Races: " + GameData.numRounds;
                        }
                        else if (proc.Contains("Number of Players"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.ChangeNumPlayers(true);
                            mTexts.FindByName("Players").DisplayText = "Number of Players: " + GameData.numPlayers;
                        }
                        else if (proc.Contains("Venue"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetVenue(1);
                            mTexts.FindByName("Venues").DisplayText = "Venue: " + GameData.GetVenue;
                        }
                        else if (proc.Contains("Difficulty"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            // Enter and Right pass -1 to SetDifficulty, while Left passes +1. The
                            // label shows the value GetDifficulty reports afterwards.
                            GameData.SetDifficulty(-1);
                            mTexts.FindByName("Difficulty").DisplayText = "Difficulty: " + GameData.GetDifficulty;
                        }
                        else if (proc.Contains("Minimum"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            // Both lap labels are rebuilt after either lap setter runs, so both
                            // always show GameData's current MinLaps and MaxLaps.
                            GameData.SetMinLaps(1);
                            mTexts.FindByName("MinLaps").DisplayText = "Minimum Laps: " + GameData.MinLaps;
                            mTexts.FindByName("MaxLaps").DisplayText = "Maximum Laps: " + GameData.MaxLaps;
                        }
                        else if (proc.Contains("Maximum"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetMaxLaps(1);
                            mTexts.FindByName("MinLaps").DisplayText = "Minimum Laps: " + GameData.MinLaps;
                            mTexts.FindByName("MaxLaps").DisplayText = "Maximum Laps: " + GameData.MaxLaps;
                        }
                        else if (proc.Contains("Game Type"))
                        {
                            // Game Type is stepped by casting the enum to int and adding one, and
                            // the label is then rebuilt from GetGameType.
                            GameData.gameType = (GameType)(1 + (int)GameData.gameType);
                            mTexts.FindByName("GameType").DisplayText = "Game Type: " + GameData.GetGameType();
                        }
                        else if (proc.Contains("Exit") || proc.Contains("Back to Main"))
                        {
                            try
                            {
                                if (GameData.SoundVolume > 0)
                                    GameSounds.Sounds[2].Play();
                            }
                            catch { }

                            
                            // Exit and Back to Main both go through BackOneScreen, whose effect
                            // depends on CurrentMenu.
                            BackOneScreen();
                        }
                        break;
                    // Left handles only adjustable settings. A selector on any other item falls
                    // through with no effect but still refreshes lastKeyPressed.
                    case Keys.Left:
                        // get the text value of the menu item at the selector's position
                        proc = GetMenuItemAtY(mSprites.FindByName("selector").Y);

                        if (proc.Contains("Races"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.ChangeNumRounds(false);
                            mTexts.FindByName("Races").DisplayText = "Number of Races: " + GameData.numRounds;
                        }
                        else if (proc.Contains("Sound"))
                        {
                            if (GameData.SoundVolume == 100)
                            {
                                GameData.SoundVolume = 0;
                                mTexts.FindByName("Sound").DisplayText = "Sound FX: OFF";
                            }
                            else
                            {
                                GameData.SoundVolume = 100;
                                mTexts.FindByName("Sound").DisplayText = "Sound FX: ON";
                                try
                                {
                                    if (GameData.SoundVolume > 0)
                                        GameSounds.Sounds[3].Play();
                                }
                                catch { }
                            }
                        }
                        else if (proc.Contains("Number of Players"))
                        {
                            // change number of players
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.ChangeNumPlayers(false);
                            mTexts.FindByName("Players").DisplayText = "Number of Players: " + GameData.numPlayers;
                        }
                        else if (proc.Contains("Venue"))
                        {
                            // change venue
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetVenue(-1);
                            mTexts.FindByName("Venues").DisplayText = "Venue: " + GameData.GetVenue;
                        }
                        else if (proc.Contains("Difficulty"))
                        {
                            // change difficulty
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetDifficulty(1);
                            mTexts.FindByName("Difficulty").DisplayText = "Difficulty: " + GameData.GetDifficulty;
                        }
                        else if (proc.Contains("Minimum"))
                        {
                            // change minimum Laps
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetMinLaps(-1);
                            mTexts.FindByName("MinLaps").DisplayText = "Minimum Laps: " + GameData.MinLaps;
                            mTexts.FindByName("MaxLaps").DisplayText = "Maximum Laps: " + GameData.MaxLaps;
                        }
                        else if (proc.Contains("Maximum"))
                        {
                            // change maximum Laps
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetMaxLaps(-1);
                            mTexts.FindByName("MinLaps").DisplayText = "Minimum Laps: " + GameData.MinLaps;
                            mTexts.FindByName("MaxLaps").DisplayText = "Maximum Laps: " + GameData.MaxLaps;
                        }
                        else if (proc.Contains("Game Type"))
                        {
                            // Left steps Game Type back by one through the same int cast.
                            GameData.gameType = (GameType)((int)GameData.gameType - 1);
                            mTexts.FindByName("GameType").DisplayText = "Game Type: " + GameData.GetGameType();
                        }
                        break;
                    case Keys.Right:
                        // get the text value of the menu item at the selector's position
                        proc = GetMenuItemAtY(mSprites.FindByName("selector").Y);

                        if (proc.Contains("Races"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.ChangeNumRounds(true);
                            mTexts.FindByName("Races").DisplayText = "Number of Races: " + GameData.numRounds;
                        }
                        else if (proc.Contains("Sound"))
                        {
                            if (GameData.SoundVolume == 100)
                            {
                                GameData.SoundVolume = 0;
                                mTexts.FindByName("Sound").DisplayText = "Sound FX: OFF";
                            }
                            else
                            {
                                GameData.SoundVolume = 100;
                                mTexts.FindByName("Sound").DisplayText = "Sound FX: ON";
                                try
                                {
                                    if (GameData.SoundVolume > 0)
                                        GameSounds.Sounds[3].Play();
                                }
                                catch { }
                            }
                        }
                        else if (proc.Contains("Number of Players"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.ChangeNumPlayers(true);
                            mTexts.FindByName("Players").DisplayText = "Number of Players: " + GameData.numPlayers;
                        }
                        else if (proc.Contains("Venue"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetVenue(1);
                            mTexts.FindByName("Venues").DisplayText = "Venue: " + GameData.GetVenue;
                        }
                        else if (proc.Contains("Difficulty"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetDifficulty(-1);
                            mTexts.FindByName("Difficulty").DisplayText = "Difficulty: " + GameData.GetDifficulty;
                        }
                        else if (proc.Contains("Minimum"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetMinLaps(1);
                            mTexts.FindByName("MinLaps").DisplayText = "Minimum Laps: " + GameData.MinLaps;
                            mTexts.FindByName("MaxLaps").DisplayText = "Maximum Laps: " + GameData.MaxLaps;
                        }
                        else if (proc.Contains("Maximum"))
                        {
                            if (GameData.SoundVolume > 0)
                                GameSounds.RePlay(MySounds.MenuLeftRight);
                            GameData.SetMaxLaps(1);
                            mTexts.FindByName("MinLaps").DisplayText = "Minimum Laps: " + GameData.MinLaps;
                            mTexts.FindByName("MaxLaps").DisplayText = "Maximum Laps: " + GameData.MaxLaps;
                        }
                        else if (proc.Contains("Game Type"))
                        {
                            GameData.gameType = (GameType)(1 + (int)GameData.gameType);
                            mTexts.FindByName("GameType").DisplayText = "Game Type: " + GameData.GetGameType();
                        }
                        break;
                }
                // The time is recorded after any key, even one that matched nothing, which
                // restarts the 0.1 second lockout.
                lastKeyPressed = TimeManager.CurrentTime;
            }
        }


        /// <summary>
        /// Ends this screen with the track editor as the next screen, without a sound or any
        /// setting change.
        /// </summary>
        void GoToTrackEditor()
        {
            IsActivityFinished = true;
            NextScreen = "Screens.TrackEditorScreen";
        }

        /// <summary>
        /// Sets up a practice run with four players. Local play goes to avatar setup after a random
        /// practice is built from the current difficulty and venue, and network types go to the
        /// network screen. When a controller is in use, player 0 is bound to the signed-in gamer on
        /// the controlling index. If no gamer is there, the sign-in Guide opens and
        /// IsActivityFinished is cleared, so this screen stays.
        /// </summary>
        void GoToPractice()
        {
            IsActivityFinished = true;
            // Practice always uses four players, overwriting numPlayers before players are created
            // for that count.
            GameData.numPlayers = 4;
            GameData.InitializePlayers(GameData.numPlayers);

            switch (GameData.gameType)
            {
                case GameType.Local:
                    GameData.status = GameStatus.PlayerSetup;
                    IsActivityFinished = true;
                    NextScreen = "Screens.gcSetupAvatarScreen";
                    Competition.MakeRandomPractice(GameData.Difficulty, GameData.Venue);
                    break;

                case GameType.Host_Network:
                case GameType.Join_Network:
                case GameType.Observe_Network:
                    GameData.status = GameStatus.NetworkSetup;
                    IsActivityFinished = true;
                    NextScreen = "Screens.gcNetworkScreen";
                    break;
            }

            if (GameData.usingController)
            {
                SignedInGamer myG = null;
                // Scans all signed-in gamers for the one on the controlling player's index; myG
                // stays null if no one is signed in there.
                for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
                {
                    if (SignedInGamer.SignedInGamers[i].PlayerIndex == GameData.controllingPlayer)
                        myG = SignedInGamer.SignedInGamers[i];
                }
                if (myG != null)
                {
                    GameData.Player[0].gamer = myG;
                    GameData.Player[0].Name = myG.Gamertag;
                    GameData.Player[0].pIndex = myG.PlayerIndex;
                    GameData.Player[0].assignedIndex = true;
                }
                else
                {
                    // Clearing IsActivityFinished cancels the screen change set above, and
                    // lastChange records this screen's name alongside the Guide request.
                    GuideState.RunGuideScreen(GuideScreen.ShowSignIn, Controller.None, null);
                    GuideState.lastChange = "gcMenuScreen";
                    IsActivityFinished = false;
                }
            }
        }

        /// <summary>
        /// Moves on from a confirming item. On Main, network game types take the options path.
        /// Local play needs a signed-in gamer: with one, CurrentMenu becomes Competition and the
        /// screen reloads on that menu; without one, the sign-in Guide opens and the screen stays.
        /// Options and Competition take the options path, which creates players and sends local
        /// games to avatar setup and network games to the network screen.
        /// </summary>
        void ActivityIsOver()
        {
            SignedInGamer myG = null;
            // A gamer is looked up only when a controller drives the menu; otherwise myG stays
            // null.
            if (GameData.usingController)
            {
                for (int i = 0; i < SignedInGamer.SignedInGamers.Count; i++)
                {
                    if (SignedInGamer.SignedInGamers[i].PlayerIndex == GameData.controllingPlayer)
                        myG = SignedInGamer.SignedInGamers[i];
                }
            }

            bool goToOptions = false;
            switch (GameData.CurrentMenu)
            {
                case "Main":
                    IsActivityFinished = true;
                    NextScreen = "Screens.gcMenuScreen";
                    if (GameData.gameType != GameType.Local)
                        goToOptions = true;
                    else if (myG != null)
                    {
                        GameData.CurrentMenu = "Competition";
                        // GameMenu is reinitialized after CurrentMenu changes, so the reloaded
                        // screen's SetupScreen finds the Competition items.
                        GameData.GameMenu.Initialize();
                    }
                    else
                    {
                        GuideState.RunGuideScreen(GuideScreen.ShowSignIn, Controller.None, null);
                        GuideState.lastChange = "gcMenuScreen";
                        IsActivityFinished = false;
                    }
                    break;
                case "Options":
                    goToOptions = true;
                    break;
                case "Competition":
                    goToOptions = true;
                    break;
            }

            if (goToOptions)
            {
                // Players are created for the current numPlayers, whereas GoToPractice forces
                // four.
                GameData.InitializePlayers(GameData.numPlayers);

                switch (GameData.gameType)
                {
                    case GameType.Local:
                        GameData.status = GameStatus.PlayerSetup;
                        IsActivityFinished = true;
                        NextScreen = "Screens.gcSetupAvatarScreen";
                        if (GameData.CurrentMenu == "Competition")
                        {
                            // The random competition uses the rounds, difficulty, venue and lap
                            // range chosen on the menu. A Local game started from Options goes to
                            // avatar setup without building one.
                            Competition.MakeRandomCompetition(GameData.numRounds, GameData.Difficulty, GameData.Venue, GameData.MinLaps, GameData.MaxLaps);
                        }
                        break;

                    case GameType.Host_Network:
                    case GameType.Join_Network:
                    case GameType.Observe_Network:
                        GameData.status = GameStatus.NetworkSetup;
                        IsActivityFinished = true;
                        NextScreen = "Screens.gcNetworkScreen";
                        break;
                }

                // Uses the same sign-in binding as GoToPractice: player 0 takes the gamer, or the
                // Guide opens and the screen change is held back.
                if (GameData.usingController)
                {
                    if (myG != null)
                    {
                        GameData.Player[0].gamer = myG;
                        GameData.Player[0].Name = myG.Gamertag;
                        GameData.Player[0].pIndex = myG.PlayerIndex;
                        GameData.Player[0].assignedIndex = true;
                    }
                    else
                    {
                        GuideState.RunGuideScreen(GuideScreen.ShowSignIn, Controller.None, null);
                        GuideState.lastChange = "gcMenuScreen";
                        IsActivityFinished = false;
                    }
                }
            }
        }

        /// <summary>
        /// Goes back one level. From Main, a trial game shows the buy dialog and a full game exits
        /// the program. From Options, Competition, Settings or How, CurrentMenu returns to Main and
        /// the same screen reloads. Any other menu name leaves everything unchanged.
        /// </summary>
        void BackOneScreen()
        {
            switch (GameData.CurrentMenu)
            {
                case "Main":
                    if (GameData.IsTrialMode)
                    {
                        // Setting dialogOpen makes Activity wait for the dialog to close and then
                        // act on its result.
                        dialogOpen = true;
                        DialogScreen.use3D = false;
                        DialogScreen.controller = GameData.controllingPlayer;
                        DialogScreen.Camera = 0;
                        DialogScreen.ResetTexts();
                        // The dialog is configured through static fields before the popup loads.
                        // ResetTexts runs before the new text and button labels are assigned.
                        DialogScreen.Text = AvatarRace.Game1.FEATURES;
                        DialogScreen.Yes = "BUY NOW!";
                        DialogScreen.No = "Later...";
                        LoadPopup("Screens.DialogScreen", true);
                    }
                    else
                        FlatRedBallServices.Game.Exit();
                    break;
                case "Options":
                    GameData.CurrentMenu = "Main";
                    IsActivityFinished = true;
                    NextScreen = "Screens.gcMenuScreen";
                    break;
                case "Competition":
                    GameData.CurrentMenu = "Main";
                    IsActivityFinished = true;
                    NextScreen = "Screens.gcMenuScreen";
                    break;
                case "Settings":
                    GameData.CurrentMenu = "Main";
                    IsActivityFinished = true;
                    NextScreen = "Screens.gcMenuScreen";
                    break;
                case "How":
                    GameData.CurrentMenu = "Main";
                    IsActivityFinished = true;
                    NextScreen = "Screens.gcMenuScreen";
                    break;
            }
        }

        /// <summary>
        /// Switches menus by finishing this screen, setting CurrentMenu and rebuilding GameMenu, so
        /// the reloaded gcMenuScreen builds the new list. Main, Settings and Competition set
        /// NextScreen to this screen; any other name still finishes the screen but leaves
        /// NextScreen as it was. Activity also calls this with the current menu to rebuild the same
        /// menu after a Guide overlay closes.
        /// </summary>
        void AnotherMenu(string menuToCall)
        {
            IsActivityFinished = true;
            switch (menuToCall)
            {
                case "Main":
                    NextScreen = "Screens.gcMenuScreen";
                    break;
                case "Settings":
                    NextScreen = "Screens.gcMenuScreen";
                    break;
                case "Competition":
                    NextScreen = "Screens.gcMenuScreen";
                    break;
            }
            GameData.CurrentMenu = menuToCall;
            GameData.GameMenu.Initialize();
        }

        #endregion


        /// <summary>
        /// Runs once per frame. It first handles Guide overlays that have closed. It then either
        /// waits on an open dialog, processes menu input, or flips help pages, and finally calls
        /// base.Activity.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
        {
            // On the first frame, Main plays its intro sound, and a trial Competition menu opens
            // the buy dialog at once.
            if (firstTimeCalled)
            {
                if (GameData.CurrentMenu == "Main")
                {
                    try
                    {
                        if (GameData.SoundVolume > 0)
                            GameSounds.Sounds[4].Play();
                    }
                    catch { }
                }
                if (GameData.IsTrialMode && GameData.CurrentMenu == "Competition")
                {
                    dialogOpen = true;
                    DialogScreen.use3D = false;
                    DialogScreen.controller = GameData.controllingPlayer;
                    DialogScreen.Camera = 0;
                    DialogScreen.ResetTexts();
                    DialogScreen.Text = AvatarRace.Game1.FEATURES;
                    DialogScreen.Yes = "BUY NOW!";
                    DialogScreen.No = "Later...";
                    LoadPopup("Screens.DialogScreen", true);
                }
            }
           
            // Handles the marketplace Guide closing. If the selector is on Exit, the program exits
            // unless the dialog answer was No. Otherwise, the menu is rebuilt once the game has
            // left trial mode, which drops the greyed items and the purchase entry.
            if (!Guide.IsVisible && GuideState.curGuide == GuideScreen.ShowMarketplace)
            {
                GuideState.ClearGuideScreen(GuideScreen.ShowMarketplace);
                dialogOpen = false;
                if (GetMenuItemAtY(mSprites.FindByName("selector").Y).Contains("Exit"))
                {
                    if (DialogScreen.Result != DlgResult.No)
                        FlatRedBall.FlatRedBallServices.Game.Exit();
                }
                else
                {
                    if (!Guide.IsTrialMode)
                        AnotherMenu(GameData.CurrentMenu);
                }
            }
            else if (!Guide.IsVisible)
            {
                // After a sign-in or unknown Guide closes, the menu is rebuilt only when no
                // dialog, credits or help is up. In either case, the Guide state is cleared.
                if (GuideState.curGuide == GuideScreen.ShowSignIn || GuideState.curGuide == GuideScreen.Unknown)
                {
                    // lockout the controls here
                    if (!DialogScreen.isUp && !CreditsScreen.isUp && !showHelp)
                    {
                        GuideState.ClearGuideScreen(GuideState.curGuide);
                        dialogOpen = false;
                        AnotherMenu(GameData.CurrentMenu);
                    }
                    else
                        GuideState.ClearGuideScreen(GuideState.curGuide);
                }
            }
            // While a dialog is open, nothing happens until DialogScreen.isUp goes false. A Yes
            // answer opens the marketplace and keeps dialogOpen set until the marketplace branch
            // above clears it. On Exit, any answer but No exits the program. Every other case
            // simply clears dialogOpen.
            if (dialogOpen)
            {
                if (!DialogScreen.isUp)
                {
                    if (DialogScreen.Result == DlgResult.Yes)
                    {
                        GuideState.RunGuideScreen(GuideScreen.ShowMarketplace, GameData.controllingPlayer, null);
                    }
                    else if (GetMenuItemAtY(mSprites.FindByName("selector").Y).Contains("Exit"))
                    {
                        if (DialogScreen.Result != DlgResult.No)
                        {
                            FlatRedBallServices.Game.Exit();
                        }
                        else
                        {
                            dialogOpen = false;
                        }
                    }
                    else
                        dialogOpen = false;
                }
            }
            else if (!showHelp && !CreditsScreen.isUp)
            {
                // On Main this runs every frame, before the input checks below use
                // GameData.controllingPlayer.
                if (GameData.CurrentMenu == "Main")
                {
                    GameData.usingController = false;
                    ControllerInput.SetControllingPlayer(false);
                }

                // Keyboard keys and their controller equivalents for the controlling player are
                // treated alike. Only one action fires per frame, checked in the order Down, Up,
                // Enter, Left, Right and Escape.
                if (InputManager.Keyboard.KeyPushed(Keys.Down) || ControllerInput.IsEquivalentPressed(Keys.Down, GameData.controllingPlayer))
                {
                    if (TimeManager.CurrentTime > lastKeyPressed + 0.1)
                    {
                        // Play a sound for changing selections
                        if (GameData.SoundVolume > 0)
                            GameSounds.RePlay(MySounds.MenuUpDown);
                        // Down subtracts one line and wraps to the top below minMenuY. With items
                        // at 8, 6 and 4, Down on 4 gives 2, which is below 4, so the selector
                        // jumps to 8.
                        mSprites.FindByName("selector").Y -= GameData.menuLineSize;
                        if (mSprites.FindByName("selector").Y < minMenuY)
                        {
                            mSprites.FindByName("selector").Y = maxMenuY;
                        }
                        lastKeyPressed = TimeManager.CurrentTime;
                    }
                }
                else if (InputManager.Keyboard.KeyPushed(Keys.Up) || ControllerInput.IsEquivalentPressed(Keys.Up, GameData.controllingPlayer))
                {
                    if (TimeManager.CurrentTime > lastKeyPressed + 0.1)
                    {
                        // Play a sound for changing selections
                        if (GameData.SoundVolume > 0)
                            GameSounds.RePlay(MySounds.MenuUpDown);
                        // Up mirrors Down. From the top item at 8, adding 2 gives 10, which is
                        // above maxMenuY, so the selector wraps to 4.
                        mSprites.FindByName("selector").Y += GameData.menuLineSize;
                        if (mSprites.FindByName("selector").Y > maxMenuY)
                        {
                            mSprites.FindByName("selector").Y = minMenuY;
                        }
                        lastKeyPressed = TimeManager.CurrentTime;
                    }
                }
                else if (InputManager.Keyboard.KeyPushed(Keys.Enter) || ControllerInput.IsEquivalentPressed(Keys.Enter, GameData.controllingPlayer))
                {
                    // Enter, Left and Right are debounced inside ProcessMenu rather than here.
                    ProcessMenu(Keys.Enter, false);
                }
                else if (InputManager.Keyboard.KeyPushed(Keys.Left) || ControllerInput.IsEquivalentPressed(Keys.Left, GameData.controllingPlayer))
                {
                    ProcessMenu(Keys.Left, false);
                }
                else if (InputManager.Keyboard.KeyPushed(Keys.Right) || ControllerInput.IsEquivalentPressed(Keys.Right, GameData.controllingPlayer))
                {
                    ProcessMenu(Keys.Right, false);
                }
                else if (InputManager.Keyboard.KeyPushed(Keys.Escape) || ControllerInput.IsEquivalentPressed(Keys.Escape, GameData.controllingPlayer))
                {
                    try
                    {
                        if (GameData.SoundVolume > 0)
                            GameSounds.Sounds[2].Play();
                    }
                    catch { }

                    // Escape plays the back sound and then does what the Exit item does, without
                    // the 0.1 second check.
                    BackOneScreen();
                }

            }
            else if (showHelp)
            {
                // Help pages accept Enter and Back from any controller, not only the controlling
                // player. Enter goes forward and Back goes backward.
                if (ControllerInput.IsEquivalentPressed(Keys.Enter,Controller.Any))
                {
                    helpscreen++;
                    try
                    {
                        if (GameData.SoundVolume > 0)
                            GameSounds.Sounds[3].Play();
                    }
                    catch { }
                }
                else if (ControllerInput.IsEquivalentPressed(Keys.Back, Controller.Any))
                {
                    helpscreen--;
                    try
                    {
                        if (GameData.SoundVolume > 0)
                            GameSounds.Sounds[3].Play();
                    }
                    catch { }
                }
                // Page numbers wrap into 0 to 2, and page 0 closes help. From page 2, Enter gives
                // 3, which wraps to 0 and closes; from page 1, Back gives 0 and closes as well.
                if (helpscreen > 2) { helpscreen = 0; }
                if (helpscreen < 0) { helpscreen = 2; }
                switch (helpscreen)
                {
                    case 0:
                        mSprites.FindByName("help1").Visible = false;
                        mSprites.FindByName("help2").Visible = false;
                        mSprites.FindByName("helpBack").Visible = false;
                        showHelp = false;
                        // Resetting to page 1 makes the next opening start on the first page. The
                        // switch runs every frame, so the sprites always match the current page.
                        helpscreen = 1;
                        break;

                    case 1:
                        mSprites.FindByName("help1").Visible = true;
                        mSprites.FindByName("help2").Visible = false;
                        mSprites.FindByName("helpBack").Visible = true;
                        break;

                    case 2:
                        mSprites.FindByName("help1").Visible = false;
                        mSprites.FindByName("help2").Visible = true;
                        mSprites.FindByName("helpBack").Visible = true;
                        break;
                }
            }
            // Normal Processing
            base.Activity(firstTimeCalled);

        }

        void KeyboardChanges(ref string stringToChange)
        {
            if (InputManager.Keyboard.KeyDown(Keys.Back) || InputManager.Keyboard.KeyDown(Keys.Delete))
            {
                // put in delay to not delete a bunch of times fast
                timeToRepeat -= TimeManager.SecondDifference * 1000f;
                if (timeToRepeat <= 0)
                {
                    if (stringToChange.Length > 0)
                        stringToChange = stringToChange.Remove(stringToChange.Length - 1, 1);
                    timeToRepeat = 100f;
                }
            }
            else
            {
                stringToChange += InputManager.Keyboard.GetStringTyped();
            }
        }



        public override void Destroy()
        {
            base.Destroy();
        }
    }
}
