/*
 * Checks that the harness's first screen is the main menu and that running ten frames advances
 * TimeManager's clock, so the game loop runs.
 */
using FlatRedBall;
using Xunit;

namespace AvatarsSkate.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameHarness game;

        public StartTests(GameHarness game)
        {
            this.game = game;
        }

        [Fact]
        public void Game1StartsTheLoopOnTheMainMenu()
        {
            Assert.Equal("Screens.gcMenuScreen", game.FirstScreen.GetType().FullName);
            double start = TimeManager.CurrentTime;
            game.Frames(10);
            Assert.True(TimeManager.CurrentTime > start);
        }
    }
}
