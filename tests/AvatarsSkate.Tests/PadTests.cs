/*
 * Drives a simulated second gamepad through the Practice setup screen and a race. Pad Two's first
 * Start signs a gamer in, a second Start puts that gamer into player slot 1 as a Local player, and
 * Back returns the slot to AI. In the race, pad Two's stick moves only player 2. The finally block
 * resets the pad, the keyboard and the signed-in gamers, because the harness is shared across the
 * "Game" collection.
 */
using System.Collections;
using System.Reflection;
using AvatarRace;
using FlatRedBall.Input;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarsSkate.Tests
{
    // Local multiplayer: pad Two joins Practice on the setup screen and races with its own HUD and stick.
    [Collection("Game")]
    public class PadTests
    {
        readonly GameHarness game;

        public PadTests(GameHarness game)
        {
            this.game = game;
        }

        // Holds pad Two's button (and left stick) for the frames given, then lets the pad rest for a few.
        void PadTwo(Buttons button, Vector2 stick = default, int frames = 1)
        {
            // Index 1 is pad Two: the button and left stick are held for the given frames, with
            // the right stick and the triggers at rest.
            InputManager.Xbox360GamePads[1].SimulatedState = new GamePadState(stick, Vector2.Zero, 0, 0, button);
            game.Frames(frames);
            InputManager.Xbox360GamePads[1].SimulatedState = new GamePadState();
            // Eight idle frames release the button, so two calls with the same button count as two
            // separate presses.
            game.Frames(8);
        }

        [Fact]
        public void PadTwoSignsInJoinsLeavesAndRacesWithItsOwnHudAndStick()
        {
            try
            {
                game.ToPracticeSetup();
                PadTwo(Buttons.Start);
                SignedInGamer second = Gamer.SignedInGamers.Find(g => g.PlayerIndex == PlayerIndex.Two);
                Assert.NotNull(second);
                Assert.Equal(PlayerType.AI, GameData.Player[1].playerType);
                PadTwo(Buttons.Start);
                // Joining copies the gamer's tag and pad index into the slot, and the next line
                // checks that the slot uses that gamer's avatar description by reference.
                Assert.Equal((PlayerType.Local, second.Gamertag, PlayerIndex.Two), (GameData.Player[1].playerType, GameData.Player[1].Name, GameData.Player[1].pIndex));
                Assert.Same(second.Avatar, GameData.Player[1].avatar.Description);
                PadTwo(Buttons.Back);
                Assert.Equal(PlayerType.AI, GameData.Player[1].playerType);
                Assert.NotEqual(second.Gamertag, GameData.Player[1].Name);
                PadTwo(Buttons.Start);
                Assert.Equal(PlayerType.Local, GameData.Player[1].playerType);

                // the race: two humans, two HUDs; pad Two's stick moves player 2 only
                game.StartRace();
                Assert.Equal(2, GameData.Player.FindAll(p => p.playerType == PlayerType.Local).Count);
                // huds is private and static to HUD, so its count is read by reflection.
                Assert.Equal(2, ((IList)typeof(HUD).GetField("huds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count);
                Vector3 one = GameData.Player[0].avatar.Position, two = GameData.Player[1].avatar.Position;
                // With no button, the stick is pushed up for 120 frames; player 2 must move more
                // than 1 while player 1 moves less than 0.1.
                PadTwo(0, Vector2.UnitY, 120);
                Assert.True(Vector3.Distance(two, GameData.Player[1].avatar.Position) > 1);
                Assert.True(Vector3.Distance(one, GameData.Player[0].avatar.Position) < .1f);
            }
            finally
            {
                InputManager.Xbox360GamePads[1].SimulatedState = null;
                InputManager.Keyboard.SimulatedState = new KeyboardState();
                Gamer.SignedInGamers.Clear();
            }
        }
    }
}
