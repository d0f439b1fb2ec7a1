/*
 * Drives the main menu of the harness's one shared game with simulated keys and reads the results
 * from static game state and, by reflection, from the current screen's sprites and texts. Each
 * test first calls ToMainMenu, so it does not depend on where the last test left the game. Row
 * finds the menu text level with the selector sprite. MoveTo presses Down until that row contains
 * the wanted item, and Choose adds Enter. Tests that change sound, trial mode, settings or
 * signed-in gamers put them back in finally blocks, because later tests run on the same game.
 */
using System.Linq;
using System.Reflection;
using AvatarRace;
using FlatRedBall;
using FlatRedBall.Input;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

namespace AvatarsSkate.Tests
{
    // The main menu, its settings, how-to-play, credits and dialogs, in trial unless a test unlocks the game itself.
    [Collection("Game")]
    public class MenuTests
    {
        /// <summary>
        /// The same harness is shared by every class in the "Game" collection, so any static state
        /// a test leaves behind is seen by the next test.
        /// </summary>
        readonly GameHarness game;

        public MenuTests(GameHarness game)
        {
            this.game = game;
        }

        #region Helpers

        /// <summary>
        /// Reads the non-public mSprites field declared on Screen from whichever screen is current
        /// at the time of the call. A name looked up here therefore only resolves once the menu
        /// screen is the one running.
        /// </summary>
        Sprite MenuSprite(string name)
        {
            return ((SpriteList)typeof(Screen).GetField("mSprites", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Current)).FindByName(name);
        }

        // the menu row under the selector
        string Row
        {
            // Matches on exact Y equality with the selector. LINQ's First throws if no text shares
            // the selector's Y, for example while a popup hides the menu.
            get { return game.Texts.First(t => t.Y == MenuSprite("selector").Y).DisplayText; }
        }

        static bool CreditsUp
        {
            // isUp is a static field, so GetValue gets null as its target. The type is looked up
            // by name in the assembly that defines Screen.
            get { return (bool)typeof(Screen).Assembly.GetType("Screens.CreditsScreen").GetField("isUp").GetValue(null); }
        }

        void MoveTo(string item)
        {
            // Contains is a substring match, so "How" or "Sound" also find longer labels. Twelve
            // Down presses bound the loop on a menu that wraps, and the assert fails the test if
            // the item never comes up.
            for (int i = 0; i < 12 && !Row.Contains(item); i++)
            {
                game.Press(Keys.Down);
            }
            Assert.Contains(item, Row);
        }

        void Choose(string item)
        {
            MoveTo(item);
            game.Press(Keys.Enter);
        }

        // the key down for one frame only, released afterwards
        void Push(Keys key)
        {
            // Unlike Press, this runs no settle frames after the release. The caller can then
            // check state on the very next frame, before a guide or dialog has moved on.
            InputManager.Keyboard.SimulatedState = new KeyboardState(key);
            game.Frames(1);
            InputManager.Keyboard.SimulatedState = new KeyboardState();
        }

        #endregion

        #region Jobs

        [Fact]
        public void UpDownMoveTheSelectorOverTheItemsAndWrap()
        {
            game.ToMainMenu();
            // Two Ups from Practice go through Play Now to BUY NOW, and one Down goes back to Play
            // Now. This shows that BUY NOW is the last row and that the selector wraps both ways.
            Assert.Equal("Play Now", Row);
            game.Press(Keys.Down);
            Assert.Equal("Practice", Row);
            game.Press(Keys.Up);
            game.Press(Keys.Up);
            Assert.Equal("BUY NOW", Row);
            game.Press(Keys.Down);
            Assert.Equal("Play Now", Row);
        }

        [Fact]
        public void SoundTogglesSoundFx()
        {
            game.ToMainMenu();
            try
            {
                Choose("Sound");
                Assert.Equal("Sound FX: OFF", Row);
                Assert.Equal(0, GameData.SoundVolume);
                // Starting the menu screen again and finding the row still OFF shows the setting
                // is kept in GameData, not only in the screen.
                game.ToMainMenu();
                MoveTo("Sound");
                Assert.Equal("Sound FX: OFF", Row);
                game.Press(Keys.Enter);
                Assert.Equal("Sound FX: ON", Row);
                Assert.Equal(100, GameData.SoundVolume);
            }
            finally
            {
                // Restores the volume to 100, the ON value the later tests expect.
                GameData.SoundVolume = 100;
            }
        }

        [Fact]
        public void HowToPlayShowsTwoPagesThenCloses()
        {
            game.ToMainMenu();
            Choose("How");
            Assert.True(MenuSprite("help1").Visible && !MenuSprite("help2").Visible);
            game.Press(Keys.Enter);
            Assert.True(!MenuSprite("help1").Visible && MenuSprite("help2").Visible);
            // Back on the second page returns to the first page instead of closing the card.
            game.Press(Keys.Back);
            Assert.True(MenuSprite("help1").Visible && !MenuSprite("help2").Visible);
            game.Press(Keys.Enter);
            game.Press(Keys.Enter);
            // The second page's Enter closes every help sprite. The following Down lands on
            // Credits, so the selector stayed on the How row.
            Assert.False(MenuSprite("help1").Visible || MenuSprite("help2").Visible || MenuSprite("helpBack").Visible);
            game.Press(Keys.Down);
            Assert.Equal("Credits", Row);
        }

        [Theory]
        [InlineData(Keys.Enter)]
        [InlineData(Keys.Back)]
        public void CreditsOpensThePopupWhichEnterOrBackCloses(Keys key)
        {
            game.ToMainMenu();
            Choose("Credits");
            Assert.True(CreditsUp);
            game.Press(key);
            Assert.False(CreditsUp);
            Assert.Equal("Main", GameData.CurrentMenu);
            game.Press(Keys.Down);
            Assert.Contains("Sound", Row);
        }

        [Fact]
        public void SettingsShowTheirValuesAndStayAsTheyAreInTrial()
        {
            game.ToMainMenu();
            Choose("Settings");
            Assert.Equal("Settings", GameData.CurrentMenu);
            // There are eight rows in all. The loop checks only the six between Game Type and Back
            // to Main, pressing Enter, Left and Right on each and finding its text unchanged.
            string[] shown = { "Game Type: Local", "Number of Races: 2", "Number of Players: 4", "Venue: Random", "Difficulty: Highschool",
                "Minimum Laps: 3", "Maximum Laps: 3", "Back to Main" };
            game.Press(Keys.Down);
            foreach (string text in shown.Skip(1).Take(6))
            {
                Assert.Equal(text, Row);
                game.Press(Keys.Enter);
                game.Press(Keys.Left);
                game.Press(Keys.Right);
                Assert.Equal(text, Row);
                game.Press(Keys.Down);
            }
            // Texts at Y 100 or below are compared in the list's own order with all eight labels,
            // Back to Main included.
            Assert.Equal(shown, game.Texts.Where(t => t.Y <= 100).Select(t => t.DisplayText));
        }

        // Unlocked: each row steps and wraps by GameData's rules (Enter and Right step as one, Left the other way;
        // Difficulty the other way round; the minimum laps never pass the maximum).
        [Theory]
        [InlineData("Game Type", new[] { Keys.Left, Keys.Enter, Keys.Right }, "Game Type: Host Network")]
        [InlineData("Races", new[] { Keys.Left, Keys.Left, Keys.Right }, "Number of Races: 1")]
        [InlineData("Number of Players", new[] { Keys.Enter, Keys.Right, Keys.Right, Keys.Left }, "Number of Players: 12")]
        [InlineData("Venue", new[] { Keys.Right, Keys.Left, Keys.Left }, "Venue: Fiji")]
        [InlineData("Difficulty", new[] { Keys.Enter, Keys.Left, Keys.Left }, "Difficulty: College")]
        [InlineData("Minimum", new[] { Keys.Right }, "Minimum Laps: 3")]
        [InlineData("Maximum", new[] { Keys.Left, Keys.Left, Keys.Left }, "Maximum Laps: 10")]
        public void SettingsStepAndWrapWhenUnlocked(string row, Keys[] keys, string expected)
        {
            game.ToMainMenu();
            // Turning simulated trial mode off unlocks the game, so the settings rows can change.
            Guide.SimulateTrialMode = false;
            try
            {
                Choose("Settings");
                MoveTo(row);
                // For the Races row, starting from 2: Left gives 1, a second Left wraps to the top
                // value, and Right wraps back to 1, the expected text.
                foreach (Keys key in keys)
                {
                    game.Press(key);
                }
                Assert.Equal(expected, Row);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                // These are the values the trial settings test expects to find.
                GameData.gameType = GameType.Local;
                GameData.numRounds = 2;
                GameData.numPlayers = 4;
                GameData.Venue = Venue.Random;
                GameData.Difficulty = Ranking.Highschool;
                GameData.MinLaps = 3;
                GameData.MaxLaps = 3;
            }
        }

        [Theory]
        [InlineData(Keys.Enter)]
        [InlineData(Keys.Escape)]
        public void BackToMainAndEscapeReturnToMain(Keys key)
        {
            game.ToMainMenu();
            Choose("Settings");
            if (key == Keys.Enter)
            {
                // Enter needs the Back to Main row selected, while Escape works from the first
                // settings row.
                MoveTo("Back to Main");
            }
            game.Press(key);
            Assert.Equal("Main", GameData.CurrentMenu);
            Assert.Equal("Play Now", Row);
            // Leaving Settings opens no dialog.
            Assert.False(DialogScreen.isUp);
        }

        [Fact]
        public void BuyNowOpensTheMarketplaceAndTheGameStaysInTrial()
        {
            game.ToMainMenu();
            MoveTo("BUY NOW");
            // Push lets the next assert see the marketplace guide on the frame right after Enter.
            Push(Keys.Enter);
            Assert.True(Guide.IsVisible);
            Assert.Equal(GuideScreen.ShowMarketplace, GuideState.curGuide);
            // After eight more frames the guide has closed, the game is still in trial, and the
            // selector is still on BUY NOW.
            game.Frames(8);
            Assert.False(Guide.IsVisible);
            Assert.True(Guide.IsTrialMode);
            Assert.Equal(GuideScreen.None, GuideState.curGuide);
            Assert.Equal("BUY NOW", Row);
        }

        [Fact]
        public void ExitInTrialOpensTheUpsellDialogAndLaterReturnsToTheMenu()
        {
            game.ToMainMenu();
            Choose("Exit");
            Assert.True(DialogScreen.isUp);
            // Right moves the dialog to its No answer, "Later...". The following Up shows Sound
            // FX: ON, so the selector stayed on Exit, which sits just below Sound.
            Assert.Equal((Game1.FEATURES, "BUY NOW!", "Later..."), (DialogScreen.Text, DialogScreen.Yes, DialogScreen.No));
            game.Press(Keys.Right);
            game.Press(Keys.Enter);
            Assert.False(DialogScreen.isUp);
            Assert.Equal(DlgResult.No, DialogScreen.Result);
            game.Press(Keys.Up);
            Assert.Equal("Sound FX: ON", Row);
        }

        [Fact]
        public void PlayNowSignsInThenOpensTheCompetitionMenuAndItsUpsellDialog()
        {
            game.ToMainMenu();
            // The first Choose only signs a gamer in and stays on Main. It takes the second Enter
            // to open Competition and its upsell dialog.
            Assert.Empty(Gamer.SignedInGamers);
            try
            {
                Choose("Play Now");
                Assert.Single(Gamer.SignedInGamers);
                Assert.Equal("Main", GameData.CurrentMenu);
                game.Press(Keys.Enter);
                Assert.Equal("Competition", GameData.CurrentMenu);
                Assert.Equal("Player Setup", Row);
                Assert.True(DialogScreen.isUp);
                Assert.Equal(Game1.FEATURES, DialogScreen.Text);
                game.Press(Keys.Escape);
                Assert.False(DialogScreen.isUp);
            }
            finally
            {
                // Signing the gamer out keeps the next test's empty-list check true.
                Gamer.SignedInGamers.Clear();
            }
        }

        #endregion

        #region Rules

        // The upsell dialog's answers on entering Competition: Yes opens the marketplace, No and Cancel close it; the
        // menu stays in Competition either way and takes keys again.
        [Theory]
        [InlineData(new[] { Keys.Enter }, DlgResult.Yes)]
        [InlineData(new[] { Keys.Down, Keys.Enter }, DlgResult.No)]
        [InlineData(new[] { Keys.Escape }, DlgResult.Cancel)]
        public void UpsellDialogAnswers(Keys[] keys, DlgResult result)
        {
            game.ToMainMenu();
            // Signing in first lets the first Enter go straight to Competition and its dialog.
            Gamer.SignedInGamers.Add(new SignedInGamer("Tester", PlayerIndex.One));
            try
            {
                Choose("Play Now");
                Assert.True(DialogScreen.isUp);
                // Every key but the last gets its settle frames. The last is pushed, and one frame
                // later both the result and the guide's visibility are checked.
                for (int i = 0; i < keys.Length - 1; i++)
                {
                    game.Press(keys[i]);
                }
                Push(keys[keys.Length - 1]);
                game.Frames(1);
                Assert.Equal(result, DialogScreen.Result);
                Assert.Equal(result == DlgResult.Yes, Guide.IsVisible);
                // Eight frames give a marketplace opened by Yes time to close before the menu is
                // checked.
                game.Frames(8);
                Assert.Equal("Competition", GameData.CurrentMenu);
                game.Press(Keys.Down);
                Assert.Contains("Races", Row);
            }
            finally
            {
                Gamer.SignedInGamers.Clear();
            }
        }

        // Saved game data: its CSV form reads back as written, a game title with a comma included.
        [Fact]
        public void SavedGameDataReadsBackFromItsCsvForm()
        {
            // Volley is left at its default, so the round trip also checks a field the test did
            // not set.
            GameDataSave saved = new GameDataSave { gameTitle = "Tom, Dick and Harry", numPlayers = 6 };
            GameDataSave read = GameDataSave.GetFromCSV(saved.ToCSVString());
            Assert.Equal((saved.gameTitle, 6, saved.volley), (read.gameTitle, read.numPlayers, read.volley));
        }

        #endregion
    }
}
