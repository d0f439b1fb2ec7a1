/*
 * Runs the network lobby screen, where a host sets up a game room or a client picks a room from a
 * list fetched over the network, and then hands off to the player setup screen. Initialize loads
 * the scene, saves and resets the camera, and builds one column of menu texts whose Y values sit
 * exactly one GameData.menuLineSize apart; for a client it also builds a ten-row, four-column room
 * table with a panel and a row highlight. Each frame, Activity pumps the console and
 * NetworkFunctions, then moves the "selector" sprite up or down between minMenuY and maxMenuY, or,
 * while ChoosingGame is set, scrolls the room list through ProcessChoosingGame. Menu actions are
 * picked by finding the text whose Y equals the selector's Y and testing its displayed words, so
 * text positions and wording act as the menu's state. ActivityIsOver or BackOneScreen ends the
 * screen, and Destroy puts back the camera values that CameraChanges saved.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using FlatRedBall.Math;
using FlatRedBall.Math.Geometry;
using FlatRedBall.Graphics.Texture;
using FlatRedBall.Graphics.Particle;
using FlatRedBall.Entities;
using FlatRedBall.Graphics.Model;
using FlatRedBall.AI.Pathfinding;
using LORDELIO;
#endregion

namespace Screens
{
	/// <summary>
	/// Screen whose named sprites and texts are looked up again and again through mSprites and
	/// mTexts, so the names given in Initialize are what every other method depends on.
	/// </summary>
	class gcNetworkScreen : Screen
	{
        /// <summary>
        /// Index of the room shown on the first of the ten visible rows; UpdatePosition sets it so
        /// the selected room stays inside the window.
        /// </summary>
        int position;
        /// <summary>
        /// Index of the selected room in NetworkFunctions.gameRoomTable.gameRoom; EndChoosingGame
        /// copies it into NetworkFunctions.grtRecord.
        /// </summary>
        int posMarker;
        /// <summary>
        /// While true, Activity sends keys to the room list instead of the menu, the yellow
        /// highlight shows and the selector is hidden.
        /// </summary>
        bool ChoosingGame;

        /// <summary>
        /// Camera snapshot fields: CameraChanges fills them in Initialize and ResetCameraToOriginal
        /// writes them back in Destroy.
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

        /// <summary>
        /// Top of the selector's travel; Initialize replaces it with the Y of the "Play" text, and
        /// moving above it wraps to minMenuY.
        /// </summary>
        float maxMenuY = 1000f;     // just a high value
        /// <summary>
        /// Bottom of the selector's travel; Initialize replaces it with the Y of the last menu
        /// item, and moving below it wraps to maxMenuY.
        /// </summary>
        float minMenuY = -1000f;    // just a high value
        /// <summary>
        /// Millisecond countdown for held Backspace or Delete: one character is removed each time
        /// it reaches zero, then it is set back to 100.
        /// </summary>
        float timeToRepeat = 100f;  // fraction of a second for backspace / delete to repeat
        /// <summary>
        /// Millisecond countdown that limits the room list to one step per 100 ms; it is counted
        /// down every frame while choosing a room.
        /// </summary>
        float timeToMove = 100f; // determines how fast the room list moves up and down
        public gcNetworkScreen()
            : base("gcNetworkScreen")
		{
		}
		
		/// <summary>
		/// Builds every text and sprite the rest of the class finds by name; a client gets the
		/// extra room table, which the host never has.
		/// </summary>
		public override void Initialize()
		{
            // The scene must supply sprites named "background1" and "selector", since their
            // lookups below are used without a null check.
            LoadScene("Content\\gcNetworkScreen", mLayer);

            // Saves the camera before anything else changes it, and sets a perspective camera at Z
            // 40 that the sizes below are worked out for.
            CameraChanges();

            Sprite spr = null;
            spr = mSprites.FindByName("background1");
            // Sprite scales are half-extents, so half the camera's orthogonal width and height
            // makes the background fill the view.
            spr.ScaleX = (FlatRedBall.SpriteManager.Camera.OrthogonalWidth / 2);
            spr.ScaleY = (FlatRedBall.SpriteManager.Camera.OrthogonalHeight / 2);
            spr.Y = 0;
            spr.X = 0;
            // Z -10 puts the background behind the texts at Z 0, further from the camera at Z 40.
            spr.Z = -10;

            Text tt; // title text
            // A "Title" text from the scene keeps its layout and only gets new words; otherwise
            // one is made at Y 200.
            if (mTexts.FindByName("Title") != null)
            {
                mTexts.FindByName("Title").DisplayText = GameData.title;
            }
            else
            {
                tt = new Text();
                tt.DisplayText = GameData.title;
                tt.Name = "Title";
                tt.X = 0;
                tt.Y = 200;
                tt.Z = 0;
                tt.Scale = 24;
                tt.Spacing = 24;
                tt.HorizontalAlignment = HorizontalAlignment.Center;
                mTexts.Add(TextManager.AddText(tt));
            }

            Text ttl; // tag line
            // Same pattern for the tag line, which must exist after this block because the lines
            // below clone it and size the selector's highlight from it.
            if (mTexts.FindByName("TagLine") != null)
            {
                mTexts.FindByName("TagLine").DisplayText = GameData.tagline;
            }
            else
            {
                ttl = new Text();
                ttl.DisplayText = GameData.tagline;
                ttl.Name = "TagLine";
                ttl.X = 0;
                ttl.Y = 175;
                ttl.Z = 0;
                ttl.Scale = 14;
                ttl.Spacing = 14;
                ttl.NewLineDistance = 20;
                ttl.HorizontalAlignment = HorizontalAlignment.Center;
                mTexts.Add(TextManager.AddText(ttl));
            }

            Text ts;

            ts = mTexts.FindByName("TagLine").Clone();
            ts.Y -= 25;
            ts.Scale = 10;
            ts.Spacing = 10;
            ts.NewLineDistance = 12;
            ts.Name = "urlTest";
            ts.DisplayText = "waiting";
            mTexts.Add(TextManager.AddText(ts));

            // The scene's "Menu" text, or a new one, becomes the first menu item and is renamed
            // "Play", the name Activity and ProcessMenu use to change its label.
            Text t = new Text();;

            if (mTexts.FindByName("Menu") != null){
                t = mTexts.FindByName("Menu");
                t.Name = "Play";
                // The first menu item marks the top of the selector's range.
                maxMenuY = t.Y;
            }
            else
            {
                t.Name = "Play";
                t.X = -50;
                t.Y = 100;
                t.Z = 0;
                t.Scale = 12;
                t.Spacing = 12;
                t.HorizontalAlignment = HorizontalAlignment.Left;
                maxMenuY = t.Y;

                mTexts.Add(TextManager.AddText(t));
            }

            Text t1;
            // different things to put in the display based on game type
            if (GameData.gameType == GameType.Host_Network)
            {
                // Host branch: six settings follow the "Play" item, each one menuLineSize lower;
                // with a line size of 20 and "Play" at Y 100, TerrainSize ends at 100 - 6 * 20 =
                // -20, which becomes minMenuY.
                t.DisplayText = "Enter Room";

                t1 = new Text();
                t1 = t.Clone();
                // Items must sit at exact multiples of menuLineSize below "Play", because
                // GetMenuItemAtY matches the selector's Y with ==.
                t1.Y -= GameData.menuLineSize;
                t1.DisplayText = "Game Mode: " + GameData.GetGameMode();
                t1.Name = "GameMode";
                mTexts.Add(TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.Y -= 2 * GameData.menuLineSize;
                t1.DisplayText = "Game Title: " + GameData.gameTitle;
                t1.Name = "GameTitle";
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.Y -= 3 * GameData.menuLineSize;
                t1.DisplayText = "Game Password: " + GameData.gamePass;
                t1.Name = "GamePass";
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.Y -= 4 * GameData.menuLineSize;
                t1.DisplayText = "Number of Players: " + GameData.numPlayers;
                t1.Name = "Players";
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.Y -= 5 * GameData.menuLineSize;
                t1.DisplayText = "Number of Rounds: " + GameData.numRounds;
                t1.Name = "Rounds";
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.Y -= 6 * GameData.menuLineSize;
                t1.DisplayText = "Terrain Size: " + GameData.terrainSize;
                t1.Name = "TerrainSize";
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));
                minMenuY = t1.Y;

            }
            else {  // client join
                // Client branch: this label stays until a room is chosen, after which Activity
                // swaps it for "Join Game" or "Incorrect Password".
                t.DisplayText = "No Game Selected!";

                t1 = new Text();
                t1 = new Text();
                t1 = t.Clone();
                t1.Y -= GameData.menuLineSize;
                t1.DisplayText = "Game Password: " + GameData.gamePass;
                t1.Name = "GamePass";
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.Y -= 2 * GameData.menuLineSize;
                t1.DisplayText = "Choose Game";
                t1.Name = "ChooseGame";
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));
                // The last client menu item, so the selector cycles over three items: "Play",
                // "GamePass" and "ChooseGame".
                minMenuY = t1.Y;

                // Column headers at Y 10; the X values -310, -225, -100 and 0 are the same ones
                // the ten row texts use, so rows line up under their header.
                t1 = new Text();
                t1 = t.Clone();
                t1.X = -310f;
                t1.Y = 10f;
                t1.DisplayText = "Room ID";
                t1.Name = "HeaderRoomID";
                t1.HorizontalAlignment = HorizontalAlignment.Left;
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.X = -225f;
                t1.Y = 10f;
                t1.DisplayText = "Game Mode";
                t1.Name = "HeaderGameMode";
                t1.HorizontalAlignment = HorizontalAlignment.Left;
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.X = -100;
                t1.Y = 10f;
                t1.DisplayText = "Title";
                t1.Name = "HeaderGameTitle";
                t1.HorizontalAlignment = HorizontalAlignment.Left;
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                t1 = new Text();
                t1 = t.Clone();
                t1.X = 0;
                t1.Y = 10f;
                t1.DisplayText = "Players";
                t1.Name = "HeaderPlayers";
                t1.HorizontalAlignment = HorizontalAlignment.Left;
                mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                // 64 x 25 is 1600 pixels, which matches the 40 * 40 entries in col, as SetData
                // needs the array length to equal the pixel count.
                Texture2D temp = new Texture2D(FlatRedBallServices.GraphicsDevice, 64, 25, false, SurfaceFormat.Color);
                Color[] col = new Color[40*40];
                for (int i = 0; i < 40 * 40; i++) {
                    col[i] = Color.Gray;
                    // Alpha 128 makes the gray panel half transparent, so the row texts stay
                    // readable over it.
                    col[i].A = 128;
                    }
                temp.SetData<Color>(col);
                Sprite roomSprite = SpriteManager.AddSprite(temp);
                // Half-extents of 320 by 105 give a 640 by 210 panel; centred at Y -110 it spans Y
                // -5 to -215 and covers the rows that start at -20.
                roomSprite.ScaleX = 320f;
                roomSprite.ScaleY = 105f;
                roomSprite.X = 0;
                roomSprite.Y = -110f;
                roomSprite.Z = 10;
                roomSprite.Name = "roomBackground";
                // Added to mSprites so Destroy can find it by name and dispose of the texture this
                // screen made.
                mSprites.Add(roomSprite);



                // The same colour array is refilled with half-transparent yellow and used for a
                // second texture of the same size.
                for (int i = 0; i < 40 * 40; i++)
                {
                    col[i] = Color.Yellow;
                    col[i].A = 128;
                }
                Texture2D temp1 = new Texture2D(FlatRedBallServices.GraphicsDevice, 64, 25, false, SurfaceFormat.Color);
                temp1.SetData<Color>(col);
                Sprite highlightSprite = new Sprite();
                highlightSprite = SpriteManager.AddSprite(temp1);
                highlightSprite.ScaleX = 320f;
                // A half-height of half a line makes the highlight exactly one row tall.
                highlightSprite.ScaleY = GameData.menuLineSize/2;
                highlightSprite.X = 0f;
                // Same Y formula as the rows below; position is still 0 here, so the highlight
                // starts on the first row.
                highlightSprite.Y = -20f - GameData.menuLineSize * position;
                highlightSprite.Z = 10;
                highlightSprite.Name = "highlight";
                // Hidden until the player picks "Choose Game".
                highlightSprite.Visible = false;

                mSprites.Add(highlightSprite);



                // line items in the list
                for (int i = 0; i < 10; i++)
                {
                    // Each of the ten rows has four texts named with the row index 0 to 9;
                    // UpdateRooms, UpdateRoomLabelColors and EndChoosingGame rebuild these names
                    // to find them.
                    t1 = new Text();
                    t1 = t.Clone();
                    t1.X = -310f;
                    t1.Y = -20 - GameData.menuLineSize * i;
                    t1.DisplayText = "";
                    t1.Name = "lineRoomID" + i;
                    t1.HorizontalAlignment = HorizontalAlignment.Left;
                    mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                    t1 = new Text();
                    t1 = t.Clone();
                    t1.X = -225f;
                    t1.Y = -20 - GameData.menuLineSize * i;
                    t1.DisplayText = "";
                    t1.Name = "lineGameMode" + i;
                    t1.HorizontalAlignment = HorizontalAlignment.Left;
                    mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                    t1 = new Text();
                    t1 = t.Clone();
                    t1.X = -100;
                    t1.Y = -20 - GameData.menuLineSize * i;
                    t1.DisplayText = "";
                    t1.Name = "lineGameTitle" + i;
                    t1.HorizontalAlignment = HorizontalAlignment.Left;
                    mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                    t1 = new Text();
                    t1 = t.Clone();
                    t1.X = 0;
                    t1.Y = -20 - GameData.menuLineSize * i;
                    t1.DisplayText = "";
                    t1.Name = "linePlayers" + i;
                    t1.HorizontalAlignment = HorizontalAlignment.Left;
                    mTexts.Add(FlatRedBall.Graphics.TextManager.AddText(t1));

                }  //populate room info lines

                // Placeholder text that Activity watches: while row 0 still says "Getting Room
                // Info", the table is filled as soon as the network reports the room-choosing
                // state.
                mTexts.FindByName("lineRoomID0").DisplayText = "Getting Room Info...";

            } // client join room
            // The list view starts at the first room.
            position = 0;  // all the way to the right / top
            posMarker = 0;  // room 0 is the default selection

            // adding the selector for actions
            Sprite selector = mSprites.FindByName("selector");
            // Highlight bar behind the menu selector, placed at the selector's position first so
            // the offset below is measured from it.
            Sprite temp3 = SpriteManager.AddSprite("Content\\highlight");
            temp3.Position = selector.Position;
            // Width follows the tag line: with scale 14 and a 20-character tag line, ScaleX = 14 *
            // 21 / 2 = 147.
            temp3.ScaleX = (mTexts.FindByName("TagLine").Scale * (mTexts.FindByName("TagLine").DisplayText.Length + 1)) / 2f;
            temp3.ScaleY = selector.ScaleY;
            // Moving right by one half-width puts the bar's left edge at the selector instead of
            // centring it there.
            temp3.X += temp3.ScaleX;
            temp3.Z = temp3.Z - 1f;
            // Attached while keeping its current world offset, so it follows the selector whenever
            // Activity or ProcessMenu moves it.
            temp3.AttachTo(selector, true);
            mSprites.Add(temp3);

            // Runs after every text has been created, so scene texts and new ones all get the same
            // font.
            for (int i = 0; i < mTexts.Count; i++)
            {
                mTexts[i].Font = MyFonts.FindByName("Arial");
            }

			base.Initialize();
		}
        /// <summary>
        /// Every camera value is saved before any is changed, and the same set is written back by
        /// ResetCameraToOriginal; a value added to one list has to be added to the other.
        /// </summary>
        void CameraChanges()
        {
            // Move camera back to 40, reset other camera things so no confusion when we go back to the screen before this
            mFieldOfView = FlatRedBall.SpriteManager.Camera.FieldOfView;
            // Field of view and projection mode are saved too, since both are overwritten at the
            // end of this method.
            mOrthogonal = FlatRedBall.SpriteManager.Camera.Orthogonal;

            mOldCameraPosition.X = FlatRedBall.SpriteManager.Camera.X;
            mOldCameraPosition.Y = FlatRedBall.SpriteManager.Camera.Y;
            mOldCameraPosition.Z = FlatRedBall.SpriteManager.Camera.Z;

            mOldCameraVelocity.X = FlatRedBall.SpriteManager.Camera.XVelocity;
            mOldCameraVelocity.Y = FlatRedBall.SpriteManager.Camera.YVelocity;
            mOldCameraVelocity.Z = FlatRedBall.SpriteManager.Camera.ZVelocity;

            mOldCameraRotation.X = FlatRedBall.SpriteManager.Camera.RotationX;
            mOldCameraRotation.Y = FlatRedBall.SpriteManager.Camera.RotationY;
            mOldCameraRotation.Z = FlatRedBall.SpriteManager.Camera.RotationZ;

            mOldCameraAcceleration.X = FlatRedBall.SpriteManager.Camera.XAcceleration;
            mOldCameraAcceleration.Y = FlatRedBall.SpriteManager.Camera.YAcceleration;
            mOldCameraAcceleration.Z = FlatRedBall.SpriteManager.Camera.ZAcceleration;

            mOldCameraRotVel.X = FlatRedBall.SpriteManager.Camera.RotationXVelocity;
            mOldCameraRotVel.Y = FlatRedBall.SpriteManager.Camera.RotationYVelocity;
            mOldCameraRotVel.Z = FlatRedBall.SpriteManager.Camera.RotationZVelocity;

            mOldCameraRelativePos.X = FlatRedBall.SpriteManager.Camera.RelativeX;
            mOldCameraRelativePos.Y = FlatRedBall.SpriteManager.Camera.RelativeY;
            mOldCameraRelativePos.Z = FlatRedBall.SpriteManager.Camera.RelativeZ;

            mOldCameraRelativeAccel.X = FlatRedBall.SpriteManager.Camera.RelativeXAcceleration;
            mOldCameraRelativeAccel.Y = FlatRedBall.SpriteManager.Camera.RelativeYAcceleration;
            mOldCameraRelativeAccel.Z = FlatRedBall.SpriteManager.Camera.RelativeZAcceleration;

            mOldCameraRelativeVel.X = FlatRedBall.SpriteManager.Camera.RelativeXVelocity;
            mOldCameraRelativeVel.Y = FlatRedBall.SpriteManager.Camera.RelativeYVelocity;
            mOldCameraRelativeVel.Z = FlatRedBall.SpriteManager.Camera.RelativeZVelocity;

            mOldCameraRelativeRot.X = FlatRedBall.SpriteManager.Camera.RelativeRotationX;
            mOldCameraRelativeRot.Y = FlatRedBall.SpriteManager.Camera.RelativeRotationY;
            mOldCameraRelativeRot.Z = FlatRedBall.SpriteManager.Camera.RelativeRotationZ;

            mOldCameraRelativeRotVel.X = FlatRedBall.SpriteManager.Camera.RelativeRotationXVelocity;
            mOldCameraRelativeRotVel.Y = FlatRedBall.SpriteManager.Camera.RelativeRotationYVelocity;
            mOldCameraRelativeRotVel.Z = FlatRedBall.SpriteManager.Camera.RelativeRotationZVelocity;


            // Camera centred at the origin, 40 units back, with all motion cleared so nothing
            // drifts while the menu is shown.
            FlatRedBall.SpriteManager.Camera.X = 0;
            FlatRedBall.SpriteManager.Camera.Y = 0;
            FlatRedBall.SpriteManager.Camera.Z = 40;

            FlatRedBall.SpriteManager.Camera.XVelocity = 0;
            FlatRedBall.SpriteManager.Camera.YVelocity = 0;
            FlatRedBall.SpriteManager.Camera.ZVelocity = 0;

            FlatRedBall.SpriteManager.Camera.RotationX = 0;
            FlatRedBall.SpriteManager.Camera.RotationY = 0;
            FlatRedBall.SpriteManager.Camera.RotationZ = 0;

            FlatRedBall.SpriteManager.Camera.XAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.YAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.ZAcceleration = 0;

            FlatRedBall.SpriteManager.Camera.RotationXVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RotationYVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RotationZVelocity = 0;

            FlatRedBall.SpriteManager.Camera.RelativeX = 0;
            FlatRedBall.SpriteManager.Camera.RelativeY = 0;
            FlatRedBall.SpriteManager.Camera.RelativeZ = 0;

            FlatRedBall.SpriteManager.Camera.RelativeXAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.RelativeYAcceleration = 0;
            FlatRedBall.SpriteManager.Camera.RelativeZAcceleration = 0;

            FlatRedBall.SpriteManager.Camera.RelativeXVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeYVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeZVelocity = 0;

            FlatRedBall.SpriteManager.Camera.RelativeRotationX = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationY = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZ = 0;

            FlatRedBall.SpriteManager.Camera.RelativeRotationXVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationYVelocity = 0;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZVelocity = 0;

            // A quarter-pi field of view with perspective projection is what the sprite and text
            // sizes in Initialize are laid out for.
            FlatRedBall.SpriteManager.Camera.FieldOfView = MathHelper.PiOver4;
            FlatRedBall.SpriteManager.Camera.Orthogonal = false;

            FlatRedBall.SpriteManager.Camera.UsePixelCoordinates(false);
        }

        /// <summary>
        /// Writes back the snapshot taken in CameraChanges; it needs that method to have run first,
        /// otherwise the saved fields are still zero vectors.
        /// </summary>
        void ResetCameraToOriginal()
        {
            FlatRedBall.SpriteManager.Camera.X = mOldCameraPosition.X;
            FlatRedBall.SpriteManager.Camera.Y = mOldCameraPosition.Y;
            FlatRedBall.SpriteManager.Camera.Z = mOldCameraPosition.Z;

            FlatRedBall.SpriteManager.Camera.XVelocity = mOldCameraVelocity.X;
            FlatRedBall.SpriteManager.Camera.YVelocity = mOldCameraVelocity.Y;
            FlatRedBall.SpriteManager.Camera.ZVelocity = mOldCameraVelocity.Z;

            FlatRedBall.SpriteManager.Camera.RotationX = mOldCameraRotation.X;
            FlatRedBall.SpriteManager.Camera.RotationY = mOldCameraRotation.Y;
            FlatRedBall.SpriteManager.Camera.RotationZ = mOldCameraRotation.Z;

            FlatRedBall.SpriteManager.Camera.XAcceleration = mOldCameraAcceleration.X;
            FlatRedBall.SpriteManager.Camera.YAcceleration = mOldCameraAcceleration.Y;
            FlatRedBall.SpriteManager.Camera.ZAcceleration = mOldCameraAcceleration.Z;

            FlatRedBall.SpriteManager.Camera.RotationXVelocity = mOldCameraRotVel.X;
            FlatRedBall.SpriteManager.Camera.RotationYVelocity = mOldCameraRotVel.Y;
            FlatRedBall.SpriteManager.Camera.RotationZVelocity = mOldCameraRotVel.Z;

            FlatRedBall.SpriteManager.Camera.RelativeX = mOldCameraRelativePos.X;
            FlatRedBall.SpriteManager.Camera.RelativeY = mOldCameraRelativePos.Y;
            FlatRedBall.SpriteManager.Camera.RelativeZ = mOldCameraRelativePos.Z;

            FlatRedBall.SpriteManager.Camera.RelativeXAcceleration = mOldCameraRelativeAccel.X;
            FlatRedBall.SpriteManager.Camera.RelativeYAcceleration = mOldCameraRelativeAccel.Y;
            FlatRedBall.SpriteManager.Camera.RelativeZAcceleration = mOldCameraRelativeAccel.Z;

            FlatRedBall.SpriteManager.Camera.RelativeXVelocity = mOldCameraRelativeVel.X;
            FlatRedBall.SpriteManager.Camera.RelativeYVelocity = mOldCameraRelativeVel.Y;
            FlatRedBall.SpriteManager.Camera.RelativeZVelocity = mOldCameraRelativeVel.Z;

            FlatRedBall.SpriteManager.Camera.RelativeRotationX = mOldCameraRelativeRot.X;
            FlatRedBall.SpriteManager.Camera.RelativeRotationY = mOldCameraRelativeRot.Y;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZ = mOldCameraRelativeRot.Z;

            FlatRedBall.SpriteManager.Camera.RelativeRotationXVelocity = mOldCameraRelativeRotVel.X;
            FlatRedBall.SpriteManager.Camera.RelativeRotationYVelocity = mOldCameraRelativeRotVel.Y;
            FlatRedBall.SpriteManager.Camera.RelativeRotationZVelocity = mOldCameraRelativeRotVel.Z;

            // Field of view and projection mode go back last, matching the order in which they
            // were saved.
            FlatRedBall.SpriteManager.Camera.FieldOfView = mFieldOfView;
            FlatRedBall.SpriteManager.Camera.Orthogonal = mOrthogonal;
        }

        /// <summary>
        /// Finds the menu item under the selector by exact Y equality and returns the first match
        /// in mTexts order.
        /// </summary>
        private string GetMenuItemAtY(float y)
        {
            foreach (Text t in mTexts)
            {
                if (y == t.Y)
                {
                    return t.DisplayText;
                }
            }
            // An empty result makes every Contains test in ProcessMenu and Activity fail, so
            // nothing happens when the selector rests on no item.
            return "";
        }

        private string GetMenuItemAtMouse()
        {
            foreach (Text t in mTexts)
            {
            }
            return "";
        }


        /// <summary>
        /// Handles Enter, Left and Right on the item under the selector, choosing the action by
        /// testing the item's displayed words.
        /// </summary>
        private void ProcessMenu(Keys key, bool getFromMouse)
        {
            string t;
            switch (key)
            {
                // These functions perform an action in the menu to the right of the screen
                case Keys.Enter:    
                    // The tests below are substring checks tried in order, and labels include
                    // user-typed titles and passwords, so an earlier test can catch an item first;
                    // a title containing "Enter" is treated as the enter item.
                    t = "";
                    if (getFromMouse){
                        t = GetMenuItemAtMouse();
                    }
                    else{
                        t = GetMenuItemAtY(mSprites.FindByName("selector").Y);
                    }
                    
                    if (t.Contains("Enter") || t.Contains("Join")){
                        // Moving on needs a chosen room record; grtRecord stays -1 until
                        // EndChoosingGame sets it.
                        if (NetworkFunctions.grtRecord != -1){
                            ActivityIsOver();
                            return;     // skip to end of function
                        }
                    }
                    else if (t.Contains("Choose Game")){
                        // "Choose Game" works only once row 0 shows a room; "Getting Room Info..."
                        // and "No Rooms Found!!!" both contain "Room" and block it.
                        if (!mTexts.FindByName("lineRoomID0").DisplayText.Contains("Room"))
                        {
                            if (ChoosingGame)
                            {
                                EndChoosingGame();
                            }
                            else
                            {
                                // All rows go fully green before the highlight appears;
                                // EndChoosingGame clears green on the selected row only.
                                UpdateRoomLabelColors();

                                ChoosingGame = true;
                                mSprites.FindByName("highlight").Visible = true;
                                mSprites.FindByName("selector").Visible = false;
                            }
                            return;     // skip to end of function
                        }
                    }
                    else if (t.Contains("Title")){
                        // On a text field, Enter moves down one line like the Down key, wrapping
                        // to the top below minMenuY.
                        if (!getFromMouse)
                        {
                            mSprites.FindByName("selector").Y -= GameData.menuLineSize;
                        }
                        if (mSprites.FindByName("selector").Y < minMenuY)
                        {
                            mSprites.FindByName("selector").Y = maxMenuY;
                        }
                        // Rewriting the label drops the "_" cursor that Activity adds while the
                        // field is being edited.
                        mTexts.FindByName("GameTitle").DisplayText = "Game Title: " + GameData.gameTitle;
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Pass")){
                        if (!getFromMouse)
                        {
                            mSprites.FindByName("selector").Y -= GameData.menuLineSize;
                        }
                        if (mSprites.FindByName("selector").Y < minMenuY)
                        {
                            mSprites.FindByName("selector").Y = maxMenuY;
                        }
                        mTexts.FindByName("GamePass").DisplayText = "Game Password: " + GameData.gamePass;
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Game Type"))
                    {
                        // Steps the game type's underlying integer up by one, then refreshes both
                        // labels because the mode text is built with the type.
                        GameData.gameType = (GameType)(1 + (int)GameData.gameType);
                        mTexts.FindByName("GameType").DisplayText = "Game Type: " + GameData.GetGameType();
                        mTexts.FindByName("GameMode").DisplayText = "Game Mode: " + GameData.GetGameMode();
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Game Mode"))
                    {
                        // Enter steps the mode forward, the same way the Right key does.
                        GameData.gameMode = (GameMode)(1 + (int)GameData.gameMode);
                        mTexts.FindByName("GameMode").DisplayText = "Game Mode: " + GameData.GetGameMode();
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Number of Rounds"))
                    {
                        // true goes with Enter and Right; Left below passes false.
                        GameData.ChangeNumRounds(true);
                        mTexts.FindByName("Rounds").DisplayText = "Number of Rounds: " + GameData.numRounds;
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Number of Players"))
                    {
                        GameData.ChangeNumPlayers(true);
                        mTexts.FindByName("Players").DisplayText = "Number of Players: " + GameData.numPlayers;
                        return;     // skip to end of function
                    }
                    break;

                // Left and Right act only on the adjustable settings, and unlike the Down key they
                // never move the selector.
                case Keys.Left:  // arrow key left
                    t = GetMenuItemAtY(mSprites.FindByName("selector").Y);

                    if (t.Contains("Number of Rounds"))
                    {
                        GameData.ChangeNumRounds(false);
                        mTexts.FindByName("Rounds").DisplayText = "Number of Rounds: " + GameData.numRounds;
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Game Type"))
                    {
                        // Steps the game type's integer down by one.
                        GameData.gameType = (GameType)((int)GameData.gameType - 1);
                        mTexts.FindByName("GameType").DisplayText = "Game Type: " + GameData.GetGameType();
                        mTexts.FindByName("GameMode").DisplayText = "Game Mode: " + GameData.GetGameMode();
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Game Mode"))
                    {
                        GameData.gameMode = (GameMode)((int)GameData.gameMode - 1);
                        mTexts.FindByName("GameMode").DisplayText = "Game Mode: " + GameData.GetGameMode();
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Number of Players"))
                    {
                        GameData.ChangeNumPlayers(false);
                        mTexts.FindByName("Players").DisplayText = "Number of Players: " + GameData.numPlayers;
                        return;     // skip to end of function
                    }
                    break;

                // Mirrors Enter for the adjustable settings, without the text field or room
                // actions.
                case Keys.Right:  // arrow key right
                    t = GetMenuItemAtY(mSprites.FindByName("selector").Y);

                     if (t.Contains("Number of Rounds"))
                    {
                        GameData.ChangeNumRounds(true);
                        mTexts.FindByName("Rounds").DisplayText = "Number of Rounds: " + GameData.numRounds;
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Game Type"))
                    {
                        GameData.gameType = (GameType)(1 + (int)GameData.gameType);
                        mTexts.FindByName("GameType").DisplayText = "Game Type: " + GameData.GetGameType();
                        mTexts.FindByName("GameMode").DisplayText = "Game Mode: " + GameData.GetGameMode();
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Game Mode"))
                    {
                        GameData.gameMode = (GameMode)(1 + (int)GameData.gameMode);
                        mTexts.FindByName("GameMode").DisplayText = "Game Mode: " + GameData.GetGameMode();
                        return;     // skip to end of function
                    }
                    else if (t.Contains("Number of Players"))
                    {
                        GameData.ChangeNumPlayers(true);
                        mTexts.FindByName("Players").DisplayText = "Number of Players: " + GameData.numPlayers;
                        return;     // skip to end of function
                    }
                    break;
            }
 
        } // end of ProcessMenu   

        // This function processes incoming characters for the GamePassword and GameTitle by using the backspace vs. text keys function
        // so we can do decimal values as well as upper vs. lower case - just a way to optimize a little Keyboard handling
        private void KeyboardChanges(ref string stringToChange)
        {                       
            // While Back or Delete is held, the countdown drains by the frame time in
            // milliseconds; at 60 frames a second, about 16.7 ms a frame, one character goes every
            // six or seven frames.
            if (InputManager.Keyboard.KeyDown(Keys.Back) || InputManager.Keyboard.KeyDown(Keys.Delete))
            {
                timeToRepeat -= FlatRedBall.TimeManager.SecondDifference * 1000.0f;
                if (timeToRepeat <= 0)
                {
                    // An empty string is left as it is, so holding the key on an empty field does
                    // nothing.
                    if (stringToChange.Length > 0)
                    {
                        stringToChange = stringToChange.Remove(stringToChange.Length - 1, 1);
                    }
                    // The countdown is not reset when the key is let go, so a new press can delete
                    // sooner than 100 ms.
                    timeToRepeat = 100f;
                }
            }
            else
            {
                // Typed characters are appended only on frames when neither delete key is down;
                // the ref parameter writes straight into the GameData field passed in.
                stringToChange += InputManager.Keyboard.GetStringTyped();
            }
        }

        /// <summary>
        /// Fills the ten visible rows from the room table starting at position; gameRoomTable must
        /// be non-null here.
        /// </summary>
        private void UpdateRooms()
        {
            if (NetworkFunctions.gameRoomTable.gameRoom.Count == 0)
            {
                // With no rooms only row 0 is written; its text still contains "Room", which keeps
                // "Choose Game" blocked.
                mTexts.FindByName("lineRoomID0").DisplayText = "No Rooms Found!!!";

            }
            else
            {
                for (int i = 0; i < 10; i++)
                {
                    {
                        // Rows past the end of the table are blanked, so a short list leaves the
                        // lower rows empty.
                        if (((i + position) < NetworkFunctions.gameRoomTable.gameRoom.Count) && ((i + position) >= 0))
                        {
                            int temp = i + position;
                            mTexts.FindByName("lineRoomID" + i).DisplayText = NetworkFunctions.gameRoomTable.gameRoom[temp].roomID.ToString();
                            mTexts.FindByName("lineGameMode" + i).DisplayText = NetworkFunctions.gameRoomTable.gameRoom[temp].gameMode;

                            string s = NetworkFunctions.gameRoomTable.gameRoom[temp].gameTitle;
                            // Titles are cut to 15 characters to fit between the title and players
                            // columns.
                            if (s.Length > 15)
                            {
                                mTexts.FindByName("lineGameTitle" + i).DisplayText = s.Substring(0, 15);
                            }
                            else
                            {
                                mTexts.FindByName("lineGameTitle" + i).DisplayText = s;
                            }

                            s = NetworkFunctions.gameRoomTable.gameRoom[temp].player_names;
                            // Player lists over 30 characters are cut and marked; a 42-character
                            // list shows its first 30 characters followed by "...".
                            if (s.Length > 30)
                            {
                                mTexts.FindByName("linePlayers" + i).DisplayText = s.Substring(0, 30) + "...";
                            }
                            else
                            {
                                mTexts.FindByName("linePlayers" + i).DisplayText = s;
                            }

                        }
                        else
                        {
                            mTexts.FindByName("lineRoomID" + i).DisplayText = "";
                            mTexts.FindByName("lineGameMode" + i).DisplayText = "";
                            mTexts.FindByName("lineGameTitle" + i).DisplayText = "";
                            mTexts.FindByName("linePlayers" + i).DisplayText = "";

                        }
                    }


                }  // for loop

            } // else we have room(s)
        }

        /// <summary>
        /// Relative move; the bounds checks are done by UpdatePosition, so callers can pass large
        /// steps such as ±10000 for Home and End.
        /// </summary>
        private void MovePosition(int move)
        {
             UpdatePosition(posMarker + move);
        }
        /// <summary>
        /// Clamps the new index to the table, scrolls the window and moves the highlight.
        /// </summary>
        private void UpdatePosition(int newPos)
        {
            // some checks in case they do too too much
            if (newPos >= NetworkFunctions.gameRoomTable.gameRoom.Count)
            {
                // Past the end goes to the last room; with an empty table this gives -1, which the
                // next check turns into 0.
                newPos = NetworkFunctions.gameRoomTable.gameRoom.Count - 1;
            }
            if (newPos < 0)
            {
                newPos = 0;
            }

            // If we are changing a line, we need the whole list to change
            if ((newPos != posMarker) || posMarker == 0)
            {
                posMarker = newPos;
                if (posMarker < 10)
                {
                    // The first ten rooms fit without scrolling.
                    position = 0;
                }
                else
                {
                    // Past the first page the selection stays on the bottom row: posMarker 14
                    // gives position 5, so rooms 5 to 14 show and the highlight is on row 9.
                    position = posMarker - 9;
                }
                UpdateRooms();
                // The highlight goes to the selected row inside the window, using the same Y
                // formula as the row texts.
                mSprites.FindByName("highlight").Y = -20f - GameData.menuLineSize * (posMarker - position);
            }
        }

        /// <summary>
        /// Runs instead of the normal menu keys while ChoosingGame is set.
        /// </summary>
        private void ProcessChoosingGame()
        {
            // The countdown stops once it is not above zero, so after a pause the next press moves
            // at once.
            if (timeToMove > 0) {
                timeToMove -= FlatRedBall.TimeManager.SecondDifference * 1000.0f;
                }

            if (InputManager.Keyboard.KeyPushed(Keys.Up))
            {
                // KeyPushed is true only on the frame a key goes down, so holding a key does not
                // repeat; a press within 100 ms of the last move is used up without moving.
                if (timeToMove < 0)
                {
                    MovePosition(-1);
                    timeToMove = 100f;
                }
                // Clears keyboard state so nothing later in this frame acts on the same press.
                InputManager.Keyboard.Clear();
            }
            else if (InputManager.Keyboard.KeyPushed(Keys.Down))
            {
                if (timeToMove < 0)
                {
                    MovePosition(1);
                    timeToMove = 100f;
                }
                InputManager.Keyboard.Clear();
            }
            else if (InputManager.Keyboard.KeyPushed(Keys.PageUp))
            {
                if (timeToMove < 0)
                {
                    // Page keys move nine rooms, one less than the ten visible rows.
                    MovePosition(-9);
                    timeToMove = 100f;
                }
                InputManager.Keyboard.Clear();
            }
            else if (InputManager.Keyboard.KeyPushed(Keys.PageDown))
            {
                if (timeToMove < 0)
                {
                    MovePosition(9);
                    timeToMove = 100f;
                }
                InputManager.Keyboard.Clear();
            }
            else if (InputManager.Keyboard.KeyPushed(Keys.Home))
            {
                if (timeToMove < 0)
                {
                    MovePosition(-10000);
                    timeToMove = 100f;
                }
                InputManager.Keyboard.Clear();
            }
            else if (InputManager.Keyboard.KeyPushed(Keys.End))
            {
                if (timeToMove < 0)
                {
                    MovePosition(10000);
                    timeToMove = 100f;
                }
                InputManager.Keyboard.Clear();
            }
            else if (InputManager.Keyboard.KeyPushed(Keys.Enter)) 
            {
                // Enter confirms the highlighted room and gives control back to the menu.
                EndChoosingGame();

            }
            else if (InputManager.Keyboard.KeyPushed(Keys.Escape)) {
                // Escape leaves the screen straight from the list.
                BackOneScreen();  
             }
 
        }

        /// <summary>
        /// Leaves list mode: hides the highlight, shows the selector on the first item and records
        /// the chosen room.
        /// </summary>
        private void EndChoosingGame()
            {
        // Get back to normal controls

                    ChoosingGame = false;
                    mSprites.FindByName("highlight").Visible = false;
                    mSprites.FindByName("selector").Visible = true;
                    // The selector goes back to the "Play" item, so the next Enter tries to join.
                    mSprites.FindByName("selector").Y = maxMenuY;
                    // Row of the selected room inside the visible window, from 0 to 9.
                    int reset = posMarker - position;
                    // Clears green on the selected row while the others keep the value
                    // UpdateRoomLabelColors gave them, so the chosen row looks different.
                    mTexts.FindByName("lineRoomID" + reset).Green = 0;
                    mTexts.FindByName("lineGameMode" + reset).Green = 0;
                    mTexts.FindByName("lineGameTitle" + reset).Green = 0;
                    mTexts.FindByName("linePlayers" + reset).Green = 0;
                    if (NetworkFunctions.gameRoomTable != null)
                    {
                        if (NetworkFunctions.gameRoomTable.gameRoom.Count >= posMarker)
                        {
                            // From here on, Activity checks the typed password against this room
                            // each frame.
                            NetworkFunctions.grtRecord = posMarker;
                        }
                    }
                    
            }

        /// <summary>
        /// Sets green to full on every room text, undoing the mark EndChoosingGame put on the last
        /// selected row.
        /// </summary>
        private void UpdateRoomLabelColors()
        {
            for (int i = 0; i < 10; i++)
            {
                mTexts.FindByName("lineRoomID" + i).Green = 1;
                mTexts.FindByName("lineGameMode" + i).Green = 1;
                mTexts.FindByName("lineGameTitle" + i).Green = 1;
                mTexts.FindByName("linePlayers" + i).Green = 1;
            }
        }
        
        /// <summary>
        /// Hands off to player setup. A client first loads the chosen room's settings so numPlayers
        /// is correct before players are created.
        /// </summary>
        private void ActivityIsOver()
            {
            if (GameData.gameType != GameType.Host_Network)
            {
                NetworkFunctions.UpdateGameDataFromGameRoom(NetworkFunctions.grtRecord);
            }
            // Must follow the room update above, since the player count may come from the room.
            GameData.InitializePlayers(GameData.numPlayers);
            GameData.status = GameStatus.PlayerSetup;
            if (GameData.gameType == GameType.Host_Network) { GameData.Player[0].Name = NetworkFunctions.curUserName; }
            
            // The new status is set and then pushed through one extra NetworkFunctions.Activity
            // call before the screen ends.
            NetworkFunctions.networkStatus = NetworkStatus.Entering_Player_Setup;
            NetworkFunctions.Activity();
            IsActivityFinished = true;

            // When gameInProgress is above 2, player 0's name is the first comma-separated entry
            // of the room's player list: "a,b" gives "a". That needs gameRoomTable to be loaded
            // and grtRecord to be a valid index.
            if (GameData.gameInProgress > 2) {
                NextScreen = "Screens.gcSetupScreen";
                GameData.SortPlayers = PlayerSort.None;
                NetworkFunctions.networkStatus = NetworkStatus.Host_Setting_up_Level;
                GameData.Player[0].Name = NetworkFunctions.gameRoomTable.gameRoom[NetworkFunctions.grtRecord].player_names.Split(",".ToCharArray())[0];
                // Host name is set from player 0 after that player has been renamed.
                NetworkFunctions.SetLastMessageFromGameData();
                NetworkFunctions.hostName = GameData.Player[0].Name; 
               }
            else{
                NextScreen = "Screens.gcSetupScreen";
               }
            NextScreen = NextScreen;
            }

        /// <summary>
        /// Clears network state before going back to the menu screen, so the next visit starts
        /// fresh.
        /// </summary>
        private void BackOneScreen()
        {
            NetworkFunctions.ResetNetworkInfo(true);
            IsActivityFinished = true;
            NextScreen = "Screens.gcMenuScreen";
            NextScreen = NextScreen;
        }
        
        /// <summary>
        /// Per-frame update: network and console always run; menu input is read only while the
        /// console is hidden.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
		{
            GameData.console.Activity();
            NetworkFunctions.Activity();

            // Status line rewritten every frame with the network status and current user.
            mTexts.FindByName("urlTest").DisplayText = NetworkFunctions.GetNetworkStatus() + ": " + NetworkFunctions.curUserName;
            // Fills the table once, when the network reaches the room-choosing state while the
            // placeholder is still shown; later redraws come from UpdatePosition.
            if ((NetworkFunctions.networkStatus == NetworkStatus.Choose_Game_Room) && mTexts.FindByName("lineRoomID0").DisplayText.Contains("Getting Room Info"))
            {
                UpdateRooms();
            }

            if (NetworkFunctions.networkStatus == NetworkStatus.Setting_Host_options)
            {
                // Host: while options are being set, the first item shows the server's room ID.
                mTexts.FindByName("Play").DisplayText = "Enter Room " + NetworkFunctions.GetServerRoomID;

            }

            if (!GameData.console.SHOW)
            {
                if (ChoosingGame)
                {
                    // Only update position at a max of 10 times a second, makes it a little more manageable
                    ProcessChoosingGame();
                }
                else
                {
                    

                    // Client: once a room is chosen, the first item is relabelled every frame;
                    // "Incorrect Password" contains neither "Enter" nor "Join", so ProcessMenu
                    // ignores Enter on it.
                    if (NetworkFunctions.grtRecord != -1 && GameData.gameType != GameType.Host_Network)
                    {
                        if (GameData.gamePass == NetworkFunctions.gameRoomTable.gameRoom[NetworkFunctions.grtRecord].gamePass)
                        {
                            mTexts.FindByName("Play").DisplayText = "Join Game";
                        }
                        else
                        {
                            mTexts.FindByName("Play").DisplayText = "Incorrect Password";
                        }
                    }

                    // Down moves the selector one line and wraps to the top once it passes the
                    // last item.
                    if (InputManager.Keyboard.KeyPushed(Keys.Down))
                    {
                        if( GameData.gameType == GameType.Host_Network) {
                            mSprites.FindByName("selector").Y -= GameData.menuLineSize;
                        }
                        else {
                            mSprites.FindByName("selector").Y -= GameData.menuLineSize;
                        }

                        if (mSprites.FindByName("selector").Y < minMenuY)
                        {
                            mSprites.FindByName("selector").Y = maxMenuY;
                        }

                        // Host labels are rewritten without the "_" cursor, so only the field the
                        // selector lands on gets one below.
                        if (GameData.gameType == GameType.Host_Network)
                        {
                            mTexts.FindByName("GameTitle").DisplayText = "Game Title: " + GameData.gameTitle;
                            mTexts.FindByName("GamePass").DisplayText = "Game Password: " + GameData.gamePass;
                        }
                    }
                    if (InputManager.Keyboard.KeyPushed(Keys.Up))
                    {
                        if (GameData.gameType == GameType.Host_Network)
                        {
                            mSprites.FindByName("selector").Y += GameData.menuLineSize;
                        }
                        else
                        {
                            mSprites.FindByName("selector").Y += GameData.menuLineSize;
                        }

                       
                        // Up wraps from the first item to the last.
                        if (mSprites.FindByName("selector").Y > maxMenuY)
                        {
                            mSprites.FindByName("selector").Y = minMenuY;
                        }

                        if (GameData.gameType == GameType.Host_Network)
                        {
                            mTexts.FindByName("GameTitle").DisplayText = "Game Title: " + GameData.gameTitle;
                            mTexts.FindByName("GamePass").DisplayText = "Game Password: " + GameData.gamePass;
                        }
                    }

                    // These are for the selecting the option - enter key, left and right arrows
                    if (InputManager.Keyboard.KeyPushed(Keys.Enter))
                    {
                        // Only one of Enter, Left or Right is handled per frame because of the
                        // else-if chain.
                        if (GameData.gameType == GameType.Host_Network)
                        {
                            ProcessMenu(Keys.Enter, false);
                        }
                        else
                        {
                            ProcessMenu(Keys.Enter, false);
                        }
                    }
                    else if (InputManager.Keyboard.KeyPushed(Keys.Left))
                    {
                        ProcessMenu(Keys.Left, false);
                    }
                    else if (InputManager.Keyboard.KeyPushed(Keys.Right))
                    {
                        ProcessMenu(Keys.Right, false);
                    }
                    
                    // This is for changes to the Title and Password fields with keyboard entry.
                    if (GetMenuItemAtY(mSprites.FindByName("selector").Y).Contains("Title"))
                    {
                        // Runs after ProcessMenu, so the field read is the one at the selector's
                        // new position; the "_" marks it as being edited.
                        KeyboardChanges(ref GameData.gameTitle);
                        mTexts.FindByName("GameTitle").DisplayText = "Game Title: " + GameData.gameTitle + "_";
                    }
                    else
                    {
                        if (GetMenuItemAtY(mSprites.FindByName("selector").Y).Contains("Pass"))
                        {
                            // Password typing works the same way, for both host and client.
                            KeyboardChanges(ref GameData.gamePass);
                            mTexts.FindByName("GamePass").DisplayText = "Game Password: " + GameData.gamePass + "_";
                    }
                    }

                    // This is for going back one screen
                    if (InputManager.Keyboard.KeyPushed(Keys.Escape))
                    {
                        // Escape leaves for the menu screen, from the menu as well as from the
                        // room list.
                        BackOneScreen();                       
                    }
                }
            } // console not showing
            base.Activity(firstTimeCalled);
		}
		
		/// <summary>
		/// Clean-up runs in order: console, camera, and then the textures this screen made itself.
		/// </summary>
		public override void Destroy()
		{
            GameData.console.DeInitialize();
            // Puts back the camera state saved in Initialize, so the next screen sees the camera
            // as it was before.
            ResetCameraToOriginal();
            if (mSprites.FindByName("highlight") != null)
            {
                // the room list's panel and highlight have textures of their own (a client's screen)
                mSprites.FindByName("roomBackground").Texture.Dispose();
                mSprites.FindByName("highlight").Texture.Dispose();
            }
            base.Destroy();
		}
	}
}
