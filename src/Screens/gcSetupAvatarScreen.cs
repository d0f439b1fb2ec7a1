/*
 * Drives one FlatRedBall screen that is reloaded for each phase of a competition: player setup,
 * the between-race best times, best scores, standings and upgrade views, and the final results. It
 * picks labels and statistics from the shared LORDELIO.GameData.status. Initialize lays out the
 * scene, cloning player 1's texts and sprites into up to four detailed columns and building list
 * rows for further players, while CameraChanges adds the second camera that the avatars and the
 * fade sprite use. Activity loads avatars over the first frames, plays a growing, shrinking and
 * spinning fade intro, seats and drops players by controller during setup, and handles ability
 * editing and Enter/Escape navigation. Every change of phase goes through ActivityIsOver or
 * BackOneScreen, which set the next status and NextScreen and often reload this same screen.
 */
using System;
using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.Graphics;
using EditorObjects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using FlatRedBall.Screens;
using FlatRedBall.Math;
using FlatRedBall.Graphics.Model;
using FlatRedBall.Math.Geometry;
using Microsoft.Xna.Framework.GamerServices;

namespace Screens
{
    class gcSetupAvatarScreen : Screen
    {
        List<string> notPlaying = new List<string>() { "", "", "", "" };
        /// <summary>
        /// True while the fade sprite's grow, shrink and spin intro is playing. Activity reads no
        /// player input until the sprite drops below a twentieth of origScale and this is cleared.
        /// </summary>
        bool loadingSequence = false;
        /// <summary>
        /// Set once Enter starts the fade-out. It blocks further menu input, and Activity leaves
        /// the screen when the fade alpha reaches 1.
        /// </summary>
        bool unload = false;
        /// <summary>
        /// The fade sprite's ScaleX when it exactly spans the avatar camera's view at its depth.
        /// The intro compares the animating scale against this value, and it is recomputed each
        /// time the sprite is re-fitted.
        /// </summary>
        float origScale;
        /// <summary>
        /// Both bounds start wide and are replaced in Initialize by the Y of the Proceed text
        /// (minimum) and of the Player1 text (maximum).
        /// </summary>
        float maxMenuY = 1000;
        float minMenuY = -1000;
        /// <summary>
        /// Frame staging flags. The first Activity call sets onSecondFrame, the next call loads
        /// avatars and sets onThirdFrame, and the call after that starts the fade intro, so each
        /// step lands on its own frame.
        /// </summary>
        bool onSecondFrame = false;
        bool onThirdFrame = false;
        /// <summary>
        /// Seconds left until the next half-second tick, which blinks the join prompts and damps
        /// spinning value texts.
        /// </summary>
        double timeToFlash = 0.5;
        /// <summary>
        /// One flag per detailed column (slots 0-3) telling whether that column's ability rows
        /// accept Up/Down/Left/Right editing. Every flag starts false.
        /// </summary>
        bool[] edit = new bool[4];
        /// <summary>
        /// The ability currently highlighted in each detailed column. Its integer value is used
        /// directly as the row index into abilities, and ChangeHighlight keeps it within rows 1-7.
        /// </summary>
        AvatarWrapper.ABILITY[] highlighted = new AvatarWrapper.ABILITY[] { AvatarWrapper.ABILITY.TopSpeed, AvatarWrapper.ABILITY.TopSpeed, AvatarWrapper.ABILITY.TopSpeed, AvatarWrapper.ABILITY.TopSpeed };
        /// <summary>
        /// Indexed as [column 0-3, row 0-8, 0 = label text, 1 = value text]. Row 0 is the total
        /// line, rows 1-7 are the seven abilities and row 8 is the points-available line. Row 0's
        /// value slot holds a clone of the label that is never registered for drawing and is kept
        /// only for its DisplayText, which serves as the prefix when the label is rewritten.
        /// </summary>
        Text[,,] abilities = new Text[4, 9, 2];
        /// <summary>
        /// Join prompts for columns 2-4. They are taken from the scene in Initialize and blink
        /// while their slot is AI during setup.
        /// </summary>
        Text start2, start3, start4;

        #region Methods

        #region Constructors
        /// <summary>
        /// Passes the screen name to the FlatRedBall Screen base. All setup happens in Initialize,
        /// and avatar loading happens in Activity.
        /// </summary>
        public gcSetupAvatarScreen()
            : base("gcSetupAvatarScreen")
        {
        }

        #endregion

        #region Sync Methods

        /// <summary>
        /// Builds the whole layout for the current status before base.Initialize runs. The order of
        /// steps matters. CameraChanges must add the avatar camera before the fade sprite is placed
        /// through Cameras[1]. Players must exist before their names and colors are read. The
        /// column loop must fill abilities before the later status switch writes labels into it.
        /// Avatars are not loaded here; Activity loads them on its second frame.
        /// </summary>
        public override void Initialize()
        {
            // Clears a sign-out flag left over from an earlier screen, so Activity reacts only to
            // sign-outs that happen while this screen is up.
            AvatarRace.Game1.signedOutAPlayer = false;
            // Fills mTexts and mSprites from this scene. Every FindByName lookup below relies on
            // the element names this scene contains.
            this.LoadScene("Content\\gcStatisticsAvatarScreen", this.mLayer);
            // Must run before the fade code below, which reads Cameras[1], the camera this call
            // adds.
            CameraChanges();
            // Because && binds tighter than ||, BetweenRoundsTotal qualifies only when another
            // race remains (curRace + 1 < numRaces). BetweenRoundsScore is not listed, so in that
            // status the fade sprite is not touched here.
            if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup || LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTime ||
                LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsUpgrade || LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTotal && LORDELIO.Competition.curRace + 1 < LORDELIO.Competition.numRaces || LORDELIO.GameData.status == LORDELIO.GameStatus.EndOfGame)
            {
                // Puts the shared fade sprite on the avatar camera's layer, so it draws in the
                // same pass as the avatars.
                FlatRedBall.SpriteManager.AddToLayer(AvatarRace.Game1.fade, FlatRedBall.SpriteManager.Cameras[1].Layer);
                // Places the sprite two units in front of the avatar camera along its forward
                // axis.
                AvatarRace.Game1.fade.Position = FlatRedBall.SpriteManager.Cameras[1].Position + FlatRedBall.SpriteManager.Cameras[1].RotationMatrix.Forward * 2.0f;
                // A FlatRedBall sprite's ScaleX is half its width. Half the visible width at the
                // sprite's depth therefore makes it span the view exactly, and ScaleY copies the
                // value to give a square.
                AvatarRace.Game1.fade.ScaleX = (System.Math.Abs(FlatRedBall.SpriteManager.Cameras[1].AbsoluteLeftXEdgeAt(AvatarRace.Game1.fade.Position.Z) - FlatRedBall.SpriteManager.Cameras[1].AbsoluteRightXEdgeAt(AvatarRace.Game1.fade.Position.Z))) / 2.0f;
                AvatarRace.Game1.fade.ScaleY = AvatarRace.Game1.fade.ScaleX;
                AvatarRace.Game1.fade.RotationZ = 0;
                // Recorded so the intro in Activity can tell when the sprite has grown past 1.2
                // times this size or shrunk below a twentieth of it.
                origScale = AvatarRace.Game1.fade.ScaleX; 
                // Setup and the best-times view start fully covered and play the intro. The other
                // listed statuses start with the fade hidden.
                if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup || LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTime)
                {
                    AvatarRace.Game1.fade.Alpha = 1.0f;
                    AvatarRace.Game1.fade.Visible = true;
                    loadingSequence = true;
                }
                else
                {
                    AvatarRace.Game1.fade.Visible = false;
                }
            }

            // Creates four players when none exist yet, so Player[0] and the loops below have data
            // to read.
            if (LORDELIO.GameData.Player == null)
            {
                LORDELIO.GameData.InitializePlayers(4);
            }

            // Stretches the background to the main camera's orthogonal size; as with the fade,
            // scale is half the extent. Z = -10 puts the background behind the texts.
            Sprite background = null;
            background = this.mSprites.FindByName("background");
            background.ScaleX = FlatRedBall.SpriteManager.Camera.OrthogonalWidth/2;
            background.ScaleY = FlatRedBall.SpriteManager.Camera.OrthogonalHeight/2;
            background.Y = 0;
            background.X = 0;
            background.Z = -10;

            // The title text is filled but hidden in every status.
            this.mTexts.FindByName("Title").DisplayText = LORDELIO.GameData.title;
            this.mTexts.FindByName("Title").Visible = false;
            // Each status branch picks the header, the Proceed and Upgrade prompt texts, which
            // hint sprites stay visible, and the order in which GameData sorts players for this
            // view.
            if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTime)
            {
                // The header combines the competition name, the current race name and the view.
                // curRace indexes RaceInfo directly, so it must be in range for the competition.
                this.mTexts.FindByName("Status").DisplayText = LORDELIO.Competition.Name + " - " + LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].name + " - Best Times";
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Join_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Observe_Network)
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "Waiting For Host";
                }
                this.mTexts.FindByName("Upgrade").Visible = true;
                this.mTexts.FindByName("Upgrade").DisplayText = "TO MENU";
                this.mTexts.FindByName("Proceed").DisplayText = "NEXT: BEST SCORES";
                this.mTexts.FindByName("Difficulty").Visible = false;
                this.mSprites.FindByName("xboxcontrollerbuttonx").Visible = false;
                // Race time ordering for the best-times view.
                LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.RaceTime;
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsScore)
            {
                this.mTexts.FindByName("Status").DisplayText = LORDELIO.Competition.Name + " - " + LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].name + " - Best Scores";
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Join_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Observe_Network)
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "Waiting For Host";
                }
                this.mTexts.FindByName("Upgrade").Visible = true;
                this.mTexts.FindByName("Upgrade").DisplayText = "BEST TIMES";
                this.mTexts.FindByName("Proceed").DisplayText = "NEXT: Competition Standings";
                this.mTexts.FindByName("Difficulty").Visible = false;
                this.mSprites.FindByName("xboxcontrollerbuttonx").Visible = false;
                LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.RaceScore;
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTotal)
            {
                // curRace is zero-based, so one is added for display. With curRace 1 and 3 races,
                // the header reads Leaders after 2 of 3 races.
                this.mTexts.FindByName("Status").DisplayText = LORDELIO.Competition.Name + " - Leaders after " + (LORDELIO.Competition.curRace + 1) + " of " + LORDELIO.Competition.numRaces + " races";
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Join_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Observe_Network)
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "Waiting For Host";
                }
                this.mTexts.FindByName("Upgrade").Visible = true;
                this.mTexts.FindByName("Upgrade").DisplayText = "BEST SCORES";
                // If the race just finished was the last one (curRace + 1 >= numRaces), Proceed
                // promises final results. Otherwise it names the next race from RaceInfo[curRace +
                // 1].
                if (LORDELIO.Competition.curRace + 1 >= LORDELIO.Competition.numRaces)
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "FINAL RESULTS";
                }
                else
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "NEXT: " + LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace + 1].name;
                }
                this.mTexts.FindByName("Difficulty").Visible = false;
                this.mSprites.FindByName("xboxcontrollerbuttonx").Visible = false;
                LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.Score;
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsUpgrade)
            {
                this.mTexts.FindByName("Status").DisplayText = LORDELIO.Competition.Name + " - Upgrade Abilities";
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Join_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Observe_Network)
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "Waiting For Host";
                }
                this.mTexts.FindByName("Upgrade").Visible = true;
                this.mTexts.FindByName("Upgrade").DisplayText = "STANDINGS";
                // Same last-race test as the standings view.
                if (LORDELIO.Competition.curRace + 1 >= LORDELIO.Competition.numRaces)
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "FINAL RESULTS";
                }
                else
                {
                    this.mTexts.FindByName("Proceed").DisplayText = "NEXT: " + LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace + 1].name;
                }
                // In the upgrade view the Difficulty text stays visible and relabels the X action;
                // in this status ToggleDifficulty sends X to the best-times view.
                this.mTexts.FindByName("Difficulty").DisplayText = "BEST TIMES";
                // Sorting is turned off while abilities are being upgraded.
                LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.None;
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
            {
                // Setup shows the competition and the race that will run first. The Upgrade text
                // stays visible, and Difficulty keeps its scene label.
                this.mTexts.FindByName("Status").DisplayText = "SETUP PLAYERS: " + LORDELIO.Competition.Name;
                this.mTexts.FindByName("Proceed").DisplayText = "START: " + LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].name;
                this.mTexts.FindByName("Upgrade").Visible = true;
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.EndOfGame)
            {
                // Final results hide every prompt except Proceed, and sort by the HumanScore
                // order.
                this.mTexts.FindByName("Status").DisplayText = "FINAL RESULTS - " + LORDELIO.Competition.Name;
                this.mTexts.FindByName("Proceed").DisplayText = "BACK TO MENU";
                this.mTexts.FindByName("Upgrade").Visible = false;
                this.mTexts.FindByName("Edit").Visible = false;
                this.mTexts.FindByName("Difficulty").Visible = false;
                this.mSprites.FindByName("xboxcontrollerback").Visible = false;
                this.mSprites.FindByName("xboxcontrollerbuttony").Visible = false;
                this.mSprites.FindByName("xboxcontrollerbuttonx").Visible = false;
                LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.HumanScore;
            }
            // The three join prompts start hidden. The column loop below shows each one again only
            // during setup.
            this.mTexts.FindByName("Start2").Visible = false;
            this.mTexts.FindByName("Start3").Visible = false;
            this.mTexts.FindByName("Start4").Visible = false;

            // Records the vertical range of the menu texts as laid out in the scene.
            minMenuY = this.mTexts.FindByName("Proceed").Y;
            maxMenuY = this.mTexts.FindByName("Player1").Y;
            // Player 1's column is the scene's own. Every text whose name contains the digit 1
            // takes player 1's color, including the labels that are cloned for other columns and
            // recolored afterwards.
            this.mTexts.FindByName("Player1").DisplayText = LORDELIO.GameData.Player[0].Name;
            for (int i = 0; i < this.mTexts.Count; i++)
            {
                if (this.mTexts[i].Name.Contains("1"))
                {
                    this.mTexts[i].Red = LORDELIO.GameData.Player[0].color.R;
                    this.mTexts[i].Green = LORDELIO.GameData.Player[0].color.G;
                    this.mTexts[i].Blue = LORDELIO.GameData.Player[0].color.B;
                }
            }
            // List columns that no player reaches lose their heading, score and highlight sprite.
            // The second list column needs at least nine players, the first at least five.
            if (LORDELIO.GameData.numPlayers < 9)
            {
                this.mSprites.FindByName("highlightD").Visible = false;
                this.mTexts.FindByName("Player9").Visible = false;
                this.mTexts.FindByName("Score9").Visible = false;
            }
            if (LORDELIO.GameData.numPlayers < 5)
            {
                this.mSprites.FindByName("highlightC").Visible = false;
                this.mTexts.FindByName("Player5").Visible = false;
                this.mTexts.FindByName("Score5").Visible = false;
            }

            int j;

            // Builds one entry per player slot. Slot 0 uses the scene's column-1 texts, and slots
            // 1-3 get cloned full columns. Slot 4 reuses Player5/Score5 and slots 5-7 clone them
            // downward. Slot 8 reuses Player9/Score9 and later slots clone those.
            for (int i = 0; i < LORDELIO.GameData.numPlayers; i++)
            {
                if (i == 0) //human player
                {
                    // Maps the scene's column-1 texts into abilities by exact name. Row 0's value
                    // slot becomes a clone of the label with its text set to the Ability prefix.
                    for (j = 0; j < this.mTexts.Count; j++)
                    {
                        switch (this.mTexts[j].Name)
                        {
                            case "lblAbilities1": this.mTexts[j].DisplayText = "Ability: "; abilities[i, 0, 0] = this.mTexts[j]; abilities[i, 0, 1] = this.mTexts[j].Clone(); break;
                            case "lblSpeed1": abilities[i, 1, 0] = this.mTexts[j]; break;
                            case "lblAccelerate1": abilities[i, 2, 0] = this.mTexts[j]; break;
                            case "lblEndurance1": abilities[i, 3, 0] = this.mTexts[j]; break;
                            case "lblCornering1": abilities[i, 4, 0] = this.mTexts[j]; break;
                            case "lblSprint1": abilities[i, 5, 0] = this.mTexts[j]; break;
                            case "lblJump1": abilities[i, 6, 0] = this.mTexts[j]; break;
                            case "lblThrow1": abilities[i, 7, 0] = this.mTexts[j]; break;
                            case "lblAvailable1": abilities[i, 8, 0] = this.mTexts[j]; break;
                            case "Speed1": abilities[i, 1, 1] = this.mTexts[j]; break;
                            case "Accelerate1": abilities[i, 2, 1] = this.mTexts[j]; break;
                            case "Endurance1": abilities[i, 3, 1] = this.mTexts[j]; break;
                            case "Cornering1": abilities[i, 4, 1] = this.mTexts[j]; break;
                            case "Sprint1": abilities[i, 5, 1] = this.mTexts[j]; break;
                            case "Jump1": abilities[i, 6, 1] = this.mTexts[j]; break;
                            case "Throw1": abilities[i, 7, 1] = this.mTexts[j]; break;
                            case "Available1": abilities[i, 8, 1] = this.mTexts[j]; break;
                            default: break;
                        }
                    }
                }
                else if (i < 4)
                {
                    // Clones every text whose name contains 1. Replace swaps every 1 in the name,
                    // so Speed1 becomes Speed3 when i = 2. Each column sits 158 units further
                    // right per slot, plus 50 more from the third column on: i = 1 adds 158, i = 2
                    // adds 366 and i = 3 adds 524.
                    for (j = 0; j < this.mTexts.Count; j++)
                    {
                        // mTexts.Count is re-read on every pass, so the clones appended below are
                        // visited too. Their names no longer contain 1, so they are not cloned
                        // again.
                        if (this.mTexts[j].Name.Contains("1"))
                        {
                            Text t = new Text();
                            t = this.mTexts[j].Clone();
                            t.Name = t.Name.Replace("1", (i + 1).ToString());
                            // Each clone takes its own slot's color in place of the player 1 color
                            // it copied.
                            t.Red = LORDELIO.GameData.Player[i].color.R;
                            t.Green = LORDELIO.GameData.Player[i].color.G;
                            t.Blue = LORDELIO.GameData.Player[i].color.B;
                            // The clone is detached from any parent the original had before it is
                            // shifted and registered.
                            t.Detach();
                            t.X += 158 * i;
                            if (i > 1)
                            {
                                t.X += 50;
                            }
                            // Added to mTexts so later FindByName calls and the font loop see it,
                            // and to the TextManager so it is drawn.
                            this.mTexts.Add(t);
                            FlatRedBall.Graphics.TextManager.AddText(t);
                            // Rows are matched by name prefix. Label names begin with lbl, so a
                            // value name such as Speed3 never passes an lbl test, and a label
                            // never passes a value test.
                            if (t.Name.StartsWith("lblAbilities"))
                            {
                                abilities[i, 0, 0] = t;
                                // As in slot 0, row 0's value slot is an unregistered clone that
                                // keeps the label's prefix text.
                                abilities[i, 0, 1] = t.Clone();
                            }
                            if (t.Name.StartsWith("lblSpeed"))
                            {
                                abilities[i, 1, 0] = t;
                            }
                            if (t.Name.StartsWith("lblAccelerate"))
                            {
                                abilities[i, 2, 0] = t;
                            }
                            if (t.Name.StartsWith("lblEndurance"))
                            {
                                abilities[i, 3, 0] = t;
                            }
                            if (t.Name.StartsWith("lblCornering"))
                            {
                                abilities[i, 4, 0] = t;
                            }
                            if (t.Name.StartsWith("lblSprint"))
                            {
                                abilities[i, 5, 0] = t;
                            }
                            if (t.Name.StartsWith("lblJump"))
                            {
                                abilities[i, 6, 0] = t;
                            }
                            if (t.Name.StartsWith("lblThrow"))
                            {
                                abilities[i, 7, 0] = t;
                            }
                            if (t.Name.StartsWith("lblAvailable"))
                            {
                                abilities[i, 8, 0] = t;
                            }
                            if (t.Name.StartsWith("Speed"))
                            {
                                abilities[i, 1, 1] = t;
                            }
                            if (t.Name.StartsWith("Accelerate"))
                            {
                                abilities[i, 2, 1] = t;
                            }
                            if (t.Name.StartsWith("Endurance"))
                            {
                                abilities[i, 3, 1] = t;
                            }
                            if (t.Name.StartsWith("Cornering"))
                            {
                                abilities[i, 4, 1] = t;
                            }
                            if (t.Name.StartsWith("Sprint"))
                            {
                                abilities[i, 5, 1] = t;
                            }
                            if (t.Name.StartsWith("Jump"))
                            {
                                abilities[i, 6, 1] = t;
                            }
                            if (t.Name.StartsWith("Throw"))
                            {
                                abilities[i, 7, 1] = t;
                            }
                            if (t.Name.StartsWith("Available"))
                            {
                                abilities[i, 8, 1] = t;
                            }
                        }
                        // The join prompts are scene texts, not clones. Each is picked up when its
                        // own slot is processed, colored for that slot, and shown only during
                        // setup.
                        if (i == 1 && this.mTexts[j].Name == "Start2")
                        {
                            start2 = this.mTexts[j];
                            start2.Red = LORDELIO.GameData.Player[i].color.R;
                            start2.Green = LORDELIO.GameData.Player[i].color.G;
                            start2.Blue = LORDELIO.GameData.Player[i].color.B;
                            if (LORDELIO.GameData.status != LORDELIO.GameStatus.PlayerSetup)
                            {
                                start2.Visible = false;
                            }
                            else
                            {
                                start2.Visible = true;
                            }
                        }
                        if (i == 2 && this.mTexts[j].Name == "Start3")
                        {
                            start3 = this.mTexts[j];
                            start3.Red = LORDELIO.GameData.Player[i].color.R;
                            start3.Green = LORDELIO.GameData.Player[i].color.G;
                            start3.Blue = LORDELIO.GameData.Player[i].color.B;
                            if (LORDELIO.GameData.status != LORDELIO.GameStatus.PlayerSetup)
                            {
                                start3.Visible = false;
                            }
                            else
                            {
                                start3.Visible = true;
                            }
                        }
                        if (i == 3 && this.mTexts[j].Name == "Start4")
                        {
                            start4 = this.mTexts[j];
                            start4.Red = LORDELIO.GameData.Player[i].color.R;
                            start4.Green = LORDELIO.GameData.Player[i].color.G;
                            start4.Blue = LORDELIO.GameData.Player[i].color.B;
                            if (LORDELIO.GameData.status != LORDELIO.GameStatus.PlayerSetup)
                            {
                                start4.Visible = false;
                            }
                            else
                            {
                                start4.Visible = true;
                            }
                        }
                    }
                    // Names the cloned heading through its renamed name, such as Player3 for slot
                    // 2.
                    this.mTexts.FindByName("Player" + (i + 1).ToString()).DisplayText = LORDELIO.GameData.Player[i].Name;

                    // Sprites whose names contain 1 are cloned with the same horizontal offsets as
                    // the texts. As with the texts, the appended clones are visited but no longer
                    // contain 1.
                    for (j = 0; j < this.mSprites.Count; j++)
                    {
                        if (this.mSprites[j].Name.Contains("1"))
                        {
                            Sprite s = new Sprite();
                            s = this.mSprites[j].Clone();
                            s.Name = s.Name.Replace("1", (i + 1).ToString());
                            s.X += 158 * i;
                            if (i > 1)
                            {
                                s.X += 50;
                            }
                            this.mSprites.Add(s);
                            FlatRedBall.SpriteManager.AddSprite(s);
                        }
                    }
                }
                else if (i == 4)
                {
                    // The fifth slot reuses the scene's Player5 and Score5 texts, moved down 10
                    // units. Score5 shows 50 until LoadAvatars writes the real value.
                    Text t = this.mTexts.FindByName("Player5");
                    t.DisplayText = LORDELIO.GameData.Player[i].Name;
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.Y -= 10;
                    t = this.mTexts.FindByName("Score5");
                    t.DisplayText = "50";
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.X -= 3;
                    t.Y -= 10;
                }
                else if (i < 8)
                {
                    // Slots 5-7 clone Player5 and Score5, each 42.5 units further down: slot 7
                    // sits 127.5 below. The clones copy the texts after slot 4 moved them, so they
                    // inherit that 10-unit move.
                    Text t = new Text();
                    t = this.mTexts.FindByName("Player5").Clone();
                    t.DisplayText = LORDELIO.GameData.Player[i].Name;
                    t.Name = t.Name.Replace("5", (i + 1).ToString());
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.Y -= 42.5f * (i - 4);
                    this.mTexts.Add(t);
                    FlatRedBall.Graphics.TextManager.AddText(t);
                    // The score clone is renamed and recolored the same way. It keeps the 50
                    // placeholder until LoadAvatars fills it.
                    t = this.mTexts.FindByName("Score5").Clone();
                    t.Name = t.Name.Replace("5", (i + 1).ToString());
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.Y -= 42.5f * (i - 4);
                    this.mTexts.Add(t);
                    FlatRedBall.Graphics.TextManager.AddText(t);
                }
                else if (i == 8)
                {
                    // The ninth slot starts the second list column from the scene's Player9 and
                    // Score9, moved down as the fifth slot was.
                    Text t = this.mTexts.FindByName("Player9");
                    t.DisplayText = LORDELIO.GameData.Player[i].Name;
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.X -= 4;
                    t.Y -= 10;
                    t = this.mTexts.FindByName("Score9");
                    t.DisplayText = "50";
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.Y -= 10;
                }
                else
                {
                    // Later slots clone Player9 and Score9, 42.5 units lower per slot, so slot 11
                    // sits 127.5 below the ninth.
                    Text t = new Text();
                    t = this.mTexts.FindByName("Player9").Clone();
                    t.DisplayText = LORDELIO.GameData.Player[i].Name;
                    t.Name = t.Name.Replace("9", (i + 1).ToString());
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.Y -= 42.5f * (i - 8);
                    this.mTexts.Add(t);
                    FlatRedBall.Graphics.TextManager.AddText(t);
                    t = this.mTexts.FindByName("Score9").Clone();
                    t.Name = t.Name.Replace("9", (i + 1).ToString());
                    t.Red = LORDELIO.GameData.Player[i].color.R;
                    t.Green = LORDELIO.GameData.Player[i].color.G;
                    t.Blue = LORDELIO.GameData.Player[i].color.B;
                    t.Y -= 42.5f * (i - 8);
                    this.mTexts.Add(t);
                    FlatRedBall.Graphics.TextManager.AddText(t);
                }
            }
            // Relabels the four detailed columns for the current status. The loop covers
            // Player.Count, but only slots below 4 have abilities entries, so later slots are
            // skipped.
            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                if (i < 4)
                {
                    // Ranking text for the slot from GetRanking(0). The text name is built from
                    // LORDELIO.Strings.singleDigits[i + 1].
                    this.mTexts.FindByName("Ranking" + LORDELIO.Strings.singleDigits[i + 1]).DisplayText = LORDELIO.GameData.Player[i].GetRanking(0);

                    // In the result views, each row's label is right-aligned at row 0's X. The
                    // value text gets a copy of the label and is hidden, becoming the stored
                    // prefix that LoadAvatars later combines with a value into the label.
                    // PlayerSetup and BetweenRoundsUpgrade keep the scene labels and visible value
                    // texts.
                    switch (LORDELIO.GameData.status)
                    {
                        case LORDELIO.GameStatus.BetweenRoundsTime:
                            abilities[i, 0, 0].DisplayText = "Total: ";
                            abilities[i, 0, 1].DisplayText = "Total: ";
                            abilities[i, 1, 0].DisplayText = "Best Lap: ";
                            abilities[i, 2, 0].DisplayText = "Speed Avg: ";
                            abilities[i, 3, 0].DisplayText = "Hits/Primary: ";
                            abilities[i, 4, 0].DisplayText = "KnockOuts: ";
                            abilities[i, 5, 0].DisplayText = "Jump Length: ";
                            abilities[i, 6, 0].DisplayText = "Twirls: ";
                            abilities[i, 7, 0].DisplayText = "Completed: ";
                            // Row 8 is blank in the times view.
                            abilities[i, 8, 0].DisplayText = "";
                            abilities[i, 8, 1].DisplayText = "";
                            for (j = 1; j < 8; j++)
                            {
                                abilities[i, j, 0].HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
                                abilities[i, j, 0].X = abilities[i, 0, 0].X;
                                abilities[i, j, 1].DisplayText = abilities[i, j, 0].DisplayText;
                                abilities[i, j, 1].Visible = false;
                            }
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsScore:
                            abilities[i, 0, 0].DisplayText = "Score: ";
                            abilities[i, 0, 1].DisplayText = "Score: ";
                            abilities[i, 1, 0].DisplayText = "--Bonuses--";
                            // Row 1 becomes a section heading with an empty prefix, so its label
                            // stays plain text.
                            abilities[i, 1, 1].DisplayText = "";
                            abilities[i, 2, 0].DisplayText = "Time: ";
                            abilities[i, 3, 0].DisplayText = "Primary: ";
                            abilities[i, 4, 0].DisplayText = "Secondary: ";
                            abilities[i, 5, 0].DisplayText = "Jump: ";
                            abilities[i, 6, 0].DisplayText = "Powerups: ";
                            abilities[i, 7, 0].DisplayText = "Ability Gain: ";
                            // Row 8 keeps its value text visible, since the loop below hides only
                            // rows 1-7; LoadAvatars writes the points left into it.
                            abilities[i, 8, 0].DisplayText = "Available";
                            for (j = 1; j < 8; j++)
                            {
                                abilities[i, j, 0].HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
                                abilities[i, j, 0].X = abilities[i, 0, 0].X;
                                abilities[i, j, 1].DisplayText = abilities[i, j, 0].DisplayText;
                                abilities[i, j, 1].Visible = false;
                            }
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsTotal:
                            abilities[i, 0, 0].DisplayText = "Score: ";
                            abilities[i, 0, 1].DisplayText = "Score: ";
                            abilities[i, 1, 0].DisplayText = "Time: ";
                            abilities[i, 2, 0].DisplayText = "Speed Avg: ";
                            abilities[i, 3, 0].DisplayText = "Fall Avg: ";
                            abilities[i, 4, 0].DisplayText = "Shot Pct: ";
                            abilities[i, 5, 0].DisplayText = "KO Avg: ";
                            abilities[i, 6, 0].DisplayText = "Jump Pct: ";
                            abilities[i, 7, 0].DisplayText = "Ability Gain: ";
                            // The standings view uses the same labels as final results, apart from
                            // row 8.
                            abilities[i, 8, 0].DisplayText = "Available";
                            for (j = 1; j < 8; j++)
                            {
                                abilities[i, j, 0].HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
                                abilities[i, j, 0].X = abilities[i, 0, 0].X;
                                abilities[i, j, 1].DisplayText = abilities[i, j, 0].DisplayText;
                                abilities[i, j, 1].Visible = false;
                            }
                            break;
                        case LORDELIO.GameStatus.EndOfGame:
                            abilities[i, 0, 0].DisplayText = "Score: ";
                            abilities[i, 0, 1].DisplayText = "Score: ";
                            abilities[i, 1, 0].DisplayText = "Time: ";
                            abilities[i, 2, 0].DisplayText = "Speed Avg: ";
                            abilities[i, 3, 0].DisplayText = "Fall Avg: ";
                            abilities[i, 4, 0].DisplayText = "Shot Pct: ";
                            abilities[i, 5, 0].DisplayText = "KO Avg: ";
                            abilities[i, 6, 0].DisplayText = "Jump Pct: ";
                            abilities[i, 7, 0].DisplayText = "Ability Gain: ";
                            // In final results row 8 reports the final ability total instead of
                            // points left.
                            abilities[i, 8, 0].DisplayText = "Final Ability";
                            for (j = 1; j < 8; j++)
                            {
                                abilities[i, j, 0].HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Right;
                                abilities[i, j, 0].X = abilities[i, 0, 0].X;
                                abilities[i, j, 1].DisplayText = abilities[i, j, 0].DisplayText;
                                abilities[i, j, 1].Visible = false;
                            }
                            break;
                    }
                }
            }
            // Applies the Traktor font to every text, including the clones added above.
            for (int i = 0; i < this.mTexts.Count; i++)
            {
                this.mTexts[i].Font = LORDELIO.MyFonts.FindByName("Traktor");
            }
            // Asks Game1 to refresh its not-playing list during setup. Activity's join logic reads
            // AvatarRace.Game1.notPlaying.
            if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
            {
                AvatarRace.Game1.notPlayingNeedsUpdate = true;
            }
            base.Initialize();
        }
        
        /// <summary>
        /// Zeroes every position, velocity, acceleration and rotation of the main camera, absolute
        /// and relative, and sets a π/4 perspective view. This stops anything left from the
        /// previous screen from moving it. Then it adds a second camera for the avatars, which the
        /// rest of the screen reaches as Cameras[1] and Destroy removes.
        /// </summary>
        private void CameraChanges()
        {
            FlatRedBall.SpriteManager.Camera.X = 0;
            FlatRedBall.SpriteManager.Camera.Y = 0;
            FlatRedBall.SpriteManager.Camera.Z = 40;
            FlatRedBall.SpriteManager.Camera.XVelocity = 0;
            FlatRedBall.SpriteManager.Camera.YVelocity = 0;
            FlatRedBall.SpriteManager.Camera.ZVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RotationX = 0;
            FlatRedBall.SpriteManager.Camera.RotationY = 0;
            FlatRedBall.SpriteManager.Camera.RotationZ = 0;
            FlatRedBall.SpriteManager.Camera.XAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.YAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.ZAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.RotationXVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RotationYVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RotationZVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeX = 0;
            FlatRedBall.SpriteManager.Camera.RelativeY = 0;
            FlatRedBall.SpriteManager.Camera.RelativeZ = 0;
            FlatRedBall.SpriteManager.Camera.RelativeXAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.RelativeYAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.RelativeZAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.RelativeXVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeYVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeZVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationX = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationY = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZ = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationXVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationYVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZVelocity = 0;
            FlatRedBall.SpriteManager.Camera.FieldOfView = (float)(System.Math.PI / 4.0);
            FlatRedBall.SpriteManager.Camera.Orthogonal = false;
            FlatRedBall.SpriteManager.Camera.UsePixelCoordinates(false);

            // A narrow π/16 field of view from z = -82, with near 1 and far 1000, frames the
            // avatar rows at depths -104 and -215. DrawsWorld false and a transparent background
            // mean the camera adds only its own layer over the main view.
            FlatRedBall.Camera avatarCamera = new FlatRedBall.Camera("Avatar1");
            avatarCamera.Position = new Vector3(0, 1, -82f);
            avatarCamera.NearClipPlane = 1;
            avatarCamera.FarClipPlane = 1000;
            avatarCamera.FieldOfView = (float)(System.Math.PI / 16.0);
            // Both aspect-ratio fixes are applied before UpdateViewProjectionMatrix, so the
            // matrices reflect them.
            avatarCamera.FixAspectRatioXConstant();
            avatarCamera.FixAspectRatioYConstant();
            avatarCamera.UpdateViewProjectionMatrix();
            avatarCamera.DrawsWorld = false;
            avatarCamera.BackgroundColor = Microsoft.Xna.Framework.Color.Transparent;
            // Publishes the projection and a view from the origin looking along Forward through
            // GameData, for avatar drawing elsewhere.
            LORDELIO.GameData.defaultAvatarProjection = avatarCamera.Projection;
            LORDELIO.GameData.defaultAvatarView = Matrix.CreateLookAt(Vector3.Zero, Vector3.Forward, Vector3.Up);
            FlatRedBall.SpriteManager.Cameras.Add(avatarCamera);
        }

        /// <summary>
        /// Runs once, on Activity's second frame, after Initialize has built every text. For each
        /// player it places the avatar, loads or shows it on the avatar camera, and gives AI
        /// players random ability changes. It then writes the per-status numbers into the list
        /// score texts (slots 4 and up) or the detailed columns (slots 0-3).
        /// </summary>
        private void LoadAvatars()
        {
            // Declared outside the loop because slots 5-7 and 9-15 sit 1.55 below the previous
            // slot: slot 7 is at 9.75 - 4.65 = 5.1. Slots past 15 match no case and keep the
            // previous slot's position.
            Vector3 avatarPos = Vector3.Zero;

            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                double totalTime;
                int minutes, seconds, milliseconds;
                switch (i)
                {
                    // Slots 0-3 stand in a row at depth -104. Slots 4 and 8 each start a list
                    // column at depth -215.
                    case 0: avatarPos = new Vector3(-2.75f, -0.15f, -104); break;
                    case 1: avatarPos = new Vector3(-1.75f, -0.15f, -104); break;
                    case 2: avatarPos = new Vector3(-0.55f, -0.15f, -104); break;
                    case 3: avatarPos = new Vector3(0.4f, -0.15f, -104); break;
                    case 4: avatarPos = new Vector3(6.15f, 9.75f, -215); break;
                    case 5: avatarPos.Y -= 1.55f; break;
                    case 6: avatarPos.Y -= 1.55f; break;
                    case 7: avatarPos.Y -= 1.55f; break;
                    case 8: avatarPos = new Vector3(13.35f, 9.75f, -215); break;
                    case 9: avatarPos.Y -= 1.55f; break;
                    case 10: avatarPos.Y -= 1.55f; break;
                    case 11: avatarPos.Y -= 1.55f; break;
                    case 12: avatarPos.Y -= 1.55f; break;
                    case 13: avatarPos.Y -= 1.55f; break;
                    case 14: avatarPos.Y -= 1.55f; break;
                    case 15: avatarPos.Y -= 1.55f; break;
                }

                // Setup loads avatars and then their attributes from each ranking; later statuses
                // only show avatars already loaded.
                if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
                {
                    LORDELIO.GameData.Player[i].LoadAvatar(FlatRedBall.SpriteManager.Cameras[1], true, i);
                }
                else
                {
                    LORDELIO.GameData.Player[i].ShowAvatar(FlatRedBall.SpriteManager.Cameras[1], true, i); 
                }
                LORDELIO.GameData.Player[i].avatar.Position = avatarPos;
                // Each avatar is turned 180 degrees about Y.
                LORDELIO.GameData.Player[i].avatar.RotationY = MathHelper.ToRadians(180);
                LORDELIO.GameData.Player[i].avatar.useFRBupdate = true;
                if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
                {
                    LORDELIO.GameData.Player[i].avatar.LoadAttributes(LORDELIO.GameData.Player[i].ranking, true, LORDELIO.GameData.Player[i].playerType);
                }
                // AI players get a random ability change in the standings and upgrade views, and
                // every player does at the end. This runs on each load of those views, so moving
                // between standings and upgrade calls it again.
                if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTotal || LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsUpgrade)
                {
                    if (LORDELIO.GameData.Player[i].playerType == LORDELIO.PlayerType.AI)
                    {
                        LORDELIO.GameData.Player[i].avatar.RandomUpdateAbility();
                    }
                }
                if (LORDELIO.GameData.status == LORDELIO.GameStatus.EndOfGame)
                {
                    LORDELIO.GameData.Player[i].avatar.RandomUpdateAbility();
                }
                // List slots show a single number in their Score text, chosen by status.
                if (i > 3)
                {
                    switch (LORDELIO.GameData.status)
                    {
                        case LORDELIO.GameStatus.PlayerSetup:
                        case LORDELIO.GameStatus.BetweenRoundsUpgrade:
                            // doubleDigits is indexed by the value, so the ability total must be a
                            // valid index into it.
                            this.mTexts.FindByName("Score" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.Ability(true)];
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsScore:
                            this.mTexts.FindByName("Score" + (i + 1).ToString()).DisplayText = LORDELIO.GameData.Player[i].RaceScore.ToString();
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsTotal:
                        case LORDELIO.GameStatus.EndOfGame:
                            this.mTexts.FindByName("Score" + (i + 1).ToString()).DisplayText = LORDELIO.GameData.Player[i].Score.ToString();
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsTime:
                            // Race time in seconds is split for display. For 125.37, minutes is 2,
                            // seconds is 5 and the hundredths are about 37, and each part is
                            // looked up in doubleDigits. An index outside that table throws, and
                            // the catch shows --:--.-- instead.
                            totalTime = LORDELIO.GameData.Player[i].RaceTime;
                            minutes = (int)System.Math.Floor(totalTime / 60);
                            seconds = (int)System.Math.Floor(totalTime % 60);
                            milliseconds = (int)((totalTime - System.Math.Floor(totalTime)) * 100);
                            try
                            {
                                this.mTexts.FindByName("Score" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[minutes] + ":" + LORDELIO.Strings.doubleDigits[seconds] + "." + LORDELIO.Strings.doubleDigits[milliseconds];
                            }
                            catch
                            {
                                this.mTexts.FindByName("Score" + (i + 1).ToString()).DisplayText = "--:--.--";
                            }
                            break;
                    }
                }
                else
                {
                    // Detailed columns fill their rows according to the status.
                    switch (LORDELIO.GameData.status)
                    {
                        case LORDELIO.GameStatus.PlayerSetup:
                        case LORDELIO.GameStatus.BetweenRoundsUpgrade:
                            // Setup and upgrade show the points left, the ability total after the
                            // row 0 prefix, and each ability's rating in its value text.
                            this.mTexts.FindByName("Available" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AvailableAttributes];
                            this.mTexts.FindByName("lblAbilities" + (i + 1).ToString()).DisplayText = abilities[i, 0, 1].DisplayText + LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.Ability(true)];
                            this.mTexts.FindByName("Speed" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AbilityRating(AvatarWrapper.ABILITY.TopSpeed)];
                            this.mTexts.FindByName("Cornering" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AbilityRating(AvatarWrapper.ABILITY.Cornering)];
                            this.mTexts.FindByName("Endurance" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AbilityRating(AvatarWrapper.ABILITY.Endurance)];
                            this.mTexts.FindByName("Throw" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AbilityRating(AvatarWrapper.ABILITY.Throw)];
                            this.mTexts.FindByName("Jump" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AbilityRating(AvatarWrapper.ABILITY.Jump)];
                            this.mTexts.FindByName("Sprint" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AbilityRating(AvatarWrapper.ABILITY.Sprint)];
                            this.mTexts.FindByName("Accelerate" + (i + 1).ToString()).DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[i].avatar.AbilityRating(AvatarWrapper.ABILITY.Accelerate)];
                            // Human columns start with editing on. The edit flag begins false, so
                            // this toggle sets it true and highlights row 1.
                            if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                            {
                                ToggleEdit(i);
                            }
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsTime:
                            {
                                totalTime = LORDELIO.GameData.Player[i].RaceTime;
                                minutes = (int)System.Math.Floor(totalTime / 60);
                                seconds = (int)System.Math.Floor(totalTime % 60);
                                milliseconds = (int)((totalTime - System.Math.Floor(totalTime)) * 100);
                                try
                                {
                                    abilities[i, 0, 0].DisplayText = abilities[i, 0, 1] + LORDELIO.Strings.doubleDigits[minutes] + ":" + LORDELIO.Strings.doubleDigits[seconds] + "." + LORDELIO.Strings.doubleDigits[milliseconds];
                                }
                                catch
                                {
                                    abilities[i, 0, 0].DisplayText = abilities[i, 0, 1] + "--:--.--";
                                }
                                // The fastest lap starts at the whole race time and drops to the
                                // smallest entry in lapFinishedTime; with no entries it stays at
                                // the race time.
                                double fastestLap = totalTime;
                                for (int j = 0; j < LORDELIO.GameData.Player[i].avatar.lapFinishedTime.Count; j++)
                                {
                                    if (LORDELIO.GameData.Player[i].avatar.lapFinishedTime[j] < fastestLap)
                                    {
                                        fastestLap = LORDELIO.GameData.Player[i].avatar.lapFinishedTime[j];
                                    }
                                }
                                // The fastest lap is split into minutes, seconds and hundredths
                                // the same way as the race time.
                                minutes = (int)System.Math.Floor(fastestLap / 60);
                                seconds = (int)System.Math.Floor(fastestLap % 60);
                                milliseconds = (int)((fastestLap - System.Math.Floor(fastestLap)) * 100);
                                try
                                {
                                    abilities[i, 1, 0].DisplayText = abilities[i, 1, 1].DisplayText + LORDELIO.Strings.doubleDigits[minutes] + ":" + LORDELIO.Strings.doubleDigits[seconds] + "." + LORDELIO.Strings.doubleDigits[milliseconds];
                                }
                                catch
                                {
                                    abilities[i, 1, 0].DisplayText = abilities[i, 1, 1] + "--:--.--";
                                }
                                // Average speed is distance over race time, times 3600, divided by
                                // 880, rounded to two places. A distance of 8800 over 600 seconds
                                // gives 60.
                                abilities[i, 2, 0].DisplayText = abilities[i, 2, 1].DisplayText + System.Math.Round(((LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].distance / LORDELIO.GameData.Player[i].RaceTime) * 3600) / 880, 2).ToString();
                                // Hits and shots are shown as a plain fraction, followed by
                                // knockouts, jump length, twirls and completed jumps.
                                abilities[i, 3, 0].DisplayText = abilities[i, 3, 1].DisplayText + LORDELIO.GameData.Player[i].avatar.hits + "/" + LORDELIO.GameData.Player[i].avatar.shots;
                                abilities[i, 4, 0].DisplayText = abilities[i, 4, 1].DisplayText + LORDELIO.GameData.Player[i].avatar.knockOuts;
                                abilities[i, 5, 0].DisplayText = abilities[i, 5, 1].DisplayText + LORDELIO.GameData.Player[i].avatar.jumpLength;
                                abilities[i, 6, 0].DisplayText = abilities[i, 6, 1].DisplayText + LORDELIO.GameData.Player[i].avatar.twirls;
                                abilities[i, 7, 0].DisplayText = abilities[i, 7, 1].DisplayText + LORDELIO.GameData.Player[i].avatar.jumpsCompleted;
                            }
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsScore:
                            // Each row is its stored prefix plus the player's bonus for that
                            // category.
                            abilities[i, 0, 0].DisplayText = abilities[i, 0, 1] + LORDELIO.GameData.Player[i].RaceScore.ToString();
                            abilities[i, 2, 0].DisplayText = abilities[i, 2, 1] + LORDELIO.GameData.Player[i].avatar.BonusTime.ToString();
                            abilities[i, 3, 0].DisplayText = abilities[i, 3, 1] + LORDELIO.GameData.Player[i].avatar.BonusPrimary.ToString();
                            abilities[i, 4, 0].DisplayText = abilities[i, 4, 1] + LORDELIO.GameData.Player[i].avatar.BonusSecondary.ToString();
                            abilities[i, 5, 0].DisplayText = abilities[i, 5, 1] + LORDELIO.GameData.Player[i].avatar.BonusJump.ToString();
                            abilities[i, 6, 0].DisplayText = abilities[i, 6, 1] + LORDELIO.GameData.Player[i].avatar.BonusPowerups.ToString();
                            abilities[i, 7, 0].DisplayText = abilities[i, 7, 1] + LORDELIO.GameData.Player[i].avatar.AbilityGained.ToString();
                            // Row 8's value text shows the points the player still has to spend.
                            abilities[i, 8, 1].DisplayText = LORDELIO.GameData.Player[i].avatar.AvailableAttributes.ToString();
                            break;
                        case LORDELIO.GameStatus.BetweenRoundsTotal:
                            abilities[i, 0, 0].DisplayText = abilities[i, 0, 1] + LORDELIO.GameData.Player[i].Score.ToString();
                            // Competition totals use the avatar's TotalTime, formatted the same
                            // way as the race time.
                            totalTime = LORDELIO.GameData.Player[i].avatar.TotalTime;
                            minutes = (int)System.Math.Floor(totalTime / 60);
                            seconds = (int)System.Math.Floor(totalTime % 60);
                            milliseconds = (int)((totalTime - System.Math.Floor(totalTime)) * 100);
                            try
                            {
                                abilities[i, 1, 0].DisplayText = abilities[i, 1, 1].DisplayText + LORDELIO.Strings.doubleDigits[minutes] + ":" + LORDELIO.Strings.doubleDigits[seconds] + "." + LORDELIO.Strings.doubleDigits[milliseconds];
                            }
                            catch
                            {
                                abilities[i, 1, 0].DisplayText = abilities[i, 1, 1] + "--:--.--";
                            }
                            // Same speed formula, over total distance and total time.
                            abilities[i, 2, 0].DisplayText = abilities[i, 2, 1].DisplayText + System.Math.Round(((LORDELIO.GameData.Player[i].avatar.TotalDistance / LORDELIO.GameData.Player[i].avatar.TotalTime) * 3600) / 880, 2).ToString();
                            // With no falls the row shows 00! instead of a ratio.
                            if (LORDELIO.GameData.Player[i].avatar.TotalFalls > 0)
                            {
                                abilities[i, 3, 0].DisplayText = abilities[i, 3, 1].DisplayText + System.Math.Round(LORDELIO.GameData.Player[i].avatar.TotalFalls / LORDELIO.GameData.Player[i].avatar.TotalDistance * 50.0, 2).ToString();
                            }
                            else
                            {
                                abilities[i, 3, 0].DisplayText = abilities[i, 3, 1].DisplayText + "00!";
                            }
                            // Shot percentage: 3 hits from 8 shots gives 37.5. With no shots the
                            // row shows n/a, which also skips a division by zero.
                            if (LORDELIO.GameData.Player[i].avatar.TotalShots > 0)
                            {
                                double hit = System.Math.Round(((double)LORDELIO.GameData.Player[i].avatar.TotalHits / (double)LORDELIO.GameData.Player[i].avatar.TotalShots) * 100, 2);
                                abilities[i, 4, 0].DisplayText = abilities[i, 4, 1] + hit.ToString();
                            }
                            else
                            {
                                abilities[i, 4, 0].DisplayText = abilities[i, 4, 1] + "n/a";
                            }
                            // Knockouts per use of the secondary, rounded to two places; n/a when
                            // it was never used.
                            if (LORDELIO.GameData.Player[i].avatar.Total2ndUsed > 0)
                            {
                                abilities[i, 5, 0].DisplayText = abilities[i, 5, 1] + System.Math.Round((double)LORDELIO.GameData.Player[i].avatar.TotalKnockOuts / (double)LORDELIO.GameData.Player[i].avatar.Total2ndUsed, 2).ToString();
                            }
                            else
                            {
                                abilities[i, 5, 0].DisplayText = abilities[i, 5, 1] + "n/a";
                            }
                            // Completed jumps over four times the attempts, as a percentage. Six
                            // completed from 2 attempts gives 6 / 8 * 100 = 75.
                            if (LORDELIO.GameData.Player[i].avatar.TotalJumpsAttempted > 0)
                            {
                                abilities[i, 6, 0].DisplayText = abilities[i, 6, 1] + System.Math.Round(((double)LORDELIO.GameData.Player[i].avatar.TotalJumpsCompleted / (LORDELIO.GameData.Player[i].avatar.TotalJumpsAttempted * 4)) * 100, 2).ToString();
                            }
                            else
                            {
                                abilities[i, 6, 0].DisplayText = abilities[i, 6, 1] + "n/a";
                            }
                            abilities[i, 7, 0].DisplayText = abilities[i, 7, 1] + LORDELIO.GameData.Player[i].avatar.AbilityGained.ToString();
                            // Row 8 shows the points left to spend.
                            abilities[i, 8, 1].DisplayText = LORDELIO.GameData.Player[i].avatar.AvailableAttributes.ToString();
                            break;
                        case LORDELIO.GameStatus.EndOfGame:
                            // Same statistics as the standings view, except that row 7 uses
                            // TotalAbilityGained() and row 8 shows the final ability total.
                            abilities[i, 0, 0].DisplayText = abilities[i, 0, 1] + LORDELIO.GameData.Player[i].Score.ToString();
                            totalTime = LORDELIO.GameData.Player[i].avatar.TotalTime;
                            minutes = (int)System.Math.Floor(totalTime / 60);
                            seconds = (int)System.Math.Floor(totalTime % 60);
                            milliseconds = (int)((totalTime - System.Math.Floor(totalTime)) * 100);
                            try
                            {
                                abilities[i, 1, 0].DisplayText = abilities[i, 1, 1].DisplayText + LORDELIO.Strings.doubleDigits[minutes] + ":" + LORDELIO.Strings.doubleDigits[seconds] + "." + LORDELIO.Strings.doubleDigits[milliseconds];
                            }
                            catch
                            {
                                abilities[i, 1, 0].DisplayText = abilities[i, 1, 1] + "--:--.--";
                            }
                            abilities[i, 2, 0].DisplayText = abilities[i, 2, 1].DisplayText + System.Math.Round(((LORDELIO.GameData.Player[i].avatar.TotalDistance / LORDELIO.GameData.Player[i].avatar.TotalTime) * 3600) / 880, 2).ToString();
                            if (LORDELIO.GameData.Player[i].avatar.TotalFalls > 0)
                            {
                                abilities[i, 3, 0].DisplayText = abilities[i, 3, 1].DisplayText + System.Math.Round(LORDELIO.GameData.Player[i].avatar.TotalFalls / LORDELIO.GameData.Player[i].avatar.TotalDistance * 50.0, 2).ToString();
                            }
                            else
                            {
                                abilities[i, 3, 0].DisplayText = abilities[i, 3, 1].DisplayText + "00!";
                            }
                            if (LORDELIO.GameData.Player[i].avatar.TotalShots > 0)
                            {
                                double hit = System.Math.Round(((double)LORDELIO.GameData.Player[i].avatar.TotalHits / (double)LORDELIO.GameData.Player[i].avatar.TotalShots) * 100, 2);
                                abilities[i, 4, 0].DisplayText = abilities[i, 4, 1] + hit.ToString();
                            }
                            else
                            {
                                abilities[i, 4, 0].DisplayText = abilities[i, 4, 1] + "n/a";
                            }
                            if (LORDELIO.GameData.Player[i].avatar.Total2ndUsed > 0)
                            {
                                abilities[i, 5, 0].DisplayText = abilities[i, 5, 1] + System.Math.Round((double)LORDELIO.GameData.Player[i].avatar.TotalKnockOuts / (double)LORDELIO.GameData.Player[i].avatar.Total2ndUsed, 2).ToString();
                            }
                            else
                            {
                                abilities[i, 5, 0].DisplayText = abilities[i, 5, 1] + "n/a";
                            }
                            if (LORDELIO.GameData.Player[i].avatar.TotalJumpsAttempted > 0)
                            {
                                abilities[i, 6, 0].DisplayText = abilities[i, 6, 1] + System.Math.Round(((double)LORDELIO.GameData.Player[i].avatar.TotalJumpsCompleted / (LORDELIO.GameData.Player[i].avatar.TotalJumpsAttempted * 4)) * 100, 2).ToString();
                            }
                            else
                            {
                                abilities[i, 6, 0].DisplayText = abilities[i, 6, 1] + "n/a";
                            }
                            // Row 7 reports the ability gained over the whole competition.
                            abilities[i, 7, 0].DisplayText = abilities[i, 7, 1] + LORDELIO.GameData.Player[i].avatar.TotalAbilityGained().ToString();
                            abilities[i, 8, 1].DisplayText = LORDELIO.GameData.Player[i].avatar.Ability(true).ToString();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Jumps straight to the best-times or upgrade view of this same screen. ToggleDifficulty
        /// and ToggleEdit call it with those two values. Any other value leaves status and
        /// NextScreen as they were. Avatars are removed before IsActivityFinished hands control to
        /// the screen manager.
        /// </summary>
        private void ActivityIsOver(LORDELIO.GameStatus NextStatus)
        {
            switch (NextStatus)
            {
                case LORDELIO.GameStatus.BetweenRoundsTime:
                    LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsTime;
                    NextScreen = "Screens.gcSetupAvatarScreen";
                    LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.None;
                    break;
                case LORDELIO.GameStatus.BetweenRoundsUpgrade:
                    LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsUpgrade;
                    NextScreen = "Screens.gcSetupAvatarScreen";
                    LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.None;
                    break;
            }
            // Every player's avatar leaves the screen before it finishes.
            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                LORDELIO.GameData.Player[i].RemoveAvatarFromScreen();
            }
            IsActivityFinished = true;
            NextScreen = NextScreen; 
        }

        /// <summary>
        /// Moves the competition forward. Setup goes to the race screen, times to scores and scores
        /// to standings. After a round it goes to the next race or to the final results, and the
        /// final results go back to the main menu. BetweenRoundsTotal and BetweenRoundsUpgrade have
        /// no case here; Activity turns them into BetweenRoundsNextRound before calling.
        /// </summary>
        private void ActivityIsOver(bool reload)
        {
            if (reload)
            {
                NextScreen = "Screens.gcSetupAvatarScreen";
            }
            else
            {
                switch (LORDELIO.GameData.status)
                {
                    case LORDELIO.GameStatus.PlayerSetup:
                        // Leaving setup marks the round as loading and goes to the race screen.
                        LORDELIO.GameData.status = LORDELIO.GameStatus.LoadingRound;
                        NextScreen = "Screens.MatterhornScreen";
                        break;
                    case LORDELIO.GameStatus.BetweenRoundsTime:
                        LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsScore;
                        NextScreen = "Screens.gcSetupAvatarScreen";
                        break;
                    case LORDELIO.GameStatus.BetweenRoundsScore:
                        LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsTotal;
                        NextScreen = "Screens.gcSetupAvatarScreen";
                        break;
                    // curRace moves to the next race first. With 3 races and curRace 2 it becomes
                    // 3, which is not below 3, so the game ends.
                    case LORDELIO.GameStatus.BetweenRoundsNextRound:
                        LORDELIO.Competition.curRace++;
                        if (LORDELIO.Competition.curRace >= LORDELIO.Competition.numRaces)
                        {
                            LORDELIO.GameData.status = LORDELIO.GameStatus.EndOfGame;
                            NextScreen = "Screens.gcSetupAvatarScreen";
                        }
                        else
                        {
                            LORDELIO.GameData.status = LORDELIO.GameStatus.LoadingRound;
                            NextScreen = "Screens.MatterhornScreen";
                        }
                        break;
                    case LORDELIO.GameStatus.EndOfGame:
                        // After the final results the main menu becomes current.
                        LORDELIO.GameData.status = LORDELIO.GameStatus.Loading;
                        LORDELIO.GameData.CurrentMenu = "Main";
                        NextScreen = "Screens.gcMenuScreen";
                        break;
                }
                // Sorting is reset and avatars removed before leaving.
                LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.None;
                for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
                {
                    LORDELIO.GameData.Player[i].RemoveAvatarFromScreen();
                }
            }

            // A sign-out overrides whatever screen was chosen above. The game returns to the main
            // menu, non-AI players among the first four are renamed None, and the flag is cleared
            // so this runs once. A one-button alert message box then opens with no callback.
            if (AvatarRace.Game1.signedOutAPlayer)
            {
                LORDELIO.GameData.status = LORDELIO.GameStatus.Loading;
                LORDELIO.GameData.CurrentMenu = "Main";
                NextScreen = "Screens.gcMenuScreen";
                AvatarRace.Game1.signedOutAPlayer = false;
                for (int i = 0; i < 4; i++)
                {
                    if (LORDELIO.GameData.Player.Count > i)
                    {
                        if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                        {
                            LORDELIO.GameData.Player[i].Name = "None";
                        }
                    }
                }
                string title = "Signed Out A Player!";
                string desc = "Game abandoned due to player sign out. Players must stay signed in throughout competition.";
                List<string> btnTitle = new List<string>() { "OK" };

                Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(title, desc, btnTitle, 0, MessageBoxIcon.Alert, null, null);
            }
            // IsActivityFinished tells the FlatRedBall screen manager to move on to NextScreen.
            IsActivityFinished = true;
            NextScreen = NextScreen;
        }

        /// <summary>
        /// Steps backwards: scores to times, standings to scores and upgrade to standings, each
        /// reloading this screen. From setup, the generic between-rounds status, times or final
        /// results, it leaves the competition. Network info is reset for non-local games and game
        /// data for all, and the main menu follows. Play-time statuses choose nothing but still
        /// finish the activity with NextScreen as it was.
        /// </summary>
        private void BackOneScreen()
        {
            // Avatars are removed first in every case.
            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                LORDELIO.GameData.Player[i].RemoveAvatarFromScreen();
            }
            switch(LORDELIO.GameData.status)
            {
                case LORDELIO.GameStatus.BetweenRoundsScore:
                    LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsTime;
                    NextScreen = "Screens.gcSetupAvatarScreen";
                    break;
                case LORDELIO.GameStatus.BetweenRoundsTotal:
                    LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsScore;
                    NextScreen = "Screens.gcSetupAvatarScreen";
                    break;
                case LORDELIO.GameStatus.BetweenRoundsUpgrade:
                    LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsTotal;
                    NextScreen = "Screens.gcSetupAvatarScreen";
                    break;
                case LORDELIO.GameStatus.PlayerOptions:
                case LORDELIO.GameStatus.Purchasing:
                case LORDELIO.GameStatus.Playing:
                case LORDELIO.GameStatus.Pausing:
                    break;
                case LORDELIO.GameStatus.PlayerSetup:
                case LORDELIO.GameStatus.BetweenRounds:
                case LORDELIO.GameStatus.BetweenRoundsTime:
                case LORDELIO.GameStatus.EndOfGame:
                    // Only non-local games have network info to reset.
                    if (LORDELIO.GameData.gameType != LORDELIO.GameType.Local)
                    {
                        LORDELIO.NetworkFunctions.ResetNetworkInfo(true);
                    }
                    // GameData is reset before the menu becomes current.
                    LORDELIO.GameData.ResetInfo();
                    LORDELIO.GameData.CurrentMenu = "Main";
                    NextScreen = "Screens.gcMenuScreen";
                    break;
            }
            IsActivityFinished = true;
            NextScreen = NextScreen;
        }

        /// <summary>
        /// Runs once per frame, in a fixed order. First comes the sign-out check, then frame
        /// staging, then setup join/leave handling. Menu input follows only when no pad or guide
        /// was handled, the intro has finished and no fade-out has started; otherwise the intro or
        /// fade-out advances. base.Activity is called at the end, or just before the early return
        /// after Escape.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
        {
            // Outside setup, a sign-out ends the competition through ActivityIsOver(false). During
            // setup, the join logic below handles sign-outs player by player.
            if (LORDELIO.GameData.status != LORDELIO.GameStatus.PlayerSetup)
            {
                if (AvatarRace.Game1.signedOutAPlayer)
                {
                    ActivityIsOver(false);
                }
            }
            // The chain is written in reverse order. The first call sets onSecondFrame, the second
            // loads avatars, and the third starts the intro, so avatars exist before the fade
            // starts to move.
            if (onThirdFrame)
            {
                if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup || LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTime)
                {
                    AvatarRace.Game1.fade.Alpha = 1.0f;
                    AvatarRace.Game1.fade.Visible = true;
                    AvatarRace.Game1.fade.RotationZVelocity = 0;
                    AvatarRace.Game1.fade.RotationZ = 0;
                    // A scale velocity of a quarter of the current size per second makes the fade
                    // grow first. The loadingSequence branch reverses it once it passes 1.2 times
                    // origScale.
                    AvatarRace.Game1.fade.ScaleXVelocity = AvatarRace.Game1.fade.ScaleX / 4;
                    AvatarRace.Game1.fade.ScaleYVelocity = AvatarRace.Game1.fade.ScaleY / 4;
                    loadingSequence = true;
                }
                else 
                {
                    // In the other statuses the intro does not play and the fade stays hidden.
                    AvatarRace.Game1.fade.Visible = false;
                }
                onThirdFrame = false;
            }
            else if (onSecondFrame)
            {
                onSecondFrame = false;
                // Avatars load one frame after the first call, once Initialize's texts exist.
                LoadAvatars();
                onThirdFrame = true;
            }
            else if(firstTimeCalled)
            {
                onSecondFrame = true;
            }
            // Set when a guide is up, or when a pad other than the controlling one pressed a join
            // or leave button. Either case blocks the menu input block below for this frame.
            bool processingGamePad = false;
            if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
            {
                // While the system guide is open or has just closed, no pad input is read.
                if (Guide.IsVisible || LORDELIO.GuideState.wasVisible)
                {
                    processingGamePad = true;
                }
                else
                {
                    bool ignoreCallLogic = false;
                    // After the sign-in guide, or when the guide state is unknown, the player
                    // slots are reconciled with the gamers signed in now.
                    if (LORDELIO.GuideState.curGuide == LORDELIO.GuideScreen.ShowSignIn || LORDELIO.GuideState.curGuide == LORDELIO.GuideScreen.Unknown)
                    {
                        List<string> signedInGamers = new List<string>();
                        // Collects gamertags for up to four signed-in gamers. Indexing past the
                        // collection's end throws, and that index is skipped.
                        for (int i = 0; i < 4; i++)
                        {
                            try
                            {
                                SignedInGamer g = Gamer.SignedInGamers[i];
                                if (g != null)
                                {
                                    signedInGamers.Add(g.Gamertag);
                                }
                            }
                            catch
                            {

                            }
                        }
                        // An assigned player whose name is no longer signed in is dropped. Slot 0
                        // leaves through BackOneScreen, which ends the setup. Other slots turn
                        // back into AI with a random name, free their controller, and get a random
                        // avatar and fresh abilities.
                        for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
                        {
                            if (LORDELIO.GameData.Player[i].assignedIndex == true)
                            {
                                bool found = false;
                                for (int j = 0; j < signedInGamers.Count; j++)
                                {
                                    if (LORDELIO.GameData.Player[i].Name == signedInGamers[j])
                                    {
                                        found = true;
                                    }
                                }
                                if (!found)
                                {
                                    if (i == 0)
                                    {
                                        BackOneScreen();
                                    }
                                    else
                                    {
                                        LORDELIO.GameData.Player[i].Name = LORDELIO.RandomNames.GetFullName();
                                        LORDELIO.GameData.Player[i].playerType = LORDELIO.PlayerType.AI;
                                        LORDELIO.GameData.Player[i].assignedIndex = false;
                                        // usedControllers holds pad numbers. A pad is removed only
                                        // if present, so the list stays free of stale entries.
                                        if (LORDELIO.ControllerInput.usedControllers.Contains((int)LORDELIO.GameData.Player[i].pIndex))
                                        {
                                            LORDELIO.ControllerInput.usedControllers.Remove((int)LORDELIO.GameData.Player[i].pIndex);
                                        }
                                        LORDELIO.GameData.Player[i].gamer = null;
                                        LORDELIO.GameData.Player[i].RemoveAvatarAndLoadRandomOne(FlatRedBall.SpriteManager.Cameras[1], true, i);
                                        ResetAbility(i);
                                        UpdateAllPlayers();
                                    }
                                }
                            }
                        }
                        // When a controller drives the menu, the gamer signed in on the
                        // controlling pad takes slot 0, claims that pad and refreshes slot 0's
                        // avatar.
                        if (LORDELIO.GameData.usingController)
                        {
                            SignedInGamer newPlayer = null;
                            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                            {
                                if (Gamer.SignedInGamers[i].PlayerIndex == LORDELIO.GameData.controllingPlayer)
                                {
                                    newPlayer = Gamer.SignedInGamers[i];
                                }
                            }
                            if (newPlayer != null)
                            {
                                LORDELIO.GameData.Player[0].Name = newPlayer.Gamertag;
                                LORDELIO.GameData.Player[0].pIndex = newPlayer.PlayerIndex;
                                LORDELIO.GameData.Player[0].assignedIndex = true;
                                LORDELIO.GameData.Player[0].gamer = newPlayer;
                                if (!LORDELIO.ControllerInput.usedControllers.Contains((int)LORDELIO.GameData.Player[0].pIndex))
                                {
                                    LORDELIO.ControllerInput.usedControllers.Add((int)LORDELIO.GameData.Player[0].pIndex);
                                }
                                LORDELIO.GameData.Player[0].UpdateAvatar(FlatRedBall.SpriteManager.Cameras[1], true, 0);
                                UpdateAllPlayers();
                            }
                        }
                        // After the sign-in guide, ignoreCallLogic is set unless the last change
                        // came from the menu screen. It makes the pad loop below act for every pad
                        // as if Start were pressed, so newly signed-in gamers are seated without
                        // reopening the guide. The guide state is cleared in both branches.
                        if (LORDELIO.GuideState.curGuide == LORDELIO.GuideScreen.ShowSignIn)
                        {
                            if (LORDELIO.GuideState.lastChange != "gcMenuScreen")
                            {
                                ignoreCallLogic = true;
                            }
                            LORDELIO.GuideState.ClearGuideScreen(LORDELIO.GuideScreen.ShowSignIn);
                        }
                        else
                        {
                            ignoreCallLogic = false;
                            LORDELIO.GuideState.ClearGuideScreen(LORDELIO.GuideScreen.Unknown);
                        }
                        // Game1 refreshes its not-playing list after any reconcile.
                        AvatarRace.Game1.notPlayingNeedsUpdate = true;
                    }
                    // Checks each of the four pads for leave presses (Back or B) and join presses
                    // (Start or A).
                    for (int i = 0; i < 4; i++)
                    {
                        if (InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.Back) ||
                            InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.B))
                        {
                            // Only presses from pads other than the controlling one block the menu
                            // block this frame.
                            if (i != (int)LORDELIO.GameData.controllingPlayer)
                            {
                                processingGamePad = true;
                            }
                            // Finds the player seated on this pad and turns that slot back into
                            // AI, releasing the pad. The break stops after the first match.
                            for (int j = 0; j < LORDELIO.GameData.Player.Count; j++)
                            {
                                if (LORDELIO.GameData.Player[j].assignedIndex && i == (int)LORDELIO.GameData.Player[j].pIndex)
                                {
                                    LORDELIO.GameData.Player[j].Name = LORDELIO.RandomNames.GetFullName();
                                    LORDELIO.GameData.Player[j].playerType = LORDELIO.PlayerType.AI;
                                    LORDELIO.GameData.Player[j].assignedIndex = false;
                                    if (LORDELIO.ControllerInput.usedControllers.Contains((int)LORDELIO.GameData.Player[j].pIndex))
                                    {
                                        LORDELIO.ControllerInput.usedControllers.Remove((int)LORDELIO.GameData.Player[j].pIndex);
                                    }
                                    LORDELIO.GameData.Player[j].gamer = null;
                                    LORDELIO.GameData.Player[j].RemoveAvatarAndLoadRandomOne(FlatRedBall.SpriteManager.Cameras[1], true, j);
                                    ResetAbility(j);
                                    UpdateAllPlayers();
                                    AvatarRace.Game1.notPlayingNeedsUpdate = true;
                                    break;
                                }
                            }
                        }
                        // A real Start or A press, or the automatic pass after sign-in, tries to
                        // seat a gamer from this pad.
                        if (InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.Start) ||
                            InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.A) ||
                            ignoreCallLogic)
                        {
                            if (i != (int)LORDELIO.GameData.controllingPlayer)
                            {
                                processingGamePad = true;
                            }
                            // A pad that is already seated does nothing. Otherwise the first
                            // unassigned slot is offered to the gamer signed in on that pad.
                            bool found = false;
                            for (int j = 0; j < LORDELIO.GameData.Player.Count; j++)
                            {
                                if (LORDELIO.GameData.Player[j].assignedIndex && i == (int)LORDELIO.GameData.Player[j].pIndex)
                                {
                                    found = true;
                                }
                            }
                            if (!found)
                            {
                                for (int j = 0; j < LORDELIO.GameData.Player.Count; j++)
                                {
                                    if (LORDELIO.GameData.Player[j].assignedIndex == false)
                                    {
                                        try
                                        {
                                            SignedInGamer newPlayer = null;
                                            // If several signed-in gamers report this PlayerIndex,
                                            // the last one found is used.
                                            for (int k = 0; k < Gamer.SignedInGamers.Count; k++)
                                            {
                                                if ((int)Gamer.SignedInGamers[k].PlayerIndex == i)
                                                {
                                                    newPlayer = Gamer.SignedInGamers[k];
                                                }
                                            }
                                            if (newPlayer != null)
                                            {
                                                // In the automatic pass, gamers listed in
                                                // Game1.notPlaying are skipped; found is reused as
                                                // that skip flag.
                                                if (ignoreCallLogic)
                                                {
                                                    for (int k = 0; k < 4; k++)
                                                    {
                                                        if (newPlayer.Gamertag == AvatarRace.Game1.notPlaying[k])
                                                        {
                                                            found = true;
                                                        }
                                                    }
                                                }
                                                if (!found)
                                                {
                                                    // Seats the gamer as a local player on this pad and
                                                    // records the pad in usedControllers once. It then
                                                    // updates the avatar, resets abilities from the
                                                    // ranking and refreshes every slot.
                                                    LORDELIO.GameData.Player[j].Name = newPlayer.Gamertag;
                                                    LORDELIO.GameData.Player[j].playerType = LORDELIO.PlayerType.Local;
                                                    LORDELIO.GameData.Player[j].pIndex = newPlayer.PlayerIndex;
                                                    LORDELIO.GameData.Player[j].assignedIndex = true;
                                                    if (!LORDELIO.ControllerInput.usedControllers.Contains((int)LORDELIO.GameData.Player[j].pIndex))
                                                    {
                                                        LORDELIO.ControllerInput.usedControllers.Add((int)LORDELIO.GameData.Player[j].pIndex);
                                                    }
                                                    LORDELIO.GameData.Player[j].gamer = newPlayer;
                                                    LORDELIO.GameData.Player[j].UpdateAvatar(FlatRedBall.SpriteManager.Cameras[1], true, j);
                                                    ResetAbility(j);
                                                    UpdateAllPlayers();
                                                    AvatarRace.Game1.notPlayingNeedsUpdate = true;
                                                }
                                            }
                                            else
                                            {
                                                // When no gamer is signed in on this pad, a real
                                                // button press opens the sign-in guide; the
                                                // automatic pass does not.
                                                if (!ignoreCallLogic)
                                                {
                                                    LORDELIO.GuideState.RunGuideScreen(LORDELIO.GuideScreen.ShowSignIn, LORDELIO.Controller.None, null);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                            // Any exception while seating also opens the sign-in
                                            // guide, but only for a real press.
                                            if (!ignoreCallLogic)
                                            {
                                                LORDELIO.GuideState.RunGuideScreen(LORDELIO.GuideScreen.ShowSignIn, LORDELIO.Controller.None, null);
                                            }
                                        }
                                        // Only the first unassigned slot is tried for each press.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Menu input runs only when no pad join/leave or guide was handled, the intro has
            // finished and no fade-out has started.
            if (!processingGamePad && !loadingSequence && !unload)
            {
                for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
                {
                    if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                    {
                        // Each human reads their own pad through pIndex: X calls ToggleDifficulty
                        // and Y calls ToggleEdit, each with a sound when the volume is above zero.
                        if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonPushed(Xbox360GamePad.Button.X))
                        {
                            if (LORDELIO.GameData.SoundVolume > 0)
                            {
                                LORDELIO.GameData.Player[i].avatar.MySounds.RePlay(LORDELIO.MySounds.MenuLeftRight);
                            }
                            ToggleDifficulty(i);
                        }
                        if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonPushed(Xbox360GamePad.Button.Y))
                        {
                            if (LORDELIO.GameData.SoundVolume > 0)
                            {
                                LORDELIO.GameData.Player[i].avatar.MySounds.RePlay(LORDELIO.MySounds.MenuUpDown);
                            }
                            ToggleEdit(i);
                        }
                        // Only the four detailed columns can be edited. Up and down move the
                        // highlight with wrap-around, right spends a point on the highlighted
                        // ability and left returns one. The else-if chain handles one direction
                        // per frame.
                        if (i < 4 && edit[i])
                        {
                            if (LORDELIO.ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Up, LORDELIO.GameData.Player[i].pIndex))
                            {
                                if (LORDELIO.GameData.SoundVolume > 0)
                                {
                                    LORDELIO.GameData.Player[i].avatar.MySounds.RePlay(LORDELIO.MySounds.MenuUpDown);
                                }
                                ChangeHighlight(i, -1);
                            }
                            else if (LORDELIO.ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Down, LORDELIO.GameData.Player[i].pIndex))
                            {
                                if (LORDELIO.GameData.SoundVolume > 0)
                                {
                                    LORDELIO.GameData.Player[i].avatar.MySounds.RePlay(LORDELIO.MySounds.MenuUpDown);
                                }
                                ChangeHighlight(i, 1);
                            }
                            else if (LORDELIO.ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Right, LORDELIO.GameData.Player[i].pIndex))
                            {
                                if (LORDELIO.GameData.SoundVolume > 0)
                                {
                                    LORDELIO.GameData.Player[i].avatar.MySounds.RePlay(LORDELIO.MySounds.MenuLeftRight);
                                }
                                AdjustAbility(i, 1);
                            }
                            else if (LORDELIO.ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Left, LORDELIO.GameData.Player[i].pIndex))
                            {
                                if (LORDELIO.GameData.SoundVolume > 0)
                                {
                                    LORDELIO.GameData.Player[i].avatar.MySounds.RePlay(LORDELIO.MySounds.MenuLeftRight);
                                }
                                AdjustAbility(i, -1);
                            }
                        }
                    }
                }

                // Enter comes from the keyboard or from any controller's equivalent button.
                if (FlatRedBall.Input.InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Enter) ||
                    LORDELIO.ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Enter, LORDELIO.Controller.Any))
                {
                    if (LORDELIO.GameData.SoundVolume > 0)
                    {
                        LORDELIO.GameSounds.Sounds[0].Play();
                    }
                    // Standings and upgrade both lead to the next round.
                    if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsUpgrade || LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsTotal)
                    {
                        LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsNextRound;
                    }
                    // A fade-out plays before leaving for the next race, for the first race after
                    // setup, or for the menu after the results; any other case leaves at once.
                    // With 3 races and curRace 2 the test 3 < 3 fails, so the last round skips the
                    // fade and ActivityIsOver moves to the final results.
                    if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsNextRound && LORDELIO.Competition.curRace + 1 < LORDELIO.Competition.numRaces ||
                        LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup ||
                        LORDELIO.GameData.status == LORDELIO.GameStatus.EndOfGame)
                    {
                        unload = true;
                        // Alpha rises at 3 per second and reaches 1 in about a third of a second,
                        // when the unload branch below leaves the screen.
                        AvatarRace.Game1.fade.Alpha = 0.0f;
                        AvatarRace.Game1.fade.AlphaRate = 3 / 1.0f;
                        AvatarRace.Game1.fade.Visible = true;
                    }
                    else
                    {
                        ActivityIsOver(false);
                    }
                }
                else if (FlatRedBall.Input.InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Escape) ||
                    LORDELIO.ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Escape, LORDELIO.Controller.Any))
                {
                    if (LORDELIO.GameData.SoundVolume > 0)
                    {
                        LORDELIO.GameSounds.Sounds[2].Play();
                    }
                    // Escape leaves through BackOneScreen and returns early, so base.Activity is
                    // called here, before the end of the method is skipped.
                    BackOneScreen();
                    base.Activity(firstTimeCalled);
                    return;
                }
                
                // Every half second, each AI slot among columns 2-4 blinks its join prompt during
                // setup, and spinning value texts slow down.
                if (timeToFlash <= 0)
                {
                    if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
                    {
                        // The numPlayers checks match the slots the column loop reached, which are
                        // the slots whose prompts were assigned.
                        if(LORDELIO.GameData.numPlayers >= 2 && LORDELIO.GameData.Player[1].playerType == LORDELIO.PlayerType.AI)
                        {
                            start2.Visible = !start2.Visible;
                        }
                        if (LORDELIO.GameData.numPlayers >= 3 && LORDELIO.GameData.Player[2].playerType == LORDELIO.PlayerType.AI)
                        {
                            start3.Visible = !start3.Visible;
                        }
                        if (LORDELIO.GameData.numPlayers >= 4 && LORDELIO.GameData.Player[3].playerType == LORDELIO.PlayerType.AI)
                        {
                            start4.Visible = !start4.Visible;
                        }
                    }
                    // Adding rather than resetting keeps the cadence steady even when a frame
                    // overshoots zero.
                    timeToFlash += 0.5;

                    for (int i = 0; i < LORDELIO.GameData.numPlayers; i++)
                    {
                        if (i < 4)
                        {
                            for (int j = 1; j < 9; j++)
                            {
                                // A spin from AdjustAbility starts at 1.5π per second and is cut
                                // by 0.7 at each tick while above π. So 1.5π becomes 1.05π, then
                                // 0.735π, and the third tick stops it and resets RotationX to 0.
                                // Stacked presses spin longer: 3π needs five ticks.
                                if (abilities[i, j, 1].RotationXVelocity != 0)
                                {
                                    if (abilities[i, j, 1].RotationXVelocity > MathHelper.Pi)
                                    {
                                        abilities[i, j, 1].RotationXVelocity *= 0.7f;
                                    }
                                    else
                                    {
                                        abilities[i, j, 1].RotationXVelocity = 0;
                                        abilities[i, j, 1].RotationX = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Counts down by the frame's elapsed seconds.
                    timeToFlash -= TimeManager.SecondDifference;
                }
            }
            else if (loadingSequence)
            {
                // Once the fade is below a twentieth of origScale, the intro ends: the sprite is
                // hidden, re-fitted in front of the avatar camera and origScale is recomputed.
                if (AvatarRace.Game1.fade.ScaleX < origScale / 20)
                {
                    AvatarRace.Game1.fade.ScaleXVelocity = 0;
                    AvatarRace.Game1.fade.ScaleYVelocity = 0;
                    AvatarRace.Game1.fade.RotationZVelocity = 0;
                    AvatarRace.Game1.fade.RotationZ = 0;
                    AvatarRace.Game1.fade.Visible = false;
                    loadingSequence = false;
                    AvatarRace.Game1.fade.Position = FlatRedBall.SpriteManager.Cameras[1].Position + FlatRedBall.SpriteManager.Cameras[1].RotationMatrix.Forward * 2.0f;
                    AvatarRace.Game1.fade.ScaleX = (System.Math.Abs(FlatRedBall.SpriteManager.Cameras[1].AbsoluteLeftXEdgeAt(AvatarRace.Game1.fade.Position.Z) - FlatRedBall.SpriteManager.Cameras[1].AbsoluteRightXEdgeAt(AvatarRace.Game1.fade.Position.Z))) / 2.0f;
                    AvatarRace.Game1.fade.ScaleY = AvatarRace.Game1.fade.ScaleX;
                    AvatarRace.Game1.fade.RotationZ = 0;
                    origScale = AvatarRace.Game1.fade.ScaleX; 
                }
                else if (AvatarRace.Game1.fade.ScaleX > origScale * 1.2f)
                {
                    // Past 1.2 times origScale the growth reverses into a shrink of half the
                    // current size per second, with no spin.
                    AvatarRace.Game1.fade.ScaleXVelocity = -AvatarRace.Game1.fade.ScaleX / 2;
                    AvatarRace.Game1.fade.ScaleYVelocity = -AvatarRace.Game1.fade.ScaleY / 2;
                    AvatarRace.Game1.fade.RotationZVelocity = 0;
                    AvatarRace.Game1.fade.RotationZ = 0;
                }
                else if(AvatarRace.Game1.fade.ScaleX < origScale)
                {
                    // While the sprite is smaller than origScale, its spin speeds up by π per
                    // second every second until it shrinks away.
                    AvatarRace.Game1.fade.RotationZVelocity += (float)System.Math.PI * TimeManager.SecondDifference;
                }
            }
            else if (unload && AvatarRace.Game1.fade.Alpha >= 1.0f)
            {
                // Fade-out is complete: alpha is pinned at 1 and stopped, then the screen moves
                // on.
                AvatarRace.Game1.fade.Alpha = 1.0f;
                AvatarRace.Game1.fade.AlphaRate = 0.0f;
                ActivityIsOver(false);
            }
            base.Activity(firstTimeCalled);
        }
        #region Color Methods
        /// <summary>
        /// Refreshes every slot after a join, leave or sign-in change. It updates names in the
        /// heading texts named by LORDELIO.Strings.Player, the join prompts and edit mode for
        /// columns 2-4, and avatar positions from the same placement table as LoadAvatars. AI
        /// columns show their prompt with editing off; human columns hide it with editing on.
        /// </summary>
        private void UpdateAllPlayers()
        {
            Vector3 avatarPos = Vector3.Zero;
            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                this.mTexts.FindByName(LORDELIO.Strings.Player[i + 1]).DisplayText = LORDELIO.GameData.Player[i].Name;
                if (i == 1 && LORDELIO.GameData.Player[1].playerType == LORDELIO.PlayerType.AI)
                {
                    start2.Visible = true;
                    edit[i] = false;
                    SetColorOnTexts(i, edit[i]);
                }
                else if (i == 1)
                {
                    start2.Visible = false;
                    edit[i] = true;
                    SetColorOnTexts(i, edit[i]);
                }
                if (i == 2 && LORDELIO.GameData.Player[2].playerType == LORDELIO.PlayerType.AI)
                {
                    start3.Visible = true;
                    edit[i] = false;
                    SetColorOnTexts(i, edit[i]);
                }
                else if (i == 2)
                {
                    start3.Visible = false;
                    edit[i] = true;
                    SetColorOnTexts(i, edit[i]);
                }
                if (i == 3 && LORDELIO.GameData.Player[3].playerType == LORDELIO.PlayerType.AI)
                {
                    start4.Visible = true;
                    edit[i] = false;
                    SetColorOnTexts(i, edit[i]);
                }
                else if (i == 3)
                {
                    start4.Visible = false;
                    edit[i] = true;
                    SetColorOnTexts(i, edit[i]);
                }
                // Same placement as LoadAvatars, including carrying the previous position forward
                // for slots 5-7 and 9-15.
                switch (i)
                {
                    case 0: avatarPos = new Vector3(-2.75f, -0.15f, -104); break;
                    case 1: avatarPos = new Vector3(-1.75f, -0.15f, -104); break;
                    case 2: avatarPos = new Vector3(-0.55f, -0.15f, -104); break;
                    case 3: avatarPos = new Vector3(0.4f, -0.15f, -104); break;
                    case 4: avatarPos = new Vector3(6.15f, 9.75f, -215); break;
                    case 5: avatarPos.Y -= 1.55f; break;
                    case 6: avatarPos.Y -= 1.55f; break;
                    case 7: avatarPos.Y -= 1.55f; break;
                    case 8: avatarPos = new Vector3(13.35f, 9.75f, -215); break;
                    case 9: avatarPos.Y -= 1.55f; break;
                    case 10: avatarPos.Y -= 1.55f; break;
                    case 11: avatarPos.Y -= 1.55f; break;
                    case 12: avatarPos.Y -= 1.55f; break;
                    case 13: avatarPos.Y -= 1.55f; break;
                    case 14: avatarPos.Y -= 1.55f; break;
                    case 15: avatarPos.Y -= 1.55f; break;
                }
                // Any exception while positioning an avatar is ignored, and the next slot is
                // processed.
                try
                {
                    LORDELIO.GameData.Player[i].avatar.Position = avatarPos;
                    LORDELIO.GameData.Player[i].avatar.RotationY = MathHelper.ToRadians(180);
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// The X action. In the upgrade view it jumps to best times. In setup outside trial mode it
        /// refreshes this column's ranking text from GetRanking(-1). In other statuses it does
        /// nothing.
        /// </summary>
        public void ToggleDifficulty(int p)
        {
            if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRoundsUpgrade)
            {
                ActivityIsOver(LORDELIO.GameStatus.BetweenRoundsTime);
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup && !LORDELIO.GameData.IsTrialMode)
            {
                this.mTexts.FindByName("Ranking" + LORDELIO.Strings.singleDigits[p + 1]).DisplayText = LORDELIO.GameData.Player[p].GetRanking(-1);
            }
        }

        /// <summary>
        /// The Y action. Outside setup, final results and upgrade it opens the upgrade view.
        /// Otherwise it flips this column's edit flag and recolors the column.
        /// </summary>
        public void ToggleEdit(int p)
        {
            if (LORDELIO.GameData.status != LORDELIO.GameStatus.PlayerSetup && 
                LORDELIO.GameData.status != LORDELIO.GameStatus.EndOfGame &&
                LORDELIO.GameData.status != LORDELIO.GameStatus.BetweenRoundsUpgrade)
            {
                ActivityIsOver(LORDELIO.GameStatus.BetweenRoundsUpgrade);
            }
            else
            {
                edit[p] = !edit[p];
                SetColorOnTexts(p, edit[p]);
            }
        }

        /// <summary>
        /// Entering edit mode turns row 1 (label and value) and row 8 black, enlarges row 1's label
        /// from 9 to 11, and resets the highlight to TopSpeed, so row 1 and highlighted are
        /// expected to agree. Leaving it restores the highlighted row and row 8 to the player's
        /// color at size 9. p must be 0-3, the range abilities holds.
        /// </summary>
        public void SetColorOnTexts(int p, bool edit)
        {
            if (edit)
            {
                abilities[p, 1, 0].Red = 0.0f;
                abilities[p, 1, 0].Green = 0.0f;
                abilities[p, 1, 0].Blue = 0.0f;
                abilities[p, 1, 0].Scale = 11.0f;
                abilities[p, 1, 0].Spacing = 11.0f;
                abilities[p, 1, 1].Red = 0.0f;
                abilities[p, 1, 1].Green = 0.0f;
                abilities[p, 1, 1].Blue = 0.0f;
                abilities[p, 8, 0].Red = 0.0f;
                abilities[p, 8, 0].Green = 0.0f;
                abilities[p, 8, 0].Blue = 0.0f;
                abilities[p, 8, 1].Red = 0.0f;
                abilities[p, 8, 1].Green = 0.0f;
                abilities[p, 8, 1].Blue = 0.0f;
                highlighted[p] = AvatarWrapper.ABILITY.TopSpeed;
            }
            else
            {
                abilities[p, (int)highlighted[p], 0].Red = LORDELIO.GameData.Player[p].color.R;
                abilities[p, (int)highlighted[p], 0].Green = LORDELIO.GameData.Player[p].color.G;
                abilities[p, (int)highlighted[p], 0].Blue = LORDELIO.GameData.Player[p].color.B;
                abilities[p, (int)highlighted[p], 0].Scale = 9.0f;
                abilities[p, (int)highlighted[p], 0].Spacing = 9.0f;
                abilities[p, (int)highlighted[p], 1].Red = LORDELIO.GameData.Player[p].color.R;
                abilities[p, (int)highlighted[p], 1].Green = LORDELIO.GameData.Player[p].color.G;
                abilities[p, (int)highlighted[p], 1].Blue = LORDELIO.GameData.Player[p].color.B;
                abilities[p, 8, 0].Red = LORDELIO.GameData.Player[p].color.R;
                abilities[p, 8, 0].Green = LORDELIO.GameData.Player[p].color.G;
                abilities[p, 8, 0].Blue = LORDELIO.GameData.Player[p].color.B;
                abilities[p, 8, 1].Red = LORDELIO.GameData.Player[p].color.R;
                abilities[p, 8, 1].Green = LORDELIO.GameData.Player[p].color.G;
                abilities[p, 8, 1].Blue = LORDELIO.GameData.Player[p].color.B;
            }
        }

        /// <summary>
        /// Restores the old row to the player's color at size 9, then moves the highlight by moved.
        /// The new row is marked black at size 11.
        /// </summary>
        private void ChangeHighlight(int p, int moved)
        {
            abilities[p, (int)highlighted[p], 0].Red = LORDELIO.GameData.Player[p].color.R;
            abilities[p, (int)highlighted[p], 0].Green = LORDELIO.GameData.Player[p].color.G;
            abilities[p, (int)highlighted[p], 0].Blue = LORDELIO.GameData.Player[p].color.B;
            abilities[p, (int)highlighted[p], 1].Red = LORDELIO.GameData.Player[p].color.R;
            abilities[p, (int)highlighted[p], 1].Green = LORDELIO.GameData.Player[p].color.G;
            abilities[p, (int)highlighted[p], 1].Blue = LORDELIO.GameData.Player[p].color.B;
            abilities[p, (int)highlighted[p], 0].Scale = 9.0f;
            abilities[p, (int)highlighted[p], 0].Spacing = 9.0f;
            // Wraps within rows 1-7: 7 + 1 becomes 1 and 1 - 1 becomes 7, so rows 0 and 8 are
            // never highlighted.
            int newAbilityValue = (int)highlighted[p] + moved;
            if (newAbilityValue > 7)
            {
                newAbilityValue = 1;
            }
            if (newAbilityValue < 1)
            {
                newAbilityValue = 7;
            }
            highlighted[p] = (AvatarWrapper.ABILITY)newAbilityValue;
            abilities[p, (int)highlighted[p], 0].Red = 0;
            abilities[p, (int)highlighted[p], 0].Green = 0;
            abilities[p, (int)highlighted[p], 0].Blue = 0;
            abilities[p, (int)highlighted[p], 1].Red = 0;
            abilities[p, (int)highlighted[p], 1].Green = 0;
            abilities[p, (int)highlighted[p], 1].Blue = 0;
            abilities[p, (int)highlighted[p], 0].Scale = 11.0f;
            abilities[p, (int)highlighted[p], 0].Spacing = 11.0f;
        }

        /// <summary>
        /// A moved value of 1 spends a point and -1 refunds one. The points left after the change
        /// must stay between 0 and the originally available count. With 5 points originally, a
        /// spend is refused at 0 left and a refund is refused at 5 left.
        /// </summary>
        private void AdjustAbility(int p, int moved)
        {
            if (LORDELIO.GameData.Player[p].avatar.AvailableAttributes - moved >= 0 &&
                LORDELIO.GameData.Player[p].avatar.AvailableAttributes - moved <= LORDELIO.GameData.Player[p].avatar.OriginallyAvailableAttributes)
            {
                // Texts update and the points move only when ChangeAbility accepts the change for
                // the highlighted ability.
                if (LORDELIO.GameData.Player[p].avatar.ChangeAbility(highlighted[p], moved))
                {
                    LORDELIO.GameData.Player[p].avatar.AvailableAttributes -= moved;
                    abilities[p, (int)highlighted[p], 1].DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[p].avatar.AbilityRating(highlighted[p])];
                    abilities[p, 8, 1].DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[p].avatar.AvailableAttributes];
                    // The total line is rebuilt from row 0's stored prefix plus the new ability
                    // total.
                    abilities[p, 0, 0].DisplayText = abilities[p, 0, 1].DisplayText + LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[p].avatar.Ability(true)];
                    // The added spin is damped by Activity's half-second tick, and repeated
                    // presses stack it.
                    abilities[p, (int)highlighted[p], 1].RotationXVelocity += MathHelper.Pi * 1.5f;
                    abilities[p, 8, 1].RotationXVelocity += MathHelper.Pi * 1.5f;
                }
            }
        }

        /// <summary>
        /// Reloads the player's attributes from their ranking and type. For detailed columns it
        /// then rewrites rows 1-7, the points available and the total; list slots (4 and up) only
        /// reload.
        /// </summary>
        private void ResetAbility(int p)
        {
            LORDELIO.GameData.Player[p].avatar.LoadAttributes(LORDELIO.GameData.Player[p].ranking, true, LORDELIO.GameData.Player[p].playerType);
            if (p < 4)
            {
                // Rows 1-7 are read by casting the row number to ABILITY, the same row-to-ability
                // mapping that highlighted relies on.
                for (int j = 1; j < 8; j++)
                {
                    abilities[p, j, 1].DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[p].avatar.AbilityRating((AvatarWrapper.ABILITY)j)];
                }
                abilities[p, 8, 1].DisplayText = LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[p].avatar.AvailableAttributes];
                abilities[p, 0, 0].DisplayText = abilities[p, 0, 1].DisplayText + LORDELIO.Strings.doubleDigits[LORDELIO.GameData.Player[p].avatar.Ability(true)];
            }
        }
        #endregion

        /// <summary>
        /// Removes the shared fade sprite and every camera after the main one, before base cleanup.
        /// </summary>
        public override void Destroy()
        {
            FlatRedBall.SpriteManager.RemoveSprite(AvatarRace.Game1.fade);
            // Walks down from the end, so each RemoveAt leaves the lower indices in place and
            // index 0, the main camera, stays.
            for (int i = FlatRedBall.SpriteManager.Cameras.Count - 1; i > 0; i--)
            {
                FlatRedBall.SpriteManager.Cameras.RemoveAt(i);
            }
            base.Destroy();
        }
        #endregion

        #endregion
    }
}
