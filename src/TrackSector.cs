#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;


using FlatRedBall.Graphics.Particle;
using FlatRedBall.Graphics;
using FlatRedBall.Instructions;
using FlatRedBall.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FlatRedBall;
using FlatRedBall.Gui;
using FlatRedBall.Math.Geometry;
using FlatRedBall.Math.Splines;
using FlatRedBall.Math;
#endregion

namespace LORDELIO
{
    /// <summary>
    /// A sector covers track point indices from start to finish, both ends included. It tracks
    /// which power-ups and player numbers are currently inside it.
    /// </summary>
    public class TrackSector
    {
        #region Fields

        #region track points make up the bounds of the sector.  POINTS
        // the first 5 points of the next sector are used to tell the current sector
        // when to switch to the next sector
        /// <summary>
        /// starting track point for this sector
        /// </summary>
        int start;
        /// <summary>
        /// ending track point for this sector
        /// </summary>
        int finish;
        #endregion

        #region lists for powerups, sectors, ai
        /// <summary>
        /// a list of power ups that start out in this sector and can move to other sectors (sto s)
        /// </summary>
        List<PowerUp> powerUp;
        /// <summary>
        /// list of players that start out in this sector and can move to other sectors (sto s)
        /// </summary>
        List<int> PlayerAvatar;
        List<int> PlayerTeammate;
        #endregion

        /// <summary>
        /// This holds the time of the latest CheckCollision call. It is compared at two decimals to
        /// skip repeated checks within one hundredth of a second.
        /// </summary>
        double lastTimeChecked;

        #endregion

        // constructor
        public TrackSector()
        {
        }

        public TrackSector(int Start, int Finish)
        {
            // set the start and finish points for this sector
            start = Start;
            finish = Finish;

            // create the lists for this sector for powerups, players
            powerUp = new List<PowerUp>(16);
            // 16 and 8 are only starting capacities; the lists grow past them.
            PlayerAvatar = new List<int>(8);
            PlayerTeammate = new List<int>(8);

        }


        // function that adjusts the sector points that need to be compared to make sure there
        // are no players that are too close to the edge of a sector (within 2 track points)
        public int AdjustForTooCloseToEdge(int point)
        {
            
            // is the finish of this sector?
            if(point == finish) point -= 2;

            // Only the finish point is moved, two points back; every other point comes back
            // unchanged. Example: finish 40 gives 38.
            return point;
        }

        /// <summary>
        /// Both ends are inclusive. Example: a 10..20 sector contains 10 and 20.
        /// </summary>
        public bool IsInSector(int trackPoint)
        {
            // make sure they point is in the sector before adding it
            if (trackPoint >= start && trackPoint <= finish)
            {
                return true;
            }
            return false;
        }

        // function that adds the avatar number to the list of players in this sector
        public void AddAvatarToSector(int pNum)
        {
            // Each player number is listed at most once.
            if (!PlayerAvatar.Contains(pNum))
            {                
                    PlayerAvatar.Add(pNum);                
            }
        }

        public void AddTeammateToSector(int pNum)
        {
            if (!PlayerTeammate.Contains(pNum))
            {
                PlayerTeammate.Add(pNum);
            }
        }
        
        /// <summary>
        /// Returns false if the power-up is already listed or its sphere overlaps any listed
        /// power-up. Only a non-overlapping new one is added.
        /// </summary>
        public bool AddPowerUpToSector(PowerUp pUp)
        {
            if (!powerUp.Contains(pUp))
            {
                if (powerUp.Count > 0)
                {
                    for (int i = 0; i < powerUp.Count; i++)
                    {
                        if (pUp.CollidesWith(powerUp[i].bSphere))
                        {
                            return false;
                        }
                    }
                    powerUp.Add(pUp);
                    return true;
                }
                else
                {
                    powerUp.Add(pUp);
                    return true;
                }                             

            }
            return false;
        }

        // helper function to keep powerups from spawning too close together
        public bool CollidesWithAnyPowerUp(Vector3 pos, float radius)
        {
            
            if (powerUp.Count > 0)
            {
                for (int i = 0; i < powerUp.Count; i++)
                {                    
                    // The radius is enlarged by half for this test. Example: radius 2 is tested as
                    // 3, so spawns keep extra spacing.
                    if (powerUp[i].CollidesWith(pos, radius * 1.5f))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        public void RemoveAvatarFromSector( int pNum)
        {
            // Removing a number that is not listed does nothing.
            PlayerAvatar.Remove(pNum);
        }

        public void RemovedTeammateFromSector(int pNum)
        {
            PlayerTeammate.Remove(pNum);
        }

        public void RemovePowerUpFromSector(PowerUp pUp)
        {
            powerUp.Remove(pUp);
        }

        /// <summary>
        /// check for collision between players and powerups
        /// </summary>
        public void CheckCollision()
        {
            // Times are rounded to two decimals. Example: 1.231 and 1.234 both round to 1.23, so
            // the second call skips the check.
            if (Math.Round(TimeManager.CurrentTime, 2) != Math.Round(lastTimeChecked, 2))
            {

                PowerUpType ToggledPower = PowerUpType.Random;

                if (TimeManager.CurrentTime > lastTimeChecked + .02)
                    lastTimeChecked = TimeManager.CurrentTime - .02;

                if (PlayerAvatar.Count > 0)
                {

                    for (int i = 0; i < PlayerAvatar.Count; i++)
                    {


                        int p = PlayerAvatar[i];


                        if (!Race.raceFinished && !GameData.Player[p].avatar.finished && powerUp.Count > 0)
                        {
                            // On track number 0, AI players pass through power-ups without
                            // collecting them.
                            if (Race.Track.number != 0 || GameData.Player[p].playerType != PlayerType.AI)
                            {
                                for (int count = 0; count < powerUp.Count; count++)
                                {
                                    if (powerUp[count].Enabled && powerUp[count].CollidesWith(GameData.Player[p].avatar.boundingSphere))
                                    {
                                        // we have a collision!

                                        if (GameData.SoundVolume > 0 && GameData.Player[p].playerType != PlayerType.AI)
                                        {
                                            switch (powerUp[count].type)
                                            {
                                                case PowerUpType.Coin:
                                                    {
                                                        GameData.Player[p].avatar.MySounds.Play(PlayerSounds.pickupCoin);
                                                        break;
                                                    }
                                                case PowerUpType.Boost:
                                                    {
                                                        GameData.Player[p].avatar.MySounds.Play(PlayerSounds.pickupBooster);
                                                        break;
                                                    }
                                                case PowerUpType.PrimaryAmmo:
                                                    {
                                                        GameData.Player[p].avatar.MySounds.Play(PlayerSounds.pickupPrimary);
                                                        break;
                                                    }
                                                case PowerUpType.SecondaryAmmo:
                                                    {
                                                        GameData.Player[p].avatar.MySounds.Play(PlayerSounds.pickupSecondary);
                                                        break;
                                                    }

                                            }
                                        }

                                        // check to see if we should switch between single / dual shot
                                        ToggledPower = GameData.Player[p].avatar.CollectedPowerUp(powerUp[count].type);
                                        if (ToggledPower != powerUp[count].type)
                                        {
                                            powerUp[count].UpdateTexture(ToggledPower, false);
                                        }

                                        // The power-up is disabled, not removed, so the Enabled
                                        // test above skips it from now on. When two players
                                        // overlap it in the same check, the one earlier in
                                        // PlayerAvatar gets it.
                                        powerUp[count].Enabled = false;
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // This runs whether or not the check ran, so each call is compared with the call just
            // before it.
            lastTimeChecked = TimeManager.CurrentTime;
        }
    }
}
