using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AvatarRace;
using AvatarWrapper;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

namespace AvatarsSkate.Tests
{
    // Races: Practice and Play Now from the menu through the setup screen, the race and the results, driven by the
    // keyboard through pad One; then the rules the race rests on.
    [Collection("Game")]
    public class RaceTests
    {
        readonly GameHarness game;

        public RaceTests(GameHarness game)
        {
            this.game = game;
        }

        #region Helpers

        string Screen => game.Current.GetType().Name;
        string Status => game.Text("Status");
        MyAvatar Human => GameData.Player.First(p => p.playerType != PlayerType.AI).avatar;

        // Points the human's stick (the arrows) at the middle of the track a few points ahead, with the keys given,
        // until the frames are run or the race screen is left; draws every tenth frame.
        void Drive(int frames, params Keys[] more)
        {
            for (int i = 0; i < frames && Screen == "MatterhornScreen"; i++)
            {
                // The aim is 4 points ahead at lane .5, the middle of the road. lastTrackPos can
                // be below 0, which is held at point 0 here.
                Vector3 d = Race.Track.GetLaneAtPointAhead(Math.Max(Human.lastTrackPos, 0), 4, .5f) - Human.Position;
                List<Keys> keys = more.ToList();
                // A key is added only when its axis leads the other by more than 0.4 of it. With d
                // = (1, 0, -3), only Up is pressed, since -3 < -0.4 and 1 < 1.2. Negative Z is Up.
                if (d.Z < -Math.Abs(d.X) * .4f) keys.Add(Keys.Up);
                if (d.Z > Math.Abs(d.X) * .4f) keys.Add(Keys.Down);
                if (d.X < -Math.Abs(d.Z) * .4f) keys.Add(Keys.Left);
                if (d.X > Math.Abs(d.Z) * .4f) keys.Add(Keys.Right);
                InputManager.Keyboard.SimulatedState = new KeyboardState(keys.ToArray());
                game.Frames(1, i % 10 == 0);
            }
            // Released, so no key stays held into the next step.
            InputManager.Keyboard.SimulatedState = new KeyboardState();
        }

        // On a results screen: waits until it takes keys, presses one, and waits for the next screen.
        void Results(Keys key)
        {
            Screens.Screen before = game.Current;
            // No key is taken while the fade is showing.
            game.Until(() => !Game1.fade.Visible);
            game.Press(key);
            game.Until(() => game.Current != before);
        }

        #endregion

        #region Jobs

        [Fact]
        public void PracticeRacesTheTutorialFromSetupToTheFinalResults()
        {
            try
            {
                game.ToPracticeSetup();
                Assert.Equal("SETUP PLAYERS: Practice", Status);
                // Practice has one local human and three AI players.
                Assert.Equal(new[] { PlayerType.Local, PlayerType.AI, PlayerType.AI, PlayerType.AI }, GameData.Player.Select(p => p.playerType));
                game.StartRace();
                Assert.Equal((0, "Tutorial"), (Race.Track.number, TrackSet.customList[0].Name));

                // steering: the arrows turn the human and carry it along the road
                Vector3 start = Human.Position;
                int[] aiStart = GameData.Player.Skip(1).Select(p => p.avatar.lastTrackPos).ToArray();
                Drive(300);
                Assert.True(Vector3.Distance(start, Human.Position) > 5);
                Assert.True(Human.inBounds);

                // A (Space) jumps; E (right shoulder) tapped boosts after 0.4 s with a booster; Q brakes
                Drive(5, Keys.Space);
                Assert.True(Human.jumping);
                Drive(90);
                float boosters = Human.booster;
                // One frame of E is a tap. At 60 frames a second, the 0.4 s wait is 24 frames,
                // well within the 40 below.
                Drive(1, Keys.E);
                Drive(40);
                Assert.True(Human.isSprinting);
                Assert.True(Human.booster < boosters);
                Drive(200);
                float speed = Human.curSpeed;
                Drive(30, Keys.Q);
                Assert.True(Human.curSpeed < speed);

                // the AI skaters go round the track
                Assert.All(GameData.Player.Skip(1).Select((p, i) => p.avatar.lastTrackPos != aiStart[i]), Assert.True);

                // the tutorial ends after 300 s: the final results, and Escape back to the menu
                Drive(300 * 60);
                game.Until(() => Screen == "gcSetupAvatarScreen", 900);
                Assert.Equal(GameStatus.EndOfGame, GameData.status);
                Assert.Equal("FINAL RESULTS - Practice", Status);
                Results(Keys.Escape);
                Assert.Equal(("gcMenuScreen", "Main"), (Screen, GameData.CurrentMenu));
            }
            finally
            {
                Gamer.SignedInGamers.Clear();
            }
        }

        [Fact]
        public void PlayNowRunsTheCompetitionsRacesWithTheStandingsAfterEach()
        {
            try
            {
                game.ToMainMenu();
                game.Press(Keys.Enter); // Play Now: signs a gamer in
                game.Press(Keys.Enter); // Play Now: Competition and its upsell dialog
                Assert.True(DialogScreen.isUp);
                game.Press(Keys.Escape);
                game.Press(Keys.Enter); // Player Setup
                game.Until(() => Screen == "gcSetupAvatarScreen");
                // Two races, from the default number of races.
                Assert.Equal(2, Competition.numRaces);
                for (int race = 1; race <= 2; race++)
                {
                    string name = Competition.RaceInfo[race - 1].name;
                    game.StartRace(race == 1);
                    Assert.True(Race.Track.number > 0);
                    // A 400 s limit, which Drive cuts short when the race ends.
                    Drive(400 * 60);
                    game.Until(() => Screen == "gcSetupAvatarScreen" && !Game1.fade.Visible, 900);

                    // laps count: every finisher went all laps round, the human the whole distance; places follow the finish times
                    Assert.All(GameData.Player.Where(p => p.avatar.finished), p => Assert.Equal(Race.laps + 1, p.avatar.curLap));
                    Assert.True(Human.finished);
                    // Rounds to 0 only when the distance left is under 10 units.
                    Assert.Equal(0, Math.Round(Human.distanceToGo / 20));
                    List<MyAvatar> finishers = GameData.Player.Select(p => p.avatar).Where(a => a.finished).OrderBy(a => a.finishedTime).ToList();
                    // Places run 1, 2, 3 ... in order of finish time.
                    Assert.Equal(Enumerable.Range(1, finishers.Count), finishers.Select(a => a.currentPlace));

                    Assert.Equal(Competition.Name + " - " + name + " - Best Times", Status);
                    // The players' race times are in ascending order, so the players are listed in
                    // result order.
                    Assert.Equal(GameData.Player.Select(p => p.RaceTime).OrderBy(t => t), GameData.Player.Select(p => p.RaceTime));
                    Results(Keys.Enter);
                    Assert.Equal(Competition.Name + " - " + name + " - Best Scores", Status);
                    Results(Keys.Enter);
                    Assert.Equal(Competition.Name + " - Leaders after " + race + " of 2 races", Status);
                    // Y goes from the leaders to the upgrades, and Enter leaves the upgrades for
                    // the next race.
                    Results(Keys.Y);
                    Assert.Equal(Competition.Name + " - Upgrade Abilities", Status);
                    game.Press(Keys.Enter);
                }
                game.Until(() => Screen == "gcSetupAvatarScreen" && GameData.status == GameStatus.EndOfGame);
                Assert.Equal("FINAL RESULTS - " + Competition.Name, Status);
                Results(Keys.Enter);
                Assert.Equal(("gcMenuScreen", "Main"), (Screen, GameData.CurrentMenu));
            }
            finally
            {
                Gamer.SignedInGamers.Clear();
            }
        }

        [Fact]
        public void StartOrBackInARaceOpensThePauseDialogWhichTogglesTheSoundOrQuits()
        {
            try
            {
                game.ToPracticeSetup();
                game.StartRace();
                Drive(60);
                // Enter acts as Start.
                game.Press(Keys.Enter); // Start
                Assert.True(DialogScreen.isUp);
                Assert.Equal(("GAME OPTIONS:", "Quit Race", "Sound ON"), (DialogScreen.Text, DialogScreen.Yes, DialogScreen.No));
                // Right moves to the No answer, which toggles the sound.
                game.Press(Keys.Right);
                game.Press(Keys.Enter);
                Assert.Equal((false, 0), (DialogScreen.isUp, GameData.SoundVolume));
                Assert.Equal("MatterhornScreen", Screen);

                game.Press(Keys.Escape); // Back
                // With the volume at 0, the No answer now offers the other setting.
                Assert.Equal("Sound OFF", DialogScreen.No);
                // Enter on Yes quits the race.
                game.Press(Keys.Enter);
                Assert.True(Race.raceFinished);
                game.Until(() => Screen == "gcSetupAvatarScreen");
                Assert.Equal(GameStatus.EndOfGame, GameData.status);
            }
            finally
            {
                GameData.SoundVolume = 100;
                Gamer.SignedInGamers.Clear();
            }
        }

        #endregion

        #region Rules

        // Each track of the tracks file as the race reads it: every point's centre is on the road and the nearest
        // point to itself, a step past an edge is off it; distances forward and back make up the lap; lanes run from
        // the inner (0) to the outer edge (1); sectors follow the points in order; the grid lies on the road behind
        // the start line, the front row nearest.
        [Fact]
        public void TrackBoundsDistancesLanesSectorsAndGridFollowTheirPoints()
        {
            for (int number = 0; number < TrackSet.customList.Count; number++)
            {
                Texture2D road = null;
                SpriteList sprites = new SpriteList();
                track t = new track(number, 5, TrackDirection.Normal, 1, false, false, SpriteManager.Camera, ref road, new List<Sprite>(), ref sprites, false, true);
                float lap = 0;
                int sector = 0;
                for (int i = 0; i < t.collideCount; i++)
                {
                    // The last point's next point is point 0, so the lap closes.
                    int next = (i + 1) % t.collideCount, pos = i;
                    Vector3 across = Vector3.Normalize(t.GetOuterPoint(i) - t.GetInnerPoint(i));
                    // The centre is on the road with no move, and the nearest point stays i.
                    Assert.Equal(1, t.IsInBounds(t.GetPosition(i), Vector3.Zero, ref pos, 0));
                    Assert.Equal(i, pos);
                    // A step outward past the edge with margin .05 leaves the road, and the same
                    // holds past the inner edge.
                    Assert.Equal(0, t.IsInBounds(t.GetOuterPoint(i), across, ref pos, .05f));
                    Assert.Equal(0, t.IsInBounds(t.GetInnerPoint(i), -across, ref pos, .05f));
                    // Inward from the inner edge by .4 of the across vector, with margin .5, stays
                    // on the road.
                    Assert.Equal(1, t.IsInBounds(t.GetInnerPoint(i), -across * .4f, ref pos, .5f));
                    // The distance forward plus the distance back is one lap, to 2 decimals.
                    Assert.Equal(t.LapDist, t.GetDistanceBetween(i, next) + t.GetDistanceBetween(next, i), 2);
                    // One point ahead, lane 0 is the next inner point and lane 1 the next outer
                    // one.
                    Assert.True(Vector3.Distance(t.GetInnerPoint(next), t.GetLaneAtPointAhead(i, 1, 0)) < .001f);
                    Assert.True(Vector3.Distance(t.GetOuterPoint(next), t.GetLaneAtPointAhead(i, 1, 1)) < .001f);
                    lap += t.GetDistanceBetween(i, next);
                    // Sectors never go down and step by at most 1 from point to point.
                    Assert.InRange(t.GetSectorEntityIsIn(i) - sector, 0, 1);
                    sector = t.GetSectorEntityIsIn(i);
                }
                // The steps from each point to the next add up to the lap, to 1 decimal.
                Assert.Equal(t.LapDist, lap, 1);
                Assert.Equal(-1, t.GetSectorEntityIsIn(-1));

                float[] back = new float[8];
                for (int place = 0; place < 8; place++)
                {
                    // Position -1 means no point yet, so InBoundsAnywhere has to find it.
                    int pos = -1;
                    Assert.Equal(1, t.InBoundsAnywhere(t.PolePosition(place, 4, .5f), Vector3.Zero, ref pos));
                    back[place] = t.GetDistanceBetween(pos, t.GetStartNumber);
                    // Every grid place is at least .1 behind the start and within a quarter lap of
                    // it.
                    Assert.InRange(back[place], .1f, t.LapDist / 4);
                }
                // The second four places all lie further back than any of the first four.
                Assert.True(back.Skip(4).Min() > back.Take(4).Max());
            }
        }

        // Quitting from the how-to-play card, before the countdown ends, counts no race clock: each race time is only
        // the estimate for the distance left (x3 for an abandoned race).
        [Fact]
        public void QuittingBeforeTheStartCountsNoRaceClock()
        {
            try
            {
                game.ToPracticeSetup();
                game.Press(Keys.Enter);
                game.Until(() => Screen == "MatterhornScreen");
                // Two frames on the race screen, well before the countdown ends.
                game.Frames(2);
                game.Press(Keys.Escape);
                Assert.Equal("GAME OPTIONS:", DialogScreen.Text);
                game.Press(Keys.Enter);
                game.Until(() => Screen == "gcSetupAvatarScreen");
                Assert.False(Race.startedRace);
                // For example, a distance of 300 at a top speed of 10 gives 300 / 10 × 3 = 90.
                Assert.All(GameData.Player, p => Assert.Equal(Math.Round(p.avatar.distanceToGo / MyAvatar.MAX_MAXSPEED * 3, 2), p.RaceTime));
            }
            finally
            {
                Gamer.SignedInGamers.Clear();
            }
        }

        // A gem is picked up by a skater who reaches it: the skater's sector follows its place on the track, and the
        // gem is checked in its own and the neighbouring sectors. On the tutorial the AI skaters pick up nothing.
        [Fact]
        public void SkatersPickUpGemsInTheirSectorButNotTheAIOnTheTutorial()
        {
            try
            {
                game.ToPracticeSetup();
                game.StartRace();
                // The AI player first, then the human.
                foreach (Players player in new[] { GameData.Player[1], GameData.Player[0] })
                {
                    // a coin with no other enabled gem within reach, so the three frames pick up this one only
                    PowerUp gem = PowerUpPool.powerUp.First(g => g.Enabled && g.type == PowerUpType.Coin && Vector3.Distance(g.Center, player.avatar.Position) > 20
                        && !PowerUpPool.powerUp.Any(o => o != g && o.Enabled && Vector3.Distance(o.Center, g.Center) < o.bSphere.Radius + player.avatar.boundingSphere.Radius + 1));
                    int coins = player.avatar.coins;
                    player.avatar.Position = player.avatar.lastInBounds = new Vector3(gem.Center.X, 0, gem.Center.Z);
                    game.Frames(3);
                    // On the tutorial an AI player's gem stays enabled.
                    Assert.Equal(player.playerType == PlayerType.AI, gem.Enabled);
                    // A coin is worth 100.
                    Assert.Equal(player.playerType == PlayerType.AI ? coins : coins + 100, player.avatar.coins);
                }
            }
            finally
            {
                Gamer.SignedInGamers.Clear();
            }
        }

        // Each human's HUD sits in a corner of the HUD view, the first in the top left; SetCenter moves a HUD so that
        // its background sits at the point given.
        [Fact]
        public void AHudSitsInItsCornerAndMovesWhereSetCenterPutsIt()
        {
            try
            {
                game.ToPracticeSetup();
                game.StartRace();
                // The HUD list and camera are private statics, read by field name.
                IndividualHUD hud = ((List<IndividualHUD>)typeof(HUD).GetField("huds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0];
                Camera camera = (Camera)typeof(HUD).GetField("camera", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // Top left is left of and above the camera's centre, with Y growing upward.
                Assert.True(hud.Center.X < camera.Position.X && hud.Center.Y > camera.Position.Y);
                Vector3 to = hud.Center + new Vector3(3, -2, 0);
                hud.SetCenter(camera, to);
                // Center is read after one frame, once the move has been applied.
                game.Frames(1);
                Assert.True(Vector3.Distance(to, hud.Center) < .001f);
            }
            finally
            {
                Gamer.SignedInGamers.Clear();
            }
        }

        #endregion
    }
}
