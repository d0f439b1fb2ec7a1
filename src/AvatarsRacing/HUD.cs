/*
 * Builds and refreshes one player's race panel: the placement text is the root, and every other
 * text and sprite (name, coin count, lap counter, race clock, picture, team outline, health,
 * bonus, booster and ammo icons) is attached to it, so moving placement moves the whole panel.
 * Initialize sets pNum, creates each element in the camera's layer, builds the lap and clock texts
 * through InitializeLapTexts, then parks placement 10 units along the camera's forward vector and
 * attaches it to the camera. Each Update call reads GameData.Player[pNum].avatar and rewrites bar
 * sizes, colors, icon visibility, labels and the clock, which switches between live lap time, a
 * flashing last-lap time and, after finishing, race total and best lap.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Math.Geometry;
using FlatRedBall.Graphics.Particle;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace LORDELIO
{
    public class IndividualHUD
    {
        /// <summary>
        /// Public root of the panel; all other elements below are attached to it.
        /// </summary>
        public Text placement;
        private Text name;
        private Text coins;
        private Text lap;
        private Text lapDiv;
        private Text lapTot;
        private Text timeMin;
        private Text timeColon;
        private Text timeSec;
        private Text timeDot;
        private Text timeHun;

        /// <summary>
        /// Last clock parts shown; they change only when Update computes a positive time, so
        /// otherwise the digits on screen stay as they were.
        /// </summary>
        private int min = 0;
        private int sec = 0;
        private int hun = 0;

        private Sprite gamerPic;
        private Sprite teamPic;
        private Sprite teamColor;
        private Sprite background;
        private Sprite coin;
        private Sprite health;
        private Sprite bonus;
        private List<Sprite> booster;
        private List<Sprite> primaryAmmo;
        private List<Sprite> secondaryAmmo;

        public Vector3 Center { get { return background.Position; } }
        /// <summary>
        /// Shifts placement by the gap between the requested center and the background's current
        /// position, so the background lands on center. Example: Center (6, -1.5, 0) and center (0,
        /// 0, 0) move placement by (-6, 1.5, 0).
        /// </summary>
        public void SetCenter(Camera cam, Vector3 center)
        {
            // While attached to the camera, placement's position follows its parent, so it is
            // detached to move it and reattached afterwards.
            placement.Detach();
            placement.Position += -Center + center;
            placement.AttachTo(cam);
        }

        /// <summary>
        /// Index into GameData.Player; -1 until Initialize sets it, and InitializeLapTexts and
        /// Update both read it.
        /// </summary>
        int pNum = -1;

        public IndividualHUD(Camera cam, int num, Players player)
        {
            Initialize(cam, num, player);
        }

        public void Initialize(Camera cam, int num, Players player)
        {
            pNum = num;

            placement = new Text(MyFonts.FindByName("Traktor"));
            // Values below 32 come from singleDigits, others from doubleDigits; Update replaces
            // this text with the avatar's currentPlace on its first call.
            if(num < 32)
            {
                placement.DisplayText = Strings.singleDigits[num];
            }
            else
            {
                placement.DisplayText = Strings.doubleDigits[num];
            }
            placement.Red = 1;
            placement.Green = 1;
            placement.Blue = 1;
            placement.HorizontalAlignment = HorizontalAlignment.Left;
            // Every offset and size is multiplied by HUD.scale, so the panel's layout scales as a
            // whole.
            placement.Position = new Vector3(0.0f, 0.5f, 0) * HUD.scale;
            placement.Scale *= HUD.scale * 1.33f;
            placement.Spacing *= HUD.scale * 1.25f;
            TextManager.AddText(placement, cam.Layer);

            name = new Text(MyFonts.FindByName("Traktor"));
            name.DisplayText = player.Name;
            name.HorizontalAlignment = HorizontalAlignment.Left;
            name.Position = new Vector3(2.5f, 0.5f, 0) * HUD.scale;
            name.Red = 1;
            name.Green = 1;
            name.Blue = 1;
            name.Scale *= HUD.scale * 1.33f;
            name.Spacing *= HUD.scale * 1.3f;
            TextManager.AddText(name, cam.Layer);
            name.AttachTo(placement);

            // Modulate with black and alpha 0.2 gives a dim backdrop; z -0.1 places it behind the
            // other elements at z 0.
            background = SpriteManager.AddSprite(HUD.bar, cam.Layer);
            background.ScaleX = 12.0f * HUD.scale;
            background.ScaleY = 4.5f * HUD.scale;
            background.Position = new Vector3(6, -1.5f, -0.1f) * HUD.scale;
            background.ColorOperation = ColorOperation.Modulate;
            background.Red = 0.0f;
            background.Green = 0.0f;
            background.Blue = 0.0f;
            background.Alpha = .2f;
            background.AttachTo(placement);

            // Same size and offset as the backdrop, tinted with the player's color at half alpha.
            teamColor = SpriteManager.AddSprite(HUD.outline, cam.Layer);
            teamColor.ScaleX = 12.0f * HUD.scale;
            teamColor.ScaleY = 4.5f * HUD.scale;
            teamColor.Position = new Vector3(6, -1.5f, 0) * HUD.scale;
            teamColor.ColorOperation = ColorOperation.Modulate;
            teamColor.Red = player.color.R;
            teamColor.Green = player.color.G;
            teamColor.Blue = player.color.B;
            teamColor.Alpha = .5f;
            teamColor.AttachTo(placement);


            //coins
            coins = new Text(MyFonts.FindByName("Traktor"));
            coins.DisplayText = "0";
            coins.HorizontalAlignment = HorizontalAlignment.Left;
            coins.Position = new Vector3(-2.25f, -4.25f, 0) * HUD.scale;
            coins.Red = 1;
            coins.Green = 1;
            coins.Blue = 1;
            coins.Scale *= HUD.scale * 1.25f;
            coins.Spacing *= HUD.scale * 1.2f;
            TextManager.AddText(coins, cam.Layer);
            coins.AttachTo(placement);

            // Needs pNum already set, because it reads this player's current lap.
            InitializeLapTexts(cam.Layer, placement);

            //profile pic
            try
            {
                gamerPic = SpriteManager.AddSprite(player.gamer.GetProfile().GamerPicture, cam.Layer);
            }
            catch
            {
                gamerPic = SpriteManager.AddSprite(HUD.bar, cam.Layer);
                gamerPic.ColorOperation = ColorOperation.Modulate;
                gamerPic.Red = player.color.R;
                gamerPic.Blue = player.color.B;
                gamerPic.Green = player.color.G;
            }
            gamerPic.Position = new Vector3(-2.5f, 0.0f, 0) * HUD.scale;
            gamerPic.ScaleX = HUD.scale * 2f;
            gamerPic.ScaleY = HUD.scale * 2f;
            gamerPic.AttachTo(placement);

            //health
            health = SpriteManager.AddSprite(HUD.bar, cam.Layer);
            health.Position = new Vector3(5, -1.5f, 0) * HUD.scale;
            // Starting width only; Update recomputes health width and color with its own formula.
            health.ScaleX = (player.avatar.health / 100) * 5.0f;
            health.ScaleX *= HUD.scale;
            health.ScaleY = HUD.scale /2;
            health.ColorOperation = ColorOperation.Modulate;
            health.Red = 0;
            health.Blue = 0;
            health.Green = 1;
            health.AttachTo(placement);


            //bonus
            bonus = SpriteManager.AddSprite(HUD.bar, cam.Layer);
            bonus.Position = new Vector3(8f, 1.75f, 0) * HUD.scale;
            bonus.ScaleX = 8.0f * HUD.scale;
            bonus.ScaleY = HUD.scale /4 ;
            bonus.ColorOperation = ColorOperation.Modulate;
            bonus.Red = 0;
            bonus.Blue = 0;
            bonus.Green = 1;
            bonus.AttachTo(placement);

            

            //coin
            coin = SpriteManager.AddSprite(HUD.coin, cam.Layer);
            coin.Position = new Vector3(-4,-4.25f, 0) * HUD.scale;
            coin.ScaleX *= HUD.scale;
            coin.ScaleY *= HUD.scale;
            coin.AttachTo(placement);

            //booster
            booster = new List<Sprite>(10);
            primaryAmmo = new List<Sprite>(5);
            secondaryAmmo = new List<Sprite>(5);

            for (int i = 0; i < 10; i++)
            {
                booster.Add(SpriteManager.AddSprite(HUD.booster, cam.Layer));
                booster[i].Position = new Vector3(0.5f + i, -2.75f, 0) * HUD.scale;
                booster[i].ScaleX *= HUD.scale/2;
                booster[i].ScaleY *= HUD.scale/2;
                if (i < 5)
                {
                    primaryAmmo.Add(SpriteManager.AddSprite(HUD.primaryAmmo, cam.Layer));
                    primaryAmmo[i].Position = new Vector3(12 + i, -1.5f, 0) * HUD.scale;
                    primaryAmmo[i].ScaleX *= HUD.scale/2;
                    primaryAmmo[i].ScaleY *= HUD.scale/2;
                    primaryAmmo[i].AttachTo(placement);
                    secondaryAmmo.Add(SpriteManager.AddSprite(HUD.secondaryAmmo, cam.Layer));
                    secondaryAmmo[i].Position = new Vector3(12 + i, -2.5f, 0) * HUD.scale;
                    secondaryAmmo[i].ScaleX *= HUD.scale/2;
                    secondaryAmmo[i].ScaleY *= HUD.scale/2;
                    secondaryAmmo[i].AttachTo(placement);
                }

                booster[i].AttachTo(placement);
            }


            // Puts the panel 10 units in front of the camera along its forward vector, then
            // attaches it so the panel moves with the camera.
            float z = cam.Position.Z + cam.RotationMatrix.Forward.Z * 10.0f;
            float x = cam.Position.X + cam.RotationMatrix.Forward.X * 10.0f;
            float y = cam.Position.Y + cam.RotationMatrix.Forward.Y * 10.0f;
            placement.Position = new Vector3(x,y,z);
            placement.AttachTo(cam);
        }

        /// <summary>
        /// Creates the lap label ("lap N of M") and the min:sec.hun clock, positions them relative
        /// to the root and attaches them to toAttachTo at the end. Reads GameData.Player[pNum], so
        /// pNum must be set before the call.
        /// </summary>
        public void InitializeLapTexts(Layer layer, Text toAttachTo)
        {
            //"lap"
            lap = new Text(MyFonts.FindByName("DryGultchBlack"));
            lap.DisplayText = Strings.singleDigits[GameData.Player[pNum].avatar.curLap];
            lap.HorizontalAlignment = HorizontalAlignment.Center;
            lap.Position = new Vector3(4.7f, -4.25f, 0) * HUD.scale;
            lap.Red = 1;
            lap.Green = 1;
            lap.Blue = 1;
            lap.Scale *= HUD.scale * 1.3f;
            lap.Spacing *= HUD.scale;
            TextManager.AddText(lap, layer);
            //lap "of"
            lapDiv = lap.Clone<Text>();
            lapDiv.DisplayText = Strings.of;
            lapDiv.HorizontalAlignment = HorizontalAlignment.Right;
            lapDiv.Position = new Vector3(5.6f, -4.25f, 0) * HUD.scale;
            TextManager.AddText(lapDiv, layer);

            //total laps
            lapTot = lap.Clone<Text>();
            lapTot.DisplayText = Strings.singleDigits[Race.laps];
            lapTot.HorizontalAlignment = HorizontalAlignment.Left;
            lapTot.Position = new Vector3(6.4f, -4.25f, 0) * HUD.scale;
            TextManager.AddText(lapTot, layer);

            #region time

            //hundredths
            timeHun = new Text(MyFonts.FindByName("DryGultchBlack"));
            timeHun.DisplayText = Strings.doubleDigits[0];
            timeHun.HorizontalAlignment = HorizontalAlignment.Right;
            timeHun.Position = new Vector3(15.5f, -4.25f, 0) * HUD.scale;
            timeHun.Scale *= HUD.scale * 1.3f;
            timeHun.Spacing *= HUD.scale;
            timeHun.Red = 1;
            timeHun.Green = 1;
            timeHun.Blue = 1;
            TextManager.AddText(timeHun, layer);
            //period
            timeDot = timeHun.Clone<Text>();
            timeDot.DisplayText = Strings.period;
            timeDot.Position = new Vector3(14f, -4.25f, 0) * HUD.scale;
            TextManager.AddText(timeDot, layer);
            //colon
            timeColon = timeHun.Clone<Text>();
            timeColon.DisplayText = Strings.colon;
            timeColon.Position = new Vector3(11f, -4.25f, 0) * HUD.scale;
            TextManager.AddText(timeColon, layer);
            //minutes
            timeMin = timeHun.Clone<Text>();
            timeMin.DisplayText = Strings.doubleDigits[0];
            timeMin.Position = new Vector3(9.5f, -4.25f, 0) * HUD.scale;
            TextManager.AddText(timeMin, layer);
            //seconds
            timeSec = timeHun.Clone<Text>();
            timeSec.DisplayText = Strings.doubleDigits[0];
            timeSec.Position = new Vector3(12.5f, -4.25f, 0) * HUD.scale;
            TextManager.AddText(timeSec, layer);
            #endregion

            lap.AttachTo(toAttachTo);
            lapDiv.AttachTo(toAttachTo);
            lapTot.AttachTo(toAttachTo);
            timeHun.AttachTo(toAttachTo);
            timeMin.AttachTo(toAttachTo);
            timeSec.AttachTo(toAttachTo);
            timeColon.AttachTo(toAttachTo);
            timeDot.AttachTo(toAttachTo);
        }

        /// <summary>
        /// Shows or hides the lap label and all clock pieces together, which produces the blinking.
        /// </summary>
        void FlashTime(bool on)
        {
            lap.Visible = on;
            lapDiv.Visible = on;
            lapTot.Visible = on;
            timeColon.Visible = on;
            timeDot.Visible = on;
            timeHun.Visible = on;
            timeMin.Visible = on;
            timeSec.Visible = on;
        }

        /// <summary>
        /// Expects displayTime on the same clock as the avatar's finishedTime and lap durations,
        /// since it is compared with and subtracted from them.
        /// </summary>
        public void Update(double displayTime)
        {
            //health bar
            health.ScaleX = ((GameData.Player[pNum].avatar.health) / 100.0f) * 2.5f * HUD.scale + (2.5f * HUD.scale);
            health.Red = (100.0f - GameData.Player[pNum].avatar.health) / 100.0f;
            health.Green = (GameData.Player[pNum].avatar.health) / 100.0f;

            //placement
            placement.DisplayText = Strings.singleDigits[GameData.Player[pNum].avatar.currentPlace];

            //coins
            coins.DisplayText = Strings.doubleDigits[GameData.Player[pNum].avatar.coins];

            //booster
            for (int i = 0; i < booster.Count; i++)
            {
                // Only whole booster units show an icon: a value of 3.7 floors to 3 and shows
                // icons 0 to 2.
                if (Math.Floor(GameData.Player[pNum].avatar.booster) > i)
                {
                    booster[i].Visible = true;
                }
                else
                {
                    booster[i].Visible = false;
                }
            }

            #region laps

            //ammo
            for (int i = 0; i < primaryAmmo.Count; i++)
            {
                // With 2 primary ammo the first two icons show; any count above five shows all
                // five.
                if (GameData.Player[pNum].avatar.primaryAmmo > i)
                {
                    primaryAmmo[i].Visible = true;
                }
                else
                {
                    primaryAmmo[i].Visible = false;
                }
            }
            for (int i = 0; i < secondaryAmmo.Count; i++)
            {
                if (GameData.Player[pNum].avatar.secondaryAmmo > i)
                {
                    secondaryAmmo[i].Visible = true;
                }
                else
                {
                    secondaryAmmo[i].Visible = false;
                }
            }

            //times
            double time = 999999;
            // The finished view starts only 4 seconds after finishedTime, leaving that time to the
            // last-lap flash in the other branch.
            if (GameData.Player[pNum].avatar.finished && GameData.Player[pNum].avatar.finishedTime < displayTime - 4)
            {
                //total time / best lap
                if (displayTime * 100 % 300 <= 150)
                {
                    //totalTime
                    lapDiv.DisplayText = Strings.race;
                    time = GameData.Player[pNum].avatar.finishedTime;
                }
                else
                {
                    //best lap time
                    lapDiv.DisplayText = Strings.best;
                    // Smallest entry in lapFinishedTime; with no entries the starting value stays.
                    for (int i = 0; i < GameData.Player[pNum].avatar.lapFinishedTime.Count; i++)
                    {
                        if (GameData.Player[pNum].avatar.lapFinishedTime[i] < time)
                        {
                            time = GameData.Player[pNum].avatar.lapFinishedTime[i];
                        }
                    }
                }
                FlashTime(true);
                // After finishing, the lap number and total are hidden and lapDiv carries the race
                // or best label instead.
                lapDiv.Visible = true; lap.Visible = false; lapTot.Visible = false;
            }
            else
            {
                //time per lap
                double totalTime = 0;
                double prevLap = 0;

                //calculate total time
                for (int i = 0; i < GameData.Player[pNum].avatar.lapFinishedTime.Count; i++)
                {
                    totalTime += GameData.Player[pNum].avatar.lapFinishedTime[i];
                    prevLap = GameData.Player[pNum].avatar.lapFinishedTime[i];
                }
                //flash the last lap time
                if (displayTime < totalTime + 4 && GameData.Player[pNum].avatar.lapFinishedTime.Count > 0)
                {
                    time = prevLap;
                    lap.DisplayText = Strings.singleDigits[GameData.Player[pNum].avatar.lapFinishedTime.Count];

                    #region flash
                    // 0.6 second blink: visible while the remainder of displayTime*100 % 60 is at
                    // most 45, hidden otherwise; at 60.5 the remainder 50 hides it.
                    if (displayTime * 100 % 60 <= 45)
                    {
                        //turn on
                        if (!lap.Visible)
                        {
                            FlashTime(true);
                        }
                    }
                    else
                    {
                        //turn off
                        if (lap.Visible)
                        {
                            FlashTime(false);
                        }
                    } 
                    #endregion
                }
                else
                {
                    #region turn on if off
                    //turn on
                    if (!lap.Visible)
                    {
                        FlashTime(true);
                    }
                    #endregion

                    //display normal time
                    time = displayTime - totalTime;
                    lap.DisplayText = Strings.singleDigits[GameData.Player[pNum].avatar.curLap];
                }
            }

            // A zero or negative time leaves the previous digits showing.
            if (time > 0)
            {
                //minutes
                min = (int)Math.Floor(time / 60);
                //seconds
                sec = (int)Math.Floor(time % 60);
                //hundredths
                hun = (int)((time - Math.Floor(time)) * 100);
                //display
                timeMin.DisplayText = Strings.doubleDigits[min];
                timeSec.DisplayText = Strings.doubleDigits[sec];
                timeHun.DisplayText = Strings.doubleDigits[hun];
            }

            // Once the avatar's best-lap message has faded to near zero alpha, it is replaced with
            // the finished message when curLap is past Race.laps, or with the entry in
            // Strings.laps for the current lap, then shown at full alpha and set to fade again at
            // a rate of -1.
            if (GameData.Player[pNum].avatar.text.DisplayText == Strings.bestLap && GameData.Player[pNum].avatar.text.Alpha <= 0.01)
            {
                if (GameData.Player[pNum].avatar.curLap > Race.laps)
                {
                    GameData.Player[pNum].avatar.text.DisplayText = Strings.finished;
                }
                else
                {
                    GameData.Player[pNum].avatar.text.DisplayText = Strings.laps[GameData.Player[pNum].avatar.curLap];
                }
                GameData.Player[pNum].avatar.text.Visible = true;
                GameData.Player[pNum].avatar.text.Alpha = 1;
                GameData.Player[pNum].avatar.text.AlphaRate = -1;
            }

            #endregion
        }
    }
}
