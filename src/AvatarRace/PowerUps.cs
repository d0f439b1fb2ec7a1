/*
 * Manages a fixed pool of pickups on a race track. The pool is filled once with hidden sprites,
 * and Enable finds an in-bounds spot that overlaps no other pickup, then claims the first unused
 * slot of the requested type (or a Random slot) and registers it with its track sector. When
 * something sets a pickup's Enabled to false it fades and drifts upward, and Update re-enables
 * captured pickups once their five-second delay has passed, scanning one fifth of the pool per
 * call. All pool state is static, so Initialize has to run before the other pool methods touch the
 * list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Graphics;

namespace LORDELIO
{
    public class PowerUpPool
    {
        /// <summary>
        /// A slot that has been used stays used, because IsUsed never turns back to false; after
        /// that it only comes back through the respawn in Update, at its own start position.
        /// </summary>
        public static List<PowerUp> powerUp;
        /// <summary>
        /// Per-type sizes that GetScale returns as the pickup radius when searching for a free
        /// spot; both Initialize overloads set all four to the same value.
        /// </summary>
        private static float ScaleBoost = 1.0f;
        private static float ScaleCoin = 1.0f;
        private static float ScalePrimaryAmmo = 1.0f;
        private static float ScaleSecondaryAmmo = 1.0f;

        /// <summary>
        /// Which fifth of the pool Update scans next, from 0 to 4.
        /// </summary>
        private static int curCheck = 0;

        public PowerUpPool()
        {
        }

        /// <summary>
        /// Fills the pool with totalPowerUps hidden Random slots showing the gem texture; Enable
        /// can claim any of them for any type and retextures it.
        /// </summary>
        public static void Initialize(float scale, int totalPowerUps)
        {
            ScaleBoost = scale;
            ScaleCoin = scale;
            ScalePrimaryAmmo = scale;
            ScaleSecondaryAmmo = scale;
            powerUp = new List<PowerUp>(totalPowerUps);

            for (int i = 0; i < totalPowerUps; i++)
            {
                powerUp.Add(new PowerUp(PowerUpType.Random, scale, false));
            }
        }

        /// <summary>
        /// Builds typed slots in blocks: boosts first, then coins, primary ammo and secondary ammo.
        /// For example 2, 3, 1, 0 gives indexes 0-1 boost, 2-4 coin and 5 primary ammo. This pool
        /// has no Random slots, so Enable with Random or with a type whose count was 0 places
        /// nothing.
        /// </summary>
        public static void Initialize(float scale, int numBoost, int numCoin, int numPA, int numSA)
        {
            ScaleBoost = scale;
            ScaleCoin = scale;
            ScalePrimaryAmmo = scale;
            ScaleSecondaryAmmo = scale;
            int totalPowerUps = numBoost + numCoin + numPA + numSA;
            powerUp = new List<PowerUp>(totalPowerUps);

            for (int i = 0; i < numBoost; i++)
            {
                powerUp.Add(new PowerUp(PowerUpType.Boost, scale, false));
            }
            for (int i = 0; i < numCoin; i++)
            {
                powerUp.Add(new PowerUp(PowerUpType.Coin, scale, false));
            }
            for (int i = 0; i < numPA; i++)
            {
                powerUp.Add(new PowerUp(PowerUpType.PrimaryAmmo, scale, false));
            }
            for (int i = 0; i < numSA; i++)
            {
                powerUp.Add(new PowerUp(PowerUpType.SecondaryAmmo, scale, false));
            }
        }

        /// <summary>
        /// Both radii are multiplied by 1.5 (the pickup's through its Scale setter), so with scale
        /// 1 two points 3 units apart or closer count as a hit. Every slot is tested, used or not.
        /// </summary>
        public static bool CollidesWithAnyPowerUp(Vector3 position, float radius)
        {
            if (powerUp.Count > 0)
            {
                for (int i = 0; i < powerUp.Count; i++)
                {
                    if (powerUp[i].CollidesWith(position, radius * 1.5f))
                        return true;
                }
                return false;
            }
            else
                return false;
        }

        public static void SetScale(PowerUpType type, float scale)
        {
            switch (type)
            {
                case PowerUpType.Boost:
                    ScaleBoost = scale;
                    break;
                case PowerUpType.Coin:
                    ScaleCoin = scale;
                    break;
                case PowerUpType.PrimaryAmmo:
                    ScalePrimaryAmmo = scale;
                    break;
                case PowerUpType.SecondaryAmmo:
                    ScaleSecondaryAmmo = scale;
                    break;
            }
        }

        /// <summary>
        /// Random and any other type without a case fall back to 1.0.
        /// </summary>
        public static float GetScale(PowerUpType type)
        {
            switch (type)
            {
                case PowerUpType.Boost:
                    return ScaleBoost;
                case PowerUpType.Coin:
                    return ScaleCoin;
                case PowerUpType.PrimaryAmmo:
                    return ScalePrimaryAmmo;
                case PowerUpType.SecondaryAmmo:
                    return ScaleSecondaryAmmo;
            }
            return 1.0f;
        }

        /// <summary>
        /// The spot is chosen before a slot: the given position is tried first, then random track
        /// points from GetPointOnTrack, until a point collides with no pickup and IsInBounds
        /// returns 1 for it. sectorInstance is refreshed by InBoundsAnywhere for each candidate and
        /// is later turned into the pickup's sector.
        /// </summary>
        public static void Enable(PowerUpType type, Vector3 pos)
        {
            // get the new position;
            // make sure it's in bounds!
            int sectorInstance = 0;
            Vector3 newPos = pos;
            Race.Track.InBoundsAnywhere(pos, Vector3.Zero, ref sectorInstance);
            // The bounds test uses the point flattened to Y = 0, while the pickup keeps the
            // candidate's own height.
            Vector3 tPos = newPos;
            tPos.Y = 0;
            // Track number 0 passes 0.5 instead of 0.05 as the last argument to IsInBounds.
            float check = 0.05f;
            if (Race.Track.number == 0)
                check = 0.5f;
            int isOK = Race.Track.IsInBounds(tPos, Vector3.Zero, ref sectorInstance, check);
            while (CollidesWithAnyPowerUp(newPos, GetScale(type)) || (isOK != 1))
            {
                newPos = Race.Track.GetPointOnTrack(GetScale(type));
                sectorInstance = 0;
                Race.Track.InBoundsAnywhere(newPos, Vector3.Zero, ref sectorInstance);
                 tPos = newPos;
                tPos.Y = 0;
                isOK = Race.Track.IsInBounds(tPos, Vector3.Zero, ref sectorInstance, check);
            }

            // Takes the first unused slot whose type matches or is still Random; if none is left,
            // the spot found above is dropped and nothing appears.
            for (int i = 0; i < powerUp.Count; i++)
            {
                // if this one is unused, use it!
                if (!powerUp[i].IsUsed)
                {
                    if ((powerUp[i].type == type) || (powerUp[i].type == PowerUpType.Random))
                    {
                        // enabling this one will also
                        // set it to visible & used
                        powerUp[i].type = type;
                        powerUp[i].Enabled = true;
                        powerUp[i].UpdateTexture(type, true);
                        // Center is set after Enabled because enabling snaps the sprite back to
                        // the old start position; setting Center afterwards moves it and stores
                        // the new spot as the respawn point.
                        powerUp[i].Center = newPos;
                        powerUp[i].trackSector = Race.Track.GetSectorEntityIsIn(sectorInstance);
                        Race.Track.AddPowerUpToSector(powerUp[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the pool into five chunks of Count / 5 slots, with the last chunk also taking the
        /// remainder. With 12 slots the chunks are 0-1, 2-3, 4-5, 6-7 and 8-11; with fewer than 5
        /// slots the first four chunks are empty and every slot is checked only when curCheck
        /// reaches 4. curCheck is advanced before the scan, so the first call scans chunk 1.
        /// </summary>
        public static void Update()
        {
            //each time this is called, 
            // begin checking a different set
            // out of the 5 sets; so 
            // every powerup should be checked
            // at least every 1 second;
            // should be fine since,
            // if they miss coming back in the race
            // by .9 seconds, oh well...
            curCheck++;
            if (curCheck > 4)
                curCheck = 0;
            int end = (curCheck == 4) ? powerUp.Count : (curCheck + 1) * (powerUp.Count / 5);
            // update pups
            for (int i = curCheck * (powerUp.Count / 5); i < end; i++)
            {
                // A slot respawns only if it was used, is now disabled, and its capture time plus
                // five seconds has passed.
                if ((powerUp[i].IsUsed) && (powerUp[i].Enabled == false) && (FlatRedBall.TimeManager.CurrentTime >= powerUp[i].timeToRespawn))
                {
                    // changeType false keeps the slot's type and only restores its texture;
                    // Enabled then moves it back to its start position, undoing the upward drift.
                    powerUp[i].UpdateTexture(powerUp[i].type, false);
                    powerUp[i].Enabled = true;
                }
            }
        }

        /// <summary>
        /// Takes every sprite out of the sprite manager but keeps the list and its PowerUp objects.
        /// </summary>
        public static void RemoveFromManagers()
        {
            for (int i = (powerUp.Count - 1); i >= 0; i--)
            {
                powerUp[i].RemoveVisualFromManagers();
            }
        }
    }

    /// <summary>
    /// One pickup: a sprite for display and a bounding sphere for collision that follows the
    /// sprite's position.
    /// </summary>
    public class PowerUp
    {
        public int trackSector = -1;
        private Sprite visual;
        private BoundingSphere sphere;
        public PowerUpType type = PowerUpType.Random;
        private bool isUsed = false;
        private bool _enabled = false;
        /// <summary>
        /// Time of the last capture; timeToRespawn adds timeToStay, 5 seconds, to it.
        /// </summary>
        double lastCaptureAt;
        private double timeToStay = 5.0;

        /// <summary>
        /// On capture the sprite fades at 1 alpha per second and rises at 2 units per second along
        /// Vector3.Up.
        /// </summary>
        float alphaRate = 1;
        Vector3 velocity = Vector3.Up * 2;
        Vector3 startPos = Vector3.Zero;

        float strength = 1;

        public BoundingSphere bSphere
        {
            get { return sphere; }
        }
        public bool IsUsed
        {
            get { return isUsed; }
        }
        /// <summary>
        /// Enabling marks the slot used, shows it at full alpha, stops its movement and snaps it
        /// back to startPos. Disabling neither hides it nor clears isUsed; it starts the fade and
        /// rise and records the capture time that Update compares against.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value == true)
                {
                    isUsed = value;
                    visual.Visible = value;
                    visual.Alpha = 1;
                    visual.AlphaRate = 0;
                    visual.ScaleX = Scale;
                    visual.ScaleY = Scale;
                    visual.Velocity = Vector3.Zero;
                    Center = startPos;
                }
                else
                {
                    visual.AlphaRate = -alphaRate;
                    visual.Velocity = velocity;
                    lastCaptureAt = TimeManager.CurrentTime;
                }
                _enabled = value;
            }
        }

        /// <summary>
        /// The getter re-syncs the sphere to the sprite, because the sprite moves on its own after
        /// capture; the setter also records the position as the respawn point.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                sphere.Center = visual.Position;
                return visual.Position;
            }
            set
            {
                visual.Position = value;
                sphere.Center = value;
                startPos = value;
            }
        }
        /// <summary>
        /// The collision radius is 1.5 times the sprite scale; for example, scale 2 gives radius 3.
        /// </summary>
        public float Scale
        {
            get { return visual.ScaleX; }
            set
            {
                visual.ScaleX = value;
                visual.ScaleY = value;
                sphere.Radius = value * 1.5f;
            }
        }
        public double timeToRespawn
        {
            get { return lastCaptureAt + timeToStay; }
        }

        public PowerUp()
        {
        }

        /// <summary>
        /// Enabled = false takes the capture branch, which sets a velocity, so the next lines hide
        /// the sprite and zero its velocity again. Scale comes last so the sphere radius is written
        /// to the sphere created just above.
        /// </summary>
        public PowerUp(PowerUpType pUpType, float scale, bool visible)
        {
            switch (pUpType)
            {
                case PowerUpType.Boost:
                    visual = SpriteManager.AddSprite(HUD.booster);
                    break;
                case PowerUpType.Coin:
                    visual = SpriteManager.AddSprite(HUD.coin);
                    break;
                case PowerUpType.PrimaryAmmo:
                    visual = SpriteManager.AddSprite(HUD.primaryAmmo);
                    break;
                case PowerUpType.SecondaryAmmo:
                    visual = SpriteManager.AddSprite(HUD.secondaryAmmo);
                    break;
                case PowerUpType.Random:
                    visual = SpriteManager.AddSprite(HUD.gem);
                    break;
            }
            sphere = new BoundingSphere();
            type = pUpType;
            Enabled = visible;
            visual.Visible = visible;
            visual.Velocity = Vector3.Zero;
            Scale = scale;
        }

        /// <summary>
        /// With changeType false only the picture changes and the slot keeps its type.
        /// </summary>
        public void UpdateTexture(PowerUpType pUpType, bool changeType)
        {
            switch (pUpType)
            {
                case PowerUpType.Boost:
                    visual.Texture = HUD.booster;
                    break;
                case PowerUpType.Coin:
                    visual.Texture = HUD.coin;
                    break;
                case PowerUpType.PrimaryAmmo:
                    visual.Texture = HUD.primaryAmmo;
                    break;
                case PowerUpType.SecondaryAmmo:
                    visual.Texture = HUD.secondaryAmmo;
                    break;
                case PowerUpType.Random:
                    visual.Texture = HUD.gem;
                    break;
            }
            if (changeType == true)
                type = pUpType;

            visual.ScaleX = Scale;
            visual.ScaleY = Scale;
        }

        /// <summary>
        /// Any intersection or containment counts as a hit; only Disjoint returns false.
        /// </summary>
        public bool CollidesWith(BoundingSphere bSphere)
        {
            if (sphere.Contains(bSphere) == ContainmentType.Disjoint)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Uses the sphere's stored center, which changes only when Center is read or set, not as
        /// the sprite drifts.
        /// </summary>
        public bool CollidesWith(Vector3 pos, float radius)
        {
            if (Vector3.Distance(sphere.Center, pos) <= sphere.Radius + radius)
                return true;
            return false;
        }

        public void RemoveVisualFromManagers()
        {
            SpriteManager.RemoveSprite(visual);
        }

    }
}
