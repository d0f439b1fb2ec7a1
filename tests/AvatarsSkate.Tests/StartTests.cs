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
            double start = TimeManager.CurrentTime;
            game.Frames(10);
            Assert.True(TimeManager.CurrentTime > start);
            Assert.Equal("Screens.gcMenuScreen", game.Current.GetType().FullName);
            Assert.Equal("Main", LORDELIO.GameData.CurrentMenu);
        }
    }
}
