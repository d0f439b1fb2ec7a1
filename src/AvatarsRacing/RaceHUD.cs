using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LORDELIO
{
    // The race HUD on the HUD camera: an IndividualHUD in a corner for each player who is not AI, the countdown,
    // and the textures the HUD and the power-ups are made from.
    public static class HUD
    {
        #region Fields
        public static float scale = 1;
        public static Texture2D bar, outline, coin, booster, primaryAmmo, secondaryAmmo, gem;

        static Camera camera;
        static List<IndividualHUD> huds = new List<IndividualHUD>();
        static Text count;
        #endregion

        public static void Initialize(Camera hudCamera, List<Players> players)
        {
            camera = hudCamera;
            // The layout unit is 1/40 of the view's height: a view 40 high gives scale 1, one 600
            // high gives 15.
            scale = hudCamera.OrthogonalHeight / 40;
            bar = FlatRedBallServices.Load<Texture2D>("Content\\bar");
            outline = FlatRedBallServices.Load<Texture2D>("Content\\outline");
            coin = FlatRedBallServices.Load<Texture2D>("Content\\coin");
            booster = FlatRedBallServices.Load<Texture2D>("Content\\booster");
            primaryAmmo = FlatRedBallServices.Load<Texture2D>("Content\\primaryAmmo");
            secondaryAmmo = FlatRedBallServices.Load<Texture2D>("Content\\secondaryAmmo");
            gem = FlatRedBallServices.Load<Texture2D>("Content\\gem");

            // Ten units ahead of the HUD camera, where the countdown first appears.
            Vector3 middle = hudCamera.Position + hudCamera.RotationMatrix.Forward * 10;
            // Cleared so HUDs from an earlier race do not stay.
            huds.Clear();
            for (int i = 0; i < players.Count; i++)
            {
                // HUDs exist only for players who are not AI, but each keeps its player index i.
                if (players[i].playerType == PlayerType.AI) continue;
                IndividualHUD h = new IndividualHUD(hudCamera, i, players[i]);
                // SetCenter moves the HUD by (center - Center): the k-th HUD's anchor goes from the middle to the k-th corner
                // (top left, top right, bottom left, bottom right); its box spans -6..18 x -6.5..2.5 units from the anchor
                Vector3 corner = new Vector3(huds.Count % 2 == 0 ? 7 * scale - hudCamera.OrthogonalWidth / 2 : hudCamera.OrthogonalWidth / 2 - 19 * scale,
                    huds.Count / 2 % 2 == 0 ? hudCamera.OrthogonalHeight / 2 - 3 * scale : 7 * scale - hudCamera.OrthogonalHeight / 2, 0);
                // The corner comes from how many HUDs exist, so a fifth would share the first's
                // top-left corner. With width 64, height 40 and scale 1, the first anchor lands at
                // (-25, 17), leaving its box 1 unit from the left edge and 0.5 from the top.
                h.SetCenter(hudCamera, corner + h.Center);
                huds.Add(h);
            }

            count = new Text(MyFonts.FindByName("Traktor"));
            count.DisplayText = "";
            count.HorizontalAlignment = HorizontalAlignment.Center;
            count.Position = middle;
            count.Scale *= scale * 4;
            count.Spacing *= scale * 4;
            count.Visible = false;
            TextManager.AddText(count, hudCamera.Layer);
        }

        public static void Update(double raceTime)
        {
            foreach (IndividualHUD h in huds)
            {
                h.Update(raceTime);
            }
        }

        // the countdown: 3, 2, 1, GO! each fading over its second
        public static void UpdateStart(int secondsToGo)
        {
            // A negative count shows its size: -3 shows "3"; zero or above shows "GO!". An
            // AlphaRate of -1 empties the alpha in one second.
            count.DisplayText = secondsToGo < 0 ? (-secondsToGo).ToString() : "GO!";
            count.Visible = true;
            count.Alpha = 1;
            count.AlphaRate = -1;
        }

        // keeps the last count ("GO!") up at (x, y) of the HUD view (0..1), z from the camera, in the colour given
        public static void ShowTime(float x, float y, int z, Color color)
        {
            // Alpha is reset on every call, so calling this each frame keeps the text up despite
            // the fading rate.
            count.Alpha = 1;
            // x and y of 0.5 put the text at the camera's centre, 0 and 1 at its edges; z is added
            // to the camera's Z as it is.
            count.Position = camera.Position + new Vector3((x - .5f) * camera.OrthogonalWidth, (y - .5f) * camera.OrthogonalHeight, z);
            // Colour bytes scaled to the 0..1 range.
            count.Red = color.R / 255f;
            count.Green = color.G / 255f;
            count.Blue = color.B / 255f;
        }
    }
}
