/*
 * xUnit tests that drive the game through the shared GameHarness to the Practice setup screen and
 * check MyAvatar there: where avatars stand, how ability points are spent, snowball hits, power-up
 * caps, race scoring and animation layers. Each test body runs inside OnSetupScreen, which reaches
 * the screen first and always resets the simulated keyboard and the signed-in profiles afterwards.
 * GameData.Player and Competition.RaceInfo are static and shared by the whole "Game" collection,
 * so a test that changes them puts the values back in a finally.
 */
using System;
using System.Threading.Tasks;
using AvatarWrapper;
using FlatRedBall.Input;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarsSkate.Tests
{
    // The avatar: MyAvatar's jobs on the avatars that Practice loads on the setup screen.
    [Collection("Game")]
    public class AvatarTests
    {
        /// <summary>
        /// The one harness that xUnit hands to every test class of the "Game" collection through
        /// the constructor, so these tests share one running game.
        /// </summary>
        readonly GameHarness game;

        public AvatarTests(GameHarness game)
        {
            this.game = game;
        }

        // Practice from the main menu to the setup screen; runs the test there, then signs the profile out again.
        void OnSetupScreen(Action test)
        {
            try
            {
                game.ToPracticeSetup();
                test();
            }
            finally
            {
                // The finally also runs after a failed assertion, so a key held by one test is
                // never still down in the next.
                InputManager.Keyboard.SimulatedState = new KeyboardState();
                Gamer.SignedInGamers.Clear();
            }
        }

        // the layers a race gives each avatar (MatterhornScreen)
        static void AddRaceLayers(MyAvatar avatar)
        {
            avatar.RemoveAllMultiAnimationsLoopsNow();
            // Only the "stand" layer is built with a true fourth argument; the fall and throw
            // layers are built with false, and the throw layer is rooted at BackLower rather than
            // Root.
            avatar.StartAnimation(new MultiCustomAnimation("stand", AvatarAnimationPreset.Celebrate, AvatarBone.Root, true), true, true);
            avatar.StartAnimation(new MultiCustomAnimation(MyAnimations.strFall, MyAnimations.SwimFreestyle, AvatarBone.Root, false), true, false);
            avatar.StartAnimation(new MultiCustomAnimation(MyAnimations.strThrow, MyAnimations.Throw, AvatarBone.BackLower, false), true, false);
        }

        [Fact]
        public void PracticeLoadsEachPlayersAvatarStandingOnTheSetupScreen()
        {
            OnSetupScreen(() =>
            {
                // Same checks reference identity: the avatar holds the signed-in profile's own
                // description object.
                Assert.Same(GameData.Player[0].gamer.Avatar, GameData.Player[0].avatar.Description);
                foreach (Players player in GameData.Player)
                {
                    MyAvatar avatar = player.avatar;
                    Assert.NotNull(avatar.Description);
                    // placed by the screen after it was built: the body spheres followed, upright
                    Assert.Equal(avatar.Position.X, avatar.Torso.Center.X, 3);
                    Assert.Equal(avatar.Position.Z, avatar.Torso.Center.Z, 3);
                    // Upright means the foot is at most 0.3 above the position, the torso at least
                    // 0.5 above the foot and below the head, and the head 1.2 to 2 above the
                    // position.
                    Assert.InRange(avatar.LeftFoot.Center.Y - avatar.Position.Y, 0, 0.3f);
                    Assert.InRange(avatar.Torso.Center.Y, avatar.LeftFoot.Center.Y + 0.5f, avatar.Head.Center.Y);
                    Assert.InRange(avatar.Head.Center.Y - avatar.Position.Y, 1.2f, 2);
                }
            });
        }

        [Fact]
        public void AbilityPointsAreSpentAndReturnedOnTheSetupScreen()
        {
            OnSetupScreen(() =>
            {
                MyAvatar avatar = GameData.Player[0].avatar;
                // Player 1 starts with Speed 23 and 7 points to spend; the readouts are two-digit,
                // so Right makes them "24" and "06", and Left returns both.
                Assert.Equal(new[] { "23", "07", "Ability: 23" }, new[] { game.Text("Speed1"), game.Text("Available1"), game.Text("lblAbilities1") });
                game.Press(Keys.Right);
                Assert.Equal(new[] { "24", "06", "Ability: 24" }, new[] { game.Text("Speed1"), game.Text("Available1"), game.Text("lblAbilities1") });
                Assert.Equal(24, avatar.AbilityRating(ABILITY.TopSpeed));
                game.Press(Keys.Left);
                Assert.Equal(new[] { "23", "07", "Ability: 23" }, new[] { game.Text("Speed1"), game.Text("Available1"), game.Text("lblAbilities1") });
                // Throw is at 23, so adding 77 would reach 100 and must be refused, while adding
                // 76 reaches exactly 99.
                Assert.False(avatar.ChangeAbility(ABILITY.Throw, 99 - 23 + 1));
                Assert.True(avatar.ChangeAbility(ABILITY.Throw, 99 - 23));
                Assert.Equal(99, avatar.AbilityRating(ABILITY.Throw));
                // points spent at random with every rating at 99 are kept
                for (int j = 1; j <= 7; j++)
                {
                    // Casts 1..7 to ABILITY and raises each of those ratings to 99, leaving no
                    // rating that can take a point.
                    avatar.ChangeAbility((ABILITY)j, 99 - avatar.AbilityRating((ABILITY)j));
                }
                avatar.AvailableAttributes = 2;
                // Run on a task with a 5 s limit, so a loop that can never place a point fails the
                // test instead of hanging it.
                Assert.True(Task.Run(avatar.RandomUpdateAbility).Wait(5000), "RandomUpdateAbility did not end");
                Assert.Equal(2, avatar.AvailableAttributes);
            });
        }

        [Fact]
        public void AThrowAtAPlayerInRangeHitsItsSpheresAndKnocksItDown()
        {
            OnSetupScreen(() =>
            {
                MyAvatar thrower = GameData.Player[0].avatar, target = GameData.Player[1].avatar;
                AddRaceLayers(thrower);
                AddRaceLayers(target);
                thrower.Reinitialize(0);
                target.Reinitialize(1);
                thrower.primaryAmmo = 1;
                // Puts the target five units along the thrower's facing direction.
                target.Position = thrower.Position + 5 * thrower.World.Forward;
                // C pulls the right trigger: the aim starts; let go when the marker is mid-bar (a quarter second)
                for (int frame = 0; frame < 120 && !target.falling; frame++)
                {
                    // C is held for the first 15 frames and then released; the loop stops after
                    // 120 frames or as soon as the target falls.
                    InputManager.Keyboard.SimulatedState = frame < 15 ? new KeyboardState(Keys.C) : new KeyboardState();
                    game.Frames(1);
                    thrower.ThrowingSnowball(0);
                    thrower.FiringSecondary(0);
                    if (frame == 0)
                    {
                        // On the first frame the throw layer already plays at 0.33 speed and the
                        // held ball is shown.
                        Assert.Equal(0.33, thrower.MultiAnimationExists(MyAnimations.strThrow).speedFactor);
                        Assert.True(thrower.primary.Visible);
                    }
                }
                Assert.True(target.falling);
                Assert.NotNull(target.MultiAnimationExists(MyAnimations.strFall));
                // One hit costs 25 health; the tuple means one shot, one hit, no ammo left and 20
                // coins.
                Assert.Equal(75, target.health);
                Assert.Equal((1, 1, 0, 20), (thrower.shots, thrower.hits, thrower.primaryAmmo, thrower.coins));
                Assert.False(thrower.primary.Visible);
                // the throw's layer played on after the release launches no rolling ball
                Assert.Equal(Vector3.Zero, thrower.secondary.Velocity);
                // both layers play once and end
                game.Until(() => target.MultiAnimationExists(MyAnimations.strFall) == null && thrower.MultiAnimationExists(MyAnimations.strThrow) == null, 120);
            });
        }

        [Theory]
        [InlineData(PowerUpType.Boost, 7)]
        [InlineData(PowerUpType.PrimaryAmmo, 5)]
        [InlineData(PowerUpType.SecondaryAmmo, 2)]
        public void APowerUpCollectedAtItsCapTurnsIntoCoins(PowerUpType type, int cap)
        {
            OnSetupScreen(() =>
            {
                MyAvatar avatar = GameData.Player[0].avatar;
                // Reinitialize is called first so that booster and both ammo counts start from
                // what this test collects.
                avatar.Reinitialize(0);
                for (int i = 0; i < cap; i++)
                {
                    // Each of the first cap pickups returns its own type; the next one returns
                    // Coin, so coins reach 10 and the three counts add up to exactly cap.
                    Assert.Equal(type, avatar.CollectedPowerUp(type));
                }
                Assert.Equal(PowerUpType.Coin, avatar.CollectedPowerUp(type));
                Assert.Equal(10, avatar.coins);
                Assert.Equal(cap, (int)avatar.booster + avatar.primaryAmmo + avatar.secondaryAmmo);
            });
        }

        [Theory]
        [InlineData(false, 270)]
        [InlineData(true, 40)]
        public void CalculateScoresAndBonusesScoresPlaceLapTimesAndCoins(bool quit, int score)
        {
            OnSetupScreen(() =>
            {
                MyAvatar avatar = GameData.Player[0].avatar;
                RaceEntry race = Competition.RaceInfo[Competition.curRace];
                race.distance = 300;
                // The expected lap time: race distance per lap divided by 0.6 of MaxSpeed plus
                // 0.05 per ranking step; the two laps sit 3.5 s under and 1 s over it.
                double average = race.distance / race.laps / (avatar.MaxSpeed * 0.6 + 0.05 * (int)GameData.Player[0].ranking);
                avatar.Reinitialize(0);
                avatar.currentPlace = 2;
                avatar.coins = 40;
                // one lap 3.5 s under the expected time, one over it
                avatar.lapFinishedTime.AddRange(new[] { average - 3.5, average + 1 });
                try
                {
                    // Second place with 40 coins scores 270 when the race is finished but only 40
                    // when quit, and a bonus time of 1 is given only when not quitting.
                    avatar.CalculateScoresAndBonuses(0, quit);
                    Assert.Equal(score, GameData.Player[0].RaceScore);
                    Assert.Equal(score, GameData.Player[0].Score);
                    Assert.Equal(quit ? 0 : 1, avatar.BonusTime);
                }
                finally
                {
                    // RaceInfo and the player are shared statics, so the distance and both scores
                    // are reset even if an assertion failed.
                    race.distance = 0;
                    GameData.Player[0].Score = GameData.Player[0].RaceScore = 0;
                }
            });
        }

        [Fact]
        public void LayersAnswerOnlyWhilePlayingAtTheirSpeed()
        {
            OnSetupScreen(() =>
            {
                MyAvatar avatar = GameData.Player[0].avatar;
                AddRaceLayers(avatar);
                Assert.Null(avatar.MultiAnimationExists(MyAnimations.strFall));
                // Restarted with false, the fall layer does not answer MultiAnimationExists; after
                // a stop it still does not; restarted with true, it answers even 90 frames later.
                avatar.RestartAnimation(MyAnimations.strFall, false, 1);
                avatar.StopMultiAnimationLoopNow(MyAnimations.strFall);
                Assert.Null(avatar.MultiAnimationExists(MyAnimations.strFall));
                avatar.RestartAnimation(MyAnimations.strFall, true, 1);
                game.Frames(90);
                Assert.NotNull(avatar.MultiAnimationExists(MyAnimations.strFall));
                avatar.StopAllMultiAnimationLoopsNow();
                Assert.Null(avatar.MultiAnimationExists("stand"));
                // a restart with a speed plays at that speed
                MultiCustomAnimation fall = new MultiCustomAnimation(MyAnimations.strFall, MyAnimations.SwimFreestyle, AvatarBone.Root, false);
                // Both Restart overloads take a speed and store it in speedFactor.
                fall.Restart(true, AvatarBone.Root, false, 0.5, TimeSpan.Zero);
                Assert.Equal(0.5, fall.speedFactor);
                fall.Restart(true, true, 0.25, TimeSpan.Zero);
                Assert.Equal(0.25, fall.speedFactor);
            });
        }
    }
}
