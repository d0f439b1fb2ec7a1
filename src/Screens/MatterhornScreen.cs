/*
 * Runs one race from set-up to teardown. Initialize loads the venue scene, builds the track,
 * places every avatar on the starting grid, creates the HUD camera with its how-to-play overlay
 * and fade, attaches the main camera to an anchor sphere and scatters power-ups. Each frame,
 * Activity lets the options dialog, the overlay or the exit fade take over; otherwise it runs the
 * countdown or, once racing, CheckPlayerMovement and the power-up pool, followed by
 * CameraMovement. Per-avatar moves feed UpdatePlayerOnChangedTrackPos for checkpoints, laps and
 * remaining distance, and UpdatePlacement, which ranks players and decides when the race ends.
 * ActivityIsOver settles race times, removes race objects and the HUD camera, restores the saved
 * camera and picks the next screen; Destroy removes the track batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.Instructions;
using FlatRedBall.Graphics.Animation;
using FlatRedBall.AI.Pathfinding;
using FlatRedBall.Graphics.Particle;
using FlatRedBall.Math.Geometry;
using AvatarWrapper;


namespace Screens
{
	/// <summary>
	/// Screen for a single race; Initialize, Activity and Destroy are its framework entry points,
	/// and per-player state is read and written on the avatars in LORDELIO.GameData.Player rather
	/// than kept in this class.
	/// </summary>
	public class MatterhornScreen : Screen
	{
		#region Fields

        /// <summary>
        /// True while the options popup is up; Activity then only waits for the popup to close and
        /// acts on its result.
        /// </summary>
        private bool dialogOpen;
        /// <summary>
        /// Set when the player quits through the options popup; ActivityIsOver passes it to scoring
        /// and triples the time estimate for distance not covered.
        /// </summary>
        private bool abandonedRace;
        /// <summary>
        /// True while the how-to-play overlay is shown; during that time Activity skips the racing
        /// logic and only watches for the dismiss and options inputs.
        /// </summary>
        private bool loadingSequence;
        /// <summary>
        /// True while the exit fade is rising; when the fade reaches full opacity Activity calls
        /// ActivityIsOver.
        /// </summary>
        private bool unload;

        private String abandon = "Abandon Race?";
        /// <summary>
        /// Screen name handed to LoadPopup for the options dialog.
        /// </summary>
        private String popup = "Screens.DialogScreen";

        /// <summary>
        /// Target position for the camera anchor sphere; CameraMovement sets it each frame to the
        /// centre of the human players' box, or to the track bounds centre on track number 0.
        /// </summary>
        private Vector3 camMoveTo = Vector3.Zero;

        /// <summary>
        /// Distance of the camera from the anchor sphere; Initialize uses it to pull the camera
        /// back from the start point, and CameraMovement recomputes it from the camera's offset
        /// before changing it.
        /// </summary>
        private float zoom = 40;
        /// <summary>
        /// Closest the camera may come when zooming in; Initialize overwrites the 30 given here
        /// with 50.
        /// </summary>
        private float minZoom = 30;
        private float maxZoom = 150;
        /// <summary>
        /// Zoom rates in units per second: zooming in moves the camera at 7, zooming out at 20.
        /// </summary>
        private float shrinkSpeed = 7;
        private float growSpeed = 20;
        /// <summary>
        /// Width scale the how-to-play overlay was given in Initialize.
        /// </summary>
        private float origScale;

        private bool onSecondFrame;
        private bool onThirdFrame;

        /// <summary>
        /// Seconds the camera keeps zooming out after every human player has become fully visible,
        /// which adds margin around them.
        /// </summary>
        private double continueGrowingFor = 1;
        /// <summary>
        /// Reference time for the grow and shrink delays, normally the moment the all-contained
        /// state began.
        /// </summary>
        private double growingStopped = 0;
        /// <summary>
        /// Extra seconds after the continue-growing period before the camera may zoom in; with the
        /// defaults shrinking can start 4 seconds after everyone became contained.
        /// </summary>
        private double startShrinkingAfter = 3;

        /// <summary>
        /// Containment result of the previous frame, used to find the frame on which all players
        /// first became contained.
        /// </summary>
        private Containments prevContained = Containments.AllDisjoint;
        /// <summary>
        /// Last zoom direction; while it is Shrink, CameraMovement retests frustum probes one
        /// radius closer so zooming in stops before the area around a player leaves the view.
        /// </summary>
        private CameraGrowth lastGrowth = CameraGrowth.None;

        private Vector3 lookAtPos = Vector3.Zero;
        private Vector3 multiply = new Vector3(3, 1, 3);
        private Vector3 newPos = Vector3.Zero;
        private Vector3 lastPos = Vector3.Zero;

        private MultiCustomAnimation mcaTest;
        private MultiCustomAnimation mcaTest2;

        /// <summary>
        /// Invisible anchor the main camera is attached to; moving it moves the camera, and the
        /// length of the camera's relative position from it is the zoom.
        /// </summary>
        private Sphere sphere = new Sphere();

        /// <summary>
        /// Checkpoint spheres at half and three quarters of a lap, built by SetupCheckPoints; a lap
        /// only counts after they and the finish sphere are touched in this order.
        /// </summary>
        private BoundingSphere middleOfLap;
        private BoundingSphere thirdQuarterOfLap;
        /// <summary>
        /// Sphere at the start point; touching it is the last stage before the finish-line crossing
        /// test.
        /// </summary>
        private BoundingSphere finishSphere;
        /// <summary>
        /// Ray from the outer to the inner road edge at the start point; its XZ line is tested
        /// against a player's movement to confirm a crossing.
        /// </summary>
        private Ray finishLine;

        // Default camera data:
        private Vector3 mOldCameraPosition;
        /// <summary>
        /// These fields hold the main camera's state as CameraChanges found it, so
        /// ResetCameraToOriginal can hand the camera back unchanged when the race ends.
        /// </summary>
        private Vector3 mOldCameraVelocity;
        private Vector3 mOldCameraRotation;
        private Vector3 mOldCameraAcceleration;
        private Vector3 mOldCameraRotVel;
        private Vector3 mOldCameraRelativePos;
        private Vector3 mOldCameraRelativeAccel;
        private Vector3 mOldCameraRelativeVel;
        private Vector3 mOldCameraRelativeRot;
        private Vector3 mOldCameraRelativeRotVel;

        /// <summary>
        /// Projection settings saved with the rest; the race switches the camera to perspective
        /// with a narrow field of view.
        /// </summary>
        private float mFieldOfView;
        private bool mOrthogonal;
        /// <summary>
        /// Whole rotation matrix saved as well as the separate rotation values, and restored with
        /// them.
        /// </summary>
        private Matrix mOldCameraRotationMatrix;


		#endregion

        /// <summary>
        /// Passes the screen name to the base Screen; all race set-up happens in Initialize.
        /// </summary>
        public MatterhornScreen()
            : base("MatterhornScreen")
        {
        }

		#region Event Methods


        #region LoadScreen
		/// <summary>
		/// Builds the race in a fixed order: scene and track first, because start lines, grid
		/// positions, checkpoints and the camera all read track points; then avatars, the HUD
		/// camera (which must exist before the overlay is placed on its layer), the camera anchor,
		/// power-ups and checkpoints, with base.Initialize last.
		/// </summary>
		public override void Initialize()
		{
            // Collects the scene's marker sprites whose names contain pos; both the track
            // constructor and the side-line generator read them.
            List<FlatRedBall.Sprite> sprPos = new List<FlatRedBall.Sprite>();
            int i;
            // A 1×1 placeholder texture; the venue switch below disposes it and loads the real
            // road texture, so a venue other than the two listed keeps the placeholder.
            Texture2D tex = new Texture2D(FlatRedBallServices.GraphicsDevice, 1, 1);

            // Loads the scene file for the current race's venue into this screen's layer;
            // mSprites, searched below for markers and start-line sprites, comes from it.
            switch (LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].venue)
            {
                case LORDELIO.Venue.Matterhorn: LoadScene("Content\\MatterhornScreen", base.mLayer);
                    break;
                case LORDELIO.Venue.Fiji: LoadScene("Content\\FijiScreen", base.mLayer);
                    break;
            }


            #region Default camera data:
            // Puts the camera tuning back to its starting values before the camera is configured;
            // minZoom becomes 50 here rather than the 30 given at its declaration.
            camMoveTo = Vector3.Zero;

            zoom = 40;
            minZoom = 50;
            shrinkSpeed = 7;
            growSpeed = 20;
            continueGrowingFor = 1;
            growingStopped = 0;
            startShrinkingAfter = 3;

            prevContained = Containments.AllDisjoint;
            lastGrowth = CameraGrowth.None;

            lookAtPos = Vector3.Zero;
            multiply = new Vector3(3, 1, 3);
            newPos = Vector3.Zero;
            lastPos = Vector3.Zero;

            // Saves the main camera's current settings and switches it to the race projection
            // before anything positions it.
            CameraChanges();
            #endregion

            LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].SetupCurrentRace();

            #region grab markers (sprites named "pos")
            // The name search is a substring match, so every sprite whose name contains pos
            // anywhere is taken as a marker.
            foreach (FlatRedBall.Sprite s in mSprites.FindAllWithNameContaining("pos"))
            {
                sprPos.Add(s);
            }
            #endregion

            switch (LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].venue)
            {
                // Swaps the placeholder for the venue's road texture, which is passed by ref to
                // the track constructor.
                case LORDELIO.Venue.Matterhorn: tex.Dispose(); tex = FlatRedBallServices.Load<Texture2D>(@"Content\Tile2c");
                    break;
                case LORDELIO.Venue.Fiji: tex.Dispose(); tex = FlatRedBallServices.Load<Texture2D>(@"Content\road");
                    break;
            }

            float curvature = 1;

            if (LORDELIO.Race.trackNumber == 0)
            {
                curvature = 1;
            }

            // Builds the track for trackNumber from the marker sprites and texture; it is then
            // added as a drawable batch so the engine draws it each frame, and Destroy removes
            // that batch again.
            LORDELIO.Race.Track = new LORDELIO.track(LORDELIO.Race.trackNumber, 5, LORDELIO.Race.direction, curvature, false, false, FlatRedBall.SpriteManager.Camera, ref tex, sprPos, ref mSprites, false, true);
            SpriteManager.AddDrawableBatch(LORDELIO.Race.Track);

            // Called before any of the code below reads the track's start index or start point.
            LORDELIO.Race.Track.PickStartLine(-1);

            // Side lines are generated with the final flag false on trackNumber 0 and true on
            // every other track.
            LORDELIO.Race.Track.GenerateSideLines(SpriteManager.Camera, ref sprPos, ref mSprites, false, true, LORDELIO.Race.trackNumber == 0 ? false : true);

            // Transparent by default; the Fiji branch sets a tan colour but then zeroes its alpha.
            SpriteManager.Camera.BackgroundColor = Color.Transparent;

            // Fiji gets a sand ground sprite centred on the track bounds, laid flat by the quarter
            // turn about X and sitting just below the road at Y -0.02; a scale of 1.33 times the
            // bounds radius makes it reach past the track on every side.
            if (LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].venue == LORDELIO.Venue.Fiji)
            {
                Texture2D tempTex = FlatRedBallServices.Load<Texture2D>(@"Content\sand2");
                Sprite background = SpriteManager.AddZBufferedSprite(tempTex);
                background.X = LORDELIO.Race.Track.boundsCenter.X;
                background.Z = LORDELIO.Race.Track.boundsCenter.Z;
                background.Y = -0.02f;
                background.ScaleX = LORDELIO.Race.Track.boundsRadius * 1.33f;
                background.ScaleY = LORDELIO.Race.Track.boundsRadius * 1.33f;
                background.RotationX = MathHelper.PiOver2;
                SpriteManager.Camera.BackgroundColor = Color.Tan;
                SpriteManager.Camera.BackgroundColor.A = 0;
            }

            SetupStartLines();

            // calculate how many meters until the end of the race
            float distanceToGo = LORDELIO.Race.Track.GetTotalDistance() * LORDELIO.Race.laps;
            // Stored on the race entry as the race's total length; every avatar also starts with
            // this value as its distanceToGo.
            LORDELIO.Competition.RaceInfo[LORDELIO.Competition.curRace].distance = distanceToGo;
            

            // Builds the starting order: places lists player indices by descending Score, with
            // ties kept in index order because a new player goes right after the last listed
            // player whose score is at least its own. Scores 5, 8 and 5 for players 0, 1 and 2
            // give places [1, 0, 2].
            List<int> places = new List<int>();

            places.Add(0);

            for (i = 1; i < LORDELIO.GameData.Player.Count; i++)
            {
                bool inserted = false;

                // Scans from the lowest-placed end; setting p to 0 ends the scan after this pass,
                // so each player is inserted exactly once.
                for (int p = places.Count - 1; p >= 0; p--)
                {
                    if (LORDELIO.GameData.Player[i].Score <= LORDELIO.GameData.Player[places[p]].Score)
                    {
                        places.Insert(p + 1, i);

                        inserted = true;

                        p = 0;
                    }
                }

                // Scored higher than everyone listed so far, so the player goes to the front.
                if (!inserted)
                {
                    places.Insert(0, i);
                }
            }

            // Resets and places every avatar; score is this player's position in places, so the
            // highest Score gets grid slot 0.
            for (i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                int score = -1;

                // Linear search for i in places; every index was inserted exactly once, so score
                // always ends between 0 and Count - 1.
                for (int p = 0; p < places.Count; p++)
                {
                    if (i == places[p])
                    {
                        score = p;
                    }
                }

                // Reinitialize and UpdateBoostAmount take the player index; ammo and boosters then
                // start at the race's per-lap allowances.
                LORDELIO.GameData.Player[i].avatar.Reinitialize(i);

                LORDELIO.GameData.Player[i].avatar.UpdateBoostAmount(i);
                
                LORDELIO.GameData.Player[i].avatar.primaryAmmo = LORDELIO.Race.primaryAmmoPerLap;
                LORDELIO.GameData.Player[i].avatar.booster = LORDELIO.Race.boostersPerLap;
                LORDELIO.GameData.Player[i].avatar.secondaryAmmo = LORDELIO.Race.secondaryAmmoPerLap;
                // Added as a drawable batch so the engine renders the avatar each frame.
                SpriteManager.AddDrawableBatch(LORDELIO.GameData.Player[i].avatar);                

                LORDELIO.GameData.Player[i].avatar.useFRBupdate = true;
                LORDELIO.GameData.Player[i].avatar.AddObjectsToManagers();
                // Clears animation loops left from any previous use of the avatar before the race
                // animations are started.
                LORDELIO.GameData.Player[i].avatar.RemoveAllMultiAnimationsLoopsNow();

                // stand
                LORDELIO.GameData.Player[i].avatar.StartAnimation(new MultiCustomAnimation("stand", AvatarAnimationPreset.Celebrate, AvatarBone.Root, true), true, true);

                // The race animations are registered under the MyAnimations names;
                // CheckPlayerMovement later looks them up by the same names to tell whether
                // walking, jumping or falling is in progress.
                LORDELIO.GameData.Player[i].avatar.StartAnimation(new MultiCustomAnimation(MyAnimations.strWalk, MyAnimations.Walk, AvatarBone.Root, true), true, false);

                LORDELIO.GameData.Player[i].avatar.StartAnimation(new MultiCustomAnimation(MyAnimations.strJump, MyAnimations.Jump, AvatarBone.Root, false, 1, TimeSpan.FromMilliseconds(1)), true, false);
                // Falling uses the SwimFreestyle preset stored under the strFall name, and all
                // fall checks look for strFall.
                LORDELIO.GameData.Player[i].avatar.StartAnimation(new MultiCustomAnimation(MyAnimations.strFall, MyAnimations.SwimFreestyle, AvatarBone.Root, false), true, false);

                LORDELIO.GameData.Player[i].avatar.StartAnimation(new MultiCustomAnimation(MyAnimations.strThrow, MyAnimations.Throw, AvatarBone.BackLower, false), true, false);

                // Race progress fields are reset so nothing carries over from an earlier race.
                LORDELIO.GameData.Player[i].avatar.finished = false;
                LORDELIO.GameData.Player[i].avatar.finishedTime = 0;

                // Grid slot comes from the starting order (0 is the front) and the avatar's
                // bounding radius.
                LORDELIO.GameData.Player[i].avatar.Position = LORDELIO.Race.Track.PolePosition(score, 4, LORDELIO.GameData.Player[i].avatar.boundingSphere.Radius);
                // Finds the track segment the avatar stands on and writes it to lastTrackPos,
                // which movement, sectors and distance tracking all start from.
                LORDELIO.Race.Track.InBoundsAnywhere(LORDELIO.GameData.Player[i].avatar.Position, Vector3.Zero, ref LORDELIO.GameData.Player[i].avatar.lastTrackPos);

                // The grid position is the first known in-bounds position, the point a fallen
                // avatar would return to.
                LORDELIO.GameData.Player[i].avatar.lastInBounds = LORDELIO.GameData.Player[i].avatar.Position;

                LORDELIO.GameData.Player[i].avatar.RotationY = 0;
                LORDELIO.GameData.Player[i].avatar.curSpeed = 0;
                LORDELIO.GameData.Player[i].avatar.Braking = 0;

                // Starts true; UpdatePlayerFinishedLap clears it when the player completes a lap.
                LORDELIO.GameData.Player[i].avatar.crossedWrongWay = true;

                LORDELIO.GameData.Player[i].avatar.curLap = 1;

                // Whole-race and per-lap distances to go; UpdatePlayerOnChangedTrackPos lowers or
                // raises them as the avatar moves between segments, and UpdatePlacement ranks
                // unfinished players by distanceToGo.
                LORDELIO.GameData.Player[i].avatar.distanceToGo = distanceToGo;
                LORDELIO.GameData.Player[i].avatar.lapDistanceToGo = LORDELIO.Race.Track.LapDist;

                // Fresh list of lap times; UpdatePlayerFinishedLap appends one per lap and sums
                // them to time the next lap.
                LORDELIO.GameData.Player[i].avatar.lapFinishedTime = new List<double>();

                // Registers the avatar in the sector of its segment; movement later moves it
                // between sector lists whenever its sector changes.
                LORDELIO.GameData.Player[i].avatar.trackSector = LORDELIO.Race.Track.GetSectorEntityIsIn(LORDELIO.GameData.Player[i].avatar.lastTrackPos);

                LORDELIO.Race.Track.AddAvatarToSector(i, LORDELIO.GameData.Player[i].avatar.trackSector);

                // Shadow and aim marker are tinted with the player's colour using additive colour;
                // the shadow is laid flat just above the ground at Y 0.01.
                LORDELIO.GameData.Player[i].avatar.shadow.ColorOperation = FlatRedBall.Graphics.ColorOperation.Add;
                LORDELIO.GameData.Player[i].avatar.shadow.Red = LORDELIO.GameData.Player[i].color.R;
                LORDELIO.GameData.Player[i].avatar.shadow.Green = LORDELIO.GameData.Player[i].color.G;
                LORDELIO.GameData.Player[i].avatar.shadow.Blue = LORDELIO.GameData.Player[i].color.B;

                LORDELIO.GameData.Player[i].avatar.shadow.Position = LORDELIO.GameData.Player[i].avatar.Position;
                LORDELIO.GameData.Player[i].avatar.shadow.Position.Y = .01f;
                LORDELIO.GameData.Player[i].avatar.shadow.RotationX = MathHelper.PiOver2;

                LORDELIO.GameData.Player[i].avatar.aim.ColorOperation = FlatRedBall.Graphics.ColorOperation.Add;
                LORDELIO.GameData.Player[i].avatar.aim.Red = LORDELIO.GameData.Player[i].color.R;
                LORDELIO.GameData.Player[i].avatar.aim.Green = LORDELIO.GameData.Player[i].color.G;
                LORDELIO.GameData.Player[i].avatar.aim.Blue = LORDELIO.GameData.Player[i].color.B;

                LORDELIO.GameData.Player[i].avatar.aim.Position = LORDELIO.GameData.Player[i].avatar.Position;
                // The aim marker floats 2.5 bounding radii above the avatar.
                LORDELIO.GameData.Player[i].avatar.aim.Position.Y += LORDELIO.GameData.Player[i].avatar.boundingSphere.Radius * 2.5f;

                LORDELIO.GameData.Player[i].avatar.SphereColor(new Color(LORDELIO.GameData.Player[i].color.R, LORDELIO.GameData.Player[i].color.G, LORDELIO.GameData.Player[i].color.B));



                // Floating text for lap and jump messages: hidden until UpdatePlayerFinishedLap or
                // JumpCompleted shows it and fades it out, named by player index and starting with
                // the sector number as its text.
                FlatRedBall.Graphics.Text txt = LORDELIO.GameData.Player[i].avatar.text;
                txt.Font = LORDELIO.MyFonts.FindByName("Traktor");
                txt.Scale = .5f;
                txt.Spacing = .5f;
                txt.Position = LORDELIO.GameData.Player[i].avatar.Position;
                txt.HorizontalAlignment = FlatRedBall.Graphics.HorizontalAlignment.Center;
                txt.Position.Y = 2.5f;
                txt.Visible = false;
                txt.Red = LORDELIO.GameData.Player[i].color.R;
                txt.Green = LORDELIO.GameData.Player[i].color.G;
                txt.Blue = LORDELIO.GameData.Player[i].color.B;
                txt.DisplayText = LORDELIO.GameData.Player[i].avatar.trackSector.ToString();
                txt.Name = i.ToString();

                // Attached keeping its current offset; turning off ParentRotationChangesRotation
                // keeps the text from rotating with the avatar.
                txt.AttachTo(LORDELIO.GameData.Player[i].avatar, true);
                txt.ParentRotationChangesRotation = false;

                // Faces each avatar toward a lane point 3 segments ahead, with the lane fraction
                // spreading players across the road by index: i = 1 gives (20 + 20) * .01 = 0.4,
                // and i = 4 wraps back to 0.2.
                Vector3 closer = LORDELIO.Race.Track.GetLaneAtPointAhead(LORDELIO.GameData.Player[i].avatar.lastTrackPos, 3, (20 + ((i % 4) * 20)) * .01f);

                LORDELIO.GameData.Player[i].avatar.SetCurrentRotation(closer);
            }



            #region make Camera for HUD
            // Second camera that draws only its own layer, with orthographic projection; after
            // being added to SpriteManager.Cameras the rest of this class reaches it as
            // Cameras[1], which holds only if exactly one camera existed before.
            Camera HUD = new Camera("HUD");  //Serves as our HUD Camera
            HUD.DrawsWorld = false;

            HUD.DrawsCameraLayer = true;
            HUD.Orthogonal = true;

            SpriteManager.Cameras.Add(HUD);

            // The HUD is built on this camera for all players.
            LORDELIO.HUD.Initialize(HUD, LORDELIO.GameData.Player);
            #endregion

            #region make UI screens like fades and howToPlay
            // Fade and how-to-play sprites go on the HUD camera's layer so they draw over the race
            // view.
            SpriteManager.AddToLayer(AvatarRace.Game1.fade, SpriteManager.Cameras[1].Layer);
            SpriteManager.AddToLayer(AvatarRace.Game1.howToPlay, SpriteManager.Cameras[1].Layer);
            // The overlay sits 2 units in front of the HUD camera; its ScaleX is 0.4 of the view
            // width at that depth, and since FlatRedBall scales are half-sizes the overlay spans
            // 80% of the width, with a matching height.
            AvatarRace.Game1.howToPlay.Position = (SpriteManager.Cameras[1].Position + SpriteManager.Cameras[1].RotationMatrix.Forward * 2f);
            AvatarRace.Game1.howToPlay.ScaleX = (Math.Abs(SpriteManager.Cameras[1].AbsoluteLeftXEdgeAt(AvatarRace.Game1.howToPlay.Z) - SpriteManager.Cameras[1].AbsoluteRightXEdgeAt(AvatarRace.Game1.howToPlay.Z)) * 0.4f);
            AvatarRace.Game1.howToPlay.ScaleY = AvatarRace.Game1.howToPlay.ScaleX;
            AvatarRace.Game1.howToPlay.RotationZ = 0f;
            origScale = AvatarRace.Game1.howToPlay.ScaleX;
            AvatarRace.Game1.howToPlay.Alpha = 1f;
            AvatarRace.Game1.howToPlay.Visible = true;
            // Starts the overlay phase; Activity holds back the race logic until a player
            // dismisses it.
            loadingSequence = true;


            // The fade sprite covers the overlay area with a 25% margin and starts fully
            // transparent; Activity raises its alpha when the race is left.
            AvatarRace.Game1.fade.Position = AvatarRace.Game1.howToPlay.Position;
            AvatarRace.Game1.fade.ScaleX = AvatarRace.Game1.howToPlay.ScaleX * 1.25f;
            AvatarRace.Game1.fade.ScaleY = AvatarRace.Game1.howToPlay.ScaleY * 1.25f;
            AvatarRace.Game1.fade.Alpha = 0;
            #endregion

            // Initial camera: at the start point, raised to Y 3 and moved 9 along Z, then pushed a
            // further zoom (40) units away from the start point along the same line, looking back
            // at it.
            SpriteManager.Camera.Position = LORDELIO.Race.Track.GetPosition(LORDELIO.Race.Track.GetStartNumber);
            SpriteManager.Camera.Position.Y = 3;
            SpriteManager.Camera.Position.Z += 9;

            Vector3 dif = LORDELIO.Race.Track.GetPosition(LORDELIO.Race.Track.GetStartNumber) - SpriteManager.Camera.Position;

            SpriteManager.Camera.Position = SpriteManager.Camera.Position - (Vector3.Normalize(dif) * zoom);

            Vector3 lookAt = LORDELIO.Race.Track.GetPosition(LORDELIO.Race.Track.GetStartNumber) - SpriteManager.Camera.Position;
            lookAt.Normalize();

            // Builds the rotation from the unit direction to the start point with world up.
            SpriteManager.Camera.SetLookAtRotationMatrix(SpriteManager.Camera.Position + lookAt, Vector3.Up);


            // The anchor sphere starts at the start point and is hidden after being added to the
            // shape manager; camMoveTo is set to its position, so the anchor stays put until
            // CameraMovement gives a new target.
            sphere.Position = LORDELIO.Race.Track.GetPosition(LORDELIO.Race.Track.GetStartNumber);
            sphere.Visible = true;
            sphere.Radius = .1f;
            sphere.Color = Color.Red;
            ShapeManager.AddSphere(sphere);
            sphere.Visible = false;

            camMoveTo = sphere.Position;

            // Attaching with the second argument true keeps the camera's world position and turns
            // its offset from the sphere into RelativePosition, whose length CameraMovement treats
            // as the zoom.
            SpriteManager.Camera.AttachTo(sphere, true);

            // One power-up per 3 units of lap length, scaled by NumberOfPowerUps as a percentage:
            // a lap of 300 with NumberOfPowerUps 50 gives 100 * 0.5 = 50. The pool is sized with
            // that count before the same number are enabled.
            float numPowerUps = LORDELIO.Race.Track.LapDist / 3;
            numPowerUps *= (LORDELIO.Race.NumberOfPowerUps / 100f);

            LORDELIO.PowerUpPool.Initialize(.33f, (int)numPowerUps);

            for (i = 0; i < (int)numPowerUps; i++)
            {
                // pick a random one to display and where to place it
                int randomPower = FlatRedBallServices.Random.Next(0, 100);
                // The roll of 0 to 99 falls into cumulative bands: with booster, primary and
                // secondary percentages of .3, .3 and .2, values up to 30 give Boost, up to 60
                // PrimaryAmmo, below 80 SecondaryAmmo and the rest Coin.
                LORDELIO.PowerUpType type = LORDELIO.PowerUpType.Boost;
                
                if(randomPower <= (100 * LORDELIO.Race.boosterPercent)){
                    type = LORDELIO.PowerUpType.Boost;
                }
                else if(randomPower <= (100 * (LORDELIO.Race.boosterPercent +  LORDELIO.Race.primaryAmmoPercent))){
                    type = LORDELIO.PowerUpType.PrimaryAmmo;
                }
                else if(randomPower < (100 * (LORDELIO.Race.boosterPercent +  LORDELIO.Race.primaryAmmoPercent +  LORDELIO.Race.secondaryAmmoPercent))){
                    type = LORDELIO.PowerUpType.SecondaryAmmo;
                }
                else
                {
                    type = LORDELIO.PowerUpType.Coin;
                }
                
                // The type's scale is passed to GetPointOnTrack when choosing a spot, and Enable
                // shows a pooled power-up of that type there.
                Vector3 PT = LORDELIO.Race.Track.GetPointOnTrack(LORDELIO.PowerUpPool.GetScale(type));
                LORDELIO.PowerUpPool.Enable(type, PT);
            }

            // Checkpoints are built after the track exists, since they read track points and
            // radii.
            SetupCheckPoints();

            base.Initialize();

            // Forces a full garbage collection and waits for finalizers, so garbage from loading
            // is collected before the first race frame.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
		}

        /// <summary>
        /// Copies every position, motion and rotation value of the main camera into the mOld
        /// fields, then switches it to a perspective view that culls models by frustum but not
        /// sprites, with a field of view of pi/16 and a 25 degree downward pitch. The position set
        /// here is replaced when Initialize places the camera at the start line.
        /// </summary>
        private void CameraChanges()
        {
            // CAMERA CONFIG
            #region Set camera stuff and save old camera stuff somewhere

            mFieldOfView = FlatRedBall.SpriteManager.Camera.FieldOfView;
            this.mOrthogonal = FlatRedBall.SpriteManager.Camera.Orthogonal;
            this.mOldCameraPosition.X = FlatRedBall.SpriteManager.Camera.X;
            this.mOldCameraPosition.Y = FlatRedBall.SpriteManager.Camera.Y;
            this.mOldCameraPosition.Z = FlatRedBall.SpriteManager.Camera.Z;
            this.mOldCameraVelocity.X = FlatRedBall.SpriteManager.Camera.XVelocity;
            this.mOldCameraVelocity.Y = FlatRedBall.SpriteManager.Camera.YVelocity;
            this.mOldCameraVelocity.Z = FlatRedBall.SpriteManager.Camera.ZVelocity;
            this.mOldCameraRotation.X = FlatRedBall.SpriteManager.Camera.RotationX;
            this.mOldCameraRotation.Y = FlatRedBall.SpriteManager.Camera.RotationY;
            this.mOldCameraRotation.Z = FlatRedBall.SpriteManager.Camera.RotationZ;
            this.mOldCameraAcceleration.X = FlatRedBall.SpriteManager.Camera.XAcceleration;
            this.mOldCameraAcceleration.Y = FlatRedBall.SpriteManager.Camera.YAcceleration;
            this.mOldCameraAcceleration.Z = FlatRedBall.SpriteManager.Camera.ZAcceleration;
            this.mOldCameraRotVel.X = FlatRedBall.SpriteManager.Camera.RotationXVelocity;
            this.mOldCameraRotVel.Y = FlatRedBall.SpriteManager.Camera.RotationYVelocity;
            this.mOldCameraRotVel.Z = FlatRedBall.SpriteManager.Camera.RotationZVelocity;
            this.mOldCameraRelativePos.X = FlatRedBall.SpriteManager.Camera.RelativeX;
            this.mOldCameraRelativePos.Y = FlatRedBall.SpriteManager.Camera.RelativeY;
            this.mOldCameraRelativePos.Z = FlatRedBall.SpriteManager.Camera.RelativeZ;
            this.mOldCameraRelativeAccel.X = FlatRedBall.SpriteManager.Camera.RelativeXAcceleration;
            this.mOldCameraRelativeAccel.Y = FlatRedBall.SpriteManager.Camera.RelativeYAcceleration;
            this.mOldCameraRelativeAccel.Z = FlatRedBall.SpriteManager.Camera.RelativeZAcceleration;
            this.mOldCameraRelativeVel.X = FlatRedBall.SpriteManager.Camera.RelativeXVelocity;
            this.mOldCameraRelativeVel.Y = FlatRedBall.SpriteManager.Camera.RelativeYVelocity;
            this.mOldCameraRelativeVel.Z = FlatRedBall.SpriteManager.Camera.RelativeZVelocity;
            this.mOldCameraRelativeRot.X = FlatRedBall.SpriteManager.Camera.RelativeRotationX;
            this.mOldCameraRelativeRot.Y = FlatRedBall.SpriteManager.Camera.RelativeRotationY;
            this.mOldCameraRelativeRot.Z = FlatRedBall.SpriteManager.Camera.RelativeRotationZ;
            this.mOldCameraRelativeRotVel.X = FlatRedBall.SpriteManager.Camera.RelativeRotationXVelocity;
            this.mOldCameraRelativeRotVel.Y = FlatRedBall.SpriteManager.Camera.RelativeRotationYVelocity;
            this.mOldCameraRelativeRotVel.Z = FlatRedBall.SpriteManager.Camera.RelativeRotationZVelocity;
            this.mOldCameraRotationMatrix = FlatRedBall.SpriteManager.Camera.RotationMatrix;


            FlatRedBall.SpriteManager.Camera.Orthogonal = false;
            FlatRedBall.SpriteManager.Camera.CameraCullMode = FlatRedBall.Graphics.CameraCullMode.None;
            FlatRedBall.SpriteManager.Camera.CameraModelCullMode = FlatRedBall.Graphics.CameraModelCullMode.Frustum;
            FlatRedBall.SpriteManager.Camera.Position.Y = 25;
            FlatRedBall.SpriteManager.Camera.Position.Z = 60;
            FlatRedBall.SpriteManager.Camera.FieldOfView = (float)Math.PI / 16;
            FlatRedBall.SpriteManager.Camera.RotationX = MathHelper.ToRadians(-25);
            #endregion
        }

        /// <summary>
        /// Reverses CameraChanges when the race ends. Detach runs first because the camera is
        /// attached to the anchor sphere, and while attached its position follows the sphere rather
        /// than the values written here.
        /// </summary>
        private void ResetCameraToOriginal()
        {
            FlatRedBall.SpriteManager.Camera.Detach();
            FlatRedBall.SpriteManager.Camera.X = this.mOldCameraPosition.X;
            FlatRedBall.SpriteManager.Camera.Y = this.mOldCameraPosition.Y;
            FlatRedBall.SpriteManager.Camera.Z = this.mOldCameraPosition.Z;
            FlatRedBall.SpriteManager.Camera.XVelocity = this.mOldCameraVelocity.X;
            FlatRedBall.SpriteManager.Camera.YVelocity = this.mOldCameraVelocity.Y;
            FlatRedBall.SpriteManager.Camera.ZVelocity = this.mOldCameraVelocity.Z;
            FlatRedBall.SpriteManager.Camera.RotationMatrix = this.mOldCameraRotationMatrix;
            FlatRedBall.SpriteManager.Camera.RotationX = this.mOldCameraRotation.X;
            FlatRedBall.SpriteManager.Camera.RotationY = this.mOldCameraRotation.Y;
            FlatRedBall.SpriteManager.Camera.RotationZ = this.mOldCameraRotation.Z;
            FlatRedBall.SpriteManager.Camera.XAcceleration = this.mOldCameraAcceleration.X;
            FlatRedBall.SpriteManager.Camera.YAcceleration = this.mOldCameraAcceleration.Y;
            FlatRedBall.SpriteManager.Camera.ZAcceleration = this.mOldCameraAcceleration.Z;
            FlatRedBall.SpriteManager.Camera.RotationXVelocity = this.mOldCameraRotVel.X;
            FlatRedBall.SpriteManager.Camera.RotationYVelocity = this.mOldCameraRotVel.Y;
            FlatRedBall.SpriteManager.Camera.RotationZVelocity = this.mOldCameraRotVel.Z;
            FlatRedBall.SpriteManager.Camera.RelativeX = this.mOldCameraRelativePos.X;
            FlatRedBall.SpriteManager.Camera.RelativeY = this.mOldCameraRelativePos.Y;
            FlatRedBall.SpriteManager.Camera.RelativeZ = this.mOldCameraRelativePos.Z;
            FlatRedBall.SpriteManager.Camera.RelativeXAcceleration = this.mOldCameraRelativeAccel.X;
            FlatRedBall.SpriteManager.Camera.RelativeYAcceleration = this.mOldCameraRelativeAccel.Y;
            FlatRedBall.SpriteManager.Camera.RelativeZAcceleration = this.mOldCameraRelativeAccel.Z;
            FlatRedBall.SpriteManager.Camera.RelativeXVelocity = this.mOldCameraRelativeVel.X;
            FlatRedBall.SpriteManager.Camera.RelativeYVelocity = this.mOldCameraRelativeVel.Y;
            FlatRedBall.SpriteManager.Camera.RelativeZVelocity = this.mOldCameraRelativeVel.Z;
            FlatRedBall.SpriteManager.Camera.RelativeRotationX = this.mOldCameraRelativeRot.X;
            FlatRedBall.SpriteManager.Camera.RelativeRotationY = this.mOldCameraRelativeRot.Y;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZ = this.mOldCameraRelativeRot.Z;
            FlatRedBall.SpriteManager.Camera.RelativeRotationXVelocity = this.mOldCameraRelativeRotVel.X;
            FlatRedBall.SpriteManager.Camera.RelativeRotationYVelocity = this.mOldCameraRelativeRotVel.Y;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZVelocity = this.mOldCameraRelativeRotVel.Z;
            FlatRedBall.SpriteManager.Camera.FieldOfView = mFieldOfView;
            FlatRedBall.SpriteManager.Camera.Orthogonal = mOrthogonal;
        }

        #endregion

        /// <summary>
        /// Positions the scene's start-line sprites from the track's start index: two marker
        /// sprites just outside the inner and outer edges and a flat line sprite across the road,
        /// all three hidden on trackNumber 0. FindByName must find sprites with these names in the
        /// loaded scene.
        /// </summary>
        private void SetupStartLines()
        {
            #region position start line sprites
            Sprite spriteL = mSprites.FindByName("oldspiceL"); 
            Sprite spriteR = mSprites.FindByName("oldspiceR");

            // Each marker is pushed 0.75 units past its edge point along the direction from
            // GetStart to that edge, so it stands beside the road rather than on it.
            spriteL.Position = LORDELIO.Race.Track.GetInnerPoint(LORDELIO.Race.Track.GetStartNumber) + Vector3.Normalize(LORDELIO.Race.Track.GetInnerPoint(LORDELIO.Race.Track.GetStartNumber) - LORDELIO.Race.Track.GetStart) * .75f;
            spriteR.Position = LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetStartNumber) + Vector3.Normalize(LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetStartNumber) - LORDELIO.Race.Track.GetStart) * .75f;

            spriteL.ScaleX = spriteL.ScaleY = spriteR.ScaleX = spriteR.ScaleY = .75f;

            // Raised by the same 0.75 as their half-height scale, so their bottom edges sit at Y
            // 0.
            spriteL.Position.Y = .75f;
            spriteR.Position.Y = .75f;
            #endregion

            #region start line
            Sprite sprite = mSprites.FindByName("start1");
            // Converted to z-buffered so it sorts against the 3D track, and placed at Y 0.005,
            // just above the road surface.
            SpriteManager.ConvertToZBufferedSprite(sprite);
            sprite.Visible = true;
            sprite.Position = LORDELIO.Race.Track.GetPosition(LORDELIO.Race.Track.GetStartNumber);
            sprite.Position.Y = .005f;
            sprite.ScaleY = .5f;
            // ScaleX is a half-width, so the line spans twice the track radius at the start point.
            sprite.ScaleX = LORDELIO.Race.Track.GetRadius(LORDELIO.Race.Track.GetStartNumber);

            // Turns the line about Y by the negated atan2 of the outer-minus-inner vector, so its
            // length runs from one road edge to the other.
            sprite.RotationY = -(float)Math.Atan2(((LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetStartNumber).Z - LORDELIO.Race.Track.GetInnerPoint(LORDELIO.Race.Track.GetStartNumber).Z)), (LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetStartNumber).X - LORDELIO.Race.Track.GetInnerPoint(LORDELIO.Race.Track.GetStartNumber).X));

            if (LORDELIO.Race.trackNumber == 0)
            {
                mSprites.FindByName("oldspiceL").Visible = false;
                mSprites.FindByName("oldspiceR").Visible = false;
                mSprites.FindByName("start1").Visible = false;
            }
            #endregion
        }

        /// <summary>
        /// Builds the checkpoint spheres from track indices counted on from the start index,
        /// wrapping past collideCount back to the front. With collideCount 80 and start 60, the
        /// half point is 60 + 40 = 100, wrapped to 20, and the three-quarter point is 60 + 60 =
        /// 120, wrapped to 40. Each sphere's radius is the track radius at its point.
        /// </summary>
        private void SetupCheckPoints()
        {
            // half way point
            int half = LORDELIO.Race.Track.GetStartNumber + LORDELIO.Race.Track.collideCount / 2;
            if (half >= LORDELIO.Race.Track.collideCount)
            {
                half -= LORDELIO.Race.Track.collideCount;
            }

            // The three-quarter product is truncated to an int before the wrap.
            int third = LORDELIO.Race.Track.GetStartNumber + (int)(LORDELIO.Race.Track.collideCount * (3.0f/4));
            if (third >= LORDELIO.Race.Track.collideCount)
            {
                third -= LORDELIO.Race.Track.collideCount;
            }

            middleOfLap = new BoundingSphere(LORDELIO.Race.Track.GetPosition(half), LORDELIO.Race.Track.GetRadius(half));
            thirdQuarterOfLap = new BoundingSphere(LORDELIO.Race.Track.GetPosition(third), LORDELIO.Race.Track.GetRadius(third));
            finishSphere = new BoundingSphere(LORDELIO.Race.Track.GetPosition(LORDELIO.Race.Track.GetStartNumber), LORDELIO.Race.Track.GetRadius(LORDELIO.Race.Track.GetStartNumber));

            // Ray from the outer edge point toward the inner one; GetFinishLineStatus takes its
            // position and position plus direction as two points on the line.
            finishLine = new Ray(LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetStartNumber), LORDELIO.Race.Track.GetInnerPoint(LORDELIO.Race.Track.GetStartNumber) - LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetStartNumber));

        }

        /// <summary>
        /// Returns the next checkpoint stage the player has just reached, or 0: from status 0
        /// touching the half-lap sphere returns 1, from 1 the three-quarter sphere returns 2, and
        /// from 2 the finish sphere returns 3 only when the line through the player's position and
        /// that position minus twice lastMovement meets the finish line in XZ. From status 3 no
        /// branch matches, so 0 comes back until the status is reset. Each sphere is first moved to
        /// the avatar's height so jump height does not matter.
        /// </summary>
        private int GetFinishLineStatus(int p, Vector3 lastMovement)
        {
            if (LORDELIO.GameData.Player[p].avatar.finishedLineStatus < 1)
            {
                middleOfLap.Center.Y = LORDELIO.GameData.Player[p].avatar.boundingSphere.Center.Y;
                if (middleOfLap.Contains(LORDELIO.GameData.Player[p].avatar.boundingSphere) != ContainmentType.Disjoint)
                {
                    return 1;
                }
            }
            else if (LORDELIO.GameData.Player[p].avatar.finishedLineStatus < 2)
            {
                thirdQuarterOfLap.Center.Y = LORDELIO.GameData.Player[p].avatar.boundingSphere.Center.Y;
                if (thirdQuarterOfLap.Contains(LORDELIO.GameData.Player[p].avatar.boundingSphere) != ContainmentType.Disjoint)
                {
                    return 2;
                }
            }
            else if (LORDELIO.GameData.Player[p].avatar.finishedLineStatus < 3)
            {
                finishSphere.Center.Y = LORDELIO.GameData.Player[p].avatar.boundingSphere.Center.Y;
                if (finishSphere.Contains(LORDELIO.GameData.Player[p].avatar.boundingSphere) != ContainmentType.Disjoint)
                {
                    Vector3 intersection = LORDELIO.GameData.Vector3Max;
                    if (LORDELIO.Algebra.IntersectionOfTwoLinesXZ(LORDELIO.GameData.Player[p].avatar.Position, LORDELIO.GameData.Player[p].avatar.Position - lastMovement * 2,
                        finishLine.Position, finishLine.Position + finishLine.Direction, out intersection))
                    {
                        return 3;
                    }
                }
            }

            return 0;
        }

		#region Activity
		/// <summary>
		/// Per-frame driver, in a set order: a signed-out player ends the race at once; an open
		/// dialog freezes everything except handling its result; the overlay or exit fade
		/// short-circuits the frame before the racing logic; otherwise the countdown or race update
		/// runs, then the camera, then the options button check. base.Activity is called on every
		/// path except the sign-out one.
		/// </summary>
		public override void Activity(bool firstTimeCalled)
		{
            if (AvatarRace.Game1.signedOutAPlayer)
            {
                // ActivityIsOver sends the game to the main menu when signedOutAPlayer is set.
                ActivityIsOver();
                return;
            }

            if (dialogOpen)
            {
                // Waits for the popup to close before reading its Result.
                if (!DialogScreen.isUp)
                {
                    // Quit: hides the overlay, starts the exit fade at 0.25 alpha per second (four
                    // seconds to opaque), marks the race finished now so timing and scoring stop,
                    // freezes every avatar's animations and flags the race as abandoned for
                    // ActivityIsOver.
                    if (DialogScreen.Result == DlgResult.Yes)
                    {
                        AvatarRace.Game1.howToPlay.AlphaRate = 0f;
                        AvatarRace.Game1.howToPlay.Alpha = 1f;
                        AvatarRace.Game1.howToPlay.Visible = false;
                        loadingSequence = false;

                        AvatarRace.Game1.fade.Visible = true;
                        AvatarRace.Game1.fade.Alpha = 0f;
                        AvatarRace.Game1.fade.AlphaRate = .25f;
                        unload = true;

                        LORDELIO.Race.raceFinished = true;
                        LORDELIO.Race.raceFinishedTime = TimeManager.CurrentTime;

                        for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
                        {
                            LORDELIO.GameData.Player[i].avatar.StopAllMultiAnimationLoopsNow();
                        }

                        abandonedRace = true;
                    }
                    else if (DialogScreen.Result == DlgResult.No)
                    {
                        // The No button is labelled with the sound state, so choosing it toggles
                        // sound: any volume below 100 becomes 100, and 100 becomes 0.
                        if (LORDELIO.GameData.SoundVolume < 100)
                        {
                            LORDELIO.GameData.SoundVolume = 100;
                        }
                        else
                        {
                            LORDELIO.GameData.SoundVolume = 0;
                        }
                    }

                    // Cleared whatever the result, so the next frame returns to normal handling.
                    dialogOpen = false;
                }
            }
            else
            {
                // On the first frame the overlay branch is skipped, so the countdown or race
                // update runs once before the overlay takes over.
                if (!firstTimeCalled)
                {
                    if (loadingSequence || unload)
                    {
                        // Damps the anchor's velocity by 0.7 times the frame time each frame
                        // (about 0.011 at 60 frames per second), so the camera barely drifts while
                        // the overlay or fade is shown.
                        sphere.Velocity *= .7f * TimeManager.SecondDifference;

                        if (loadingSequence)
                        {
                            // Any player's Enter-equivalent starts the overlay fading at -0.33
                            // alpha per second, about three seconds to clear, and plays sound 5
                            // outside track number 0; the empty catch ignores any failure from
                            // that sound.
                            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
                            {
                                if (LORDELIO.ControllerInput.IsEquivalentPressed(Keys.Enter, LORDELIO.GameData.Player[i].pIndex))
                                {
                                    AvatarRace.Game1.howToPlay.AlphaRate = -.33f;
                                    if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.Race.Track.number != 0)
                                    {
                                        try
                                        {
                                            LORDELIO.GameSounds.Sounds[5].Play();
                                        }
                                        catch { }
                                    }
                                }
                                // Escape-equivalent opens the options dialog on the HUD camera for
                                // that player's controller; No shows the current sound state,
                                // which the result handling above toggles.
                                if (LORDELIO.ControllerInput.IsEquivalentPressed(Keys.Escape, LORDELIO.GameData.Player[i].pIndex))
                                {
                                    dialogOpen = true;
                                    DialogScreen.use3D = true;
                                    DialogScreen.controller = LORDELIO.GameData.Player[i].pIndex;
                                    DialogScreen.Camera = 1;
                                    DialogScreen.ResetTexts();
                                    DialogScreen.Text = "GAME OPTIONS:";
                                    DialogScreen.Yes = "Quit Race";
                                    if (LORDELIO.GameData.SoundVolume == 0)
                                    {
                                        DialogScreen.No = "Sound OFF";
                                    }
                                    else
                                    {
                                        DialogScreen.No = "Sound ON";
                                    }
                                    LoadPopup(popup, false);
                                }
                            }
                        }
                        // Keeps the fade rising every frame while unloading.
                        if (unload)
                        {
                            AvatarRace.Game1.fade.AlphaRate = .25f;
                        }
                        // Overlay fully faded: it is clamped and hidden and the overlay phase
                        // ends, so the race logic runs from the next frame.
                        if (AvatarRace.Game1.howToPlay.Alpha <= 0)
                        {
                            AvatarRace.Game1.howToPlay.Alpha = 0f;
                            AvatarRace.Game1.howToPlay.AlphaRate = 0f;
                            AvatarRace.Game1.howToPlay.Visible = false;
                            loadingSequence = false;
                        }
                        // Fade fully opaque: the screen ends here.
                        if (AvatarRace.Game1.fade.Alpha >= 1)
                        {
                            AvatarRace.Game1.fade.Alpha = 1f;
                            AvatarRace.Game1.fade.AlphaRate = 0f;
                            unload = false;
                            ActivityIsOver();
                        }
                        else if (TimeManager.CurrentTime > LORDELIO.Race.raceFinishedTime + 5)
                        {
                            AvatarRace.Game1.fade.AlphaRate = .25f;
                            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
                            {
                                LORDELIO.GameData.Player[i].avatar.StopAllMultiAnimationLoopsNow();
                            }
                        }

                        // Returns early so no racing, camera or options-button logic runs during
                        // the overlay or the exit fade.
                        base.Activity(firstTimeCalled);
                        return;
                    }
                }

                if (LORDELIO.Race.startedRace)
                {
                    #region start animations and sounds
                    // ShowTime is called on every frame of the window from one to two seconds
                    // after the start.
                    if (TimeManager.CurrentTime > LORDELIO.Race.raceStart + 1 && TimeManager.CurrentTime < LORDELIO.Race.raceStart + 2)
                    {
                        //ready...
                        LORDELIO.HUD.ShowTime(.5f, .5f, -6, Color.Black);
                    }

                    #endregion

                    #region Racing in progress
                    // Race time in seconds from raceStart, rounded to hundredths; it is only
                    // updated after the first second.
                    if (TimeManager.CurrentTime > LORDELIO.Race.raceStart + 1)
                    {
                        LORDELIO.Race.curRaceTime = Math.Round(TimeManager.CurrentTime - LORDELIO.Race.raceStart, 2);
                    }

                    // Avatar input, physics and placement for all players, then the power-up pool.
                    CheckPlayerMovement();
                    LORDELIO.PowerUpPool.Update();
                    #endregion
                }
                else
                {
                    #region Pre-race
                    // Before the start, raceStart works as a countdown counter advanced by frame
                    // time; the HUD is told each time its whole-second floor changes, and when
                    // that floor reaches 0 the race starts and raceStart becomes the real start
                    // time. Starting from -3.4 the floor goes -4, -3, -2, -1, 0 over about 3.4
                    // seconds.
                    int curTime = (int)Math.Floor(LORDELIO.Race.raceStart);
                    LORDELIO.Race.raceStart += TimeManager.SecondDifference;
                    if (curTime != (int)Math.Floor(LORDELIO.Race.raceStart))
                    {
                        curTime = (int)Math.Floor(LORDELIO.Race.raceStart);
                        // On track number 0 the countdown is cut short: reaching -3 counts as 0,
                        // so the race starts straight away.
                        if (LORDELIO.Race.Track.number == 0 && curTime == -3)
                        {
                            curTime = 0;
                        }

                        LORDELIO.HUD.UpdateStart(curTime);

                        if (curTime == 0)
                        {
                            LORDELIO.Race.startedRace = true;
                            LORDELIO.Race.raceStart = TimeManager.CurrentTime;
                        }
                    }
                    #endregion
                }
                // The camera is updated in both pre-race and race frames.
                CameraMovement();

                // Back or Start on the controlling player's pad opens the same options dialog that
                // Escape opens during the overlay.
                if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.Back) || InputManager.Xbox360GamePads[(int)LORDELIO.GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.Start))
                {
                    dialogOpen = true;
                    DialogScreen.use3D = true;
                    DialogScreen.controller = LORDELIO.GameData.controllingPlayer;
                    DialogScreen.Camera = 1;
                    DialogScreen.ResetTexts();
                    DialogScreen.Text = "GAME OPTIONS:";
                    DialogScreen.Yes = "Quit Race";
                    if (LORDELIO.GameData.SoundVolume == 0)
                    {
                        DialogScreen.No = "Sound OFF";
                    }
                    else
                    {
                        DialogScreen.No = "Sound ON";
                    }
                    LoadPopup(popup, false);
                }
            }

            base.Activity(firstTimeCalled);
		}

        #region CheckPlayerMovement
        /// <summary>
        /// Steps every player once per frame in a fixed order: torso collisions, health
        /// regeneration and weapons, sprint state, braking, steering target, jump phases, fall
        /// handling, translation with bounds and sector tracking, then rotation toward the target;
        /// UpdatePlacement runs after all players. Player i sees this frame's heading for players
        /// before it and last frame's for players after it. Humans use the Xbox 360 pad at their
        /// pIndex, while AI players get matching decisions from random rolls and track lookups.
        /// </summary>
        private void CheckPlayerMovement()
        {
            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                #region Collision
                // For each other player whose torso overlaps, collideHeading adds that player's
                // velocity at weight 0.5 and a push away from it scaled by its speed at weight 1;
                // the player's own velocity then joins at weight 1 and the sum is divided by the
                // weights. A neighbour on the +Z side moving +X at speed 4, with this player
                // moving +X at 2, gives (4,0,0) - (0,0,4) + (2,0,0) = (6,0,-4) over 2.5, or
                // (2.4,0,-1.6) per second.
                Vector3 collideHeading = Vector3.Zero;
                float num = 0;

                for (int j = 0; j < LORDELIO.GameData.Player.Count; j++)
                {
                    if (i != j) // there's no point to check your avatar against itself...
                    {
                        if (LORDELIO.GameData.Player[i].avatar.Torso.Contains(LORDELIO.GameData.Player[j].avatar.Torso) != ContainmentType.Disjoint)
                        {
                            if (LORDELIO.GameData.Player[j].avatar.heading != Vector3.Zero)
                            {
                                collideHeading += Vector3.Normalize(LORDELIO.GameData.Player[j].avatar.heading) * LORDELIO.GameData.Player[j].avatar.curSpeed;
                                num += .5f;
                            }
                            Vector3 moveAwayFrom = LORDELIO.GameData.Player[j].avatar.Position - LORDELIO.GameData.Player[i].avatar.Position;
                            // Flattened so the push stays horizontal.
                            moveAwayFrom.Y = 0;
                            collideHeading -= Vector3.Normalize(moveAwayFrom) * LORDELIO.GameData.Player[j].avatar.curSpeed;
                            num += 1;

                            LORDELIO.GameData.Player[i].avatar.collided = true;
                        }
                    }
                }
                #endregion //Collision

                #region position after collision
                if (collideHeading != Vector3.Zero)
                {
                    if (LORDELIO.GameData.Player[i].avatar.heading != Vector3.Zero)
                    {
                        collideHeading += (Vector3.Normalize(LORDELIO.GameData.Player[i].avatar.heading) * LORDELIO.GameData.Player[i].avatar.curSpeed);
                        num += 1;
                    }
                    collideHeading /= num; // do a weighted average
                    // Scaled by frame time because it replaces toMove, which is a per-frame
                    // displacement.
                    collideHeading *= TimeManager.SecondDifference;
                }
                else
                {
                    // No net push, even if torsos overlap, so the player moves normally this
                    // frame.
                    LORDELIO.GameData.Player[i].avatar.collided = false;
                }
                #endregion

                #region Check heading and regenerate health

                // Cleared here and set again by the movement step, so players processed later this
                // frame see this player's new value.
                LORDELIO.GameData.Player[i].avatar.heading = Vector3.Zero;

                // Regeneration spends booster time to restore health at boostAmount per second
                // while health is below 100 and more than one frame of booster is left. Near the
                // top it fills exactly to 100 and charges only the share needed: health 99.9 with
                // boostAmount 20 costs 0.1 / 20 = 0.005 booster.
                if (LORDELIO.GameData.Player[i].avatar.health < 100 && LORDELIO.GameData.Player[i].avatar.booster > TimeManager.SecondDifference)
                {
                    if (LORDELIO.GameData.Player[i].avatar.health < 100 - (TimeManager.SecondDifference * LORDELIO.GameData.Player[i].avatar.boostAmount))
                    {
                        LORDELIO.GameData.Player[i].avatar.health += TimeManager.SecondDifference * LORDELIO.GameData.Player[i].avatar.boostAmount;
                        LORDELIO.GameData.Player[i].avatar.booster -= TimeManager.SecondDifference;
                    }
                    else
                    {
                        LORDELIO.GameData.Player[i].avatar.booster -= (100 - LORDELIO.GameData.Player[i].avatar.health) / LORDELIO.GameData.Player[i].avatar.boostAmount;
                        LORDELIO.GameData.Player[i].avatar.health += 100 - LORDELIO.GameData.Player[i].avatar.health;
                    }
                }

                // Weapon handling takes the player index and runs every frame whatever the sprint
                // or jump state.
                LORDELIO.GameData.Player[i].avatar.ThrowingSnowball(i);
                LORDELIO.GameData.Player[i].avatar.FiringSecondary(i);
                #endregion

                #region Sprint
                bool sprint = false; //This is our bool describing whether you are running or not

                bool endurance = false; // This is our bool that tells if you are running way too much
                #region avatar sprint. Controller and AI input handling.
                if (!LORDELIO.GameData.Player[i].avatar.finished && !LORDELIO.Race.raceFinished) //Can't run if you aren't in the race, or if the race is over
                {
                    // StartSprintAt of 999999 means no boost request is pending; any other value
                    // is the time the boost button was pressed or the current sprint was started
                    // or extended.
                    if (LORDELIO.GameData.Player[i].avatar.StartSprintAt == 999999)
                    {
                        if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                        {
                            // A fresh press of right shoulder or B with at least one booster
                            // records the press time; holding either button while not sprinting
                            // and with health above 66 gives endurance running for this frame
                            // only.
                            if ((InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonPushed(Xbox360GamePad.Button.RightShoulder) ||
                                InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonPushed(Xbox360GamePad.Button.B)) &&
                                LORDELIO.GameData.Player[i].avatar.booster >= 1)
                            {
                                LORDELIO.GameData.Player[i].avatar.StartSprintAt = TimeManager.CurrentTime;
                            }
                            else if ((InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonDown(Xbox360GamePad.Button.RightShoulder) ||
                                      InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonDown(Xbox360GamePad.Button.B)) &&
                                     !LORDELIO.GameData.Player[i].avatar.isSprinting && LORDELIO.GameData.Player[i].avatar.health > 66)
                            {
                                endurance = true;
                            }

                        }
                        else //AI Player
                        {
                            // An AI with a booster considers boosting only when the clock's
                            // millisecond part is 10 or less, roughly once a second, and only at
                            // top speed or when not in first place. The roll Next(0, 100) > 65 + 5
                            // * ranking succeeds for 34 of the 100 values at ranking 0 and 24 at
                            // ranking 2.
                            if (LORDELIO.GameData.Player[i].avatar.booster >= 1 && Math.Round(TimeManager.CurrentTime, 3) * 1000 % 1000 <= 10 &&
                                (LORDELIO.GameData.Player[i].avatar.curSpeed >= LORDELIO.GameData.Player[i].avatar.MaxSpeed || LORDELIO.GameData.Player[i].avatar.currentPlace > 1))
                            {
                                if (FlatRedBallServices.Random.Next(0, 100) > 65 + (5 * (int)LORDELIO.GameData.Player[i].ranking))
                                {
                                    LORDELIO.GameData.Player[i].avatar.StartSprintAt = TimeManager.CurrentTime;
                                }
                            }
                        }
                    }
                    else
                    {
                        // After a 0.4 second wait the press is resolved: a button still held
                        // becomes endurance running and clears the request, while a released
                        // button spends one booster and starts a sprint. AI players never count as
                        // holding, so their requests become sprints whenever a booster is left.
                        if (TimeManager.CurrentTime >= LORDELIO.GameData.Player[i].avatar.StartSprintAt + .4)
                        {
                            if (!LORDELIO.GameData.Player[i].avatar.isSprinting) //Now we just set that you can sprint or not depending on the controller input
                            {
                                bool sprintButtonHeld = false;

                                if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                                {
                                    if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonDown(Xbox360GamePad.Button.RightShoulder) ||
                                        InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonDown(Xbox360GamePad.Button.B))
                                    {
                                        sprintButtonHeld = true;
                                    }
                                }
                                else
                                {
                                    //AI not handled here
                                    sprintButtonHeld = false;
                                }

                                if (sprintButtonHeld)
                                {
                                    endurance = true;

                                    LORDELIO.GameData.Player[i].avatar.StartSprintAt = 999999; //prepare it for when sprint is set again

                                    if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                                    {
                                        LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.Endurance);
                                    }

                                }
                                else if (LORDELIO.GameData.Player[i].avatar.booster >= 1)
                                {
                                    // Boosters are spent here and when extending a sprint; with
                                    // none left the request is simply dropped.
                                    LORDELIO.GameData.Player[i].avatar.booster -= 1;
                                    LORDELIO.GameData.Player[i].avatar.isSprinting = true;
                                    sprint = true;

                                    if (LORDELIO.GameData.SoundVolume > 0)
                                    {
                                        LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.Booster);
                                    }
                                }
                                else
                                {
                                    LORDELIO.GameData.Player[i].avatar.StartSprintAt = 999999;
                                }
                            }
                            else if (TimeManager.CurrentTime < LORDELIO.GameData.Player[i].avatar.StartSprintAt + (LORDELIO.GameData.Player[i].avatar.Endurance * LORDELIO.GameData.Player[i].avatar.Sprint))
                            {
                                // Still within the sprint, which lasts Endurance times Sprint
                                // seconds from StartSprintAt; Endurance 2 and Sprint 1.5 give 3
                                // seconds.
                                sprint = true;

                                LORDELIO.GameData.Player[i].avatar.shadow.Visible = !LORDELIO.GameData.Player[i].avatar.shadow.Visible; //Makes your shadow blink when sprinting!

                                #region More Boosting if pushed before sprinting over

                                // Pressing right shoulder again, or the AI's random roll, restarts
                                // the sprint window from now at a cost of two boosters; with fewer
                                // than two the press does nothing.
                                bool wantMoreBoost = false;

                                if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                                {
                                    if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonPushed(Xbox360GamePad.Button.RightShoulder))
                                    {
                                        wantMoreBoost = true;
                                    }
                                }
                                else //AI Player
                                {
                                    if (FlatRedBallServices.Random.Next(0, 100) > 65 + (5 * (int)LORDELIO.GameData.Player[i].ranking))
                                    {
                                        wantMoreBoost = true;
                                    }
                                }

                                if (wantMoreBoost)
                                {
                                    if (LORDELIO.GameData.Player[i].avatar.booster >= 2)
                                    {
                                        LORDELIO.GameData.Player[i].avatar.StartSprintAt = TimeManager.CurrentTime;
                                        LORDELIO.GameData.Player[i].avatar.booster -= 2;
                                    }
                                }
                                #endregion

                            }
                            else //Sprint has ended
                            {
                                // Sprint over: the request is cleared, the boost effect removed
                                // and the shadow left visible after blinking.
                                LORDELIO.GameData.Player[i].avatar.StartSprintAt = 999999;
                                LORDELIO.GameData.Player[i].avatar.isSprinting = false; //Removes the effects of the boost
                                LORDELIO.GameData.Player[i].avatar.shadow.Visible = true;
                            }
                        }
                        else
                        {
                            // During the 0.4 second wait after an extension isSprinting is still
                            // set, so the sprint carries on.
                            if (LORDELIO.GameData.Player[i].avatar.isSprinting)
                            {
                                sprint = true;

                                LORDELIO.GameData.Player[i].avatar.shadow.Visible = !LORDELIO.GameData.Player[i].avatar.shadow.Visible;
                            }
                        }
                    }
                }
                #endregion
                #endregion

                #region Brake
                // Holding A sets jump, which starts or chains jumps, shapes the spin animation
                // while held, raises health cost and turns a late landing into a fall.
                bool jump = false;

                if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI && InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonDown(Xbox360GamePad.Button.A))
                {
                    jump = true;
                }

                // dontDoMovement stays true only when the player is neither braking nor coasting;
                // the walking code then starts or tunes the walk animation, and otherwise stops
                // it.
                bool dontDoMovement = true;

                float angleToTurnOf = -9999;
                // Target yaw before this frame's steering update; the airborne spin compares it
                // with the new target to see how far the stick moved this frame.
                float targetRot = LORDELIO.GameData.Player[i].avatar.targetRot.Y;

                bool brakePushed = false;
                bool brakeHeld = false;

                if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                {
                    if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonPushed(Xbox360GamePad.Button.LeftShoulder))
                    {
                        brakePushed = true;
                    }
                    if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].ButtonDown(Xbox360GamePad.Button.LeftShoulder))
                    {
                        brakeHeld = true;
                    }
                }

                // A fresh left-shoulder press takes an immediate bite: Braking becomes a quarter
                // of MaxSpeed and speed drops by Braking times Accelerate per second for this
                // frame, clamped at 0.
                if (brakePushed)
                {
                    dontDoMovement = false;
                    if (LORDELIO.GameData.Player[i].avatar.curSpeed > 0)
                    {
                        LORDELIO.GameData.Player[i].avatar.Braking = LORDELIO.GameData.Player[i].avatar.MaxSpeed * .25f;
                        LORDELIO.GameData.Player[i].avatar.curSpeed -= LORDELIO.GameData.Player[i].avatar.Braking * LORDELIO.GameData.Player[i].avatar.Accelerate * TimeManager.SecondDifference;
                        if (LORDELIO.GameData.Player[i].avatar.curSpeed < 0)
                        {
                            LORDELIO.GameData.Player[i].avatar.curSpeed = 0;
                        }
                    }
                }

                // Holding the brake, having finished, or the race being over ramps Braking up by
                // Accelerate squared per second to a cap of MaxSpeed times Accelerate squared,
                // slows the player by Braking times Accelerate per second, and cancels any sprint
                // or endurance; otherwise Braking is reset to 0.
                if (brakeHeld || LORDELIO.GameData.Player[i].avatar.finished || LORDELIO.Race.raceFinished)
                {
                    dontDoMovement = false;
                    if (LORDELIO.GameData.Player[i].avatar.curSpeed > 0)
                    {
                        LORDELIO.GameData.Player[i].avatar.StopMultiAnimationLoopNow(MyAnimations.strWalk);

                        if (LORDELIO.GameData.Player[i].avatar.Braking < LORDELIO.GameData.Player[i].avatar.MaxSpeed * LORDELIO.GameData.Player[i].avatar.Accelerate * LORDELIO.GameData.Player[i].avatar.Accelerate)
                        {
                            LORDELIO.GameData.Player[i].avatar.Braking += LORDELIO.GameData.Player[i].avatar.Accelerate * LORDELIO.GameData.Player[i].avatar.Accelerate * TimeManager.SecondDifference;
                        }
                        else
                        {
                            LORDELIO.GameData.Player[i].avatar.Braking = LORDELIO.GameData.Player[i].avatar.MaxSpeed * LORDELIO.GameData.Player[i].avatar.Accelerate * LORDELIO.GameData.Player[i].avatar.Accelerate;
                        }

                        LORDELIO.GameData.Player[i].avatar.curSpeed -= LORDELIO.GameData.Player[i].avatar.Braking * LORDELIO.GameData.Player[i].avatar.Accelerate * TimeManager.SecondDifference;
                        if (LORDELIO.GameData.Player[i].avatar.curSpeed < 0)
                        {
                            LORDELIO.GameData.Player[i].avatar.curSpeed = 0;
                        }

                        LORDELIO.GameData.Player[i].avatar.isSprinting = false;
                        LORDELIO.GameData.Player[i].avatar.StartSprintAt = 999999;
                        LORDELIO.GameData.Player[i].avatar.shadow.Visible = true;
                        sprint = false;
                        endurance = false;
                    }
                }
                else
                {
                    LORDELIO.GameData.Player[i].avatar.Braking = 0;
                }
                #endregion

                #region Check heading
                bool tryToMove = false;

                int randomOdds;
                float laneAmt;

                Vector3 tempWantTo;

                Matrix rotAboutY;
                Matrix facing;

                Vector3 unitHeading;
                Vector3 sumHeading;

                // Humans steer with the left stick, whose angle becomes a yaw offset from the
                // camera's forward direction; with the stick centred tryToMove stays false and the
                // previous target yaw is kept.
                if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                {
                    if (InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].LeftStick.Magnitude > 0)
                    {
                        tryToMove = true;
                    }

                    // rotate about the Y axis by the angle we want to turn toward
                    angleToTurnOf = (float)(-MathHelper.PiOver2 + InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].LeftStick.Angle);
                }
                else
                {
                    // AI players steer toward a lane point randomOdds segments ahead, with laneAmt
                    // of 0.20 to 0.37 plus i % 4 times 0.10 to 0.19 spreading them across the
                    // road. On track number 0 the look-ahead is a random -8 to 4 segments, with 0
                    // turned into -1, and the lane fraction 0.05 to 0.94.
                    randomOdds = 3;
                    laneAmt = (FlatRedBallServices.Random.Next(20, 38) + ((i % 4) * FlatRedBallServices.Random.Next(10, 20))) * .01f;
                    if (LORDELIO.Race.Track.number == 0)
                    {
                        randomOdds = FlatRedBallServices.Random.Next(-8, 5);
                        if (randomOdds == 0) { randomOdds = -1; }

                        laneAmt = FlatRedBallServices.Random.Next(5, 95) * .01f; // .05 - .95
                    }
                    tempWantTo = LORDELIO.Race.Track.GetLaneAtPointAhead(LORDELIO.GameData.Player[i].avatar.lastTrackPos, randomOdds, laneAmt);

                    // The heading to the lane point is converted into the same angle form the
                    // stick produces: 3π/2 minus its atan2.
                    angleToTurnOf = 3 * MathHelper.PiOver2 - (float)Math.Atan2((tempWantTo.Z - LORDELIO.GameData.Player[i].avatar.Position.Z), (tempWantTo.X - LORDELIO.GameData.Player[i].avatar.Position.X));

                    tryToMove = true;
                }

                if (tryToMove)
                {

                    // The offset angle is applied to the camera's flattened forward vector, so
                    // steering is relative to the view; the resulting direction is turned into a
                    // yaw with π/2 minus atan2, plus π, and stored as the target that the rotation
                    // step turns toward.
                    rotAboutY = Matrix.CreateRotationY(angleToTurnOf);

                    // The current camera rotation
                    facing = SpriteManager.Camera.RotationMatrix;

                    // we want the forward vector from the camera, with the Y component taken out
                    unitHeading = facing.Forward;
                    unitHeading.Y = 0;
                    unitHeading.Normalize();

                    sumHeading = Vector3.Transform(unitHeading, rotAboutY);

                    Vector3 unitVectorToMove = (LORDELIO.GameData.Player[i].avatar.Position + (sumHeading * 3));

                    float offSetAmt = MathHelper.PiOver2 - (float)Math.Atan2((unitVectorToMove.Z - LORDELIO.GameData.Player[i].avatar.Position.Z), (unitVectorToMove.X - LORDELIO.GameData.Player[i].avatar.Position.X));

                    LORDELIO.GameData.Player[i].avatar.targetRot.Y = offSetAmt + MathHelper.Pi;
                }
                #endregion

                #region Jump
                // Jump handling keys off whether the jump animation is active. Starting a jump
                // restarts it, snapshots position, rotation, forward direction and time, clears
                // the spin counters and skips to 29% so the avatar begins at take-off. If the
                // animation has ended while jumping is still set, the avatar is put back at
                // take-off height and the jump recorded as landed.
                MultiCustomAnimation mca1 = LORDELIO.GameData.Player[i].avatar.MultiAnimationExists(MyAnimations.strJump);
                if (mca1 == null)
                {
                    // start jumping
                    if (jump)
                    {
                        LORDELIO.GameData.Player[i].avatar.RestartAnimation(MyAnimations.strJump, false, 1);

                        LORDELIO.GameData.Player[i].avatar.startJumpPos = LORDELIO.GameData.Player[i].avatar.Position;
                        LORDELIO.GameData.Player[i].avatar.startJumpRotation.X = LORDELIO.GameData.Player[i].avatar.RotationX;
                        LORDELIO.GameData.Player[i].avatar.startJumpRotation.Y = LORDELIO.GameData.Player[i].avatar.RotationY;
                        LORDELIO.GameData.Player[i].avatar.startJumpRotation.Z = LORDELIO.GameData.Player[i].avatar.RotationZ;
                        LORDELIO.GameData.Player[i].avatar.startJumpForward = LORDELIO.GameData.Player[i].avatar.World.Forward;

                        LORDELIO.GameData.Player[i].avatar.startJumpTime = TimeManager.CurrentTime;

                        LORDELIO.GameData.Player[i].avatar.jumpDirection = 0;
                        LORDELIO.GameData.Player[i].avatar.lastJumpLanded = 0;

                        LORDELIO.GameData.Player[i].avatar.jumpRecorded = false;
                        LORDELIO.GameData.Player[i].avatar.jumping = false;

                        LORDELIO.GameData.Player[i].avatar.jumpRotated.X = 0;

                        // Every start or chain counts as an attempt; JumpCompleted separately adds
                        // graded credit to jumpsCompleted.
                        LORDELIO.GameData.Player[i].avatar.jumpsAttempted += 1;

                        // Looked up again after the restart so its blend and percentage can be
                        // set.
                        mca1 = LORDELIO.GameData.Player[i].avatar.MultiAnimationExists(MyAnimations.strJump);

                        mca1.FixBlendTotal(10, true);
                        mca1.SetPercentageTo(.29);

                        if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                        {
                            LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.JumpStart);
                        }
                    }
                    else if (LORDELIO.GameData.Player[i].avatar.jumping)
                    {
                        // then the avatar missed the animation so reset everything
                        LORDELIO.GameData.Player[i].avatar.Position.Y = LORDELIO.GameData.Player[i].avatar.startJumpPos.Y;
                        LORDELIO.GameData.Player[i].avatar.jumping = false;

                        if (!LORDELIO.GameData.Player[i].avatar.jumpRecorded)
                        {
                            JumpCompleted(i, false);
                        }
                    }
                }
                else
                {
                    // Phases by animation percentage: below 0.29 held at take-off, 0.30 to 0.50
                    // rising at Jump units per second, above 0.5 descending, 0.75 to 0.95 landing
                    // checks, and 0.95 to 0.99 snapping to the ground to finish.
                    double percentDone = mca1.CurrentPercentage();
                    // if landing and jump pressed again, restart the jump
                    if (jump && LORDELIO.GameData.Player[i].avatar.jumping && percentDone > .78)
                    {
                        if (!LORDELIO.GameData.Player[i].avatar.jumpRecorded)
                        {
                            JumpCompleted(i, false);

                            if (LORDELIO.GameData.Player[i].avatar.jumpRotated.X != 0)
                            {
                                LORDELIO.GameData.Player[i].avatar.jumpRotated.Y += Math.Abs(LORDELIO.GameData.Player[i].avatar.jumpRotated.X);
                                LORDELIO.GameData.Player[i].avatar.coins += (int)LORDELIO.GameData.Player[i].avatar.jumpDirection * (int)(Math.Abs(LORDELIO.GameData.Player[i].avatar.jumpRotated.X) / (2 * Math.PI));
                            }
                            LORDELIO.GameData.Player[i].avatar.lastJumpLanded = 0;

                        }
                        LORDELIO.GameData.Player[i].avatar.targetRot.Y = LORDELIO.GameData.Player[i].avatar.RotationY;
                        LORDELIO.GameData.Player[i].avatar.Position.Y = LORDELIO.GameData.Player[i].avatar.startJumpPos.Y;

                        LORDELIO.GameData.Player[i].avatar.startJumpPos = LORDELIO.GameData.Player[i].avatar.Position;
                        LORDELIO.GameData.Player[i].avatar.startJumpRotation.X = LORDELIO.GameData.Player[i].avatar.RotationX;
                        LORDELIO.GameData.Player[i].avatar.startJumpRotation.Y = LORDELIO.GameData.Player[i].avatar.RotationY;
                        LORDELIO.GameData.Player[i].avatar.startJumpRotation.Z = LORDELIO.GameData.Player[i].avatar.RotationZ;
                        LORDELIO.GameData.Player[i].avatar.startJumpForward = LORDELIO.GameData.Player[i].avatar.World.Forward;

                        LORDELIO.GameData.Player[i].avatar.startJumpTime = TimeManager.CurrentTime;

                        LORDELIO.GameData.Player[i].avatar.jumpDirection = 0;
                        LORDELIO.GameData.Player[i].avatar.lastJumpLanded = 0;

                        LORDELIO.GameData.Player[i].avatar.jumpRecorded = false;
                        LORDELIO.GameData.Player[i].avatar.jumping = false;

                        LORDELIO.GameData.Player[i].avatar.jumpRotated.X = 0;

                        LORDELIO.GameData.Player[i].avatar.jumpsAttempted += 1;

                        // Re-reads the track segment at the new take-off point with a 0.05 margin;
                        // a result of -1 keeps the previous segment.
                        int aTrack = LORDELIO.GameData.Player[i].avatar.lastTrackPos;
                        LORDELIO.Race.Track.IsInBounds(LORDELIO.GameData.Player[i].avatar.Position, Vector3.Zero, ref LORDELIO.GameData.Player[i].avatar.lastTrackPos, .05f);
                        if (LORDELIO.GameData.Player[i].avatar.lastTrackPos == -1)
                        {
                            LORDELIO.GameData.Player[i].avatar.lastTrackPos = aTrack;
                        }

                        mca1.FixBlendTotal(10, true);
                        mca1.SetPercentageTo(.29);

                        if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                        {
                            LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.JumpStart);
                        }
                    }
                    // normal jumping...

                    if (percentDone < .29)
                    {
                        // hold the beginning of the takeoff
                        mca1.SetPercentageTo(.29);
                    }
                    // in the air..
                    if (percentDone >= .3 && percentDone <= .5)
                    {
                        // First airborne frame: sets jumping, retakes forward as the travel
                        // direction for the whole flight and plays the rising sound.
                        if (!LORDELIO.GameData.Player[i].avatar.jumping)
                        {
                            LORDELIO.GameData.Player[i].avatar.jumping = true;
                            LORDELIO.GameData.Player[i].avatar.startJumpForward = LORDELIO.GameData.Player[i].avatar.World.Forward;
                            if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                            {
                                LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.JumpUp);
                            }
                        }

                        LORDELIO.GameData.Player[i].avatar.Position.Y += TimeManager.SecondDifference * LORDELIO.GameData.Player[i].avatar.Jump;
                    }
                    // and back down
                    if (percentDone > .5)
                    {
                        if (LORDELIO.GameData.Player[i].avatar.Position.Y > LORDELIO.GameData.Player[i].avatar.startJumpPos.Y)
                        {
                            // Descends at the speed that lands the avatar exactly when the
                            // animation reaches 78%: 1.0 above take-off with 0.5 seconds left
                            // gives -2 units per second. The descending sound is played on every
                            // frame spent above the ground.
                            float currentSpeed = (LORDELIO.GameData.Player[i].avatar.startJumpPos.Y - LORDELIO.GameData.Player[i].avatar.Position.Y) / (float)mca1.SecondsLeftToPercentage(.78, true);
                            LORDELIO.GameData.Player[i].avatar.Position.Y += currentSpeed * TimeManager.SecondDifference;
                            if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                            {
                                LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.JumpDown);
                            }
                        }
                        else
                        {
                            // At or below take-off height the avatar is clamped there.
                            LORDELIO.GameData.Player[i].avatar.Position.Y = LORDELIO.GameData.Player[i].avatar.startJumpPos.Y;
                            mca1.FixBlendTotal(10, true);
                        }
                    }

                    // this is the twirling...
                    if (jump)
                    {
                        // While A is held the animation speed is shaped to stretch the hang time:
                        // from 15% to 45% it slows, from 45% to 55% it nearly stops at 0.05 / Jump
                        // until the avatar has been up Jump + Endurance seconds and then creeps
                        // faster, from 55% to 70% it speeds up, and from 70% it runs at normal
                        // speed. Releasing A restores normal speed at once.
                        if (percentDone >= .15)
                        {
                            if (percentDone >= .7)
                            {
                                mca1.speedFactor = 1;
                            }
                            else if (percentDone >= .55)
                            {
                                mca1.speedFactor += TimeManager.SecondDifference * mca1.CurrentPosition().TotalSeconds / LORDELIO.GameData.Player[i].avatar.Jump;
                            }
                            else if (percentDone >= .45)
                            {
                                // if the avatar has stayed in the air long enough
                                if (TimeManager.CurrentTime >= LORDELIO.GameData.Player[i].avatar.startJumpTime + LORDELIO.GameData.Player[i].avatar.Jump + LORDELIO.GameData.Player[i].avatar.Endurance)
                                {
                                    mca1.speedFactor += TimeManager.SecondDifference * mca1.CurrentPosition().TotalSeconds / (LORDELIO.GameData.Player[i].avatar.Jump * LORDELIO.GameData.Player[i].avatar.Endurance);
                                }
                                else
                                {
                                    mca1.speedFactor = .05 / LORDELIO.GameData.Player[i].avatar.Jump;
                                }
                            }
                            else // end the twirl here...
                            {
                                mca1.speedFactor -= TimeManager.SecondDifference * mca1.CurrentPosition().TotalSeconds / LORDELIO.GameData.Player[i].avatar.Jump;
                            }
                        }
                        else
                        {
                            mca1.speedFactor = 1;
                        }
                    }
                    else
                    {
                        mca1.speedFactor = 1;
                    }

                    // Landing window: an avatar still off its take-off height is forced down, and
                    // if A is still held then the jump turns into a fall, counted in falls, with
                    // the jump stopped. The jump is recorded once here, as a fall whenever A is
                    // held.
                    if (percentDone >= .75 && percentDone < .95)
                    {
                        // falling if not brought back to position
                        if (LORDELIO.GameData.Player[i].avatar.Position.Y != LORDELIO.GameData.Player[i].avatar.startJumpPos.Y)
                        {
                            LORDELIO.GameData.Player[i].avatar.Position.Y = LORDELIO.GameData.Player[i].avatar.startJumpPos.Y;
                            if (jump)
                            {

                                MultiCustomAnimation mca2 = LORDELIO.GameData.Player[i].avatar.MultiAnimationExists(MyAnimations.strFall);
                                if (mca2 == null)
                                {
                                    LORDELIO.GameData.Player[i].avatar.RestartAnimation(MyAnimations.strFall, false, .25);
                                    LORDELIO.GameData.Player[i].avatar.falling = true;
                                    // falls counts every fall, whether from a held landing or from
                                    // leaving the track.
                                    LORDELIO.GameData.Player[i].avatar.falls += 1;
                                    LORDELIO.GameData.Player[i].avatar.StopMultiAnimationLoopNow(MyAnimations.strJump);
                                    mca1.SetPercentageTo(.9);

                                    if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                                    {
                                        LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.Fall);
                                    }
                                }
                            }
                        }

                        if (!LORDELIO.GameData.Player[i].avatar.jumpRecorded)
                        {
                            JumpCompleted(i, jump);
                        }
                    }

                    // everything is fine, back at original location
                    if (percentDone >= .95 && percentDone < .99)
                    {
                        // Clean finish: ground height restored, jumping cleared and the animation
                        // pushed to its end.
                        LORDELIO.GameData.Player[i].avatar.Position.Y = LORDELIO.GameData.Player[i].avatar.startJumpPos.Y;
                        LORDELIO.GameData.Player[i].avatar.jumping = false;
                        mca1.SetPercentageTo(1);
                    }
                }

                #region Fall handling
                // While the fall animation runs: a fall that starts mid-jump cancels the jump and
                // restores take-off height, and past 20% the fall ends, speed drops to 0 and the
                // avatar starts returning to its last in-bounds position. An open jump is recorded
                // as a fall, and sprinting is cancelled.
                bool falling = false;
                MultiCustomAnimation mcaF = LORDELIO.GameData.Player[i].avatar.MultiAnimationExists(MyAnimations.strFall);
                if (mcaF != null)
                {
                    falling = true;

                    if (mcaF.CurrentPercentage() < .1 && LORDELIO.GameData.Player[i].avatar.jumping)
                    {
                        // stop the jump, because we have a falling animation now.
                        LORDELIO.GameData.Player[i].avatar.StopMultiAnimationLoopNow(MyAnimations.strJump);

                        // return to prejump height
                        LORDELIO.GameData.Player[i].avatar.Position.Y = LORDELIO.GameData.Player[i].avatar.startJumpPos.Y;
                        LORDELIO.GameData.Player[i].avatar.jumping = false;
                    }

                    if (mcaF.CurrentPercentage() > .2) // end of fall, return the player to the last in-bounds position
                    {
                        LORDELIO.GameData.Player[i].avatar.StopMultiAnimationLoopNow(MyAnimations.strFall);
                        LORDELIO.GameData.Player[i].avatar.returningToLastPos = true;
                        LORDELIO.GameData.Player[i].avatar.curSpeed = 0;
                        falling = false;
                    }

                    if (!LORDELIO.GameData.Player[i].avatar.jumpRecorded)
                    {
                        JumpCompleted(i, true);
                    }

                    // stop sprinting, there is no speed anyway.
                    LORDELIO.GameData.Player[i].avatar.isSprinting = false;
                    LORDELIO.GameData.Player[i].avatar.StartSprintAt = 999999;
                    LORDELIO.GameData.Player[i].avatar.shadow.Visible = true;
                    sprint = false;
                    endurance = false;
                }
                else
                {
                    // Not falling: 0.09 seconds after a recorded landing, a jump that spun adds
                    // its absolute spin to jumpRotated.Y and jumpDirection to coins. JumpCompleted
                    // set jumpDirection to grade times whole turns, so a perfect landing after 2
                    // turns gives 5 * 2 = 10 coins, while a jump without a clean landing had
                    // jumpRotated.X cleared and earns nothing.
                    if (LORDELIO.GameData.Player[i].avatar.lastJumpLanded != 0 && !LORDELIO.GameData.Player[i].avatar.jumping && TimeManager.CurrentTime >= (LORDELIO.GameData.Player[i].avatar.lastJumpLanded + .09) )
                    {
                        if(LORDELIO.GameData.Player[i].avatar.jumpRotated.X != 0)
                        {
                            LORDELIO.GameData.Player[i].avatar.jumpRotated.Y += Math.Abs(LORDELIO.GameData.Player[i].avatar.jumpRotated.X);
                            LORDELIO.GameData.Player[i].avatar.coins += (int)LORDELIO.GameData.Player[i].avatar.jumpDirection;
                        }

                        LORDELIO.GameData.Player[i].avatar.lastJumpLanded = 0;
                    }
                }
                #endregion
                #endregion

                #region Movement
                // Throttle from 0 to 1: stick magnitude for humans; for AI 0.52 on track number 0,
                // otherwise 0.5 plus 0.1 per ranking step while below top speed and 0.6 at it. The
                // acceleration code needs more than 0.1 to speed up.
                float inputAmt = 0;
                if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                {
                    inputAmt = (float)InputManager.Xbox360GamePads[(int)LORDELIO.GameData.Player[i].pIndex].LeftStick.Magnitude;
                }
                else if (LORDELIO.Race.Track.number == 0)
                {
                    inputAmt = .52f;
                }
                else if (LORDELIO.GameData.Player[i].avatar.curSpeed < LORDELIO.GameData.Player[i].avatar.MaxSpeed)
                {
                    inputAmt = .5f + ((int)LORDELIO.GameData.Player[i].ranking) * .1f;
                }
                else
                {
                    inputAmt = .6f;
                }

                Vector3 toMove = Vector3.Zero;

                // This frame's displacement: in the air it follows the take-off direction at
                // current speed, while returning after a fall it heads for lastInBounds at
                // MaxSpeed, and otherwise it follows the avatar's forward. A collision replaces it
                // with the averaged collideHeading, while heading still records the forward motion
                // for other players' collision sums.
                if (!LORDELIO.GameData.Player[i].avatar.collided)
                {
                    // in the air - keep moving along the take-off direction
                    if (LORDELIO.GameData.Player[i].avatar.Position.Y != LORDELIO.GameData.Player[i].avatar.startJumpPos.Y && LORDELIO.GameData.Player[i].avatar.jumping)
                    {
                        toMove = Vector3.Normalize(LORDELIO.GameData.Player[i].avatar.startJumpForward) * LORDELIO.GameData.Player[i].avatar.curSpeed * TimeManager.SecondDifference;
                    }
                    else if (LORDELIO.GameData.Player[i].avatar.returningToLastPos)
                    {
                        if (LORDELIO.GameData.Player[i].avatar.lastInBounds != LORDELIO.GameData.Player[i].avatar.Position)
                        {
                            toMove = Vector3.Normalize(LORDELIO.GameData.Player[i].avatar.lastInBounds - LORDELIO.GameData.Player[i].avatar.Position) * LORDELIO.GameData.Player[i].avatar.MaxSpeed * TimeManager.SecondDifference;
                        }
                        else
                        {
                            toMove = Vector3.Zero;
                        }
                    }
                    else // regular movement
                    {
                        toMove = Vector3.Normalize(LORDELIO.GameData.Player[i].avatar.World.Forward) * LORDELIO.GameData.Player[i].avatar.curSpeed * TimeManager.SecondDifference;
                    }

                    LORDELIO.GameData.Player[i].avatar.heading = toMove;
                }
                else
                {
                    LORDELIO.GameData.Player[i].avatar.collided = false;

                    toMove = collideHeading;

                    LORDELIO.GameData.Player[i].avatar.heading = Vector3.Normalize(LORDELIO.GameData.Player[i].avatar.World.Forward) * LORDELIO.GameData.Player[i].avatar.curSpeed * TimeManager.SecondDifference;
                }

                // Bounds are checked at ground level so jump height does not affect them.
                Vector3 playerPosXZ = LORDELIO.GameData.Player[i].avatar.Position;
                playerPosXZ.Y = 0;

                int lastTrack = LORDELIO.GameData.Player[i].avatar.lastTrackPos; // get trackPos at the beginning of move calc

                // Margin for the bounds check: 0.05 normally and 0.5 on track number 0.
                float checkDist = .05f;
                if (LORDELIO.Race.Track.number == 0)
                {
                    checkDist = .5f;
                }


                //inbounds
                int returnResult = LORDELIO.Race.Track.IsInBounds(playerPosXZ, toMove, ref LORDELIO.GameData.Player[i].avatar.lastTrackPos, checkDist);

                // IsInBounds returns 0 when the move leaves the track and above 0 when it stays
                // on; it may also change lastTrackPos, including to a negative value, which is
                // undone below.
                if (returnResult == 0)
                {
                    LORDELIO.GameData.Player[i].avatar.inBounds = false; //While out of bounds, the player will be recovered back on to the track
                }
                else
                {
                    LORDELIO.GameData.Player[i].avatar.inBounds = true;
                }

                // we are doing some actual movement, or we are jumping
                if (returnResult > 0 || LORDELIO.GameData.Player[i].avatar.jumping || LORDELIO.GameData.Player[i].avatar.returningToLastPos)
                {
                    // The move is applied when it stays on track, while jumping, or while
                    // returning after a fall; an off-track move otherwise leads to the fall branch
                    // further down.
                    if (returnResult > 0)
                    {
                        // lastInBounds stores the ground-level destination, and returning after a
                        // fall ends once a move stays within the same track segment.
                        LORDELIO.GameData.Player[i].avatar.lastInBounds = (playerPosXZ + toMove);

                        if (lastTrack == LORDELIO.GameData.Player[i].avatar.lastTrackPos)
                        {
                            LORDELIO.GameData.Player[i].avatar.returningToLastPos = false;
                            LORDELIO.GameData.Player[i].avatar.falling = false;
                        }
                    }

                    if (LORDELIO.GameData.Player[i].avatar.lastTrackPos < 0)
                    {
                        LORDELIO.GameData.Player[i].avatar.lastTrackPos = lastTrack;
                    }

                    LORDELIO.GameData.Player[i].avatar.Position += toMove;

                    // align shadow beneath avatar
                    LORDELIO.GameData.Player[i].avatar.shadow.Position.X = LORDELIO.GameData.Player[i].avatar.Position.X;
                    LORDELIO.GameData.Player[i].avatar.shadow.Position.Z = LORDELIO.GameData.Player[i].avatar.Position.Z;

                    // Sectors are updated from the new segment in the track's direction, -1 on
                    // track number 0; a result of -1 leaves the avatar in its old sector,
                    // otherwise it moves between sector lists so sector collision checks include
                    // it.
                    int sectorBeforeUpdate = LORDELIO.GameData.Player[i].avatar.trackSector;
                    int sgnDir = 1;
                    if (LORDELIO.Race.Track.number == 0) sgnDir = -1;
                    LORDELIO.GameData.Player[i].avatar.trackSector = LORDELIO.Race.Track.UpdateEntitiesSector(LORDELIO.GameData.Player[i].avatar.lastTrackPos, sectorBeforeUpdate, sgnDir);
                    if (sectorBeforeUpdate != LORDELIO.GameData.Player[i].avatar.trackSector)
                    {
                        if (LORDELIO.GameData.Player[i].avatar.trackSector == -1)
                        {
                            // if a player is falling, stay in the previous sector
                            LORDELIO.GameData.Player[i].avatar.trackSector = sectorBeforeUpdate;
                        }
                        else
                        {
                            LORDELIO.Race.Track.RemoveAvatarFromSector(i, sectorBeforeUpdate);
                            LORDELIO.Race.Track.AddAvatarToSector(i, LORDELIO.GameData.Player[i].avatar.trackSector);
                        }
                    }

                    // we are pressing the gas pedal, move speed
                    if (inputAmt > .1f)
                    {
                        // Speed gain per frame is throttle times frame time times Accelerate.
                        // Below 65 health the cap is scaled by (65 + health) / 100, for example
                        // 0.8 at health 15 and 0.65 at 0. A sprint replaces the cap with three
                        // times MaxSpeed and multiplies the gain by Sprint, and endurance
                        // multiplies the cap by Endurance.
                        float speed = inputAmt * TimeManager.SecondDifference * LORDELIO.GameData.Player[i].avatar.Accelerate;

                        float maxSpeed = LORDELIO.GameData.Player[i].avatar.MaxSpeed;

                        if (LORDELIO.GameData.Player[i].avatar.health < 65)
                        {
                            maxSpeed *= (65 + LORDELIO.GameData.Player[i].avatar.health) / 100;
                        }

                        if (sprint)
                        {
                            maxSpeed = LORDELIO.GameData.Player[i].avatar.MaxSpeed * 3;
                            speed *= LORDELIO.GameData.Player[i].avatar.Sprint;
                        }
                        else if (endurance)
                        {
                            maxSpeed *= LORDELIO.GameData.Player[i].avatar.Endurance;
                        }

                        // Below the cap the avatar accelerates, paying speed / Endurance in health
                        // unless sprinting; within one step of the cap speed snaps to it. Above
                        // the cap, as after a sprint ends, speed falls by Accelerate + Sprint per
                        // second until within one step, then snaps.
                        if (LORDELIO.GameData.Player[i].avatar.curSpeed <= (maxSpeed - speed))
                        {
                            LORDELIO.GameData.Player[i].avatar.curSpeed += speed;

                            if (!sprint)
                            {
                                if (LORDELIO.GameData.Player[i].avatar.health > speed / LORDELIO.GameData.Player[i].avatar.Endurance)
                                {
                                    LORDELIO.GameData.Player[i].avatar.health -= speed / LORDELIO.GameData.Player[i].avatar.Endurance;
                                }
                                else
                                {
                                    LORDELIO.GameData.Player[i].avatar.health = 0;
                                }
                            }
                        }
                        else if (LORDELIO.GameData.Player[i].avatar.curSpeed <= maxSpeed)
                        {
                            LORDELIO.GameData.Player[i].avatar.curSpeed = maxSpeed;
                        }
                        else if (LORDELIO.GameData.Player[i].avatar.curSpeed > maxSpeed + (TimeManager.SecondDifference * (LORDELIO.GameData.Player[i].avatar.Accelerate + LORDELIO.GameData.Player[i].avatar.Sprint)))
                        {
                            LORDELIO.GameData.Player[i].avatar.curSpeed -= TimeManager.SecondDifference * (LORDELIO.GameData.Player[i].avatar.Accelerate + LORDELIO.GameData.Player[i].avatar.Sprint);
                        }
                        else
                        {
                            LORDELIO.GameData.Player[i].avatar.curSpeed = maxSpeed;
                        }
                    }
                    else if (!LORDELIO.GameData.Player[i].avatar.jumping)
                    {
                        // No throttle on the ground: the avatar coasts down at half of Accelerate
                        // per second and, through dontDoMovement, the walk animation stops.
                        dontDoMovement = false;

                        LORDELIO.GameData.Player[i].avatar.curSpeed -= LORDELIO.GameData.Player[i].avatar.Accelerate * TimeManager.SecondDifference * .5f;
                        if (LORDELIO.GameData.Player[i].avatar.curSpeed < 0)
                        {
                            LORDELIO.GameData.Player[i].avatar.curSpeed = 0;
                        }

                    }

                    // this is for walking
                    if (LORDELIO.GameData.Player[i].avatar.curSpeed > 0)
                    {
                        // use health to move
                        if (inputAmt > .1)
                        {
                            // Moving with throttle costs health: speed times frame time, times 2.5
                            // when A is held or running on endurance, divided by Endurance. At
                            // speed 10, a 0.016 second frame and Endurance 2 with A held that is
                            // 10 * 0.016 * 2.5 / 2 = 0.2 per frame, and health stops at 0.
                            float healthLoss = 1;

                            if (jump || endurance)
                            {
                                healthLoss = 2.5f;
                            }

                            healthLoss /= LORDELIO.GameData.Player[i].avatar.Endurance;

                            if (LORDELIO.GameData.Player[i].avatar.health > LORDELIO.GameData.Player[i].avatar.curSpeed * TimeManager.SecondDifference * healthLoss)
                            {
                                LORDELIO.GameData.Player[i].avatar.health -= LORDELIO.GameData.Player[i].avatar.curSpeed * TimeManager.SecondDifference * healthLoss;
                            }
                            else
                            {
                                LORDELIO.GameData.Player[i].avatar.health = 0;
                            }
                        }

                        // The walk animation starts only when dontDoMovement holds and no jump is
                        // active; its speed factor is 5 divided by curSpeed / Accelerate, clamped
                        // to 0.01 to 2, so speed 20 with Accelerate 2 gives 0.5.
                        MultiCustomAnimation mca2 = LORDELIO.GameData.Player[i].avatar.MultiAnimationExists(MyAnimations.strWalk);
                        if (mca2 == null)
                        {
                            if (dontDoMovement)
                            {
                                // cannot be jumping
                                MultiCustomAnimation mca3 = LORDELIO.GameData.Player[i].avatar.MultiAnimationExists(MyAnimations.strJump);
                                if (mca3 == null)
                                {
                                    LORDELIO.GameData.Player[i].avatar.RestartAnimation(MyAnimations.strWalk, true, 1);
                                }
                            }
                        }
                        else if (dontDoMovement)
                        {
                            mca2.speedFactor = 5 / (LORDELIO.GameData.Player[i].avatar.curSpeed / LORDELIO.GameData.Player[i].avatar.Accelerate);
                            if (mca2.speedFactor > 2)
                            {
                                mca2.speedFactor = 2;
                            }
                            if (mca2.speedFactor < .01)
                            {
                                mca2.speedFactor = .01;
                            }
                        }
                        else
                        {
                            LORDELIO.GameData.Player[i].avatar.StopMultiAnimationLoopNow(MyAnimations.strWalk);
                        }

                    }
                    else
                    {
                        LORDELIO.GameData.Player[i].avatar.StopMultiAnimationLoopNow(MyAnimations.strWalk);
                    }

                    // collision detection with objects in the sector
                    if (!LORDELIO.Race.raceFinished && !LORDELIO.GameData.Player[i].avatar.returningToLastPos)
                    {
                        LORDELIO.Race.Track.CheckCollisionOnSector(LORDELIO.GameData.Player[i].avatar.trackSector);
                    }

                    // Checkpoint, lap and distance bookkeeping after the move, using the segment
                    // held before it.
                    UpdatePlayerOnChangedTrackPos(i, lastTrack, toMove);
                }
                else if (!LORDELIO.GameData.Player[i].avatar.returningToLastPos)
                {
                    // Off track and neither jumping nor returning: the first frame starts the fall
                    // animation at quarter speed and counts the fall; later frames let the avatar
                    // slide on, with speed cut so it runs out about when the fall reaches 20%.
                    MultiCustomAnimation mca2 = LORDELIO.GameData.Player[i].avatar.MultiAnimationExists(MyAnimations.strFall);
                    if (mca2 == null)
                    {
                        LORDELIO.GameData.Player[i].avatar.RestartAnimation(MyAnimations.strFall, false, .25);
                        LORDELIO.GameData.Player[i].avatar.falling = true;
                        LORDELIO.GameData.Player[i].avatar.falls += 1;

                        if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                        {
                            LORDELIO.GameData.Player[i].avatar.MySounds.Play(LORDELIO.PlayerSounds.Fall);
                        }
                    }
                    else
                    {
                        // keep falling till speed gets down to 0
                        mca2.speedFactor = .25;
                        LORDELIO.GameData.Player[i].avatar.curSpeed -= (LORDELIO.GameData.Player[i].avatar.curSpeed / (float)mca2.SecondsLeftToPercentage(.2, true)) * TimeManager.SecondDifference;


                        LORDELIO.GameData.Player[i].avatar.Position += toMove;

                        // align shadow beneath avatar
                        LORDELIO.GameData.Player[i].avatar.shadow.Position.X = LORDELIO.GameData.Player[i].avatar.Position.X;
                        LORDELIO.GameData.Player[i].avatar.shadow.Position.Z = LORDELIO.GameData.Player[i].avatar.Position.Z;
                    }

                    // Bookkeeping runs during a fall as well, so distances follow the avatar's
                    // segment.
                    UpdatePlayerOnChangedTrackPos(i, lastTrack, toMove);
                }
                #endregion

                #region Rotation
                // make sure the rotations are within the bounds
                LORDELIO.GameData.Player[i].avatar.RotationY = FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[i].avatar.RotationY);
                // Both angles are regulated before comparing, so equal headings written in
                // different ranges are not treated as different.
                LORDELIO.GameData.Player[i].avatar.targetRot.Y = FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[i].avatar.targetRot.Y);

                // and then if they are not the same...
                if (LORDELIO.GameData.Player[i].avatar.targetRot.Y != LORDELIO.GameData.Player[i].avatar.RotationY && falling == false)
                {
                    // Turning toward the target works differently by situation and is skipped
                    // while falling; oldAngle lets the aim marker be rotated by the same change
                    // afterwards.
                    float oldAngle = LORDELIO.GameData.Player[i].avatar.RotationY;
                    // jumping - spin direction distribution..
                    if (LORDELIO.GameData.Player[i].avatar.jumping && Math.Abs(LORDELIO.GameData.Player[i].avatar.Position.Y - LORDELIO.GameData.Player[i].avatar.startJumpPos.Y) > .1)
                    {
                        // High in the air the avatar spins instead. When the stick's target yaw
                        // moves by 5 to 22.5 degrees in a frame with throttle above 0.8, that
                        // step, signed to agree with the current spin, is added to jumpDirection
                        // at Jump per second, after jumpDirection is first lifted to at least
                        // curSpeed * 0.1 * Jump * airtime; otherwise the spin decays by frame
                        // time. Yaw and jumpRotated.X change by jumpDirection * Turning per
                        // second.
                        float angleLeft = 0;
                        // if they are supposed to rotate...
                        if (targetRot != LORDELIO.GameData.Player[i].avatar.targetRot.Y && (inputAmt > .8))
                        {
                            angleLeft = AngleToAngleWithDirection(LORDELIO.GameData.Player[i].avatar.targetRot.Y, targetRot, LORDELIO.GameData.Player[i].avatar.jumpDirection);
                            if (Math.Abs(angleLeft) <= (MathHelper.PiOver4 / 2) && Math.Abs(angleLeft) >= (MathHelper.PiOver4 / 9))
                            {
                                // set min direction
                                if (Math.Abs(LORDELIO.GameData.Player[i].avatar.jumpDirection) < LORDELIO.GameData.Player[i].avatar.curSpeed * .1f * LORDELIO.GameData.Player[i].avatar.Jump * (float)(TimeManager.CurrentTime - LORDELIO.GameData.Player[i].avatar.startJumpTime))
                                {
                                    if (angleLeft > 0)
                                    {
                                        LORDELIO.GameData.Player[i].avatar.jumpDirection = (float)(LORDELIO.GameData.Player[i].avatar.curSpeed * .1f * LORDELIO.GameData.Player[i].avatar.Jump * (TimeManager.CurrentTime - LORDELIO.GameData.Player[i].avatar.startJumpTime));
                                    }
                                    else if (angleLeft < 0)
                                    {
                                        LORDELIO.GameData.Player[i].avatar.jumpDirection = (float)(-LORDELIO.GameData.Player[i].avatar.curSpeed * .1f * LORDELIO.GameData.Player[i].avatar.Jump * (TimeManager.CurrentTime - LORDELIO.GameData.Player[i].avatar.startJumpTime));
                                    }
                                }

                                // then change the rotational direction...
                                LORDELIO.GameData.Player[i].avatar.jumpDirection += angleLeft * LORDELIO.GameData.Player[i].avatar.Jump * TimeManager.SecondDifference;
                            }
                        }
                        else
                        {
                            LORDELIO.GameData.Player[i].avatar.jumpDirection = LORDELIO.GameData.Player[i].avatar.jumpDirection * (1 - TimeManager.SecondDifference);
                        }

                        float angleChange = LORDELIO.GameData.Player[i].avatar.jumpDirection * TimeManager.SecondDifference * LORDELIO.GameData.Player[i].avatar.Turning;
                        if (angleChange != 0)
                        {
                            LORDELIO.GameData.Player[i].avatar.RotationY -= angleChange;

                            LORDELIO.GameData.Player[i].avatar.RotationY = FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[i].avatar.RotationY);
                            LORDELIO.GameData.Player[i].avatar.jumpRotated.X += angleChange;
                        }
                    }
                    // normal rotation while jumping
                    else if (LORDELIO.GameData.Player[i].avatar.jumping)
                    {
                        // if the avatar is close to the right angle then set it directly
                        if (Math.Abs(FlatRedBall.Math.MathFunctions.AngleToAngle(LORDELIO.GameData.Player[i].avatar.targetRot.Y, LORDELIO.GameData.Player[i].avatar.RotationY)) > Math.Abs(FlatRedBall.Math.MathFunctions.AngleToAngle(LORDELIO.GameData.Player[i].avatar.targetRot.Y,
                                LORDELIO.GameData.Player[i].avatar.RotationY) * (TimeManager.SecondDifference * LORDELIO.GameData.Player[i].avatar.Turning * LORDELIO.GameData.Player[i].avatar.curSpeed)))
                        {
                            // Low in a jump each frame removes the fraction Turning * curSpeed *
                            // frame time of the remaining angle; once that fraction reaches 1 the
                            // comparison fails and the avatar snaps straight to the target.
                            LORDELIO.GameData.Player[i].avatar.RotationY -= ((FlatRedBall.Math.MathFunctions.AngleToAngle(LORDELIO.GameData.Player[i].avatar.targetRot.Y, LORDELIO.GameData.Player[i].avatar.RotationY)) * TimeManager.SecondDifference * (LORDELIO.GameData.Player[i].avatar.Turning * LORDELIO.GameData.Player[i].avatar.curSpeed));

                            LORDELIO.GameData.Player[i].avatar.RotationY = FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[i].avatar.RotationY);
                        }
                        else
                        {
                            LORDELIO.GameData.Player[i].avatar.RotationY = LORDELIO.GameData.Player[i].avatar.targetRot.Y;
                            LORDELIO.GameData.Player[i].avatar.RotationY = FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[i].avatar.RotationY);
                        }
                    }
                    // not jumping at all, turning slows down with speed
                    else if (LORDELIO.GameData.Player[i].avatar.curSpeed > 1)
                    {
                        // On the ground above speed 1 the fraction per second is Turning squared
                        // over curSpeed, so faster avatars turn more slowly: Turning 3 at speed 9
                        // removes 0.016 of the remaining angle in a 0.016 second frame.
                        LORDELIO.GameData.Player[i].avatar.RotationY -= ((FlatRedBall.Math.MathFunctions.AngleToAngle(LORDELIO.GameData.Player[i].avatar.targetRot.Y, LORDELIO.GameData.Player[i].avatar.RotationY)) * TimeManager.SecondDifference * (LORDELIO.GameData.Player[i].avatar.Turning * LORDELIO.GameData.Player[i].avatar.Turning / LORDELIO.GameData.Player[i].avatar.curSpeed));
                        LORDELIO.GameData.Player[i].avatar.RotationY = FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[i].avatar.RotationY);
                    }
                    else
                    {
                        // At speed 1 or below the fraction per second is simply Turning.
                        LORDELIO.GameData.Player[i].avatar.RotationY -= ((FlatRedBall.Math.MathFunctions.AngleToAngle(LORDELIO.GameData.Player[i].avatar.targetRot.Y, LORDELIO.GameData.Player[i].avatar.RotationY)) * TimeManager.SecondDifference * LORDELIO.GameData.Player[i].avatar.Turning);
                        LORDELIO.GameData.Player[i].avatar.RotationY = FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[i].avatar.RotationY);
                    }

                    if (LORDELIO.GameData.Player[i].avatar.aim.Visible)
                    {
                        // A visible aim marker is swung by the same yaw change so it keeps its
                        // place relative to the avatar.
                        LORDELIO.GameData.Player[i].avatar.AdjustAimForAvatarRotationChange(i, oldAngle);
                    }
                }
                #endregion

                // Cleared so collisions are detected afresh next frame.
                LORDELIO.GameData.Player[i].avatar.collided = false;
            }

            // Placement runs after every avatar has moved, so places compare this frame's
            // distances.
            UpdatePlacement();
        }
        #endregion

        /// <summary>
        /// Advances finishedLineStatus to whatever GetFinishLineStatus reports. Reaching 3
        /// completes a lap through UpdatePlayerFinishedLap, which resets the status to 0; on track
        /// number 0 only the lap distance is reset and the status stays 3, so no further laps are
        /// counted there.
        /// </summary>
        private void UpdatePlayerFinishLineStatus(int p, int oldLast, Vector3 lastMovement)
        {
            #region finish line section
            int status = GetFinishLineStatus(p, lastMovement);
            if (status == 1)
            {
                LORDELIO.GameData.Player[p].avatar.finishedLineStatus = 1;
            }
            if (status == 2)
            {
                LORDELIO.GameData.Player[p].avatar.finishedLineStatus = 2;
            }
            if (status == 3)
            {
                LORDELIO.GameData.Player[p].avatar.finishedLineStatus = 3;
                if (LORDELIO.Race.Track.number != 0)
                {
                    UpdatePlayerFinishedLap(p, oldLast, lastMovement);
                }
                else
                {
                    LORDELIO.GameData.Player[p].avatar.lapDistanceToGo = LORDELIO.Race.Track.LapDist;
                }
            }
            #endregion
        }

        /// <summary>
        /// Called after each move with the segment held before it: updates the checkpoint status
        /// first, then, if the segment changed, adjusts race and lap distance by the track distance
        /// between the two segments, and finally plays the near-finish cues for human players.
        /// </summary>
        private void UpdatePlayerOnChangedTrackPos(int p, int oldLast, Vector3 lastMovement)
        {
            UpdatePlayerFinishLineStatus(p, oldLast, lastMovement);

            #region Figure out distance left to travel
            if (LORDELIO.GameData.Player[p].avatar.lastTrackPos != oldLast)
            {
                bool forwards = false;
                int trackPos = oldLast;
                int newTrackPos = LORDELIO.GameData.Player[p].avatar.lastTrackPos;
                // The shorter way round decides direction: a change of more than half the segment
                // count means the path wrapped past the last index. With collideCount 100, going
                // from 98 to 2 gives -96, so 100 is added to the new index and 102 - 98 = 4 counts
                // as forwards.
                int goneThrough = newTrackPos - trackPos;
                if (Math.Abs(goneThrough) > LORDELIO.Race.Track.collideCount * .5f)
                {
                    if (trackPos > newTrackPos)
                    {
                        newTrackPos += LORDELIO.Race.Track.collideCount;
                    }
                    else
                    {
                        trackPos += LORDELIO.Race.Track.collideCount;
                    }

                    int finalGone = newTrackPos - trackPos;
                    if (finalGone >= 0)
                    {
                        forwards = true;
                    }
                }
                else
                {
                    if (goneThrough >= 0)
                    {
                        forwards = true;
                    }
                }

                if (forwards)
                {
                    if (!LORDELIO.GameData.Player[p].avatar.finished && !LORDELIO.Race.raceFinished)
                    {
                        // Distances change only while the player and the race are unfinished;
                        // moving forwards subtracts the distance from old to new segment, moving
                        // backwards adds the distance from new to old.
                        float distGone = LORDELIO.Race.Track.GetDistanceBetween(oldLast, LORDELIO.GameData.Player[p].avatar.lastTrackPos);
                        LORDELIO.GameData.Player[p].avatar.distanceToGo -= distGone;
                        LORDELIO.GameData.Player[p].avatar.lapDistanceToGo -= distGone;
                    }
                }
                else
                {
                    if (!LORDELIO.GameData.Player[p].avatar.finished && !LORDELIO.Race.raceFinished)
                    {
                        float distGone = LORDELIO.Race.Track.GetDistanceBetween(LORDELIO.GameData.Player[p].avatar.lastTrackPos, oldLast);
                        LORDELIO.GameData.Player[p].avatar.distanceToGo += distGone;
                        LORDELIO.GameData.Player[p].avatar.lapDistanceToGo += distGone;
                    }
                }
            }
            #endregion

            // Near-finish cue for human players outside track number 0: with under 15% of the lap
            // left, almostFinished plays before the final lap and almostFinishedRace on it. The
            // call repeats every frame in that stretch; UpdatePlayerFinishedLap stops both sounds
            // at the line.
            if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.Race.Track.number != 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI && !LORDELIO.GameData.Player[p].avatar.finished && !LORDELIO.Race.raceFinished)
            {
                if (LORDELIO.GameData.Player[p].avatar.curLap < LORDELIO.Race.laps)
                {
                    if (LORDELIO.GameData.Player[p].avatar.lapDistanceToGo < LORDELIO.Race.Track.LapDist * .15f)
                    {
                        LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.almostFinished);
                    }
                }
                else
                {
                    if (LORDELIO.GameData.Player[p].avatar.lapDistanceToGo < LORDELIO.Race.Track.LapDist * .15f)
                    {
                        LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.almostFinishedRace);
                    }
                }
            }
        }

		

		/// <summary>
		/// Keeps every human player in view. It builds a box around their last in-bounds positions,
		/// counts players and nearby probe points outside or touching the view frustum, chooses to
		/// zoom out, wait or zoom in with delays, moves the camera along its offset from the anchor
		/// sphere and moves the sphere toward the box centre. Only human players are examined, but
		/// the box starts from player 0's position whatever that player's type.
		/// </summary>
		private void CameraMovement()
		{

            Containments status = Containments.AllDisjoint;

            // The frustum must match the camera's current state before any containment test.
            FlatRedBall.SpriteManager.Camera.UpdateViewProjectionMatrix();
            int numOutside = 0;
            int numInside = 0;

            bool needToGrowMore = false;

            float maxX = LORDELIO.GameData.Player[0].avatar.lastInBounds.X;
            float minX = LORDELIO.GameData.Player[0].avatar.lastInBounds.X;
            float maxZ = LORDELIO.GameData.Player[0].avatar.lastInBounds.Z;
            float minZ = LORDELIO.GameData.Player[0].avatar.lastInBounds.Z;

            BoundingSphere tempSphere = new BoundingSphere();

            // On track number 0 the whole track bounds must be inside the view, otherwise the
            // camera counts as having something outside and zooms out.
            if (LORDELIO.Race.Track.number == 0)
            {
                if (FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(LORDELIO.Race.Track.Bounds) != ContainmentType.Contains)
                {
                    numOutside++;
                }
            }
            
            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                #region camera inside - outside of frustrum

                if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                {


                    Vector3 playerPos = LORDELIO.GameData.Player[i].avatar.lastInBounds;

                    if (playerPos.X > maxX)
                    {
                        maxX = playerPos.X;
                    }
                    if (playerPos.X < minX)
                    {
                        minX = playerPos.X;
                    }

                    if (playerPos.Z > maxZ)
                    {
                        maxZ = playerPos.Z;
                    }
                    if (playerPos.Z < minZ)
                    {
                        minZ = playerPos.Z;
                    }

                    // Players are tested only while nothing has been found outside yet and while
                    // they are on track, so an off-track player does not force a zoom change.
                    if (numOutside == 0 && LORDELIO.GameData.Player[i].avatar.inBounds)
                    {


                        // if a player is on the track and not contained by the camera it is outside no point to check anything else.
                        bool checkMore = true;


                        // An avatar wholly outside counts as outside and skips the probes; one
                        // partly inside counts as touching; one fully inside goes on to the
                        // probes.
                        ContainmentType ct = FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(LORDELIO.GameData.Player[i].avatar.boundingSphere);
                        switch (ct)
                        {
                            case ContainmentType.Disjoint:
                                numOutside += 1;
                                checkMore = false;
                                break;

                            case ContainmentType.Intersects:
                                numInside++;
                                break;
                        }




                        if (checkMore)
                        {
                            // Five probe spheres of avatar size test the space around the player:
                            // four radii toward the camera's forward, back, right and left on the
                            // ground plane, and eight radii ahead of the avatar.
                            tempSphere.Radius = LORDELIO.GameData.Player[i].avatar.boundingSphere.Radius;

                            // also make sure the area around the player is inside the camera's bounds
                            for (int pos = 0; pos < 5; pos++)
                            {
                                if (numOutside == 0)
                                {

                                    tempSphere.Center = LORDELIO.GameData.Player[i].avatar.boundingSphere.Center; // our starting point

                                    Vector3 direction = Vector3.Zero;
                                    switch (pos)
                                    {
                                        case 0:
                                            direction = FlatRedBall.SpriteManager.Camera.RotationMatrix.Forward;
                                            direction.Y = 0;
                                            direction.Normalize();

                                            tempSphere.Center = tempSphere.Center + (direction * tempSphere.Radius * 4);
                                            break;

                                        case 1:
                                            direction = FlatRedBall.SpriteManager.Camera.RotationMatrix.Backward;
                                            direction.Y = 0;
                                            direction.Normalize();
                                            tempSphere.Center = tempSphere.Center + (direction * tempSphere.Radius * 4);
                                            break;

                                        case 2:
                                            direction = FlatRedBall.SpriteManager.Camera.RotationMatrix.Right;
                                            direction.Y = 0;
                                            direction.Normalize();
                                            tempSphere.Center = tempSphere.Center + (direction * tempSphere.Radius * 4);
                                            break;

                                        case 3:
                                            direction = FlatRedBall.SpriteManager.Camera.RotationMatrix.Left;
                                            direction.Y = 0;
                                            direction.Normalize();
                                            tempSphere.Center = tempSphere.Center + (direction * tempSphere.Radius * 4);
                                            break;

                                        case 4:
                                            direction = LORDELIO.GameData.Player[i].avatar.World.Forward;
                                            direction.Y = 0;
                                            direction.Normalize();
                                            tempSphere.Center = tempSphere.Center + (direction * tempSphere.Radius * 8);
                                            break;
                                    }

                                    ContainmentType bf = FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(tempSphere);

                                    // While shrinking, a probe that is outside or touching is
                                    // retested one radius closer: if the closer sphere is in view,
                                    // needToGrowMore stops any further shrinking, otherwise the
                                    // probe counts as it would have. This halts zooming in before
                                    // the area around a player is cut off.
                                    if (bf == ContainmentType.Disjoint)
                                    {
                                        if (lastGrowth == CameraGrowth.Shrink)
                                        {
                                            tempSphere.Center = tempSphere.Center - direction * tempSphere.Radius;
                                            if (FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(tempSphere) == ContainmentType.Disjoint)
                                            {
                                                numOutside++;
                                            }
                                            else
                                            {
                                                needToGrowMore = true;
                                            }
                                        }
                                        else
                                        {
                                            numOutside++;
                                        }
                                    }
                                    else if (bf == ContainmentType.Intersects)
                                    {
                                        if (lastGrowth == CameraGrowth.Shrink)
                                        {
                                            tempSphere.Center = tempSphere.Center - direction * tempSphere.Radius;
                                            if (FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(tempSphere) == ContainmentType.Disjoint)
                                            {
                                                numInside++;
                                            }
                                            else
                                            {
                                                needToGrowMore = true;
                                            }
                                        }
                                        else
                                        {
                                            numInside++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
            }

            #region status

            // Anything outside beats anything touching, which beats all contained.
            if (numOutside > 0)
            {
                status = Containments.SomeDisjoint;
            }
            else if (numInside > 0)
            {
                status = Containments.SomeIntersect;
            }
            else
            {
                status = Containments.AllContained;
            }
            #endregion

            // The anchor heads for the centre of the human players' box: X from -10 to 30 gives
            // (30 - -10) / 2 + -10 = 10. On track number 0 it holds the track bounds centre
            // instead.
            if (LORDELIO.Race.Track.number == 0)
            {
                this.camMoveTo.X = LORDELIO.Race.Track.boundsCenter.X;
                this.camMoveTo.Z = LORDELIO.Race.Track.boundsCenter.Z;
            }
            else
            {
                this.camMoveTo.X = (maxX - minX) / 2 + minX;
                this.camMoveTo.Z = (maxZ - minZ) / 2 + minZ;
            }

            // Anyone outside: zoom out. Partly visible: zoom out too, and if the camera was
            // all-contained or shrinking, growingStopped is back-dated by continueGrowingFor so no
            // extra growth follows when all are contained again. All contained: keep growing for
            // continueGrowingFor seconds from the start of that state (keeping a back-dated time
            // when it came from touching during a shrink), then after startShrinkingAfter more
            // seconds zoom in if above minZoom and no probe asked to grow; all contained from t =
            // 10 grows until 11 and shrinks from 14.
            float growing = 0;
            switch (status)
            {
                case Containments.AllDisjoint:
                case Containments.SomeDisjoint:
                    prevContained = status;
                    lastGrowth = CameraGrowth.Grow;
                    growing = 1 * growSpeed;
                    break;
                case Containments.SomeIntersect:
                    if (prevContained == Containments.AllContained || lastGrowth == CameraGrowth.Shrink)
                    {
                        growingStopped = TimeManager.CurrentTime - continueGrowingFor; //act as if you've already grown for continueGrowingFor seconds
                    }
                    else
                    {
                        lastGrowth = CameraGrowth.Grow;
                    }
                    prevContained = status;
                    growing = 1 * growSpeed;
                    break;
                case Containments.AllContained:
                    if (prevContained != Containments.AllContained)
                    {
                        if (prevContained != Containments.SomeIntersect || lastGrowth != CameraGrowth.Shrink)
                        {
                            growingStopped = TimeManager.CurrentTime;
                        }
                    }

                    if (TimeManager.CurrentTime < growingStopped + continueGrowingFor)
                    {
                        growing = 1 * growSpeed;
                        lastGrowth = CameraGrowth.Grow;
                    }

                    if (TimeManager.CurrentTime >= growingStopped + continueGrowingFor + startShrinkingAfter && zoom > minZoom && !needToGrowMore)
                    {
                        growing = -1 * shrinkSpeed;
                        lastGrowth = CameraGrowth.Shrink;
                    }
                    prevContained = status;
                    break;
            }
            #region Adjust Zoom

            //make sure moving it only moves it along the camera's relative direction
            if (growing != 0)
            {

                // tmpVec is the unit direction from the anchor to the camera; dividing by its
                // length of 1 leaves cameraPosXZ equal to the relative position, so zoom becomes
                // the current distance from the anchor. Moving along tmpVec changes only that
                // distance and keeps the viewing angle.
                Vector3 tmpVec = Vector3.Normalize(FlatRedBall.SpriteManager.Camera.RelativePosition);
                Vector3 cameraPosXZ = FlatRedBall.SpriteManager.Camera.RelativePosition / Vector3.Distance(Vector3.Zero, tmpVec);

                if (growing > 0) //zoom OUT
                {
                    // Zooming out stops once the track's four extreme points are all inside the
                    // view, so the camera does not back further than needed to show the whole
                    // track.
                    if (FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(LORDELIO.Race.Track.FarNorth) != ContainmentType.Contains ||
                        FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(LORDELIO.Race.Track.FarSouth) != ContainmentType.Contains ||
                        FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(LORDELIO.Race.Track.FarEast) != ContainmentType.Contains ||
                        FlatRedBall.SpriteManager.Camera.BoundingFrustum.Contains(LORDELIO.Race.Track.FarWest) != ContainmentType.Contains)
                    {
                        zoom = Vector3.Distance(Vector3.Zero, cameraPosXZ);
                        zoom += (TimeManager.SecondDifference * growing);
                        FlatRedBall.SpriteManager.Camera.RelativePosition = (tmpVec * zoom);
                    }

                }
                else //zoom IN
                {
                    zoom = Vector3.Distance(Vector3.Zero, cameraPosXZ);
                    zoom += (TimeManager.SecondDifference * growing);

                    // Zooming in is clamped at minZoom.
                    if (zoom < minZoom)
                    {
                        zoom = minZoom;
                    }

                    FlatRedBall.SpriteManager.Camera.RelativePosition = (tmpVec * zoom);

                }
            }
            #endregion

            // move towards the center of the action
            if (sphere.Position != camMoveTo)
            {
                // A velocity equal to the remaining offset removes the frame-time fraction of the
                // gap each frame, slowing as the sphere nears its target; when one frame's step
                // would overshoot, the sphere snaps to the target and stops.
                sphere.Velocity = camMoveTo - sphere.Position;
                if (Vector3.Distance(sphere.Position, camMoveTo) < Vector3.Distance(Vector3.Zero, sphere.Velocity * TimeManager.SecondDifference))
                {
                    sphere.Velocity = Vector3.Zero;
                    sphere.Position = camMoveTo;
                }
            }

            if (!LORDELIO.Race.raceFinished)
            {
                // The HUD shows the running race time until the race is finished.
                LORDELIO.HUD.Update(LORDELIO.Race.curRaceTime);
            }
        }

        /// <summary>
        /// Ends the race screen: removes race shapes, z-buffered sprites and power-ups, assigns
        /// every player a race time and adds it to their total, removes avatars and the HUD camera
        /// with its layer contents, updates statistics, sets the game status and next screen, and
        /// finally restores the original camera. It is reached when the exit fade completes and
        /// from the sign-out check.
        /// </summary>
        public void ActivityIsOver()
        {
            FlatRedBall.Math.Geometry.ShapeManager.Remove(sphere);
            // Walks backwards because each removal shrinks the list being walked.
            for (int i = ShapeManager.VisibleLines.Count - 1; i >= 0; i--)
            {
                if (ShapeManager.VisibleLines[i] != null)
                {
                    FlatRedBall.Math.Geometry.ShapeManager.Remove(ShapeManager.VisibleLines[i]);
                }
            }

            for (int i = FlatRedBall.SpriteManager.ZBufferedSprites.Count - 1; i >= 0; i--)
            {
                if (FlatRedBall.SpriteManager.ZBufferedSprites[i] != null)
                {
                    FlatRedBall.SpriteManager.RemoveSprite(FlatRedBall.SpriteManager.ZBufferedSprites[i]);
                }
            }

            LORDELIO.PowerUpPool.RemoveFromManagers();

            // Race length is raceFinishedTime - raceStart once finished, otherwise the time so
            // far, and 0 if the countdown never ended, when raceStart still holds the countdown
            // value.
            double length = 0;

            if (LORDELIO.Race.raceFinished)
            {
                length = LORDELIO.Race.raceFinishedTime - LORDELIO.Race.raceStart;
            }
            else
            {
                length = FlatRedBall.TimeManager.CurrentTime - LORDELIO.Race.raceStart;
            }
            if (!LORDELIO.Race.startedRace) length = 0;

            double remainingTimeFactor = 1;

            // Abandoning triples the estimated time for distance not covered.
            if (abandonedRace)
            {
                remainingTimeFactor = 3;
            }

            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                LORDELIO.GameData.Player[i].avatar.CalculateScoresAndBonuses(i, abandonedRace);

                // Players who finished with a time above 1 second keep it; others get the elapsed
                // length plus remaining distance over MAX_MAXSPEED, times the factor. With length
                // 90, 200 left and MAX_MAXSPEED 10 that gives 90 + 20 = 110, or 90 + 60 = 150 when
                // abandoned. Either result is rounded to hundredths.
                if (LORDELIO.GameData.Player[i].avatar.finished && LORDELIO.GameData.Player[i].avatar.finishedTime > 1)
                {
                    LORDELIO.GameData.Player[i].RaceTime = LORDELIO.GameData.Player[i].avatar.finishedTime;
                }
                else if (LORDELIO.GameData.Player[i].avatar.distanceToGo > 0)
                {
                    LORDELIO.GameData.Player[i].RaceTime = (length + (LORDELIO.GameData.Player[i].avatar.distanceToGo / AvatarWrapper.MyAvatar.MAX_MAXSPEED) * remainingTimeFactor);
                }
                else
                {
                    LORDELIO.GameData.Player[i].RaceTime = length;
                }

                LORDELIO.GameData.Player[i].RaceTime = Math.Round(LORDELIO.GameData.Player[i].RaceTime, 2);

                // TotalTime accumulates race times across the competition.
                LORDELIO.GameData.Player[i].avatar.TotalTime += LORDELIO.GameData.Player[i].RaceTime;

                LORDELIO.GameData.Player[i].avatar.StopAllMultiAnimationLoopsNow();

                LORDELIO.GameData.Player[i].RemoveAvatarFromScreen();
            }

            // Clears the layer of the camera at index 1 and removes that camera; any exception
            // here is swallowed so the screen still ends.
            try
            {
                FlatRedBall.SpriteManager.RemoveSpriteList(SpriteManager.Cameras[1].Layer.Sprites);
                for (int i = SpriteManager.Cameras[1].Layer.Texts.Count - 1; i >= 0; i--)
                {
                    FlatRedBall.Graphics.TextManager.RemoveText(SpriteManager.Cameras[1].Layer.Texts[i]);
                }
                FlatRedBall.SpriteManager.Cameras.Remove(FlatRedBall.SpriteManager.Cameras[1]);
            }
            catch { }

            LORDELIO.Competition.UpdateStatistics();

            // Later screens list players by this race's time.
            LORDELIO.GameData.SortPlayers = LORDELIO.PlayerSort.RaceTime;

            // trackNumber 0 ends the game; every other track leads to the between-rounds state.
            if (LORDELIO.Race.trackNumber == 0)
            {
                LORDELIO.GameData.status = LORDELIO.GameStatus.EndOfGame;
            }
            else
            {
                LORDELIO.GameData.status = LORDELIO.GameStatus.BetweenRoundsTime;
            }

            // A sign-out overrides that: back to the main menu in the Loading state with the flag
            // cleared, names of human players among the first four reset to None, and an alert
            // shown through the Guide with a single OK button.
            if (AvatarRace.Game1.signedOutAPlayer)
            {
                LORDELIO.GameData.status = LORDELIO.GameStatus.Loading;
                LORDELIO.GameData.CurrentMenu = "Main";
                NextScreen = "Screens.gcMenuScreen";
                AvatarRace.Game1.signedOutAPlayer = false;

                for(int i = 0; i < 4; i++)
                {
                    if (LORDELIO.GameData.Player.Count > i && LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                    {
                        LORDELIO.GameData.Player[i].Name = "None";
                    }
                }

                string txt = "Signed Out A Player!";
                string desc = "Game abandoned due to player sign out. Players must stay signed in throughout competition.";
                List<string> options = new List<string>();
                options.Add("OK");
                Guide.BeginShowMessageBox(txt, desc, options, 0, MessageBoxIcon.Alert, null, null);
            }
            else
            {
                NextScreen = "Screens.gcSetupAvatarScreen";            
            }
            // Tells the screen framework this screen is done, so it moves to NextScreen.
            IsActivityFinished = true;

            // The camera is restored last, after the anchor sphere was removed above, and Detach
            // in the reset frees it from that sphere.
            ResetCameraToOriginal();
        }

		#endregion

        #region Local methods
        /// <summary>
        /// Completes a lap when the finish line is crossed: works out the lap time with a sub-frame
        /// correction, advances curLap, pays place coins, and either marks the race finished with
        /// its total time or restocks per-lap ammo and boosters, choosing the text shown above
        /// human players.
        /// </summary>
        private void UpdatePlayerFinishedLap(int p, int oldTrack, Vector3 lastMovement)
        {

            float distPast = 0;

            // The crossing point is sought on the segment behind the player first, giving a
            // negative distance already past the line, then on the segment ahead, giving a
            // positive distance still to go; if neither meets, distPast stays 0. Dividing by this
            // frame's speed turns it into seconds added to the current time.
            Vector3 intersection = LORDELIO.GameData.Vector3Max;
            if (LORDELIO.Algebra.IntersectionOfTwoLinesXZ(LORDELIO.Race.Track.GetInnerPoint(LORDELIO.Race.Track.GetFinishNumber), LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetFinishNumber),
                LORDELIO.GameData.Player[p].avatar.Position, LORDELIO.GameData.Player[p].avatar.Position - lastMovement, out intersection))
            {
                distPast = -Vector3.Distance(LORDELIO.GameData.Player[p].avatar.Position, intersection);
            }
            else if (LORDELIO.Algebra.IntersectionOfTwoLinesXZ(LORDELIO.Race.Track.GetInnerPoint(LORDELIO.Race.Track.GetFinishNumber), LORDELIO.Race.Track.GetOuterPoint(LORDELIO.Race.Track.GetFinishNumber),
                LORDELIO.GameData.Player[p].avatar.Position, LORDELIO.GameData.Player[p].avatar.Position + lastMovement, out intersection))
            {
                distPast = Vector3.Distance(LORDELIO.GameData.Player[p].avatar.Position, intersection);
            }
            float playerSpeed = Vector3.Distance(Vector3.Zero, lastMovement) / TimeManager.SecondDifference;
            // correct for the time between crossing the line and this frame
            float secondsPastLine = (distPast / playerSpeed);

            // finishTimeOfBestLap starts at 999999 so that with no earlier laps any time beats it;
            // the curLap > 2 checks below keep the best-lap message off the first lap.
            double finishTimeOfBestLap = 999999;
            double earlierLapsTime = 0;
            for (int i = 0; i < LORDELIO.GameData.Player[p].avatar.lapFinishedTime.Count; i++)
            {
                earlierLapsTime += LORDELIO.GameData.Player[p].avatar.lapFinishedTime[i];

                if (LORDELIO.GameData.Player[p].avatar.lapFinishedTime[i] < finishTimeOfBestLap)
                {
                    finishTimeOfBestLap = LORDELIO.GameData.Player[p].avatar.lapFinishedTime[i];
                }
            }

            // Lap time is the corrected crossing time since the start minus all earlier laps,
            // rounded to hundredths: start 100, now 165.3, correction -0.05 and earlier laps
            // totalling 30.1 give 35.15.
            double thisLapFinishTimeCurrent = Math.Round((TimeManager.CurrentTime + secondsPastLine) - LORDELIO.Race.raceStart - earlierLapsTime, 2);
            LORDELIO.GameData.Player[p].avatar.lapFinishedTime.Add(thisLapFinishTimeCurrent);

            //for multiple laps...
            LORDELIO.GameData.Player[p].avatar.curLap++;
            // Status returns to 0 so all three checkpoints must be passed again for the next lap.
            LORDELIO.GameData.Player[p].avatar.crossedWrongWay = false;
            LORDELIO.GameData.Player[p].avatar.finishedLineStatus = 0;
            // Place coins are (players - place) * 20, so first of four gains 60 and last gains
            // nothing.
            LORDELIO.GameData.Player[p].avatar.coins += (LORDELIO.GameData.Player.Count - LORDELIO.GameData.Player[p].avatar.currentPlace) * 20;

            // curLap has already been incremented, so exceeding laps means the final lap is done.
            if (LORDELIO.GameData.Player[p].avatar.curLap > LORDELIO.Race.laps)
            {
                // get the value from all the lap times added together
                LORDELIO.GameData.Player[p].avatar.finished = true;
                // Total time is the sum of every lap, including this one.
                LORDELIO.GameData.Player[p].avatar.finishedTime = earlierLapsTime + thisLapFinishTimeCurrent;

                if (thisLapFinishTimeCurrent < finishTimeOfBestLap && LORDELIO.GameData.Player[p].avatar.curLap > 2)
                {
                    LORDELIO.GameData.Player[p].avatar.text.DisplayText = LORDELIO.Strings.bestLap;
                    if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.Race.Track.number != 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
                    {
                        LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.BestLap);
                    }
                }
                else
                {
                    LORDELIO.GameData.Player[p].avatar.text.DisplayText = LORDELIO.Strings.finished;
                }

                if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.Race.Track.number != 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
                {
                    LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.Finished);
                }

                // if the avatar is close to the ammo, then hide it
                if (Vector3.Distance(LORDELIO.GameData.Player[p].avatar.primary.Position, LORDELIO.GameData.Player[p].avatar.Position) < LORDELIO.GameData.Player[p].avatar.boundingSphere.Radius)
                {
                    LORDELIO.GameData.Player[p].avatar.primary.Visible = false;
                }
                if (Vector3.Distance(LORDELIO.GameData.Player[p].avatar.secondary.Position, LORDELIO.GameData.Player[p].avatar.Position) < LORDELIO.GameData.Player[p].avatar.boundingSphere.Radius)
                {
                    LORDELIO.GameData.Player[p].avatar.secondary.Visible = false;
                }
            }
            // if player isn't finished just restart the lap
            else
            {
                // Restock for the next lap: lap distance reset, text set to the next lap's label
                // from Strings.laps indexed by the new curLap, and per-lap ammo and boosters added
                // as power-ups.
                LORDELIO.GameData.Player[p].avatar.lapDistanceToGo = LORDELIO.Race.Track.LapDist;

                if (thisLapFinishTimeCurrent < finishTimeOfBestLap && LORDELIO.GameData.Player[p].avatar.curLap > 2)
                {
                    LORDELIO.GameData.Player[p].avatar.text.DisplayText = LORDELIO.Strings.bestLap;
                    if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.Race.Track.number != 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
                    {
                        LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.BestLap);
                    }
                }
                else
                {
                    LORDELIO.GameData.Player[p].avatar.text.DisplayText = LORDELIO.Strings.laps[LORDELIO.GameData.Player[p].avatar.curLap];
                }

                for (int i = 0; i < LORDELIO.Race.primaryAmmoPerLap; i++)
                {
                    LORDELIO.GameData.Player[p].avatar.AddPowerUp(LORDELIO.PowerUpType.PrimaryAmmo);
                }
                for (int i = 0; i < LORDELIO.Race.secondaryAmmoPerLap; i++)
                {
                    LORDELIO.GameData.Player[p].avatar.AddPowerUp(LORDELIO.PowerUpType.SecondaryAmmo);
                }
                for (int i = 0; i < LORDELIO.Race.boostersPerLap; i++)
                {
                    LORDELIO.GameData.Player[p].avatar.AddPowerUp(LORDELIO.PowerUpType.Boost);
                }

                if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.Race.Track.number != 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
                {
                    LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.Start);
                }
            }

            // Only human players see the text, which fades at one alpha unit per second.
            if (LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
            {
                LORDELIO.GameData.Player[p].avatar.text.Visible = true;
                LORDELIO.GameData.Player[p].avatar.text.Alpha = 1f;
                LORDELIO.GameData.Player[p].avatar.text.AlphaRate = -1f;
            }

            // The near-finish cues, which repeat each frame near the line, are stopped once it is
            // crossed.
            if (LORDELIO.GameData.SoundVolume > 0)
            {
                LORDELIO.GameData.Player[p].avatar.MySounds.StopImmediately(LORDELIO.PlayerSounds.almostFinished);
                LORDELIO.GameData.Player[p].avatar.MySounds.StopImmediately(LORDELIO.PlayerSounds.almostFinishedRace);
            }
        }

        /// <summary>
        /// Updates the current place of every player and decides when the race is over.
        /// </summary>
        private void UpdatePlacement()
        {
            // bestTime holds the best finish
            double bestTime = 999999;
            // worstTime holds the worst finish
            double worstTime = 0;
            // numberofComputers corresponds to the number of computer players left
            int numberOfComputers = 0;
            // numberofPlayers corresponds to the number of actual players left
            int numberOfPlayers = 0;
            // Starts true and is cleared by any unfinished player, so it stays true only when
            // everyone has finished.
            bool gameFinished = true;
            // firstPersonDone describes if someone has finished already
            bool firstPersonDone = false;

            // loop through all the places finding which player has finished and which players have not
            for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
            {
                // Place is 1 plus the number of players ahead: a finished player is behind those
                // who finished earlier, and an unfinished one is behind every finished player and
                // every unfinished player with less distance to go. Finishers at 60 and 62 seconds
                // and unfinished players with 50 and 100 to go get places 1, 2, 3 and 4; equal
                // values share a place.
                int currentPlace = 1;
                if (LORDELIO.GameData.Player[i].avatar.finished)
                {
                    // get the best and worst time of everyone except computers
                    if (LORDELIO.GameData.Player[i].playerType != LORDELIO.PlayerType.AI)
                    {
                        if (LORDELIO.GameData.Player[i].avatar.finishedTime < bestTime)
                        {
                            bestTime = LORDELIO.GameData.Player[i].avatar.finishedTime;
                        }

                        if (LORDELIO.GameData.Player[i].avatar.finishedTime > worstTime)
                        {
                            worstTime = LORDELIO.GameData.Player[i].avatar.finishedTime;
                        }
                    }

                    firstPersonDone = true;
                }
                // not finished so add more to the numComputer or numPlayers
                else
                {
                    gameFinished = false;
                    if (LORDELIO.GameData.Player[i].playerType == LORDELIO.PlayerType.AI)
                    {
                        numberOfComputers++;
                    }
                    else
                    {
                        numberOfPlayers++;
                    }
                }

                for (int j = 0; j < LORDELIO.GameData.Player.Count; j++)
                {
                    if (i != j)
                    {
                        // player is finished
                        if (LORDELIO.GameData.Player[i].avatar.finished)
                        {
                            // if the other player finished earlier add a number to place
                            if (LORDELIO.GameData.Player[j].avatar.finished && LORDELIO.GameData.Player[j].avatar.finishedTime < LORDELIO.GameData.Player[i].avatar.finishedTime)
                            {
                                currentPlace++;
                            }
                        }
                        else
                        {
                            // if the other player has finished then move the current player down a place
                            if (LORDELIO.GameData.Player[j].avatar.finished)
                            {
                                currentPlace++;
                            }
                            else if (LORDELIO.GameData.Player[i].avatar.distanceToGo > LORDELIO.GameData.Player[j].avatar.distanceToGo) // place by distanceToGo
                            {
                                currentPlace++;
                            }
                        }
                    }
                }

                LORDELIO.GameData.Player[i].avatar.currentPlace = currentPlace;
            }

            // if playing the tutorial, end after 300 seconds
            if (LORDELIO.Race.Track.number == 0 && TimeManager.CurrentTime > LORDELIO.Race.raceStart + 300)
            {
                // Track number 0 ends 300 seconds after the start whoever has finished.
                gameFinished = true;
            }

            // all human players are done
            if (TimeManager.CurrentTime > LORDELIO.Race.raceStart + worstTime + 5)
            {
                // worstTime is the slowest human finish so far, 0 if none; five seconds past it
                // with no human still racing ends the race.
                if (numberOfPlayers == 0)
                {
                    gameFinished = true;
                }
            }

            // end the race some time after the first human finished
            if (TimeManager.CurrentTime > LORDELIO.Race.raceStart + bestTime + 30)
            {
                // bestTime stays 999999 until a human finishes, so this only fires 30 seconds
                // after the first human finish time.
                gameFinished = true;
            }

            if (gameFinished)
            {
                // raceFinishedTime is set only on the first finished frame, so the five second
                // delay counts from then.
                if (!LORDELIO.Race.raceFinished)
                {
                    LORDELIO.Race.raceFinished = true;
                    LORDELIO.Race.raceFinishedTime = TimeManager.CurrentTime;
                }

                // After five seconds the fade is started and unload set; from the next frame
                // Activity takes its fade branch and stops calling this method.
                if (TimeManager.CurrentTime > LORDELIO.Race.raceFinishedTime + 5)
                {
                    AvatarRace.Game1.fade.Visible = true;
                    AvatarRace.Game1.fade.Alpha = 0f;
                    unload = true;
                }
            }
            else if (TimeManager.CurrentTime > LORDELIO.Race.raceStart + 9 && !firstPersonDone)
            {
                // Coin trickle from 9 seconds after the start until someone finishes: on the frame
                // the elapsed time crosses a whole second, each player whose place divided by the
                // player count is below 0.5 earns players minus place coins. With 8 players,
                // places 1 to 3 earn 7, 6 and 5; with 4 players only first place earns, 3.
                if ((int)Math.Floor(TimeManager.CurrentTime - LORDELIO.Race.raceStart) > (int)Math.Floor(TimeManager.CurrentTime - LORDELIO.Race.raceStart - TimeManager.SecondDifference))
                {
                    for (int i = 0; i < LORDELIO.GameData.Player.Count; i++)
                    {
                        if ((float)LORDELIO.GameData.Player[i].avatar.currentPlace / LORDELIO.GameData.Player.Count < .5f)
                        {
                            LORDELIO.GameData.Player[i].avatar.coins += LORDELIO.GameData.Player.Count - LORDELIO.GameData.Player[i].avatar.currentPlace;
                        }
                    }
                }
            }
        }
        #endregion

        #region Handle Jumps

        /// <summary>
        /// Records the end of a jump once. lastJumpLanded is stamped so the coin award in
        /// CheckPlayerMovement can follow 0.09 seconds later. While racing, the spin is added to
        /// jumpRotated.Z and rounded to whole turns, the segment is re-read, and a clean in-bounds
        /// landing is graded by how far the landing yaw is from the take-off yaw. In every case the
        /// steering target is reset to the current yaw, jumpRecorded is set so later phases do not
        /// record the jump again, and jump sounds are stopped.
        /// </summary>
        private void JumpCompleted(int p, bool fell)
        {
            LORDELIO.GameData.Player[p].avatar.lastJumpLanded = TimeManager.CurrentTime;

            if (LORDELIO.GameData.Player[p].avatar.finished == false && !LORDELIO.Race.raceFinished)
            {

                LORDELIO.GameData.Player[p].avatar.jumpRotated.Z += Math.Abs(LORDELIO.GameData.Player[p].avatar.jumpRotated.X);
                // Whole turns, rounded: 1.6 turns of spin count as 2 and 1.4 as 1.
                int times = (int)Math.Round(Math.Abs(LORDELIO.GameData.Player[p].avatar.jumpRotated.X) / (2 * Math.PI));

                int lastPos = LORDELIO.GameData.Player[p].avatar.lastTrackPos;
                // Uses a 0.05 margin; a negative segment result keeps the previous segment.
                int inBoundsResult = LORDELIO.Race.Track.IsInBounds(LORDELIO.GameData.Player[p].avatar.Position, Vector3.Zero, ref LORDELIO.GameData.Player[p].avatar.lastTrackPos, .05f);
                if (LORDELIO.GameData.Player[p].avatar.lastTrackPos < 0)
                {
                    LORDELIO.GameData.Player[p].avatar.lastTrackPos = lastPos;
                }

                if (!fell && inBoundsResult > 0)
                {

                    // Grades by the absolute yaw difference, with each limit widened by ranking:
                    // perfect below 15 degrees plus 2 per ranking step, great below 30 plus 4,
                    // good below 45 plus 6, otherwise plain. Grades 5, 3, 2 and 1 times the turns
                    // become jumpDirection, which the delayed award adds to coins; jumpsCompleted
                    // gains 4, 3, 2 or 1, and perfect grants two boosts while great grants one.
                    float rotationDifference = Math.Abs(FlatRedBall.Math.MathFunctions.AngleToAngle(FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[p].avatar.RotationY), FlatRedBall.Math.MathFunctions.RegulateAngle(LORDELIO.GameData.Player[p].avatar.startJumpRotation.Y)));
                    if (rotationDifference < MathHelper.Pi / 12 + ((int)LORDELIO.GameData.Player[p].ranking * MathHelper.Pi / 90))
                    {
                        LORDELIO.GameData.Player[p].avatar.twirls += times;
                        LORDELIO.GameData.Player[p].avatar.jumpDirection = 5 * times;

                        LORDELIO.GameData.Player[p].avatar.jumpsCompleted += 4;

                        LORDELIO.GameData.Player[p].avatar.AddPowerUp(LORDELIO.PowerUpType.Boost);
                        LORDELIO.GameData.Player[p].avatar.AddPowerUp(LORDELIO.PowerUpType.Boost);

                        // Messages and sounds are shown only when at least one full turn was made.
                        if (times > 0)
                        {
                            LORDELIO.GameData.Player[p].avatar.text.Visible = true;
                            LORDELIO.GameData.Player[p].avatar.text.DisplayText = LORDELIO.Strings.perfect;
                            LORDELIO.GameData.Player[p].avatar.text.Alpha = 1f;
                            LORDELIO.GameData.Player[p].avatar.text.AlphaRate = -1f;

                            if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.Race.Track.number != 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
                            {
                                LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.BestLap);
                            }
                        }
                    }
                    else if (rotationDifference < MathHelper.Pi / 6 + ((int)LORDELIO.GameData.Player[p].ranking * MathHelper.Pi / 45))
                    {
                        LORDELIO.GameData.Player[p].avatar.jumpDirection = 3 * times;
                        LORDELIO.GameData.Player[p].avatar.twirls += times;

                        LORDELIO.GameData.Player[p].avatar.jumpsCompleted += 3;

                        LORDELIO.GameData.Player[p].avatar.AddPowerUp(LORDELIO.PowerUpType.Boost);

                        if (times > 0)
                        {
                            LORDELIO.GameData.Player[p].avatar.text.Visible = true;
                            LORDELIO.GameData.Player[p].avatar.text.DisplayText = LORDELIO.Strings.great;
                            LORDELIO.GameData.Player[p].avatar.text.Alpha = 1f;
                            LORDELIO.GameData.Player[p].avatar.text.AlphaRate = -1f;

                            if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
                            {
                                LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.Ready);
                                LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.Start);
                            }
                        }
                    }
                    else if (rotationDifference < MathHelper.PiOver4 + ((int)LORDELIO.GameData.Player[p].ranking * MathHelper.Pi / 30))
                    {
                        LORDELIO.GameData.Player[p].avatar.jumpDirection = 2 * times;
                        LORDELIO.GameData.Player[p].avatar.twirls += times;

                        LORDELIO.GameData.Player[p].avatar.jumpsCompleted += 2;

                        if (times > 0)
                        {
                            LORDELIO.GameData.Player[p].avatar.text.Visible = true;
                            LORDELIO.GameData.Player[p].avatar.text.DisplayText = LORDELIO.Strings.good;
                            LORDELIO.GameData.Player[p].avatar.text.Alpha = 1f;
                            LORDELIO.GameData.Player[p].avatar.text.AlphaRate = -1f;

                            if (LORDELIO.GameData.SoundVolume > 0 && LORDELIO.GameData.Player[p].playerType != LORDELIO.PlayerType.AI)
                            {
                                LORDELIO.GameData.Player[p].avatar.MySounds.Play(LORDELIO.PlayerSounds.Ready);
                            }
                        }
                    }
                    else
                    {
                        // mediocre, no bonus
                        LORDELIO.GameData.Player[p].avatar.jumpDirection = 1 * times;
                        LORDELIO.GameData.Player[p].avatar.twirls += times;
                        LORDELIO.GameData.Player[p].avatar.jumpsCompleted += 1;
                    }

                    // Jump length adds the rounded distance from the take-off position to the
                    // landing position.
                    LORDELIO.GameData.Player[p].avatar.jumpLength += (int)Math.Round(Vector3.Distance(LORDELIO.GameData.Player[p].avatar.startJumpPos, LORDELIO.GameData.Player[p].avatar.Position));
                }
                else
                {
                    // A fall or an off-track landing zeroes the spin, so the delayed award pays
                    // nothing.
                    LORDELIO.GameData.Player[p].avatar.jumpRotated.X = 0;
                }
            }
            else
            {
                // The same applies once the player or the race has finished.
                LORDELIO.GameData.Player[p].avatar.jumpRotated.X = 0;
            }

            // quit jumping
            LORDELIO.GameData.Player[p].avatar.targetRot.Y = LORDELIO.GameData.Player[p].avatar.RotationY;
            LORDELIO.GameData.Player[p].avatar.jumpRecorded = true;

            if (LORDELIO.GameData.SoundVolume > 0)
            {
                LORDELIO.GameData.Player[p].avatar.MySounds.StopImmediately(LORDELIO.PlayerSounds.JumpStart);
                LORDELIO.GameData.Player[p].avatar.MySounds.StopImmediately(LORDELIO.PlayerSounds.JumpUp);
                LORDELIO.GameData.Player[p].avatar.MySounds.StopImmediately(LORDELIO.PlayerSounds.JumpDown);
            }
        }

        /// <summary>
        /// Returns the signed shortest angle from AngleToAngle, but when direction is non-zero
        /// forces its sign to match by adding or subtracting full turns: an answer of -0.1 with a
        /// positive direction becomes about 6.18. With direction 0, or when the signs already
        /// agree, the answer is returned unchanged.
        /// </summary>
        private float AngleToAngleWithDirection(float angle1, float angle2, float direction)
        {
            float answer = FlatRedBall.Math.MathFunctions.AngleToAngle(angle1, angle2);

            if (direction == 0)
            {
                return answer;
            }
            if (direction > 0)
            {
                if (answer >= 0)
                {
                    return answer;
                }
                while (answer < 0)
                {
                    answer += (float)(2 * Math.PI);
                }
                return answer;
            }
            if (answer <= 0)
            {
                return answer;
            }
            while (answer > 0)
            {
                answer -= (float)(2 * Math.PI);
            }
            return answer;
        }
        #endregion // jumping and rotating methods
		#endregion

        /// <summary>
        /// Removes the track's drawable batch, added in Initialize, before the base clean-up runs.
        /// </summary>
        public override void Destroy()
        {
            SpriteManager.RemoveDrawableBatch(LORDELIO.Race.Track);
            base.Destroy();
        }
    }
}
