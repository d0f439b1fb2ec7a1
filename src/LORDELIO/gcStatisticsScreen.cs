/*
 * Shows the standings screen between rounds, at player setup and at game over, and moves the game
 * on from it. Initialize loads the scene and stretches the background over the camera view. It
 * then sets the status texts from GameData.status and builds one row per player by cloning the
 * row-1 texts. Scores are filled in only for host and local games, and joining or observing
 * clients see placeholders. Activity runs the shared console and, while the console is hidden,
 * sends Enter to ActivityIsOver, which changes GameData.status and the round counter. Escape goes
 * to BackOneScreen, which resets state and returns to the menu. The console is set up in
 * Initialize and released in Destroy.
 */
using System.Linq;

using FlatRedBall;
using FlatRedBall.Gui;
using FlatRedBall.Input;
using FlatRedBall.Math;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Screens
{
    class gcStatisticsScreen : Screen
    {
		
		#region Fields and Properties

        /// <summary>
        /// Starting values only. Initialize replaces them with the Y of the Proceed and Player1
        /// texts.
        /// </summary>
        float maxMenuY = 1000f;
        float minMenuY = -1000f;

        #endregion

		#region Methods

		public gcStatisticsScreen()
			: base("gcStatisticsScreen")
		{		
		}

		public override void Initialize()
		{
            // Must run first, because every FindByName below looks up sprites and texts that this
            // scene provides.
            this.LoadScene("Content\\gcStatisticsScreen", this.mLayer);

            #region background
            FlatRedBall.Sprite backgroundSprite = null;
            backgroundSprite = this.mSprites.FindByName("background1");

            // FlatRedBall scale is a half-extent, so half the orthogonal width and height makes
            // the sprite cover the whole camera view. It is then centred at the origin and placed
            // at Z -10.
            backgroundSprite.ScaleX = SpriteManager.Camera.OrthogonalWidth / 2f;
            backgroundSprite.ScaleY = SpriteManager.Camera.OrthogonalHeight / 2f;
            backgroundSprite.Y = 0;
            backgroundSprite.X = 0;
            backgroundSprite.Z = -10;
            #endregion

            this.mTexts.FindByName("Title").DisplayText =  LORDELIO.GameData.title;
            this.mTexts.FindByName("TagLine").DisplayText =  LORDELIO.GameData.tagline;

            #region setup title
            // Only these three statuses change the header, and any other status keeps the scene's
            // own Status and Proceed text. The count shows curRace + 1, so curRace 2 reads "Status
            // after 3 rounds."
            if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRounds)
            {
                this.mTexts.FindByName("Status").DisplayText = "Status after " + (LORDELIO.Competition.curRace + 1) + " rounds.";
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Join_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Observe_Network)
                    this.mTexts.FindByName("Proceed").DisplayText = "Waiting For Host";
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
            {
                this.mTexts.FindByName("Status").DisplayText = "SETUP PLAYERS";
                this.mTexts.FindByName("Proceed").DisplayText = "START GAME";
                this.mTexts.FindByName("Upgrade").Visible = false;
            }
            else if (LORDELIO.GameData.status == LORDELIO.GameStatus.EndOfGame)
            {
                this.mTexts.FindByName("Status").DisplayText = "GAME OVER!";
                this.mTexts.FindByName("Proceed").DisplayText = "NEW GAME";
                this.mTexts.FindByName("Upgrade").Visible = false;
            }

            #endregion

            // Records the Y span of the menu, from the Proceed text up to the first player row.
            minMenuY = this.mTexts.FindByName("Proceed").Y;
            maxMenuY = this.mTexts.FindByName("Player1").Y;

            #region column titles
            // Asks for players sorted by score while this screen is shown. ActivityIsOver sets it
            // back to None when moving forward.
            LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.Score;

            
            this.mTexts.FindByName("lblScore").DisplayText = "Total";
            this.mTexts.FindByName("lblDestroyed").DisplayText = "Race";
            this.mTexts.FindByName("lblFunds").DisplayText = "PowerUps";
            #endregion

            // Power-ups are the sum of the avatar's booster, primary and secondary counts. The
            // same variable is reused for each row below.
            int powerUpsCollected = 0;

            // Row 1 already exists in the scene and is filled in directly, so this requires
            // Player[0] to exist.
            this.mTexts.FindByName("Player1").DisplayText = LORDELIO.GameData.Player[0].Name;
            
            // Only a host or local game fills in real values here. Join and observe games show
            // dashes and "waiting...".
            if (LORDELIO.GameData.gameType == LORDELIO.GameType.Host_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Local)
            {
                powerUpsCollected = LORDELIO.GameData.Player[0].avatar.boosterCollected + LORDELIO.GameData.Player[0].avatar.primaryCollected + LORDELIO.GameData.Player[0].avatar.secondaryCollected;
                this.mTexts.FindByName("Score1").DisplayText = LORDELIO.GameData.Player[0].Score.ToString();
                this.mTexts.FindByName("Funds1").DisplayText = powerUpsCollected.ToString();
                this.mTexts.FindByName("Destroyed1").DisplayText = LORDELIO.GameData.Player[0].avatar.score.ToString();
            }
            else
            {
                this.mTexts.FindByName("Score1").DisplayText = "-----";
                this.mTexts.FindByName("Funds1").DisplayText = "waiting...";
                this.mTexts.FindByName("Destroyed1").DisplayText = "---";
            }


            // Gives every cell in the row the player's colour. The cloned rows below copy the same
            // pattern.
            this.mTexts.FindByName("Player1").Red = LORDELIO.GameData.Player[0].color.R;
            this.mTexts.FindByName("Player1").Green = LORDELIO.GameData.Player[0].color.G;
            this.mTexts.FindByName("Player1").Blue = LORDELIO.GameData.Player[0].color.B;

            this.mTexts.FindByName("Score1").Red = LORDELIO.GameData.Player[0].color.R;
            this.mTexts.FindByName("Score1").Green = LORDELIO.GameData.Player[0].color.G;
            this.mTexts.FindByName("Score1").Blue = LORDELIO.GameData.Player[0].color.B;

            this.mTexts.FindByName("Funds1").Red = LORDELIO.GameData.Player[0].color.R;
            this.mTexts.FindByName("Funds1").Green = LORDELIO.GameData.Player[0].color.G;
            this.mTexts.FindByName("Funds1").Blue = LORDELIO.GameData.Player[0].color.B;

            this.mTexts.FindByName("Destroyed1").Red = LORDELIO.GameData.Player[0].color.R;
            this.mTexts.FindByName("Destroyed1").Green = LORDELIO.GameData.Player[0].color.G;
            this.mTexts.FindByName("Destroyed1").Blue = LORDELIO.GameData.Player[0].color.B;
      
            #region add text items for remaining players
            // Builds the rows for players 2 to numPlayers by cloning the four row-1 texts and
            // naming them with aa+1. Each clone moves down by menuLineSize * aa from row 1, so
            // offsets don't add up across rows. With menuLineSize 20, Player3 sits 40 units below
            // Player1. Adding each clone to mTexts and TextManager makes it drawn and reachable by
            // name.
            for (int aa = 1; aa < LORDELIO.GameData.numPlayers; aa++)
            {
                FlatRedBall.Graphics.Text temp = new FlatRedBall.Graphics.Text();
                temp = this.mTexts.FindByName("Player1").Clone();
                temp.Name = "Player" + (aa+1);                
                temp.Red = LORDELIO.GameData.Player[aa].color.R;
                temp.Green = LORDELIO.GameData.Player[aa].color.G;
                temp.Blue = LORDELIO.GameData.Player[aa].color.B;
                temp.DisplayText = LORDELIO.GameData.Player[aa].Name;
                temp.Y -= LORDELIO.GameData.menuLineSize * aa;
                this.mTexts.Add(temp);
                FlatRedBall.Graphics.TextManager.AddText(temp);

                temp = new FlatRedBall.Graphics.Text();
                temp = this.mTexts.FindByName("Score1").Clone();
                temp.Name = "Score" + (aa+1);
                temp.Red = LORDELIO.GameData.Player[aa].color.R;
                temp.Green = LORDELIO.GameData.Player[aa].color.G;
                temp.Blue = LORDELIO.GameData.Player[aa].color.B;
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Host_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Local)
                    temp.DisplayText = LORDELIO.GameData.Player[aa].Score.ToString();
                else
                    temp.DisplayText = "-----";
                temp.Y -= LORDELIO.GameData.menuLineSize * aa;
                this.mTexts.Add(temp);
                FlatRedBall.Graphics.TextManager.AddText(temp);

                temp = new FlatRedBall.Graphics.Text();
                temp = this.mTexts.FindByName("Funds1").Clone();
                temp.Name = "Funds" + (aa+1);
                temp.Red = LORDELIO.GameData.Player[aa].color.R;
                temp.Green = LORDELIO.GameData.Player[aa].color.G;
                temp.Blue = LORDELIO.GameData.Player[aa].color.B;
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Host_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Local)
                {
                    powerUpsCollected = LORDELIO.GameData.Player[aa].avatar.boosterCollected + LORDELIO.GameData.Player[aa].avatar.primaryCollected + LORDELIO.GameData.Player[aa].avatar.secondaryCollected;
                    temp.DisplayText = powerUpsCollected.ToString();
                }
                else
                {
                    temp.DisplayText = "waiting...";
                }
                
                temp.Y -= LORDELIO.GameData.menuLineSize * aa;
                this.mTexts.Add(temp);
                FlatRedBall.Graphics.TextManager.AddText(temp);


                temp = new FlatRedBall.Graphics.Text();
                temp = this.mTexts.FindByName("Destroyed1").Clone();
                temp.Name = "Destroyed" + (aa+1);
                temp.Red = LORDELIO.GameData.Player[aa].color.R;
                temp.Green = LORDELIO.GameData.Player[aa].color.G;
                temp.Blue = LORDELIO.GameData.Player[aa].color.B;
                if (LORDELIO.GameData.gameType == LORDELIO.GameType.Host_Network || LORDELIO.GameData.gameType == LORDELIO.GameType.Local)
                    temp.DisplayText = LORDELIO.GameData.Player[aa].avatar.score.ToString();
                else
                    temp.DisplayText = "---";

                temp.Y -= LORDELIO.GameData.menuLineSize * aa;
                this.mTexts.Add(temp);
                FlatRedBall.Graphics.TextManager.AddText(temp);
            }
            #endregion
			
			
			
			
			//Set the Font for each text object
			for(int i = 0; i < this.mTexts.Count; i++)
			{
				// Runs after the clones are added, so the added rows get the font as well.
				this.mTexts[i].Font = LORDELIO.MyFonts.FindByName("Traktor");
			}
			
			// Paired with DeInitialize in Destroy.
			LORDELIO.GameData.console.Initialize();
			
			base.Initialize();
		}
		
		/// <summary>
		/// With reload set, the screen restarts itself and status and curRace stay the same.
		/// Otherwise both PlayerSetup and BetweenRounds go to LoadingRound on MatterhornScreen, and
		/// EndOfGame goes to Loading with the Main menu. Any other status leaves NextScreen
		/// unchanged.
		/// </summary>
		void ActivityIsOver(bool reload)
		{
            if (reload)
            {
                NextScreen = "Screens.gcStatisticsScreen";
            }
            else
            {
                if (LORDELIO.GameData.status == LORDELIO.GameStatus.PlayerSetup)
                {
                    LORDELIO.GameData.status = LORDELIO.GameStatus.LoadingRound;
                    NextScreen = "Screens.MatterhornScreen";
                }
                else if (LORDELIO.GameData.status == LORDELIO.GameStatus.BetweenRounds)
                {
                    LORDELIO.GameData.status = LORDELIO.GameStatus.LoadingRound;
                    NextScreen = "Screens.MatterhornScreen";
                }
                else if (LORDELIO.GameData.status == LORDELIO.GameStatus.EndOfGame)
                {
                    LORDELIO.GameData.status = LORDELIO.GameStatus.Loading;
                    LORDELIO.GameData.CurrentMenu = "Main";
                    NextScreen = "Screens.gcMenuScreen";
                }

                // Runs for every non-reload exit, EndOfGame included, so the round counter always
                // goes up by one when leaving forward.
                LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.None;
                LORDELIO.Competition.curRace += 1;
            }

            IsActivityFinished = true;

            NextScreen = this.NextScreen;
		}


        /// <summary>
        /// Network games first reset the network info, then the shared game data is reset, and the
        /// screen returns to the menu screen.
        /// </summary>
        private void BackOneScreen()
        {
            if (LORDELIO.GameData.gameType != LORDELIO.GameType.Local)
                LORDELIO.NetworkFunctions.ResetNetworkInfo(true);

            LORDELIO.GameData.ResetInfo();


            IsActivityFinished = true;
            NextScreen = "Screens.gcMenuScreen";

            NextScreen = this.NextScreen;
        }

		/// <summary>
		/// The console gets input first. Enter and Escape are handled only while the console is
		/// hidden, so keys typed into it don't leave the screen. When both keys are pushed in the
		/// same frame, Enter is checked first and wins.
		/// </summary>
		public override void Activity(bool firstTimeCalled)
		{
			
			LORDELIO.GameData.console.Activity();
			if (LORDELIO.GameData.console.SHOW == false)
			{
				if (InputManager.Keyboard.KeyPushed(Keys.Enter) || LORDELIO.ControllerInput.IsEquivalentPressed(Keys.Enter, LORDELIO.Controller.Any))
				{
					this.ActivityIsOver(false);
				}
                else if (InputManager.Keyboard.KeyPushed(Keys.Escape) || LORDELIO.ControllerInput.IsEquivalentPressed(Keys.Escape, LORDELIO.Controller.Any))
                {
                    BackOneScreen();
                }
			}
			
			
			base.Activity(firstTimeCalled);
		}
		
		/// <summary>
		/// Releases the console before the base class tears the screen down.
		/// </summary>
		public override void Destroy()
		{
			LORDELIO.GameData.console.DeInitialize();
			
			base.Destroy();
		}

        #endregion

    }




}
