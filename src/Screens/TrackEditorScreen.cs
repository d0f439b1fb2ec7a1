/*
 * Runs an in-game editor for custom race tracks. It opens the last entry of TrackSet.customList
 * and draws its centerline, cross-sections, spline control points, start lines and boundary walls.
 * One gamepad can then move, insert, delete and resize points. Activity routes input into
 * CheckPlayerMovement and CameraMovement, which edit the shared TrackSet data and the live track
 * object; pointSelected and editSelected decide which point each action touches. Inserts and
 * deletes rebuild the scene through LoadAnotherTrack. The world camera is saved in Initialize,
 * rides an invisible sphere that glides toward camMoveTo, and is restored by ActivityIsOver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlatRedBall;
using FlatRedBall.Math;
using FlatRedBall.Math.Geometry;
using FlatRedBall.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FlatRedBall.Graphics;
using LORDELIO;
using AvatarRace;

namespace Screens
{
    /// <summary>
    /// Screen with two cameras. The world camera shows the track and the editing markers. A second
    /// HUD camera, added in Initialize as Cameras[1], shows the scene texts, the editor menu and
    /// the help and fade overlays. While editing, world-camera Layers[1] holds the lines and
    /// Layers[2] the spline sprites. LoadAnotherTrack removes both, and ShowTrackPoints adds them
    /// back in that order.
    /// </summary>
    public class TrackEditorScreen : Screen
    {
		#region Fields

        /// <summary>
        /// Remembers whether the editor menu was showing when the save dialog opened, so a Cancel
        /// can bring it back.
        /// </summary>
        bool menuWasUp = false;
        List<Line> trackPoint;
        List<Line> trackLine;
        List<Sprite> splinePoint;
        Texture2D point = null;
        /// <summary>
        /// These string fields are names of text objects in the loaded scenes. HudUpdate looks each
        /// text up by its name on every refresh, so each value must match a text name in the scene.
        /// </summary>
        string SelectedPosition = "SelectedPosition";
        string TrackInfoNumber = "TrackInfoNumber";
        string TrackInfoName = "TrackInfoName";
        string TrackPointsExtended = "TrackPointsExtended";
        string SelectedPoint = "SelectedPoint";
        string TrackPointsNumber = "TrackPointsNumber";
        string TrackDistanceTotal = "TrackDistanceTotal";
        string CameraPosition = "CameraPosition";
        /// <summary>
        /// Start-line sprites, kept in the same order as the current custom track's Start index
        /// list, so Start[i] draws the line for data entry i; RemoveStartLine relies on the two
        /// lists matching.
        /// </summary>
        List<Sprite> Start;
        string WidthRatio = "WidthRatio";
        string WidthNumber = "WidthNumber";
        /// <summary>
        /// Index of the selected point. In Point mode it indexes the custom track's spline Points
        /// list; in Extended, Inner and Outer modes it indexes the track's extended points (0 to
        /// collideCount - 1). UpdateSelected wraps it back into range after each step.
        /// </summary>
        int pointSelected = 0;
        /// <summary>
        /// Yellow marker the user drops with B and drags with the right shoulder held; Y copies its
        /// position onto the selected extended, inner or outer point.
        /// </summary>
        Sprite target;
        /// <summary>
        /// Current edit mode. Point edits spline control points; Extended, Inner and Outer edit the
        /// center, inner edge or outer edge of one generated track point.
        /// </summary>
        TrackEditorSelection editSelected = TrackEditorSelection.Point;
        int releasedSinceSelected = 0;
        /// <summary>
        /// Marker that shows the selection: full size while editing spline points, shrunk to 0.33
        /// for extended, inner and outer points.
        /// </summary>
        Sprite pointer;
        /// <summary>
        /// Showing or hiding the editor menu also toggles the HUD camera's second layer, where
        /// Initialize loads TrackEditorMenu. The empty catch swallows the index error thrown when
        /// that camera or layer does not exist. The backing field starts true without going through
        /// the setter.
        /// </summary>
        bool MenuUp {
            get { return _menuUp; }
            set {
                _menuUp = value;
                try {
                    SpriteManager.Cameras[1].Layers[1].Visible = value;
                } catch { }
            }
        } bool _menuUp = true;
        /// <summary>
        /// True while the help overlay is up; Activity then handles only dismissing it.
        /// </summary>
        bool loadingSequence;
        bool dialogOpen = false;
        /// <summary>
        /// Static, so every instance shares it; it is set when the exit fade starts and cleared
        /// just before ActivityIsOver runs.
        /// </summary>
        public static bool unload = false;
        float origScale = 1f;

        bool onSecondFrame = false;
        bool onThirdFrame = false;

        /// <summary>
        /// Goal position for the camera anchor: UpdateCamera pulls the sphere toward it, and
        /// CameraMovement drives it with a velocity.
        /// </summary>
        PositionedObject camMoveTo;
        /// <summary>
        /// Read by UpdateCamera; CameraMovement declares a local of the same name, which does not
        /// change this field.
        /// </summary>
        bool moveCam = true;
        
        /// <summary>
        /// Initialize replaces zoom and minZoom with 60 and 50 before use; zoom holds the camera's
        /// distance from the sphere while zooming.
        /// </summary>
        float zoom = 40f;
        float minZoom = 30f;
        float maxZoom = 150f;
        float camAccel = 0f;
        float camZoomSpeed = 0f;

        float shrinkSpeed = 7f;
        float growSpeed = 20f;
        double continueGrowingFor = 1;
        double growingStopped = 0;
        double startShrinkingAfter = 3;
        Containments prevContained = Containments.AllDisjoint;
        CameraGrowth lastGrowth = CameraGrowth.None;

        Vector3 lookAtPos = Vector3.Zero;
        Vector3 multiply = new Vector3(3, 1, 3);
        Vector3 newPos = Vector3.Zero;
        Vector3 lastPos = Vector3.Zero;

        AvatarWrapper.MultiCustomAnimation mcaTest;
        AvatarWrapper.MultiCustomAnimation mcaTest2;
        Texture2D trackRoad;
        /// <summary>
        /// Ground sprite found in the venue scene; LoadAnotherTrack re-adds it after clearing all
        /// z-buffered sprites.
        /// </summary>
        Sprite ground;
        /// <summary>
        /// Sand plane created only for the Fiji venue, so it stays null elsewhere.
        /// </summary>
        Sprite groundSprite;
        /// <summary>
        /// Wall template found in the scene and cloned four times by SetupBoundaryLines.
        /// </summary>
        Sprite boundary;
        /// <summary>
        /// Invisible anchor the world camera is attached to. Its RotationY also serves as the
        /// heading for stick movement, which is why the camera ignores parent rotation.
        /// </summary>
        Sphere sphere = new Sphere();
        /// <summary>
        /// Live track built from one entry of TrackSet.customList; Track.number is the index used
        /// for every customList lookup.
        /// </summary>
        track Track;
        float lapDistance;
        Camera hudCam;
        /// <summary>
        /// Snapshot of the world camera taken by CameraChanges and written back by
        /// ResetCameraToOriginal, so the next screen gets the camera as it was before editing.
        /// </summary>
        Vector3 mOldCameraPosition;
        Vector3 mOldCameraVelocity;
        Vector3 mOldCameraRotation;
        Vector3 mOldCameraAcceleration;
        Vector3 mOldCameraRotVel;
        Vector3 mOldCameraRelativePos;
        Vector3 mOldCameraRelativeAccel;
        Vector3 mOldCameraRelativeVel;
        Vector3 mOldCameraRelativeRot;
        Vector3 mOldCameraRelativeRotVel;
        float mFieldOfView;
        bool mOrthogonal;
        Matrix mOldCameraRotationMatrix;
        #endregion

        public TrackEditorScreen() : base("MatterhornScreen") { }

        public override void Initialize()
		{
            // Loads the venue scene into mLayer. Random reuses the Matterhorn scene, and any other
            // venue value loads no scene.
            switch (GameData.Venue)
            {
                case Venue.Matterhorn:
                    this.LoadScene("Content\\MatterhornScreen", mLayer);
                    break;
                case Venue.Fiji:
                    this.LoadScene("Content\\FijiScreen", mLayer);
                    break;
                case Venue.Random:
                    this.LoadScene("Content\\MatterhornScreen", mLayer);
                    break;
            }
            // Resets the camera tuning fields; zoom 60 is the distance used below to back the
            // camera away from the start point.
            zoom = 60f;
            minZoom = 50f;
            shrinkSpeed = 7f;
            growSpeed = 20f;
            continueGrowingFor = 1;
            growingStopped = 0;
            startShrinkingAfter = 3;
            prevContained = Containments.AllDisjoint;
            lastGrowth = CameraGrowth.None;
            lookAtPos = Vector3.Zero;
            multiply = new Vector3(3, 1, 3);
            newPos = Vector3.Zero;
            lastPos = Vector3.Zero;
            // Must run before the camera is moved below, so the snapshot holds the camera as the
            // previous screen left it.
            CameraChanges();
            ground = mSprites.FindByName("ground");
            trackRoad = new Texture2D(FlatRedBallServices.GraphicsDevice, 1, 1);
            trackRoad.Dispose();
            trackRoad = FlatRedBallServices.Load<Texture2D>("Content\\roadStripe");
            // Builds the first track from the last entry of customList (index Count - 1) and
            // registers it as a drawable batch so it renders with the world.
            Track = new track(TrackSet.customList.Count - 1, 5f, TrackDirection.Normal, 1f, false, false, SpriteManager.Camera, ref trackRoad, null, ref mSprites, false, false);
            SpriteManager.AddDrawableBatch(Track);
            // Fiji adds a sand plane centered on the track bounds, scaled to 1.33 times the bounds
            // radius, laid flat by the quarter turn about X and set just below zero.
            if (GameData.Venue == Venue.Fiji)
            {
                Texture2D groundTex = FlatRedBallServices.Load<Texture2D>("Content\\sand2");
                groundSprite = SpriteManager.AddZBufferedSprite(groundTex);
                groundSprite.X = Track.boundsCenter.X;
                groundSprite.Z = Track.boundsCenter.Z;
                groundSprite.Y = -0.02f;
                groundSprite.ScaleX = Track.boundsRadius * 1.33f;
                groundSprite.ScaleY = Track.boundsRadius * 1.33f;
                groundSprite.RotationX = (float)Math.PI * 0.5f;
            }
            lapDistance = Track.GetTotalDistance();

            // The HUD camera draws only its own layers. Added as Cameras[1], it is the camera
            // every later Cameras[1] reference and the MenuUp setter address.
            hudCam = new Camera("HUD");
            hudCam.DrawsWorld = false;
            hudCam.DrawsCameraLayer = true;
            hudCam.UsePixelCoordinates(false);
            SpriteManager.Cameras.Add(hudCam);
            // Two layers are added so that Layers[1] (editor menu) and Layers[2] (help and fade
            // overlays) exist before the lines below use them.
            SpriteManager.Cameras[1].AddLayer();
            SpriteManager.Cameras[1].AddLayer();
            SpriteManager.AddToLayer(Game1.fade, SpriteManager.Cameras[1].Layers[2]);
            SpriteManager.AddToLayer(Game1.howToPlay, SpriteManager.Cameras[1].Layers[2]);
            // Places the help sprite 2 units in front of the HUD camera and sets its scale to 0.4
            // of the view width at that depth, keeping it square; origScale keeps that size.
            Game1.howToPlay.Position = SpriteManager.Cameras[1].Position
                + SpriteManager.Cameras[1].RotationMatrix.Forward * 2;
            Game1.howToPlay.ScaleX = Math.Abs(SpriteManager.Cameras[1].AbsoluteLeftXEdgeAt(Game1.howToPlay.Position.Z)
                - SpriteManager.Cameras[1].AbsoluteRightXEdgeAt(Game1.howToPlay.Position.Z)) * .4f;
            Game1.howToPlay.ScaleY = Game1.howToPlay.ScaleX;
            Game1.howToPlay.RotationZ = 0;
            origScale = Game1.howToPlay.ScaleX;
            Game1.howToPlay.Alpha = 1;
            Game1.howToPlay.Visible = true;
            // Starts the help overlay phase: Activity ignores editing input until the help fades
            // out or Escape is pressed.
            loadingSequence = true;
            // The fade sprite sits where the help sprite is, at 1.25 times its scale, and starts
            // fully transparent; Activity raises its alpha to 1 before leaving.
            Game1.fade.Position = Game1.howToPlay.Position;
            Game1.fade.ScaleX = Game1.howToPlay.ScaleX * 1.25f;
            Game1.fade.ScaleY = Game1.howToPlay.ScaleY * 1.25f;
            Game1.fade.Alpha = 0;

            this.LoadScene("Content\\TrackEditorScene", SpriteManager.Cameras[1].Layer);
            this.LoadScene("Content\\TrackEditorMenu", SpriteManager.Cameras[1].Layers[1]);

            // Places the camera 3 up and 9 behind the start point, then backs it away along the
            // line to that point by zoom. With the start at the origin, the camera starts at (0,
            // 3, 9). The direction to the start normalizes to about (0, -0.32, -0.95), so backing
            // off 60 units puts the camera near (0, 22, 66). The look-at rotation then aims it at
            // the start.
            SpriteManager.Camera.Position = Track.GetPosition(Track.GetStartNumber);
            SpriteManager.Camera.Position.Y = 3;
            SpriteManager.Camera.Position.Z += 9f;
            Vector3 vec = Track.GetPosition(Track.GetStartNumber) - SpriteManager.Camera.Position;
            SpriteManager.Camera.Position -= Vector3.Normalize(vec) * zoom;
            Vector3 vecToPoint = Track.GetPosition(Track.GetStartNumber) - SpriteManager.Camera.Position;
            vecToPoint.Normalize();
            SpriteManager.Camera.SetLookAtRotationMatrix(SpriteManager.Camera.Position + vecToPoint, Vector3.Up);

            // The redball texture is loaded once and shared by the target and every spline point
            // sprite.
            if (point == null) point = FlatRedBallServices.Load<Texture2D>("Content\\redball");
            // Target: a flat, yellow, 75% opaque dot, hidden until an extended mode shows it.
            target = SpriteManager.AddZBufferedSprite(point);
            target.ScaleX = 0.33f;
            target.ScaleY = 0.33f;
            target.RotationX = (float)Math.PI * 0.5f;
            target.ColorOperation = ColorOperation.ColorTextureAlpha;
            target.Red = 1f;
            target.Green = 1f;
            target.Blue = 0f;
            target.Alpha = 0.75f;
            target.Position = Vector3.Zero;
            target.Position.Y = 0.02f;
            target.Visible = false;

            // Pointer: a half-transparent black sprite that starts over the first spline point, 1
            // unit up.
            pointer = SpriteManager.AddZBufferedSprite(FlatRedBallServices.Load<Texture2D>("Content\\gclogo_lg"));
            pointer.ScaleX = 1f;
            pointer.ScaleY = 1f;
            pointer.ColorOperation = ColorOperation.ColorTextureAlpha;
            pointer.Red = 0f;
            pointer.Green = 0f;
            pointer.Blue = 0f;
            pointer.Alpha = 0.5f;
            pointer.Position = TrackSet.customList[Track.number].Points[0].Position;
            pointer.Position.Y = 1f;
            pointer.Visible = true;
            // camMoveTo is registered with the SpriteManager, so the velocity CameraMovement gives
            // it moves it each frame.
            camMoveTo = new PositionedObject();
            camMoveTo.Position = Vector3.Zero;
            SpriteManager.AddPositionedObject(camMoveTo);

            // The camera anchor starts on the track's start point; it is added to the ShapeManager
            // and then hidden, so it stays managed but unseen.
            sphere.Position = Track.GetPosition(Track.GetStartNumber);
            sphere.Visible = true;
            sphere.Radius = 0.1f;
            sphere.Color = Color.Red;
            ShapeManager.AddSphere(sphere);
            sphere.Visible = false;
            camMoveTo.Position = sphere.Position;
            camMoveTo.Position.Y = 0.02f;
            // With the second argument true, the camera keeps its current world position as an
            // offset from the sphere, so moving the sphere pans the camera. Turning off parent
            // rotation stops the sphere's heading changes from swinging the camera.
            SpriteManager.Camera.AttachTo(sphere, true);
            SpriteManager.Camera.ParentRotationChangesPosition = false;
            SpriteManager.Camera.ParentRotationChangesRotation = false;

            // Order matters: ShowTrackPoints creates the layers, lines and sprites that
            // UpdateSelected and HudUpdate index, and SetupBoundaryLines needs boundary set first.
            ShowTrackPoints();
            camMoveTo.Position = TrackSet.customList[Track.number].Points[0].Position;
            // The left wall sprite from the scene is the template for all four walls; its
            // right-hand partner is only hidden.
            boundary = mSprites.FindByName("oldspiceL");
            Sprite temp = mSprites.FindByName("oldspiceR");
            temp.Visible = false;
            SetupBoundaryLines();
            UpdateSelected(false);
            base.Initialize();
            // Forces a full collection and waits for finalizers once loading is done, before
            // editing starts.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Copies the world camera's absolute and relative position, velocity, acceleration and
        /// rotation values into the mOld fields. It then switches the camera to a perspective view
        /// with no sprite culling, model frustum culling, a narrow pi/16 (11.25 degree) field of
        /// view and a 25 degree downward tilt.
        /// </summary>
        private void CameraChanges()
        {
            this.mFieldOfView = SpriteManager.Camera.FieldOfView;
            this.mOrthogonal = SpriteManager.Camera.Orthogonal;

            mOldCameraPosition.X = SpriteManager.Camera.X;
            mOldCameraPosition.Y = SpriteManager.Camera.Y;
            mOldCameraPosition.Z = SpriteManager.Camera.Z;

            mOldCameraVelocity.X = SpriteManager.Camera.XVelocity;
            mOldCameraVelocity.Y = SpriteManager.Camera.YVelocity;
            mOldCameraVelocity.Z = SpriteManager.Camera.ZVelocity;

            mOldCameraRotation.X = SpriteManager.Camera.RotationX;
            mOldCameraRotation.Y = SpriteManager.Camera.RotationY;
            mOldCameraRotation.Z = SpriteManager.Camera.RotationZ;

            mOldCameraAcceleration.X = SpriteManager.Camera.XAcceleration;
            mOldCameraAcceleration.Y = SpriteManager.Camera.YAcceleration;
            mOldCameraAcceleration.Z = SpriteManager.Camera.ZAcceleration;

            mOldCameraRotVel.X = SpriteManager.Camera.RotationXVelocity;
            mOldCameraRotVel.Y = SpriteManager.Camera.RotationYVelocity;
            mOldCameraRotVel.Z = SpriteManager.Camera.RotationZVelocity;

            mOldCameraRelativePos.X = SpriteManager.Camera.RelativeX;
            mOldCameraRelativePos.Y = SpriteManager.Camera.RelativeY;
            mOldCameraRelativePos.Z = SpriteManager.Camera.RelativeZ;

            mOldCameraRelativeAccel.X = SpriteManager.Camera.RelativeXAcceleration;
            mOldCameraRelativeAccel.Y = SpriteManager.Camera.RelativeYAcceleration;
            mOldCameraRelativeAccel.Z = SpriteManager.Camera.RelativeZAcceleration;

            mOldCameraRelativeVel.X = SpriteManager.Camera.RelativeXVelocity;
            mOldCameraRelativeVel.Y = SpriteManager.Camera.RelativeYVelocity;
            mOldCameraRelativeVel.Z = SpriteManager.Camera.RelativeZVelocity;

            mOldCameraRelativeRot.X = SpriteManager.Camera.RelativeRotationX;
            mOldCameraRelativeRot.Y = SpriteManager.Camera.RelativeRotationY;
            mOldCameraRelativeRot.Z = SpriteManager.Camera.RelativeRotationZ;

            mOldCameraRelativeRotVel.X = SpriteManager.Camera.RelativeRotationXVelocity;
            mOldCameraRelativeRotVel.Y = SpriteManager.Camera.RelativeRotationYVelocity;
            mOldCameraRelativeRotVel.Z = SpriteManager.Camera.RelativeRotationZVelocity;

            mOldCameraRotationMatrix = SpriteManager.Camera.RotationMatrix;

            SpriteManager.Camera.Orthogonal = false;
            SpriteManager.Camera.CameraCullMode = CameraCullMode.None;
            SpriteManager.Camera.CameraModelCullMode = CameraModelCullMode.FrustumCull;
            SpriteManager.Camera.Position.Y = 25f;
            SpriteManager.Camera.Position.Z = 60f;
            SpriteManager.Camera.FieldOfView = (float)Math.PI * (1f / 16f);
            SpriteManager.Camera.RotationX = MathHelper.ToRadians(-25f);
        }

        /// <summary>
        /// Undoes CameraChanges: it detaches the camera from the sphere, then writes back every
        /// value CameraChanges saved, including the field of view and the projection mode.
        /// </summary>
        private void ResetCameraToOriginal()
        {
            SpriteManager.Camera.Detach();
            SpriteManager.Camera.X = mOldCameraPosition.X;
            SpriteManager.Camera.Y = mOldCameraPosition.Y;
            SpriteManager.Camera.Z = mOldCameraPosition.Z;

            SpriteManager.Camera.XVelocity = mOldCameraVelocity.X;
            SpriteManager.Camera.YVelocity = mOldCameraVelocity.Y;
            SpriteManager.Camera.ZVelocity = mOldCameraVelocity.Z;
            SpriteManager.Camera.RotationMatrix = mOldCameraRotationMatrix;

            SpriteManager.Camera.RotationX = mOldCameraRotation.X;
            SpriteManager.Camera.RotationY = mOldCameraRotation.Y;
            SpriteManager.Camera.RotationZ = mOldCameraRotation.Z;

            SpriteManager.Camera.XAcceleration = mOldCameraAcceleration.X;
            SpriteManager.Camera.YAcceleration = mOldCameraAcceleration.Y;
            SpriteManager.Camera.ZAcceleration = mOldCameraAcceleration.Z;

            SpriteManager.Camera.RotationXVelocity = mOldCameraRotVel.X;
            SpriteManager.Camera.RotationYVelocity = mOldCameraRotVel.Y;
            SpriteManager.Camera.RotationZVelocity = mOldCameraRotVel.Z;

            SpriteManager.Camera.RelativeX = mOldCameraRelativePos.X;
            SpriteManager.Camera.RelativeY = mOldCameraRelativePos.Y;
            SpriteManager.Camera.RelativeZ = mOldCameraRelativePos.Z;

            SpriteManager.Camera.RelativeXAcceleration = mOldCameraRelativeAccel.X;
            SpriteManager.Camera.RelativeYAcceleration = mOldCameraRelativeAccel.Y;
            SpriteManager.Camera.RelativeZAcceleration = mOldCameraRelativeAccel.Z;

            SpriteManager.Camera.RelativeXVelocity = mOldCameraRelativeVel.X;
            SpriteManager.Camera.RelativeYVelocity = mOldCameraRelativeVel.Y;
            SpriteManager.Camera.RelativeZVelocity = mOldCameraRelativeVel.Z;

            SpriteManager.Camera.RelativeRotationX = mOldCameraRelativeRot.X;
            SpriteManager.Camera.RelativeRotationY = mOldCameraRelativeRot.Y;
            SpriteManager.Camera.RelativeRotationZ = mOldCameraRelativeRot.Z;

            SpriteManager.Camera.RelativeRotationXVelocity = mOldCameraRelativeRotVel.X;
            SpriteManager.Camera.RelativeRotationYVelocity = mOldCameraRelativeRotVel.Y;
            SpriteManager.Camera.RelativeRotationZVelocity = mOldCameraRelativeRotVel.Z;
            SpriteManager.Camera.FieldOfView = this.mFieldOfView;
            SpriteManager.Camera.Orthogonal = this.mOrthogonal;
        }

        /// <summary>
        /// Rebuilds the editing markers for the current track. Each of the collideCount extended
        /// points gets a tan cross-section line from its outer to its inner point and a red
        /// centerline segment to the next point. The last segment closes the loop back to point 0,
        /// so trackPoint and trackLine both end with collideCount entries and share indices.
        /// </summary>
        private void ShowTrackPoints()
        {
            trackLine = new List<Line>();
            trackPoint = new List<Line>();
            splinePoint = new List<Sprite>();
            // Each AddLayer appends a world-camera layer: lines go on Layers[1] and spline sprites
            // on Layers[2], which LoadAnotherTrack and ActivityIsOver remove again.
            SpriteManager.Camera.AddLayer();
            for (int i = 0; i < Track.collideCount; i++)
            {
                Line temp = new Line();
                ShapeManager.AddToLayer(temp, SpriteManager.Camera.Layers[1]);
                temp.SetFromAbsoluteEndpoints(Track.GetOuterPoint(i), Track.GetInnerPoint(i));
                temp.Color = Color.Tan;
                trackPoint.Add(temp);
                if (i < Track.collideCount - 1)
                {
                    Line temp2 = new Line();
                    ShapeManager.AddToLayer(temp2, SpriteManager.Camera.Layers[1]);
                    temp2.SetFromAbsoluteEndpoints(Track.GetPosition(i), Track.GetPosition(i + 1));
                    temp2.Color = Color.Red;
                    trackLine.Add(temp2);
                }
                else
                {
                    Line temp2 = new Line();
                    ShapeManager.AddToLayer(temp2, SpriteManager.Camera.Layers[1]);
                    temp2.SetFromAbsoluteEndpoints(Track.GetPosition(i), Track.GetPosition(0));
                    temp2.Color = Color.Red;
                    trackLine.Add(temp2);
                }
            }
            if (point == null) point = FlatRedBallServices.Load<Texture2D>("Content\\redball");
            SpriteManager.Camera.AddLayer();
            // Adds one red, half-transparent dot per spline control point, lying flat and scaled
            // to a quarter of the point's radius; a radius of 8 gives a scale of 2. splinePoint
            // keeps the same indices as the Points list.
            for (int i = 0; i < TrackSet.customList[Track.number].Points.Count; i++)
            {
                Sprite temp = SpriteManager.AddSprite(point, SpriteManager.Camera.Layers[2]);
                temp.Position = TrackSet.customList[Track.number].Points[i].Position;
                temp.ScaleX = TrackSet.customList[Track.number].Points[i].Radius / 4;
                temp.ScaleY = TrackSet.customList[Track.number].Points[i].Radius / 4;
                temp.RotationX = (float)Math.PI * 0.5f;
                temp.ColorOperation = ColorOperation.ColorTextureAlpha;
                temp.Red = 1f;
                temp.Green = 0f;
                temp.Blue = 0f;
                temp.Alpha = 0.5f;
                splinePoint.Add(temp);
            }
            // Start sprites are added straight to the SpriteManager, neither z-buffered nor
            // layered. The teardown in LoadAnotherTrack does not cover them, so they are removed
            // here before being rebuilt from the track's Start indices.
            if (Start != null && Start.Count > 0)
            {
                for (int i = 0; i < Start.Count; i++)
                {
                    SpriteManager.RemoveSprite(Start[i]);
                }
            }
            Start = new List<Sprite>();
            for (int i = 0; i < TrackSet.customList[Track.number].Start.Count; i++)
            {
                AddStartLine(TrackSet.customList[Track.number].Start[i], false);
            }
            // The scene's start1 sprite serves only as a template for the clones, so it is hidden.
            mSprites.FindByName("start1").Visible = false;
        }

        /// <summary>
        /// Clones the start1 template onto extended point `point`, just above the ground. It spans
        /// the track width, with scale equal to the point's radius, and is turned to lie along the
        /// outer-to-inner line. For an outer-minus-inner difference of (0, 0, 1), Atan2 gives pi/2
        /// and RotationY becomes -pi/2. With AddToCustomTrack true the index is also stored in the
        /// track data, keeping Start in step with it.
        /// </summary>
        private void AddStartLine(int point, bool AddToCustomTrack)
        {
            Sprite temp = mSprites.FindByName("start1").Clone();
            temp.Visible = true;
            temp.Position = Track.GetPosition(point);
            temp.Position.Y = 0.01f;
            temp.ScaleY = .5f;
            temp.ScaleX = Track.GetRadius(point);
            temp.RotationY = -(float)Math.Atan2((Track.GetOuterPoint(point).Z - Track.GetInnerPoint(point).Z),
                                                    (Track.GetOuterPoint(point).X - Track.GetInnerPoint(point).X));
            Start.Add(temp);
            SpriteManager.AddSprite(temp);
            mSprites.Add(temp);
            if (AddToCustomTrack) TrackSet.customList[Track.number].Start.Add(point);
        }

        /// <summary>
        /// Removes every start line at extended point `point`, duplicates included, from the data,
        /// the SpriteManager, mSprites and the Start list. Walking backward lets RemoveAt run
        /// without skipping entries. The shared index i works only because Start mirrors the data
        /// list.
        /// </summary>
        private void RemoveStartLine(int point)
        {
            if (TrackSet.customList[Track.number].Start.Count > 0)
            {
                for (int i = TrackSet.customList[Track.number].Start.Count - 1; i >= 0; i--)
                {
                    if (point == TrackSet.customList[Track.number].Start[i])
                    {
                        TrackSet.customList[Track.number].Start.RemoveAt(i);
                        SpriteManager.RemoveSprite(Start[i]);
                        mSprites.Remove(Start[i]);
                        Start.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Builds four wall sprites on the sides of a square around the track bounds. Two sit at Z
        /// plus and minus boundsRadius, and two are turned a quarter turn about Y and sit at X plus
        /// and minus boundsRadius. Each is centered 0.4 up with a ScaleY of 0.4, and its texture
        /// wraps 20 times along its length. The template is shown only while cloning, so the clones
        /// come out visible.
        /// </summary>
        private void SetupBoundaryLines()
        {
            boundary.Visible = true;
            Sprite tempLeft = boundary.Clone<Sprite>();
            tempLeft.TextureAddressMode = TextureAddressMode.Wrap;
            tempLeft.RightTextureCoordinate = 20f;

            tempLeft.Position = Track.boundsCenter;
            tempLeft.Position.Z -= Track.boundsRadius;
            tempLeft.Position.Y = 0.4f;
            tempLeft.ScaleY = 0.4f;
            tempLeft.ScaleX = Track.boundsRadius;
            SpriteManager.AddZBufferedSprite(tempLeft);
            mSprites.Add(tempLeft);

            Sprite tempRight = tempLeft.Clone<Sprite>();
            tempRight.Position = Track.boundsCenter;
            tempRight.Position.Z += Track.boundsRadius;
            tempRight.Position.Y = 0.4f;
            SpriteManager.AddZBufferedSprite(tempRight);
            mSprites.Add(tempRight);

            Sprite front = tempLeft.Clone<Sprite>();
            front.Position = Track.boundsCenter;
            front.RotationY = (float)Math.PI * 0.5f;
            front.Position.X += Track.boundsRadius;
            front.Position.Y = 0.4f;
            SpriteManager.AddZBufferedSprite(front);
            mSprites.Add(front);

            Sprite back = front.Clone<Sprite>();
            back.Position = Track.boundsCenter;
            back.Position.X -= Track.boundsRadius;
            back.Position.Y = 0.4f;
            SpriteManager.AddZBufferedSprite(back);
            mSprites.Add(back);

            boundary.Visible = false;
        }

        /// <summary>
        /// Reads one gamepad each frame while the menu is hidden. The checks form an if-else
        /// ladder, so at most one action runs per frame, in the order written. The left stick moves
        /// things only when no listed button was pushed that frame. Mode changes apply before the
        /// index moves. UpdateSelected then wraps the index and, on a toggle, snaps the target to
        /// the pointer.
        /// </summary>
        private void CheckPlayerMovement()
        {
            bool toggled = false;
            bool wasUpdated = false;
            int movement = 0;

            // Right shoulder held plus a trigger pushed edits start lines in the extended modes:
            // the left trigger adds one at the selected point, and the right trigger removes every
            // one there. In Point mode this combination does nothing.
            if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.RightShoulder) &&
                (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.LeftTrigger) ||
                InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.RightTrigger)))
            {
                if (editSelected != TrackEditorSelection.Point && editSelected != TrackEditorSelection.None)
                {
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.LeftTrigger))
                    {
                        AddStartLine(pointSelected, true);
                    }
                    else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.RightTrigger))
                    {
                        RemoveStartLine(pointSelected);
                    }
                }
            }
            else
            {
                // The triggers step the selection one point forward or back; the step is applied
                // after the ladder, and leaving None switches to Point first.
                if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.RightTrigger))
                {
                    if (editSelected == TrackEditorSelection.None)
                    {
                        editSelected = TrackEditorSelection.Point;
                    }
                    movement++;
                }
                else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.LeftTrigger))
                {
                    if (editSelected == TrackEditorSelection.None)
                    {
                        editSelected = TrackEditorSelection.Point;
                    }
                    movement--;
                }
                else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.A))
                {
                    //A while B is held toggles the edit mode,
                    //  otherwise it cycles through the extended, outer and inner points.
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.B))
                    {
                        toggled = true;
                    }
                    else if (editSelected != TrackEditorSelection.Point && editSelected != TrackEditorSelection.None)
                    {
                        switch (editSelected)
                        {
                            case TrackEditorSelection.Extended:
                                editSelected = TrackEditorSelection.Outer;
                                break;
                            case TrackEditorSelection.Outer:
                                editSelected = TrackEditorSelection.Inner;
                                break;
                            case TrackEditorSelection.Inner:
                                editSelected = TrackEditorSelection.Extended;
                                break;
                        }
                        wasUpdated = true;
                    }
                }
                else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.B))
                {
                    //B while A is held toggles the edit mode,
                    //  otherwise it places the target on the pointer.
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.A))
                    {
                        toggled = true;
                    }
                    else if (editSelected != TrackEditorSelection.Point && editSelected != TrackEditorSelection.None)
                    {
                        // Drops the target at the pointer's spot, just above ground level.
                        target.Position = pointer.Position;
                        target.Position.Y = 0.015f;
                        target.Visible = true;
                    }
                }
                else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.Y))
                {
                    //Just used for transfering the new position to the selected point.
                    if (editSelected != TrackEditorSelection.Point && editSelected != TrackEditorSelection.None)
                        if (pointSelected >= 0)
                            UpdatePointTo(target.Position, false, 0f);
                }
                else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.LeftShoulder))
                {
                    // Either shoulder pushed while the other is held rebuilds the current track
                    // from its data; checking both orders catches whichever shoulder goes down
                    // second.
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.RightShoulder))
                    {
                        LoadAnotherTrack(0);
                    }
                }
                else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.RightShoulder))
                {
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.LeftShoulder))
                    {
                        LoadAnotherTrack(0);
                    }
                }
                else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.X))
                {
                    // X inserts a point after the selected one, or deletes the selected one while
                    // the left shoulder is held; the mode decides whether spline or extended
                    // points are edited.
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.LeftShoulder))
                    {
                        if (editSelected == TrackEditorSelection.Point)
                        {
                            DeleteTrackPoint();
                        }
                        else if (editSelected != TrackEditorSelection.None)
                        {
                            DeleteExtendedPoint();
                        }
                    }
                    else
                    {
                        if (editSelected == TrackEditorSelection.Point)
                        {
                            InsertNewTrackPoint();
                        }
                        else if (editSelected != TrackEditorSelection.None)
                        {
                            InsertNewExtendedPoint();
                        }
                    }
                }
                else if ((InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].LeftStick.Magnitude > .1f) &&
                    pointSelected >= 0 && editSelected != TrackEditorSelection.None)
                {
                    // Stick movement runs only with a valid selection and a mode other than None,
                    // past a 0.1 dead zone.
                    ObjectMovement();
                }
            }
            // ToggleMode runs before UpdateSelected so the wrap and pointer placement use the new
            // mode's list.
            if (toggled)
            {
                ToggleMode();
            }
            if (movement != 0 || toggled || wasUpdated)
            {
                pointSelected += movement;
                UpdateSelected(toggled);
            }
        }

        /// <summary>
        /// Switches between Point mode and the extended modes. Going to Extended shrinks the
        /// pointer, shows the target and takes the index Track.InBoundsAnywhere writes for
        /// camMoveTo's position, falling back to 0 outside 0 to trackPoint.Count - 1. Returning to
        /// Point resets the index to 0 and hides the target.
        /// </summary>
        private void ToggleMode()
        {
            switch (editSelected)
            {
                default: break;
                case TrackEditorSelection.None:
                    editSelected = TrackEditorSelection.Point;
                    pointer.ScaleX = pointer.ScaleY = 1f;
                    target.Visible = false;
                    break;
                case TrackEditorSelection.Point:
                    editSelected = TrackEditorSelection.Extended;
                    pointer.ScaleX = pointer.ScaleY = 0.33f;
                    Track.InBoundsAnywhere(camMoveTo.Position, Vector3.Zero, ref pointSelected);
                    if (pointSelected < 0 || pointSelected >= trackPoint.Count) pointSelected = 0;
                    target.Visible = true;
                    break;
                case TrackEditorSelection.Extended:
                case TrackEditorSelection.Inner:
                case TrackEditorSelection.Outer:
                    editSelected = TrackEditorSelection.Point;
                    pointer.ScaleX = pointer.ScaleY = 1f;
                    pointSelected = 0;
                    target.Visible = false;
                    break;
            }
        }

        /// <summary>
        /// Wraps pointSelected into the current mode's range and moves the pointer onto that point.
        /// If the pointer is not fully in view it recenters the camera goal, then it refreshes the
        /// HUD.
        /// </summary>
        private void UpdateSelected(bool updateTarget)
        {
            bool gotNewData = false;
            // The spline list ends with a copy of its first point, because edits to point 0 are
            // mirrored to the last. Point mode therefore wraps over Count - 1 entries: with 6
            // points, stepping to 5 wraps to 0 and stepping to -1 wraps to 4, so the copy at index
            // 5 is skipped.
            if (editSelected == TrackEditorSelection.Point)
            {
                if (pointSelected >= TrackSet.customList[Track.number].Points.Count - 1)
                    pointSelected -= TrackSet.customList[Track.number].Points.Count - 1;
                else if (pointSelected < 0)
                    pointSelected += TrackSet.customList[Track.number].Points.Count - 1;
            }
            else
            {
                // Extended points form a plain ring of collideCount entries: with 20, index 20
                // wraps to 0 and -1 to 19. Each branch corrects by one lap only, which covers the
                // single steps the triggers make.
                if (pointSelected > Track.collideCount - 1)
                    pointSelected -= Track.collideCount;
                else if (pointSelected < 0)
                    pointSelected += Track.collideCount;
            }
            switch (editSelected)
            {
                case TrackEditorSelection.Point:
                    pointer.Position = splinePoint[pointSelected].Position;
                    gotNewData = true;
                    break;
                case TrackEditorSelection.Extended:
                    pointer.Position = Track.GetPosition(pointSelected);
                    gotNewData = true;
                    break;
                case TrackEditorSelection.Inner:
                    pointer.Position = Track.GetInnerPoint(pointSelected);
                    gotNewData = true;
                    break;
                case TrackEditorSelection.Outer:
                    pointer.Position = Track.GetOuterPoint(pointSelected);
                    gotNewData = true;
                    break;
            }

            // The frustum test uses the pointer's scale as the radius and runs before the pointer
            // is lifted; only a pointer that is not fully inside the view moves camMoveTo.
            if (SpriteManager.Camera.BoundingFrustum.Contains(new BoundingSphere(pointer.Position, pointer.ScaleX)) != ContainmentType.Contains)
            {
                camMoveTo.Position = pointer.Position;
            }
            // The pointer is not laid flat, so setting Y to its ScaleY stands it on the ground
            // with its lower edge at zero.
            pointer.Position.Y = pointer.ScaleY;
            if (updateTarget)
            {
                target.Position = pointer.Position;
                target.Position.Y = 0.015f;
            }
            if (gotNewData) HudUpdate();
        }

        /// <summary>
        /// Writes the selection's coordinates and width data into the HUD texts. Point mode shows
        /// the spline point's X, Z, radius and change ratio. The other modes read the cross-section
        /// line, whose first endpoint is the outer point and whose second is the inner point, as
        /// ShowTrackPoints and UpdatePointTo set them.
        /// </summary>
        private void HudUpdate()
        {
            switch (editSelected)
            {
                case TrackEditorSelection.Point:
                    mTexts.FindByName(SelectedPosition).DisplayText = splinePoint[pointSelected].Position.X + ", " + splinePoint[pointSelected].Position.Z;
                    mTexts.FindByName(WidthNumber).DisplayText = TrackSet.customList[Track.number].Points[pointSelected].Radius.ToString();
                    mTexts.FindByName(WidthRatio).DisplayText = TrackSet.customList[Track.number].Points[pointSelected].ChangeRatio.ToString();
                    break;
                case TrackEditorSelection.Extended:
                    // Extended shows the midpoint of the cross-section: an outer X of 4 and an
                    // inner X of 0 give 4 + (0 - 4) / 2 = 2.
                    double x = trackPoint[pointSelected].AbsolutePoint1.X + ((trackPoint[pointSelected].AbsolutePoint2.X - trackPoint[pointSelected].AbsolutePoint1.X) / 2);
                    double z = trackPoint[pointSelected].AbsolutePoint1.Z + ((trackPoint[pointSelected].AbsolutePoint2.Z - trackPoint[pointSelected].AbsolutePoint1.Z) / 2);
                    mTexts.FindByName(SelectedPosition).DisplayText = x + ", " + z;
                    break;
                case TrackEditorSelection.Inner:
                    mTexts.FindByName(SelectedPosition).DisplayText = trackPoint[pointSelected].AbsolutePoint2.X + ", " + trackPoint[pointSelected].AbsolutePoint2.Z;
                    break;
                case TrackEditorSelection.Outer:
                    mTexts.FindByName(SelectedPosition).DisplayText = trackPoint[pointSelected].AbsolutePoint1.X + ", " + trackPoint[pointSelected].AbsolutePoint1.Z;
                    break;
            }
            if (editSelected != TrackEditorSelection.Point && editSelected != TrackEditorSelection.None)
            {
                // Width is the XZ distance between the outer and inner ends; ends 4 apart in X and
                // 3 in Z give 5. The ratio text is blanked because extended points have no ratio.
                mTexts.FindByName(WidthNumber).DisplayText =
                    Vector2.Distance(Vector2.Zero, new Vector2(trackPoint[pointSelected].AbsolutePoint1.X - trackPoint[pointSelected].AbsolutePoint2.X,
                    trackPoint[pointSelected].AbsolutePoint1.Z - trackPoint[pointSelected].AbsolutePoint2.Z)).ToString();
                mTexts.FindByName(WidthRatio).DisplayText = "";
            }
            // The counters are looked up in Strings.doubleDigits by value, so each number shown
            // must be a valid index into that table; the lap distance is rounded to 0.01.
            mTexts.FindByName(SelectedPoint).DisplayText = Strings.doubleDigits[pointSelected];
            mTexts.FindByName(TrackInfoNumber).DisplayText = Strings.doubleDigits[Track.number];
            mTexts.FindByName(TrackInfoName).DisplayText = TrackSet.customList[Track.number].Name;
            mTexts.FindByName(TrackPointsExtended).DisplayText = Strings.doubleDigits[Track.collideCount];
            mTexts.FindByName(TrackPointsNumber).DisplayText = Strings.doubleDigits[TrackSet.customList[Track.number].Points.Count];
            mTexts.FindByName(TrackDistanceTotal).DisplayText = MathFunctions.RoundFloat(Track.LapDist, 0.01f).ToString();
        }

        /// <summary>
        /// Moves spline point pointSelected to newPos flattened to Y = 0; when heading is true,
        /// newPos is an offset from the point's current position. Moving point 0 also moves the
        /// last point, which duplicates it, and the generated extended points are then recalculated
        /// from the spline.
        /// </summary>
        private void UpdateTrackPointTo(Vector3 newPos, bool heading)
        {
            if (pointSelected >= 0)
            {
                Vector3 addTo = newPos;
                addTo.Y = 0f;
                if (heading)
                {
                    addTo += TrackSet.customList[Track.number].Points[pointSelected].Position;
                }
                splinePoint[pointSelected].Position = addTo;
                TrackSet.customList[Track.number].Points[pointSelected].Position = addTo;
                if (pointSelected == 0)
                {
                    TrackSet.customList[Track.number].Points[TrackSet.customList[Track.number].Points.Count - 1].Position = addTo;
                    splinePoint[splinePoint.Count - 1].Position = addTo;
                }
                TrackSet.customList[Track.number].CalculateExtendedPoints();
            }
        }

        //Updates the custom radius, and the vis radius for the points
        private void UpdateTrackPointRadius(float change)
        {
            // A change is applied only if the new radius stays within 2.5 to 12. An out-of-range
            // result is dropped, not clamped, so a radius of 12 plus 0.02 stays 12. The sprite
            // scale follows as radius / 4, and point 0 is mirrored to the last point before
            // recalculating.
            if (pointSelected >= 0)
            {
                float newval = change;
                newval += TrackSet.customList[Track.number].Points[pointSelected].Radius;
                if ((newval >= 2.5f) && (newval <= 12f))
                {
                    splinePoint[pointSelected].ScaleX = newval / 4;
                    splinePoint[pointSelected].ScaleY = newval / 4;
                    TrackSet.customList[Track.number].Points[pointSelected].Radius = newval;
                    if (pointSelected == 0)
                    {
                        TrackSet.customList[Track.number].Points[TrackSet.customList[Track.number].Points.Count - 1].Radius = newval;
                        splinePoint[splinePoint.Count - 1].ScaleX = newval / 4;
                        splinePoint[splinePoint.Count - 1].ScaleY = newval / 4;
                    }
                    TrackSet.customList[Track.number].CalculateExtendedPoints();
                }
            }
        }

        //Updates the change Ratio
        private void UpdateTrackPointChangeRatio(float change)
        {
            // Accepts a ratio only within 0 to 1. The extended points are recalculated before
            // point 0's value is copied to the last point. The whole scene is then rebuilt on
            // every frame the stick adjusts the ratio.
            if (pointSelected >= 0)
            {
                float newval = change;
                newval += TrackSet.customList[Track.number].Points[pointSelected].ChangeRatio;
                if ((newval >= 0) && (newval <= 1f))
                {
                    TrackSet.customList[Track.number].Points[pointSelected].ChangeRatio = newval;
                    TrackSet.customList[Track.number].CalculateExtendedPoints();
                    if (pointSelected == 0)
                    {
                        TrackSet.customList[Track.number].Points[TrackSet.customList[Track.number].Points.Count - 1].ChangeRatio = newval;
                    }
                    LoadAnotherTrack(0);
                }
            }
        }

        /// <summary>
        /// Inserts a spline point halfway to the next one, copying the selected radius and change
        /// ratio. UpdateSelected keeps the Point index at most Count - 2, so index + 1 exists.
        /// Between (0, 0, 0) and (10, 0, 4) the new point lands at (5, 0, 2).
        /// </summary>
        private void InsertNewTrackPoint()
        {
            if (pointSelected >= 0)
            {
                TrackPoint temp = new TrackPoint();
                temp.Position = TrackSet.customList[Track.number].Points[pointSelected].Position +
                    ((TrackSet.customList[Track.number].Points[pointSelected + 1].Position -
                    TrackSet.customList[Track.number].Points[pointSelected].Position) / 2);
                temp.Radius = TrackSet.customList[Track.number].Points[pointSelected].Radius;
                temp.ChangeRatio = TrackSet.customList[Track.number].Points[pointSelected].ChangeRatio;
                TrackSet.customList[Track.number].Points.Insert(pointSelected + 1, temp);
                TrackSet.customList[Track.number].CalculateExtendedPoints();
                LoadAnotherTrack(0);
            }
        }

        /// <summary>
        /// Index 0 is refused because it is tied to the duplicate last point. After a delete the
        /// index can land on the duplicate. With 6 points and index 4, the list shrinks to 5 and
        /// LoadAnotherTrack reads Points[4]. Its UpdateSelected call then wraps the index to 0.
        /// </summary>
        private void DeleteTrackPoint()
        {
            if (pointSelected > 0)
            {
                TrackSet.customList[Track.number].Points.RemoveAt(pointSelected);
                TrackSet.customList[Track.number].CalculateExtendedPoints();
                LoadAnotherTrack(0);
            }
        }

        /// <summary>
        /// Inserts an extended point halfway between the selected one and the next, averaging the
        /// center, inner and outer positions and copying the selected radius. When the selected
        /// point is the last, the neighbor wraps to 0 and the new point is appended: with 20 points
        /// and index 19, it becomes index 20.
        /// </summary>
        private void InsertNewExtendedPoint()
        {
            if (pointSelected >= 0)
            {
                int choosePoint = pointSelected + 1;
                if (choosePoint >= Track.collideCount) choosePoint -= Track.collideCount;
                TrackExtendedPoint temp = new TrackExtendedPoint(
                    Track.GetPosition(pointSelected), Track.GetRadius(pointSelected));
                temp.Position += (Track.GetPosition(choosePoint) - Track.GetPosition(pointSelected)) / 2;
                temp.Inner = Track.GetInnerPoint(pointSelected) + (Track.GetInnerPoint(choosePoint) - Track.GetInnerPoint(pointSelected)) / 2;
                temp.Outer = Track.GetOuterPoint(pointSelected) + (Track.GetOuterPoint(choosePoint) - Track.GetOuterPoint(pointSelected)) / 2;
                if (choosePoint == 0)
                {//create a new point at the end of the list instantly
                    TrackSet.customList[Track.number].ExtendedPoints.Add(temp);
                }
                else
                {
                    TrackSet.customList[Track.number].ExtendedPoints.Insert(choosePoint, temp);
                }
                LoadAnotherTrack(0);
            }
        }

        /// <summary>
        /// Index 0 cannot be removed. If the removed point was the last, the index steps back: 20
        /// points with index 19 leave 19 points and index 18.
        /// </summary>
        private void DeleteExtendedPoint()
        {
            if (pointSelected > 0)
            {
                TrackSet.customList[Track.number].ExtendedPoints.RemoveAt(pointSelected);
                if (pointSelected >= TrackSet.customList[Track.number].ExtendedPoints.Count) pointSelected--;
                LoadAnotherTrack(0);
            }
        }

        /// <summary>
        /// Moves the selected extended, inner or outer point and changes its radius by
        /// radiusChange. With heading true, newPos is an offset from whichever point the mode
        /// edits; with heading false it is an absolute position. After Track.UpdatePoint it
        /// refreshes the cross-section line and the two centerline segments that touch the point.
        /// </summary>
        private void UpdatePointTo(Vector3 newPos, bool heading, float radiusChange)
        {
            if (pointSelected >= 0)
            {
                Vector3 addTo = newPos;
                addTo.Y = 0f;
                float newRad = radiusChange;
                newRad += Track.GetRadius(pointSelected);
                if (heading)
                {
                    switch (editSelected)
                    {
                        case TrackEditorSelection.Extended:
                            addTo += Track.GetPosition(pointSelected);
                            break;
                        case TrackEditorSelection.Inner:
                            addTo += Track.GetInnerPoint(pointSelected);
                            break;
                        case TrackEditorSelection.Outer:
                            addTo += Track.GetOuterPoint(pointSelected);
                            break;
                    }
                }
                Track.UpdatePoint(editSelected, pointSelected, addTo, newRad);
                trackPoint[pointSelected].SetFromAbsoluteEndpoints(Track.GetOuterPoint(pointSelected), Track.GetInnerPoint(pointSelected));
                // Refreshes the incoming segment, which for point 0 is the loop-closing last
                // segment: with 20 segments, trackLine[19] runs from point 19 to point 0.
                if (pointSelected == 0)
                {
                    trackLine[trackLine.Count - 1].SetFromAbsoluteEndpoints(Track.GetPosition(trackLine.Count - 1), Track.GetPosition(pointSelected));
                }
                else
                {
                    trackLine[pointSelected - 1].SetFromAbsoluteEndpoints(Track.GetPosition(pointSelected - 1), Track.GetPosition(pointSelected));
                }
                // Refreshes the outgoing segment, which for the last point closes back to point 0.
                if (pointSelected == trackLine.Count - 1)
                {
                    trackLine[pointSelected].SetFromAbsoluteEndpoints(Track.GetPosition(pointSelected), Track.GetPosition(0));
                }
                else
                {
                    trackLine[pointSelected].SetFromAbsoluteEndpoints(Track.GetPosition(pointSelected), Track.GetPosition(pointSelected + 1));
                }
            }
        }

        /// <summary>
        /// Returns the turn from angle1 to angle2, forced to the sign of direction by adding or
        /// subtracting full turns; if AngleToAngle gives -pi/2 and direction is positive, the
        /// result is 3pi/2.
        /// </summary>
        private float AngleToAngleWithDirection(float angle1, float angle2, float direction)
        {
            float val = MathFunctions.AngleToAngle(angle1, angle2);
            if (direction == 0) return val; // could return an indeterminate sign 
            if (direction > 0) // should end up positive 
            {
                while (val < 0f) val += MathHelper.TwoPi; // loop will only be entered if value is negative 
                return val;
            }
            // should end up negative
            while (val > 0) val -= MathHelper.TwoPi;
            return val;
        }

        /// <summary>
        /// Left-stick editing. Without the left shoulder or Y held, the stick sets a heading
        /// relative to the camera. Past half deflection it moves the target (right shoulder held),
        /// or else the pointer and the selected point by the same offset. With the left shoulder
        /// held, the stick's Y axis changes the radius; with Y held, it changes the spline change
        /// ratio.
        /// </summary>
        private void ObjectMovement()
        {
            bool rotation = InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.LeftShoulder);
            bool tweak = InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.Y);
            //ROTATIONAL MOVEMENT
            if ((rotation == false) && (tweak == false))
            {
                float rollAngle = 0f;
                // The heading is the camera's forward flattened to the ground and turned by the
                // stick angle minus a quarter turn, so pushing straight up follows the camera's
                // view. The sphere's RotationY is set from that direction so that its
                // RotationMatrix.Forward can be used below.
                rollAngle = -MathHelper.PiOver2 + (float)InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].LeftStick.Angle;
                Matrix psiMatrix = Matrix.CreateRotationY(rollAngle);
                Vector3 inputForwardd = SpriteManager.Camera.RotationMatrix.Forward;
                inputForwardd.Y = 0;
                inputForwardd.Normalize();
                Vector3 inputaRotatedVector = Vector3.Transform(inputForwardd, psiMatrix);
                Vector3 newSpot = sphere.Position + (inputaRotatedVector * 3);
                float angle = MathHelper.PiOver2 - (float)Math.Atan2(newSpot.Z - sphere.Position.Z, newSpot.X - sphere.Position.X);
                sphere.RotationY = angle;
                sphere.RotationY += MathHelper.Pi;
                // Between 0.1 and 0.5 deflection the stick only turns the heading; above 0.5 it
                // moves by MIN_MAXSPEED times frame time times deflection each frame.
                float myMag = (float)InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].LeftStick.Magnitude;
                if (myMag > 0.5f)
                {
                    Vector3 moveTo = Vector3.Zero;
                    moveTo = Vector3.Normalize(sphere.RotationMatrix.Forward) * AvatarWrapper.MyAvatar.MIN_MAXSPEED * TimeManager.SecondDifference * myMag;
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.RightShoulder))
                    {
                        target.Position += moveTo;
                    }
                    else
                    {
                        if (editSelected == TrackEditorSelection.Point)
                        {
                            pointer.Position += moveTo;
                            UpdateTrackPointTo(moveTo, true);
                            HudUpdate();
                        }
                        else if (editSelected != TrackEditorSelection.None)
                        {
                            pointer.Position += moveTo;
                            UpdatePointTo(moveTo, true, 0f);
                            HudUpdate();
                        }
                    }
                }
            }
            else if (pointSelected >= 0)
            {
                // Only the stick's Y axis counts here, past a 0.25 dead zone; scaled by frame
                // time, a full push changes the value by about 1 per second.
                float yVal = InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].LeftStick.Position.Y;
                if (Math.Abs(yVal) > .25f)
                {
                    if (rotation) // Left Shoulder is held, update radius by axis movement
                    {
                        if (editSelected == TrackEditorSelection.Point)
                        {
                            UpdateTrackPointRadius(yVal * TimeManager.SecondDifference);
                        }
                        else if (editSelected != TrackEditorSelection.None)
                        {
                            UpdatePointTo(Vector3.Zero, true, yVal * TimeManager.SecondDifference);
                        }
                    }
                    else if (tweak)// Y is held, update ratio
                    {
                        if (editSelected == TrackEditorSelection.Point)
                        {
                            UpdateTrackPointChangeRatio(yVal * TimeManager.SecondDifference);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Right-stick camera control. Without the right shoulder, the stick sets the sphere's
        /// heading and, past half deflection, gives camMoveTo a velocity that ramps up the longer
        /// it is held. With the right shoulder held, the stick's Y axis zooms and any camMoveTo
        /// motion stops. UpdateCamera then moves the sphere toward camMoveTo.
        /// </summary>
        private void CameraMovement()
        {
            bool moveCam = false;
            if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].RightStick.Magnitude > 0)
            {
                moveCam = true;
            }
            bool resetZoom = InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonDown(Xbox360GamePad.Button.RightShoulder);
            //ROTATIONAL MOVEMENT
            if (!resetZoom)
            {
                float rollAngle = 0f;

                rollAngle = -MathHelper.PiOver2 + (float)InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].RightStick.Angle;
                if (moveCam && !resetZoom)
                {
                    Matrix psiMatrix = Matrix.CreateRotationY(rollAngle);
                    Vector3 inputForwardd = SpriteManager.Camera.RotationMatrix.Forward;
                    inputForwardd.Y = 0;
                    inputForwardd.Normalize();
                    Vector3 inputaRotatedVector = Vector3.Transform(inputForwardd, psiMatrix);
                    Vector3 newSpot = sphere.Position + (inputaRotatedVector * 3);
                    float angle = MathHelper.PiOver2 - (float)Math.Atan2(newSpot.Z - sphere.Position.Z, newSpot.X - sphere.Position.X);
                    sphere.RotationY = angle;
                    sphere.RotationY += MathHelper.Pi;
                }

                float myMag = (float)InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].RightStick.Magnitude;
                if (myMag > 0.5f)
                {
                    // camAccel grows by deflection times frame time times 10 each frame and
                    // multiplies the velocity, so speed rises with hold time; at full deflection
                    // and 60 frames per second, camAccel reaches 10 after one second. Dropping
                    // below half deflection stops the motion and resets camAccel.
                    camAccel += myMag * TimeManager.SecondDifference * 10;
                    Vector3 moveTo = Vector3.Zero;
                    moveTo = Vector3.Normalize(sphere.RotationMatrix.Forward) * AvatarWrapper.MyAvatar.MAX_MAXSPEED * TimeManager.SecondDifference * myMag * 20;
                    camMoveTo.Velocity = moveTo * camAccel;
                }
                else
                {
                    camMoveTo.Velocity = Vector3.Zero;
                    camAccel = 0;
                }
                camZoomSpeed = 0;
            }
            else
            {
                if (moveCam)
                {
                    // Zoom speed builds while the stick is held. At full deflection with 1/60 s
                    // frames, camZoomSpeed is about 1.67 after one frame, giving an updateZoom of
                    // about 2.78 and a zoom step of about 0.046; the next frame's step is about
                    // 0.093. When updateZoom falls to 0.1 or less, the build-up resets.
                    camZoomSpeed += Math.Abs(InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].RightStick.Position.Y) *
                        TimeManager.SecondDifference * 100f;
                    float updateZoom = InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].RightStick.Position.Y * TimeManager.SecondDifference * 100f * camZoomSpeed;
                    if (Math.Abs(updateZoom) > 0.1f)
                    {
                        // moveToVec divides by the length of a unit vector, so it equals the
                        // relative position, and zoom becomes the camera's current distance from
                        // the sphere. The camera is then moved along the same direction to the new
                        // distance.
                        Vector3 normVect = Vector3.Normalize(SpriteManager.Camera.RelativePosition);
                        Vector3 moveToVec = SpriteManager.Camera.RelativePosition / Vector3.Distance(Vector3.Zero, normVect);
                        //updatezoom is negative if moved towards 0
                        if (updateZoom > 0)
                        {
                            // Zooming out continues only while the view does not fully contain the
                            // track bounds; zooming in stops at minZoom.
                            if (SpriteManager.Camera.BoundingFrustum.Contains(Track.Bounds) != ContainmentType.Contains)
                            {
                                zoom
                                    = Vector3.Distance(Vector3.Zero, moveToVec);
                                zoom += TimeManager.SecondDifference * updateZoom;
                                SpriteManager.Camera.RelativePosition
                                    = normVect * zoom;
                            }
                        }
                        else
                        {
                            zoom
                                    = Vector3.Distance(Vector3.Zero, moveToVec);
                            zoom += TimeManager.SecondDifference * updateZoom;
                            if (zoom < this.minZoom)
                            {
                                zoom = this.minZoom;
                            }
                            SpriteManager.Camera.RelativePosition
                                = normVect * zoom;
                        }
                    }
                    else
                    {
                        camZoomSpeed = 0;
                    }
                }
                if (camMoveTo.Velocity != Vector3.Zero)
                {
                    camMoveTo.Velocity = Vector3.Zero;
                    camAccel = 0;
                }
            }
            UpdateCamera();
        }

        /// <summary>
        /// Pulls the sphere, and the camera attached to it, toward camMoveTo with a velocity of
        /// three times the gap, so it slows as it closes in. The snap test compares the gap with 9
        /// times the gap times frame time, so it snaps only on frames longer than 1/9 second. At 60
        /// frames per second, each frame closes about 5% of the gap.
        /// </summary>
        private void UpdateCamera()
        {
            if (sphere.Position != camMoveTo.Position)
            {
                if (moveCam)
                {
                    sphere.Velocity = (camMoveTo.Position - sphere.Position) * 3;
                    if (Vector3.Distance(sphere.Position, camMoveTo.Position) < Vector3.Distance(Vector3.Zero, sphere.Velocity * 3 * TimeManager.SecondDifference))
                    {
                        sphere.Velocity = Vector3.Zero;
                        sphere.Position = camMoveTo.Position;
                    }
                }
                else
                {
                    sphere.Velocity = Vector3.Zero;
                }
            }
        }

        /// <summary>
        /// Switches to the track `moved` entries away in customList, wrapping around, or rebuilds
        /// the current one when moved is 0, as each insert and delete does. It removes every
        /// visible line and sphere, every z-buffered sprite, the Layers[2] sprites, the track batch
        /// and both editing layers. It then builds a new track, puts back the ground, sand, pointer
        /// and target sprites, and recreates the markers and walls.
        /// </summary>
        public void LoadAnotherTrack(int moved)
        {
            Vector3 savePos = camMoveTo.Position;
            int toMove = Track.number + moved;

            // Wraps by one lap: with 4 tracks, index 3 plus 1 gives 0, and index 0 minus 1 gives
            // 3.
            if (toMove >= TrackSet.customList.Count) toMove -= TrackSet.customList.Count;
            if (toMove < 0) toMove += TrackSet.customList.Count;

            for (int i = ShapeManager.VisibleLines.Count - 1; i >= 0; i--)
            {
                ShapeManager.Remove(ShapeManager.VisibleLines[i]);
            }
            for (int i = ShapeManager.VisibleSpheres.Count - 1; i >= 0; i--)
            {
                ShapeManager.Remove(ShapeManager.VisibleSpheres[i]);
            }
            for (int i = SpriteManager.ZBufferedSprites.Count - 1; i >= 0; i--)
            {
                SpriteManager.RemoveSprite(SpriteManager.ZBufferedSprites[i]);
            }
            for (int i = SpriteManager.Camera.Layers[2].Sprites.Count - 1; i >= 0; i--)
            {
                SpriteManager.RemoveSprite(SpriteManager.Camera.Layers[2].Sprites[i]);
            }
            SpriteManager.RemoveDrawableBatch(Track);
            // The empty catches ignore any exception from a layer removal. Layers[2] is removed
            // before Layers[1], so the second index still refers to the same layer.
            try
            {
                SpriteManager.Camera.RemoveLayer(SpriteManager.Camera.Layers[2]);
            }
            catch { }
            try
            {
                SpriteManager.Camera.RemoveLayer(SpriteManager.Camera.Layers[1]);
            }
            catch { }

            Track = new track(toMove, 5f, TrackDirection.Normal, 1f, false, false, SpriteManager.Camera, ref trackRoad, null, ref mSprites, false, true);
            lapDistance = Track.GetTotalDistance();
            SpriteManager.AddDrawableBatch(Track);
            // The z-buffered teardown above also removed these shared sprites, so they are added
            // back; the sand sprite exists only when the Fiji venue created it.
            SpriteManager.AddZBufferedSprite(ground);
            if (groundSprite != null) SpriteManager.AddZBufferedSprite(groundSprite);
            SpriteManager.AddZBufferedSprite(pointer);
            SpriteManager.AddZBufferedSprite(target);

            ShowTrackPoints();
            // A switch to another track drops the sphere on the new track's bounds center; the
            // switch below then sets camMoveTo to the selected point in every mode.
            if (moved == 0)
            { camMoveTo.Position = savePos; }
            else { sphere.Position = Track.boundsCenter; }

            // Repositions the pointer and target for the current mode. A track switch resets the
            // index to 0, while a rebuild keeps it, so the index must still be valid in the
            // rebuilt lists.
            switch (editSelected)
            {
                case TrackEditorSelection.None:
                case TrackEditorSelection.Point:
                    if (moved != 0) pointSelected = 0;
                    pointer.Position = TrackSet.customList[Track.number].Points[pointSelected].Position;
                    pointer.Position.Y = 1f;
                    pointer.ScaleX = pointer.ScaleY = 1f;
                    target.Visible = false;
                    camMoveTo.Position = TrackSet.customList[Track.number].Points[pointSelected].Position;
                    break;
                case TrackEditorSelection.Extended:
                    if (moved != 0) pointSelected = 0;
                    pointer.Position = TrackSet.customList[Track.number].ExtendedPoints[pointSelected].Position;
                    pointer.Position.Y = 0.33f;
                    pointer.ScaleX = pointer.ScaleY = 0.33f;
                    target.Visible = true;
                    camMoveTo.Position = TrackSet.customList[Track.number].ExtendedPoints[pointSelected].Position;
                    break;
                case TrackEditorSelection.Inner:
                    if (moved != 0) pointSelected = 0;
                    pointer.Position = TrackSet.customList[Track.number].ExtendedPoints[pointSelected].Inner;
                    pointer.Position.Y = 0.33f;
                    pointer.ScaleX = pointer.ScaleY = 0.33f;
                    target.Visible = true;
                    camMoveTo.Position = TrackSet.customList[Track.number].ExtendedPoints[pointSelected].Position;
                    break;
                case TrackEditorSelection.Outer:
                    if (moved != 0) pointSelected = 0;
                    pointer.Position = TrackSet.customList[Track.number].ExtendedPoints[pointSelected].Outer;
                    pointer.Position.Y = 0.33f;
                    pointer.ScaleX = pointer.ScaleY = 0.33f;
                    target.Visible = true;
                    camMoveTo.Position = TrackSet.customList[Track.number].ExtendedPoints[pointSelected].Position;
                    break;
            }
            // Re-enables camera gliding and rebuilds the walls removed with the z-buffered
            // sprites; UpdateSelected then wraps the index and refreshes the HUD.
            moveCam = true;

            SetupBoundaryLines();
            if (moved != 0) releasedSinceSelected = 0;
            UpdateSelected(false);
        }

        public void UpdateTrackRender()
        {
        }

        /// <summary>
        /// Ends the editor. It removes the sphere, lines, spheres, z-buffered and layered sprites,
        /// camMoveTo, the track batch and both editing layers, then clears the HUD camera's sprites
        /// and texts and removes that camera. Finally it sets the main menu as the next screen,
        /// flags the screen finished and restores the camera saved by CameraChanges.
        /// </summary>
        public void ActivityIsOver()
        {
            ShapeManager.Remove(sphere);
            for (int i = ShapeManager.VisibleLines.Count - 1; i >= 0; i--)
            {
                ShapeManager.Remove(ShapeManager.VisibleLines[i]);
            }
            for (int i = ShapeManager.VisibleSpheres.Count - 1; i >= 0; i--)
            {
                ShapeManager.Remove(ShapeManager.VisibleSpheres[i]);
            }
            for (int i = SpriteManager.ZBufferedSprites.Count - 1; i >= 0; i--)
            {
                SpriteManager.RemoveSprite(SpriteManager.ZBufferedSprites[i]);
            }
            for (int i = SpriteManager.Camera.Layers[2].Sprites.Count - 1; i >= 0; i--)
            {
                SpriteManager.RemoveSprite(SpriteManager.Camera.Layers[2].Sprites[i]);
            }
            SpriteManager.RemovePositionedObject(camMoveTo);
            SpriteManager.RemoveDrawableBatch(Track);
            try
            {
                SpriteManager.Camera.RemoveLayer(SpriteManager.Camera.Layers[2]);
            }
            catch { }
            try
            {
                SpriteManager.Camera.RemoveLayer(SpriteManager.Camera.Layers[1]);
            }
            catch { }
            // The HUD teardown sits in one empty catch, so a failure partway through leaves the
            // rest of the HUD in place but still lets the screen finish.
            try
            {
                SpriteManager.RemoveSpriteList(SpriteManager.Cameras[1].Layer.Sprites);
                SpriteManager.RemoveSpriteList(SpriteManager.Cameras[1].Layers[1].Sprites);
                SpriteManager.RemoveSpriteList(SpriteManager.Cameras[1].Layers[2].Sprites);
                for (int i = SpriteManager.Cameras[1].Layer.Texts.Count - 1; i >= 0; i--)
                {
                    TextManager.RemoveText(SpriteManager.Cameras[1].Layer.Texts[i]);
                }
                SpriteManager.Cameras.Remove(SpriteManager.Cameras[1]);
            }
            catch { }
            GameData.CurrentMenu = "Main";
            NextScreen = "Screens.gcMenuScreen";//Screen to use after
            IsActivityFinished = true;
            this.ResetCameraToOriginal();
        }

        /// <summary>
        /// Each frame runs either the help and exit-fade sequence or normal editing. During the
        /// sequence the sphere's velocity is scaled by 0.7 times frame time, about 0.012 at 60
        /// frames per second, which all but stops it.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
        {//If it's not the first time, and it's either loading up or preparing to be unloaded
            //Then only do thigns necessary for loading/unloading
            if (!firstTimeCalled && (loadingSequence || unload))
            {
                //Turn off sphere
                sphere.Velocity *= 0.7f * TimeManager.SecondDifference;
                //if they're in loading, loading in
                if (loadingSequence)
                {//If they press anything on keyboard/Any controller, turn off
                    // The Enter equivalent fades the help out at 0.33 per second, about 3 seconds
                    // from full. Escape hides the help at once and starts the exit fade, so
                    // pressing Escape during the help leaves the editor.
                    if (ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Enter, Controller.Any))
                    {
                        Game1.howToPlay.AlphaRate = -.33f;
                    }
                    if (ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Escape, Controller.Any))
                    {
                        Game1.howToPlay.AlphaRate = 0;
                        Game1.howToPlay.Alpha = 1;
                        Game1.howToPlay.Visible = false;
                        loadingSequence = false;
                        Game1.fade.Alpha = 0;
                        Game1.fade.AlphaRate = 0.25f;
                        unload = true;
                    }
                }
                //Text is faded, turn off
                if (Game1.howToPlay.Alpha <= 0)
                {
                    // Once the help is fully transparent, its alpha is clamped, its fade is
                    // stopped and it is hidden, ending the loading sequence.
                    Game1.howToPlay.Alpha = 0;
                    Game1.howToPlay.AlphaRate = 0;
                    Game1.howToPlay.Visible = false;
                    loadingSequence = false;
                }
                //if they're unloading, unload
                if (unload)
                {
                    //fade is finished, load preload for
                    if (Game1.fade.Alpha >= 1f)
                    {
                        // The fade rises at 0.25 per second, so from 0 it reaches 1 in about 4
                        // seconds. Only then is the alpha clamped, unload cleared and the screen
                        // torn down.
                        Game1.fade.Alpha = 1f;
                        Game1.fade.AlphaRate = 0;
                        unload = false;
                        ActivityIsOver();
                    }
                    else
                    {//wait for fade to finish
                        Game1.fade.AlphaRate = 0.25f;
                    }
                }
            }
            else
            {//turn on camera and inputs if it's being loaded, and it's not unloading
                if (!dialogOpen)
                {
                    // Back opens the save dialog on the HUD camera, hiding the editor menu and
                    // remembering whether it was up; Start toggles the menu.
                    if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.Back))
                    {
                        dialogOpen = true;
                        DialogScreen.use3D = false;
                        DialogScreen.Camera = 1;
                        DialogScreen.ResetTexts();
                        DialogScreen.Text = "Save tracks before exiting?";
                        if (MenuUp)
                        {
                            MenuUp = false; //turns off builder menu
                            menuWasUp = true;
                        }
                        else menuWasUp = false;
                        this.LoadPopup("Screens.DialogScreen", false);//loads dialog
                    }
                    else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.Start))
                    {
                        MenuUp = !MenuUp;
                    }
                    // With the menu up, the shoulders switch tracks, B saves all tracks, X adds a
                    // track and jumps to it, and Y brings the help back; the camera keeps gliding
                    // meanwhile.
                    if (MenuUp)
                    {
                        if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.RightShoulder))
                        {
                            LoadAnotherTrack(1);
                        }
                        else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.LeftShoulder))
                        {
                            LoadAnotherTrack(-1);
                        }
                        else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.B))
                        {
                            TrackSet.SaveTrackList();
                        }
                        else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.X))
                        {
                            // The offset is the new index minus the current one, so
                            // LoadAnotherTrack lands exactly on the new track: current 2 and new 5
                            // give an offset of 3.
                            int newTrack = TrackSet.AddNewTrack();
                            LoadAnotherTrack(newTrack - Track.number);
                        }
                        else if (InputManager.Xbox360GamePads[(int)GameData.controllingPlayer].ButtonPushed(Xbox360GamePad.Button.Y))
                        {
                            Game1.howToPlay.Alpha = 1;
                            Game1.howToPlay.Visible = true;
                            loadingSequence = true;
                        }
                        UpdateCamera();
                    }
                    else
                    {
                        //Put mainly the code here, entered when MenuUp is off
                        //This is 'simulated' game mode so that the camera can move in editor mode
                        //  and allows changes to be made.
                        CheckPlayerMovement();
                        CameraMovement();
                    }
                }
                else
                {//if dialog is open
                    // Once the dialog closes, Yes saves first. Any result other than Cancel starts
                    // the exit fade, and Cancel restores the menu if it was up.
                    if (!DialogScreen.isUp)
                    {//if the dialog is closed
                        if (DialogScreen.Result == DlgResult.Yes) TrackSet.SaveTrackList();
                        dialogOpen = false;
                        if (DialogScreen.Result != DlgResult.Cancel)
                        {//If they didn't press back, then unload
                            Game1.howToPlay.AlphaRate = 0;
                            Game1.howToPlay.Alpha = 1;
                            Game1.howToPlay.Visible = false;
                            Game1.fade.Visible = true;
                            Game1.fade.Alpha = 0;
                            Game1.fade.AlphaRate = 0.25f;
                            unload = true;
                        }
                        else if (menuWasUp) MenuUp = true;
                    }
                    //while it's closed update the camera
                    UpdateCamera();
                }
            }
            base.Activity(firstTimeCalled);
        }

        /// <summary>
        /// Removes the track batch from the SpriteManager before the base screen cleans up.
        /// </summary>
        public override void Destroy()
        {
            SpriteManager.RemoveDrawableBatch(Track);
            base.Destroy();
        }
    }
}
