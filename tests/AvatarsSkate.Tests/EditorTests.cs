using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FlatRedBall;
using FlatRedBall.Input;
using LORDELIO;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

namespace AvatarsSkate.Tests
{
    [Collection("Game")]
    public class EditorTests
    {
        readonly GameHarness game;
        static readonly string TracksFile = Path.Combine(AppContext.BaseDirectory, "Content", "gcTracks.gct");

        public EditorTests(GameHarness game)
        {
            this.game = game;
        }

        #region Helpers

        T Field<T>(string name)
        {
            // Reads a private field of the current screen. This throws if the current screen isn't
            // a TrackEditorScreen or the field has another name.
            return (T)typeof(TrackEditorScreen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.Current);
        }

        int Selected
        {
            get { return Field<int>("pointSelected"); }
        }

        // Main menu -> Track Editor, the how-to-play card faded: the builder menu is up on the last track.
        // The body runs there; then the editor is left (Back, No) and the tracks file and list are as shipped again.
        void InEditor(Action body)
        {
            // Taken before anything runs, so that a save made by the body (B) is undone in finally
            // even when the test fails.
            byte[] shipped = File.ReadAllBytes(TracksFile);
            try
            {
                game.ToMainMenu();
                // Two rows down from the first is the Track Editor entry.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Enter);
                game.Until(() => game.Current is TrackEditorScreen);
                // Enter dismisses the how-to-play card. The builder menu is usable once
                // loadingSequence clears.
                game.Press(Keys.Enter);
                game.Until(() => !Field<bool>("loadingSequence"));
                body();
                // Skipped when the body has already left the editor, for example by answering Yes
                // or No.
                if (game.Current is TrackEditorScreen)
                {
                    game.Press(Keys.Escape);
                    // Right, then Enter, answers No: the editor is left without saving.
                    Answer(Keys.Right, Keys.Enter);
                }
            }
            finally
            {
                File.WriteAllBytes(TracksFile, shipped);
                // This reloads the list from the restored file, so the tracks a test added or
                // removed are gone again.
                TrackSet.Initialize("Content\\gcTracks.gct", true);
            }
        }

        // the keys that answer Back's dialog, then the frames the editor takes to leave or stay
        void Answer(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                game.Press(key);
            }
            // Waits until the editor's unload flag clears. Then two frames let the screen change
            // or the menu come back.
            game.Until(() => !TrackEditorScreen.unload);
            game.Frames(2);
        }

        void Hold(int frames, params Keys[] keys)
        {
            InputManager.Keyboard.SimulatedState = new KeyboardState(keys);
            game.Frames(frames);
            InputManager.Keyboard.SimulatedState = new KeyboardState();
            // Two released frames let the release be seen before the next input.
            game.Frames(2);
        }

        // push a button while another is held
        void Chord(Keys held, Keys pushed)
        {
            // The held key is down for a frame first, so the editor sees it as held when both keys
            // come together in Press.
            InputManager.Keyboard.SimulatedState = new KeyboardState(held);
            game.Frames(1);
            game.Press(held, pushed);
        }

        List<TrackPoint> Points
        {
            // This is the live list of the shown track's control points in customList, so edits
            // show up here at once.
            get { return TrackSet.customList[Field<track>("Track").number].Points; }
        }

        #endregion

        [Fact]
        public void AnEditSavedWithBIsReadOnTheNextStart()
        {
            InEditor(() =>
            {
                // Enter hides the menu (edit mode), C selects point 1, and holding Right moves it.
                game.Press(Keys.Enter);
                game.Press(Keys.C);
                Hold(30, Keys.Right);
                Microsoft.Xna.Framework.Vector3 moved = Points[1].Position;
                int extended = TrackSet.customList[2].ExtendedPoints.Count;
                // Enter brings the menu back. LeftShift (B) saves and stays in the editor.
                game.Press(Keys.Enter);
                game.Press(Keys.LeftShift);
                Assert.IsType<TrackEditorScreen>(game.Current);

                // Reading the file again shows that the save wrote the moved point and the same
                // number of extended points. Index 2 is the last of the three shipped tracks.
                TrackSet.Initialize("Content\\gcTracks.gct", true);
                Assert.Equal(moved, TrackSet.customList[2].Points[1].Position);
                Assert.Equal(extended, TrackSet.customList[2].ExtendedPoints.Count);
            });
        }

        // Back asks "Save tracks before exiting?" (a track was added first): Yes saves and leaves, No leaves, Cancel stays
        [Theory]
        [InlineData(new[] { Keys.Enter }, 4, true)]
        [InlineData(new[] { Keys.Right, Keys.Enter }, 3, true)]
        [InlineData(new[] { Keys.Escape }, 3, false)]
        public void BackAsksToSaveBeforeLeaving(Keys[] answer, int tracksSaved, bool leaves)
        {
            InEditor(() =>
            {
                game.Press(Keys.X);
                game.Press(Keys.Escape);
                Assert.Equal("Save tracks before exiting?", DialogScreen.Text);
                Assert.True(DialogScreen.isUp);
                // The builder menu is hidden while the dialog is up.
                Assert.False(Field<bool>("_menuUp"));
                Answer(answer);

                Assert.Equal(leaves, game.Current.GetType().Name == "gcMenuScreen");
                if (!leaves)
                {
                    Assert.False(Field<bool>("dialogOpen"));
                    Assert.True(Field<bool>("_menuUp"));
                }
                // This reloads from the file to count what was saved, not what is in memory.
                TrackSet.Initialize("Content\\gcTracks.gct", true);
                Assert.Equal(tracksSaved, TrackSet.customList.Count);
            });
        }

        // builder menu: RB / LB next / previous track (wrapping), X adds a copy of track 1 and shows it
        [Fact]
        public void TheBuilderMenuSwitchesAndAddsTracks()
        {
            InEditor(() =>
            {
                // RB (E) on the last track wraps to track 0, and LB (Q) wraps back to 2.
                game.Press(Keys.E);
                Assert.Equal(0, Field<track>("Track").number);
                Assert.Equal("Tutorial", game.Text("TrackInfoName"));
                game.Press(Keys.Q);
                Assert.Equal(2, Field<track>("Track").number);

                // The copy goes to the end as number 3, "track4". It has as many points as track 1
                // but its own point objects.
                game.Press(Keys.X);
                Assert.Equal(4, TrackSet.customList.Count);
                Assert.Equal(3, Field<track>("Track").number);
                Assert.Equal("track4", game.Text("TrackInfoName"));
                Assert.Equal(TrackSet.customList[1].Points.Count, Points.Count);
                Assert.NotSame(TrackSet.customList[1].Points[0], Points[0]);
            });
        }

        // a tracks list of one track: X copies that one
        [Fact]
        public void XAddsACopyToAListOfOneTrack()
        {
            // Cut down before entering the editor. The reload in InEditor's finally brings the
            // other tracks back.
            TrackSet.customList.RemoveRange(1, TrackSet.customList.Count - 1);
            InEditor(() =>
            {
                game.Press(Keys.X);
                Assert.Equal(2, TrackSet.customList.Count);
                Assert.Equal(1, Field<track>("Track").number);
                Assert.Equal(TrackSet.customList[0].Points.Count, Points.Count);
            });
        }

        // on Fiji the sand under the track stays when another track is shown
        [Fact]
        public void FijiKeepsItsSandOnAnotherTrack()
        {
            Venue venue = GameData.Venue;
            GameData.Venue = Venue.Fiji;
            try
            {
                InEditor(() =>
                {
                    // The sand is the sprite lying at Y -0.02.
                    Sprite sand = SpriteManager.ZBufferedSprites.Find(s => s.Y == -0.02f);
                    Assert.NotNull(sand);
                    game.Press(Keys.E);
                    Assert.Contains(sand, SpriteManager.ZBufferedSprites);
                });
            }
            finally
            {
                // Put back so later tests run on the venue they found.
                GameData.Venue = venue;
            }
        }

        // menu hidden: RT / LT pick control points (the last, repeating point 0, is skipped); the left stick moves the
        // point (point 0 takes the last with it); LB and the stick change its width within 2.5..12
        [Fact]
        public void EditModeSelectsMovesAndWidensPoints()
        {
            InEditor(() =>
            {
                game.Press(Keys.Enter);
                game.Press(Keys.C);
                Assert.Equal(1, Selected);
                game.Press(Keys.Z);
                // From point 1, the first Z goes to 0 and the second wraps to Count - 2, skipping
                // the repeated last point. C from there wraps to 0.
                game.Press(Keys.Z);
                Assert.Equal(Points.Count - 2, Selected);
                game.Press(Keys.C);
                Assert.Equal(0, Selected);

                Microsoft.Xna.Framework.Vector3 before = Points[0].Position;
                List<TrackExtendedPoint> extended = TrackSet.customList[2].ExtendedPoints;
                Hold(30, Keys.Right);
                Assert.NotEqual(before, Points[0].Position);
                Assert.Equal(Points[0].Position, Points[Points.Count - 1].Position);
                // Moving a point builds the extended points as a new list.
                Assert.NotSame(extended, TrackSet.customList[2].ExtendedPoints);

                float width = Points[0].Radius;
                // LB with Down for 60 frames (one second) narrows the point by about 1.
                Hold(60, Keys.Q, Keys.Down);
                Assert.InRange(Points[0].Radius, width - 1.1f, width - 0.9f);
                Assert.Equal(Points[0].Radius, Points[Points.Count - 1].Radius);
                // The extended points' widths match the ones generated again from the control
                // points.
                Assert.Equal(CustomTrack.GenerateTrackPoints(Points).Select(p => p.Radius), TrackSet.customList[2].ExtendedPoints.Select(p => p.Radius));
                // Ten seconds of widening is enough to reach the cap, which is 12.
                Hold(600, Keys.Q, Keys.Up);
                Assert.InRange(Points[0].Radius, 11f, 12f);
            });
        }

        // X inserts a control point after the selection, LB + X deletes it (never point 0); in the extended modes
        // (A with B held) LB + X deletes an extended point, the last one too
        [Fact]
        public void PointsAreInsertedAndDeleted()
        {
            InEditor(() =>
            {
                game.Press(Keys.Enter);
                game.Press(Keys.C);
                int count = Points.Count;
                // The new point is the midpoint of points 1 and 2 and becomes point 2.
                Microsoft.Xna.Framework.Vector3 middle = (Points[1].Position + Points[2].Position) / 2;
                game.Press(Keys.X);
                Assert.Equal(count + 1, Points.Count);
                Assert.Equal(middle, Points[2].Position);
                Assert.Equal(TrackSet.customList[2].ExtendedPoints.Count, Field<track>("Track").collideCount);
                Chord(Keys.Q, Keys.X);
                Assert.Equal(count, Points.Count);
                // Z selects point 0, which LB + X does not delete.
                game.Press(Keys.Z);
                Chord(Keys.Q, Keys.X);
                Assert.Equal(count, Points.Count);

                // Space with LeftShift is A with B held, which enters the extended mode.
                game.Press(Keys.Space, Keys.LeftShift);
                Assert.Equal(TrackEditorSelection.Extended, Field<TrackEditorSelection>("editSelected"));
                int extended = Field<track>("Track").collideCount;
                // Selected + 1 presses of Z wrap the selection to the last extended point.
                for (int i = Selected; i >= 0; i--)
                {
                    game.Press(Keys.Z);
                }
                Assert.Equal(extended - 1, Selected);
                Chord(Keys.Q, Keys.X);
                Assert.Equal(extended - 1, TrackSet.customList[2].ExtendedPoints.Count);
                // Deleting the last extended point moves the selection to the new last one.
                Assert.Equal(extended - 2, Selected);
            });
        }

        // with RB held the left stick moves the target (placed by B in the extended modes); LB + RB, in either
        // order, reloads the track
        [Fact]
        public void RightShoulderMovesTheTargetAndReloadsWithLeftShoulder()
        {
            InEditor(() =>
            {
                game.Press(Keys.Enter);
                game.Press(Keys.Space, Keys.LeftShift);
                game.Press(Keys.LeftShift);
                Microsoft.Xna.Framework.Vector3 target = Field<Sprite>("target").Position;
                Microsoft.Xna.Framework.Vector3 point = TrackSet.customList[2].ExtendedPoints[Selected].Position;
                // With RB (E) held, the stick moves the target while the selected extended point
                // stays put.
                Hold(30, Keys.E, Keys.Right);
                Assert.NotEqual(target, Field<Sprite>("target").Position);
                Assert.Equal(point, TrackSet.customList[2].ExtendedPoints[Selected].Position);

                track shown = Field<track>("Track");
                // Either order of LB and RB reloads the track, giving a new track object.
                Chord(Keys.E, Keys.Q);
                Assert.NotSame(shown, Field<track>("Track"));
                shown = Field<track>("Track");
                Chord(Keys.Q, Keys.E);
                Assert.NotSame(shown, Field<track>("Track"));
            });
        }
    }
}
