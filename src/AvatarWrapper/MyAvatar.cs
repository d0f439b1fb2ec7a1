/*
 * Holds one racer's state on top of the base Avatar: race progress, seven tunable attributes,
 * collected power-ups and ammo, and the two throwable projectiles with their sprites, collision
 * spheres and sounds. The constructor builds sounds and then sprites, and Reinitialize clears
 * per-race state while keeping attributes and lifetime totals. Primary and secondary throws are
 * each driven by a per-call step method: ThrowingSnowball and FiringSecondary move an existing
 * projectile, test it against every entry in GameData.Player, and then start or advance a throw
 * animation. CalculateScoresAndBonuses turns race results into score, coins and attribute points,
 * which RandomUpdateAbility or ChangeAbility then spend against the 9..99 rating scale.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Math;
using FlatRedBall.Math.Geometry;
using LORDELIO;
using FlatRedBall.Input;


namespace AvatarWrapper
{
    public class MyAvatar : Avatar
    {
		/// <summary>
		/// Inventory caps used by AddPowerUp and CollectedPowerUp; once a cap is reached, further
		/// pickups in CollectedPowerUp are turned into coins instead.
		/// </summary>
		private static int MAX_BOOSTER = 7, MAX_PRIMARYAMMO = 5, MAX_SECONDARYAMMO = 2;

		//Avatar Attributes
		public static readonly float MIN_MAXSPEED = 4.0f, MIN_TURNING = 3.0f, MIN_ACCELERATE = 0.7f, MIN_ENDURANCE = 1.5f, MIN_JUMP = 0.8f, MIN_SPRINT = 1.5f, MIN_THROW = 3.0f, 
			MAX_MAXSPEED = 8.5f, MAX_TURNING = 7.5f, MAX_ACCELERATE = 1.6f, MAX_ENDURANCE = 2.7f, MAX_JUMP = 1.4f, MAX_SPRINT = 2.7f, MAX_THROW = 9.0f;

        /// <summary>
        /// Static, so one reference is shared by every avatar; ThrowingSnowball and FiringSecondary
        /// reassign it from the current avatar before the throw helpers read it.
        /// </summary>
        private static MultiCustomAnimation throwAnimation = null, mcaTest2 = null;

		//Avatar Properties
		private int owner = -1;
		/// <summary>
		/// Off-track bookkeeping: lastInBounds holds a position the avatar can be returned to when
		/// inBounds goes false.
		/// </summary>
		public bool inBounds = true;
		public Vector3 lastInBounds = Vector3.Zero;
		/// <summary>
		/// Per-race counters; Reinitialize zeroes them and CalculateScoresAndBonuses folds some of
		/// them into the Total fields.
		/// </summary>
		public int lastTrackPos, curLap = 1, currentPlace = 1, coins, boosterCollected, shots, hits, falls, score, secondaryUsed, knockOuts, jumpLength, primaryCollected, secondaryCollected, twirls, jumpsCompleted, jumpsAttempted;
		public bool crossedWrongWay, finished, returningToLastPos;
		public int finishedLineStatus;
		public List<double> lapFinishedTime;
		/// <summary>
		/// StartSprintAt starts at 999999 so that no realistic race time reaches it before a sprint
		/// is actually scheduled.
		/// </summary>
		public double finishedTime, startJumpTime, StartSprintAt = 999999;
		/// <summary>
		/// Every attribute starts at its MIN value until LoadAttributes or ChangeAbility moves it.
		/// </summary>
		public float distanceToGo, lapDistanceToGo, MaxSpeed = MIN_MAXSPEED, Turning = MIN_TURNING, Accelerate = MIN_ACCELERATE, Endurance = MIN_ENDURANCE, Jump = MIN_JUMP, Sprint = MIN_SPRINT, Throw = MIN_THROW, Braking, booster, jumpDirection;
		public Vector3 heading;
        public AvatarSounds MySounds;
		public int trackSector, primaryAmmo, secondaryAmmo;
		public bool isSprinting, collided;
		public int primaryTarget = -1, secondaryTarget = -1;
		public float curSpeed = 0.0f;
		/// <summary>
		/// Cached result of Ability; it is only refreshed when Ability is called with recalc set to
		/// true.
		/// </summary>
		private int _ability;
		public int AvailableAttributes, OriginallyAvailableAttributes, AbilityGained;
		/// <summary>
		/// Rating total captured by LoadAttributes, used as the baseline for TotalAbilityGained.
		/// </summary>
		private int OriginalAttributes;
		/// <summary>
		/// Bonus points from the last CalculateScoresAndBonuses; Reinitialize zeroes them, and
		/// their sum becomes AbilityGained.
		/// </summary>
		public int BonusTime = 0, BonusPrimary = 0, BonusSecondary = 0, BonusJump = 0, BonusPowerups = 0;
		/// <summary>
		/// Lifetime totals across races; Reinitialize does not touch these.
		/// </summary>
		public int TotalShots, TotalHits, TotalFalls, TotalKnockOuts, Total2ndUsed, TotalJumpsCompleted, TotalJumpsAttempted;
		public double TotalTime, TotalDistance;
		public double lastJumpLanded;
		/// <summary>
		/// Time of the last target switch in AutoAimAndThrow; switches are throttled to one per 0.1
		/// seconds from this value.
		/// </summary>
		private double autoAimChangedAt = 0.0;
		private float autoAimAdjustment = 0;

		/// <summary>
		/// Starts at 30 until UpdateBoostAmount recomputes it from the player's ranking.
		/// </summary>
		private int _boostAmount = 30;
		/// <summary>
		/// Health runs from 100 down to 0; a primary hit subtracts a ranking-based amount and a
		/// secondary hit sets it straight to 0.
		/// </summary>
		public float health = 100;
		
		/// <summary>
		/// Snapshot of position and orientation when a jump begins; Reinitialize restores these
		/// defaults.
		/// </summary>
		public Vector3 startJumpPos = Vector3.Zero, startJumpRotation = Vector3.Zero, 
			startJumpForward = Vector3.Forward, jumpRotated = Vector3.Zero;
		public bool jumping = false, jumpRecorded = false;
		/// <summary>
		/// Sprites created in AddObjectsToManagers and removed in RemoveObjectsFromManagers:
		/// shadow, target marker, and the two projectiles.
		/// </summary>
		public Sprite shadow, aim, primary, secondary;
		public bool throwingPrimary, launchingSecondary, falling;
		/// <summary>
		/// Time of the last secondary hit; FiringSecondary ignores this avatar for 0.5 seconds
		/// after it.
		/// </summary>
		public double lastHitBySecondary;
		MyAim AimingBar;
		/// <summary>
		/// Track segment index of the secondary projectile, or -1 before the first launch.
		/// </summary>
		public int secondaryLastTrackPos = -1;
		

		public Vector3 targetRot = Vector3.Zero;
		public Text text;

        #region GetAttributePercent

        /// <summary>
        /// Linear interpolation between an attribute's MIN and MAX, for example MaxSpeed at percent
        /// 0.5 gives (8.5 - 4.0) * 0.5 + 4.0 = 6.25; None and unknown values give 0, and percent is
        /// not clamped.
        /// </summary>
        public static float GetAttributePercent(PlayerAttribute attribute, float percent)
        {
            switch (attribute)
            {
                case PlayerAttribute.Accelerate:
                    return ((MAX_ACCELERATE - MIN_ACCELERATE) * percent + MIN_ACCELERATE);
                case PlayerAttribute.Endurance:
                    return ((MAX_ENDURANCE - MIN_ENDURANCE) * percent + MIN_ENDURANCE);
                case PlayerAttribute.Jump:
                    return ((MAX_JUMP - MIN_JUMP) * percent + MIN_JUMP);
                case PlayerAttribute.MaxSpeed:
                    return ((MAX_MAXSPEED - MIN_MAXSPEED) * percent + MIN_MAXSPEED);
                case PlayerAttribute.None:
                    return 0f;
                case PlayerAttribute.Sprint:
                    return ((MAX_SPRINT - MIN_SPRINT) * percent + MIN_SPRINT);
                case PlayerAttribute.Throw:
                    return ((MAX_THROW - MIN_THROW) * percent + MIN_THROW);
                case PlayerAttribute.Turning:
                    return ((MAX_TURNING - MIN_TURNING) * percent + MIN_TURNING);
                default:
                    return 0f;
            }
        }


        #endregion

        #region Attribute/Ability Methods

        /// <summary>
        /// Sums the seven attributes as normalized t = (value - MIN) / (MAX - MIN), adding (int)(2
        /// * (1 + 6t)) for each plus a base of 2, so all-minimum gives 2 + 7 * 2 = 16 and
        /// all-maximum gives 2 + 7 * 14 = 100.
        /// </summary>
        public int Ability(bool recalc)
        {
			// Without recalc the cached _ability is returned as-is, so it can lag behind attribute
			// changes until someone asks for a recalculation.
			if (recalc) {
				_ability = 2;
				_ability += (int)(2.0f * (1 + 6 * (MaxSpeed - MIN_MAXSPEED) / (MAX_MAXSPEED - MIN_MAXSPEED)));
				_ability += (int)(2.0f * (1 + 6 * (Turning - MIN_TURNING) / (MAX_TURNING - MIN_TURNING)));
				_ability += (int)(2.0f * (1 + 6 * (Accelerate - MIN_ACCELERATE) / (MAX_ACCELERATE - MIN_ACCELERATE)));
				_ability += (int)(2.0f * (1 + 6 * (Endurance - MIN_ENDURANCE) / (MAX_ENDURANCE - MIN_ENDURANCE)));
				_ability += (int)(2.0f * (1 + 6 * (Sprint - MIN_SPRINT) / (MAX_SPRINT - MIN_SPRINT)));
				_ability += (int)(2.0f * (1 + 6 * (Jump - MIN_JUMP) / (MAX_JUMP - MIN_JUMP)));
				_ability += (int)(2.0f * (1 + 6 * (Throw - MIN_THROW) / (MAX_THROW - MIN_THROW)));
			}
			return _ability;
        }
        
        /// <summary>
        /// Converts an attribute to the 9..99 rating scale as 9 + round(90t) with t normalized to
        /// 0..1, for example Accelerate 1.15 gives t = 0.5 and a rating of 54; unknown values rate
        /// 0.
        /// </summary>
        public int AbilityRating(ABILITY ability)
        {
            switch (ability)
            {
                case ABILITY.Accelerate:
                    return 9 + (int)Math.Round((double)(15 * (6 * (Accelerate - MIN_ACCELERATE) / (MAX_ACCELERATE - MIN_ACCELERATE))));
                case ABILITY.Cornering:
                    return 9 + (int)Math.Round((double)(15 * (6 * (Turning - MIN_TURNING) / (MAX_TURNING - MIN_TURNING))));
                case ABILITY.Endurance:
                    return 9 + (int)Math.Round((double)(15 * (6 * (Endurance - MIN_ENDURANCE) / (MAX_ENDURANCE - MIN_ENDURANCE))));
                case ABILITY.Jump:
                    return 9 + (int)Math.Round((double)(15 * (6 * (Jump - MIN_JUMP) / (MAX_JUMP - MIN_JUMP))));
                case ABILITY.Sprint:
                    return 9 + (int)Math.Round((double)(15 * (6 * (Sprint - MIN_SPRINT) / (MAX_SPRINT - MIN_SPRINT))));
                case ABILITY.Throw:
                    return 9 + (int)Math.Round((double)(15 * (6 * (Throw - MIN_THROW) / (MAX_THROW - MIN_THROW))));
                case ABILITY.TopSpeed:
                    return 9 + (int)Math.Round((double)(15 * (6 * (MaxSpeed - MIN_MAXSPEED) / (MAX_MAXSPEED - MIN_MAXSPEED))));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Applies a rating change only if the new rating stays inside 9..99, then shifts the
        /// attribute by moved * (MAX - MIN) / 90, which is one rating step per unit of moved, for
        /// example Accelerate changes by 0.01 when moved is 1.
        /// </summary>
        public bool ChangeAbility(ABILITY ability, int moved)
        {
            // Both bounds are checked against the current rating before anything changes, so a
            // rejected move leaves the attribute untouched and returns false.
            if ((AbilityRating(ability) + moved <= 99) && (AbilityRating(ability) + moved >= 9))
            {
                switch (ability)
                {
                    case ABILITY.Accelerate:
                        Accelerate += moved * (MAX_ACCELERATE - MIN_ACCELERATE) / 90;
                        break;
                    case ABILITY.Cornering:
                        Turning += moved * (MAX_TURNING - MIN_TURNING) / 90;
                        break;
                    case ABILITY.Endurance:
                        Endurance += moved * (MAX_ENDURANCE - MIN_ENDURANCE) / 90;
                        break;
                    case ABILITY.Jump:
                        Jump += moved * (MAX_JUMP - MIN_JUMP) / 90;
                        break;
                    case ABILITY.Sprint:
                        Sprint += moved * (MAX_SPRINT - MIN_SPRINT) / 90;
                        break;
                    case ABILITY.Throw:
                        Throw += moved * (MAX_THROW - MIN_THROW) / 90;
                        break;
                    case ABILITY.TopSpeed:
                        MaxSpeed += moved * (MAX_MAXSPEED - MIN_MAXSPEED) / 90;
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Spends all AvailableAttributes one point at a time on randomly chosen abilities,
        /// skipping draws that would push a rating past 99; the loop also stops once the seven
        /// ratings total 7 * 99 = 693.
        /// </summary>
        public void RandomUpdateAbility()
        {
            while (AvailableAttributes > 0 && TotalAttributes() < 7 * 99)
            {
                // Next(1, 8) yields 1 through 7 inclusive, which is then cast straight to ABILITY.
                int r2 = FlatRedBallServices.Random.Next(1, 8);
                if (ChangeAbility((ABILITY)r2, 1))
                {
                    AvailableAttributes--;
                }
            }
            // Refreshes the cached _ability so it reflects the points just spent.
            Ability(true);
            
        }

        #endregion

        #region BoostAmount
        public int boostAmount
        {
            get
            {
                return _boostAmount;
            }
        }

        /// <summary>
        /// Recomputes the boost from the player's ranking as 5 * ranking + 25, for example a
        /// ranking value of 3 gives 40.
        /// </summary>
        public void UpdateBoostAmount(int pNum)
        {
            _boostAmount = 5 * ((int)GameData.Player[pNum].ranking) + 25;
        }
        #endregion

		/// <summary>
		/// AddSounds must run before AddObjectsToManagers, because the latter attaches MySounds to
		/// this avatar and to the secondary sprite.
		/// </summary>
		public MyAvatar(AvatarDescription desc, int player)
        {
            owner = player;
			AvatarInitializer(desc);
			AddSounds();
			AddObjectsToManagers();
        }

		/// <summary>
		/// Resets race-scoped state for a new race while keeping attributes, AvailableAttributes,
		/// lifetime totals and the existing sprites and sounds.
		/// </summary>
		public void Reinitialize(int player)
		{
			owner = player;
			lastTrackPos = 0;
			inBounds = true;
			lastInBounds = Vector3.Zero;
			crossedWrongWay = false;
			finishedLineStatus = 0;
			curLap = 1;
			finished = false;
			// A fresh list each race, so lap times from the previous race never reach
			// CalculateScoresAndBonuses.
			lapFinishedTime = new List<double>();
			finishedTime = 0;
			distanceToGo = 0;
			lapDistanceToGo = 0;
			currentPlace = 1;
			trackSector = 0;
			StartSprintAt = 999999;
			isSprinting = false;
			Braking = 0;
			curSpeed = 0;
			primaryTarget = -1;
			secondaryTarget = -1;
			autoAimAdjustment = 0;
			autoAimChangedAt = 0;
			health = 100;
			coins = 0;
			booster = 0;
			boosterCollected = 0;
			primaryAmmo = 0;
			secondaryAmmo = 0;
			primaryCollected = 0;
			secondaryCollected = 0;
			shots = 0;
			hits = 0;
			falls = 0;
			score = 0;
			secondaryUsed = 0;
			knockOuts = 0;
			jumpLength = 0;
			twirls = 0;
			jumpsCompleted = 0;
			jumpsAttempted = 0;
			heading = Vector3.Zero;
			collided = false;
			jumping = false;
			startJumpPos = Vector3.Zero;
			startJumpRotation = Vector3.Zero;
			startJumpForward = Vector3.Forward;
			jumpRotated = Vector3.Zero;
			jumpDirection = 0;
			lastJumpLanded = 0;
			jumpRecorded = false;
			returningToLastPos = false;
			secondaryLastTrackPos = -1;
			throwingPrimary = false;
			launchingSecondary = false;
			falling = false;
			lastHitBySecondary = 0;
			targetRot = Vector3.Zero;
			AbilityGained = 0;
			BonusTime = 0;
			BonusPrimary = 0;
			BonusSecondary = 0;
			BonusJump = 0;
			BonusPowerups = 0;
		}

		/// <summary>
		/// Does nothing unless randomize is true; AI players get independent random levels per
		/// attribute, while other players get one fixed level for all seven plus a pool of points
		/// to spend.
		/// </summary>
		public void LoadAttributes(Ranking difficulty, bool randomize, PlayerType pType)
		{
			if (randomize)
			{
                if (pType == PlayerType.AI)
                {
                    // Next gives 20 - d through 34 - d and adding d back gives 20..34 for any
                    // difficulty d, so each AI attribute lands between 20% and 34% of its range.
                    int r = FlatRedBallServices.Random.Next(20 - (int)difficulty, 35 - (int)difficulty) + (int)difficulty;
                    MaxSpeed = 
                        GetAttributePercent(PlayerAttribute.MaxSpeed, r / 100f);
                    r = FlatRedBallServices.Random.Next(20 - (int)difficulty, 35 - (int)difficulty) + (int)difficulty;
                    Turning = 
                        GetAttributePercent(PlayerAttribute.Turning, r / 100f);
                    r = FlatRedBallServices.Random.Next(20 - (int)difficulty, 35 - (int)difficulty) + (int)difficulty;
                    Accelerate = 
                        GetAttributePercent(PlayerAttribute.Accelerate, r / 100f);
                    r = FlatRedBallServices.Random.Next(20 - (int)difficulty, 35 - (int)difficulty) + (int)difficulty;
                    Jump = 
                        GetAttributePercent(PlayerAttribute.Jump, r / 100f);
                    r = FlatRedBallServices.Random.Next(20 - (int)difficulty, 35 - (int)difficulty) + (int)difficulty;
                    Endurance = 
                        GetAttributePercent(PlayerAttribute.Endurance, r / 100f);
                    r = FlatRedBallServices.Random.Next(20 - (int)difficulty, 35 - (int)difficulty) + (int)difficulty;
                    Sprint = 
                        GetAttributePercent(PlayerAttribute.Sprint, r / 100f);
                    r = FlatRedBallServices.Random.Next(20 - (int)difficulty, 35 - (int)difficulty) + (int)difficulty;
                    Throw = 
                        GetAttributePercent(PlayerAttribute.Throw, r / 100f);

                    // AI players get no points to spend; the current total becomes the baseline
                    // for TotalAbilityGained.
                    AvailableAttributes = 0;
                    OriginallyAvailableAttributes = 0;
                    OriginalAttributes = TotalAttributes();
                }
                else
                {
					// All seven attributes start at (15 + d) percent of their range, for example
					// 17% when difficulty is 2.
					MaxSpeed =
						GetAttributePercent(PlayerAttribute.MaxSpeed, (15 + (int)difficulty) * 0.01f);
					Turning =
						GetAttributePercent(PlayerAttribute.Turning, (15 + (int)difficulty) * 0.01f);
					Accelerate =
						GetAttributePercent(PlayerAttribute.Accelerate, (15 + (int)difficulty) * 0.01f);
					Jump =
						GetAttributePercent(PlayerAttribute.Jump, (15 + (int)difficulty) * 0.01f);
					Endurance =
						GetAttributePercent(PlayerAttribute.Endurance, (15 + (int)difficulty) * 0.01f);
					Sprint =
						GetAttributePercent(PlayerAttribute.Sprint, (15 + (int)difficulty) * 0.01f);
					Throw =
						GetAttributePercent(PlayerAttribute.Throw, (15 + (int)difficulty) * 0.01f);

					// Grants seven points per difficulty level to spend, for example 14 at
					// difficulty 2, and records the same figure as the original allowance.
					AvailableAttributes = (((int)difficulty / 1) * 7);
					OriginallyAvailableAttributes = (((int)difficulty / 1) * 7);
					OriginalAttributes = TotalAttributes();
                }
			}
		}

		/// <summary>
		/// Sum of the seven ratings, so it runs from 7 * 9 = 63 up to 7 * 99 = 693.
		/// </summary>
		public int TotalAttributes()
		{
			int total = 0;
			total += AbilityRating(ABILITY.Accelerate);
			total += AbilityRating(ABILITY.Cornering);
			total += AbilityRating(ABILITY.Endurance);
			total += AbilityRating(ABILITY.Jump);
			total += AbilityRating(ABILITY.Sprint);
			total += AbilityRating(ABILITY.Throw);
			total += AbilityRating(ABILITY.TopSpeed);
			return total;
		}

		/// <summary>
		/// Rating points gained since LoadAttributes set OriginalAttributes.
		/// </summary>
		public int TotalAbilityGained()
		{
			return TotalAttributes() - OriginalAttributes;
		}

        public void AddSounds()
        {
			MySounds = new AvatarSounds();
        }

		/// <summary>
		/// Mirror of AddObjectsToManagers; removes the sprites, sphere, text and aiming bar from
		/// their managers.
		/// </summary>
		public void RemoveObjectsFromManagers()
		{
			SpriteManager.RemoveSprite(shadow);
			SpriteManager.RemoveSprite(primary);
			SpriteManager.RemoveSprite(secondary);
			SpriteManager.RemoveSprite(aim);
			FlatRedBall.Math.Geometry.ShapeManager.Remove(frbSphere);
			FlatRedBall.Graphics.TextManager.RemoveText(text);
			AimingBar.Destroy();
		}

        /// <summary>
        /// Creates every visual helper at sizes relative to Scale: shadow at Scale / 3, target
        /// marker at Scale / 5, projectiles at Scale / 10. All except the shadow start hidden.
        /// </summary>
        public void AddObjectsToManagers()
        {
			shadow = SpriteManager.AddSprite("Content\\redball");
			shadow.ScaleX = Scale / 3;
            shadow.ScaleY = Scale / 3;
			aim = SpriteManager.AddSprite("Content\\gclogo_lg");
			aim.ScaleX = Scale / 5;
			aim.ScaleY = Scale / 5;
			aim.Visible = false;
			// The primary projectile's texture is chosen by Race.venue.
			switch (Race.venue)
			{
				case (Venue.Fiji):
					primary = SpriteManager.AddSprite("Content\\Coconut");
					break;
				case (Venue.Matterhorn):
					primary = SpriteManager.AddSprite("Content\\Snowball1");
					break;
			}
			primary.ScaleX = Scale / 10;
			primary.ScaleY = Scale / 10;
			primary.Visible = false;
			secondary = SpriteManager.AddSprite("Content\\secondary");
			secondary.ScaleX = Scale / 10;
			secondary.ScaleY = Scale / 10;
			secondary.Visible = false;

			// The sphere follows the avatar through UpdateSphere, and the limb and torso radii
			// feed the hit tests in ThrowingSnowball and FiringSecondary.
			frbSphere = ShapeManager.AddSphere();
            frbSphere.Position = Position;
			frbSphere.Radius = Scale/3;
            frbSphere.Visible = false;
			LeftFoot.Radius = Scale / 10;
			RightFoot.Radius = Scale / 10;
			Head.Radius = Scale / 10;
			LeftHand.Radius = Scale / 10;
			RightHand.Radius = Scale / 10;
			torso.Radius = Scale / 2;

			text = new Text();
			TextManager.AddText(text);
			
			AimingBar = new MyAim(this);

			// Sounds are attached after the secondary sprite exists so the Secondary sound can
			// follow the flying projectile.
			MySounds.AttachAllTo(this);
			MySounds.AttachTo(PlayerSounds.Secondary, secondary);
			
        }

		public void UpdateSphere(Vector3 pos)
		{
			frbSphere.Position = pos;
		}

		/// <summary>
		/// Each read also moves RightHand.Center to the hand bone's current world position, so the
		/// hand collider is refreshed as a side effect.
		/// </summary>
		public Vector3 RightHandPos
		{
			get
			{
				RightHand.Center = this.GetBonePositionInWorld((AvatarBone)BoneRightHand);
				return RightHand.Center;
			}
		}

		/// <summary>
		/// Turns the avatar to face a world point on the horizontal plane, going through the
		/// camera's flattened forward vector the same way stick input would.
		/// </summary>
		public void SetCurrentRotation(Vector3 moveTowards)
		{
			//get direction needed to turn towards point
			float theAngle = 0;
			// Heading angle from the avatar to the target in the X/Z plane, offset by 3π/2 to
			// match the rotation convention used below.
			theAngle = (MathHelper.Pi + MathHelper.PiOver2) - (float)Math.Atan2(moveTowards.Z - Position.Z, moveTowards.X - Position.X);
			


			Matrix rotationAmount = Matrix.CreateRotationY(theAngle);
			
			// The camera's forward vector, flattened and normalized, is rotated by that angle to
			// get a world-space facing direction.
			Vector3 leftStickDirection = SpriteManager.Camera.RotationMatrix.Forward;
			leftStickDirection.Y = 0;
			leftStickDirection.Normalize();
			Vector3 playerDirection = Vector3.Transform(leftStickDirection, rotationAmount);

			// A point three units ahead along that direction is turned back into a yaw, and π is
			// added to set RotationY.
			Vector3 playerDirectionalPoint = Position + (playerDirection * 3);
			float newRotationY =
				(float)((MathHelper.PiOver2) - Math.Atan2(playerDirectionalPoint.Z - Position.Z,
				playerDirectionalPoint.X - Position.X));

			RotationY = (newRotationY + MathHelper.Pi);
		}

        public void SphereColor(Color color)
        {
            frbSphere.Color = color;
        }

		/// <summary>
		/// Silent inventory add: stock is capped at the MAX_ values with overflow dropped, and a
		/// coin counts as only 1.
		/// </summary>
		public void AddPowerUp(PowerUpType powerup)
		{
			switch (powerup)
			{
				case PowerUpType.Boost:
					if (booster < MAX_BOOSTER)
						booster++;
					break;
				case PowerUpType.Coin:
					coins++;
					break;
				case PowerUpType.PrimaryAmmo:
					if (primaryAmmo < MAX_PRIMARYAMMO)
						primaryAmmo++;
					break;
				case PowerUpType.SecondaryAmmo:
					if (secondaryAmmo < MAX_SECONDARYAMMO)
						secondaryAmmo++;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Inventory add for a pickup on the track: it counts the pickup, gives 100 per coin, and
		/// converts any capped pickup into 10 coins.
		/// </summary>
		public PowerUpType CollectedPowerUp(PowerUpType powerup)
		{
			switch (powerup)
			{
				case PowerUpType.Boost:
					boosterCollected++;
					if (booster < MAX_BOOSTER)
					{
						booster++;
					}
					else
					{
						// Returning Coin instead of the input tells the caller the pickup was
						// turned into coins.
						coins += 10;
						return PowerUpType.Coin;
					}
					break;
				case PowerUpType.Coin:
					coins += 100;
					break;
				case PowerUpType.PrimaryAmmo:
					primaryCollected++;
					if (primaryAmmo < MAX_PRIMARYAMMO)
						primaryAmmo++;
					else
					{
						coins += 10;
						return PowerUpType.Coin;
					}
					break;
				case PowerUpType.SecondaryAmmo:
					secondaryCollected++;
					if (secondaryAmmo < MAX_SECONDARYAMMO)
						secondaryAmmo++;
					else
					{
						coins += 10;
						return PowerUpType.Coin;
					}
					break;
				default:
					break;
			}
			return powerup;
		}

		/// <summary>
		/// p is the thrower's index. The fall animation and sound always play, but damage and the
		/// true result only apply while this avatar has not finished.
		/// </summary>
		public bool HitByPrimaryAmmo(int p)
		{
			RestartAnimation(MyAnimations.strFall, false, 1.0f);
			falling = true;
			if (GameData.SoundVolume > 0)
			{
				if (GameData.Player[p].playerType != PlayerType.AI)
					GameData.Player[p].avatar.MySounds.Play(PlayerSounds.Fall);
			}
			if (!finished)
			{
				// Damage is (6 - ranking) * 5 using the owner's ranking, for example ranking 2
				// loses 20 health; health is floored at 0.
				health -= (6 - (int)GameData.Player[owner].ranking) * 5;
				if (health <= 0)
					health = 0;
				if (GameData.SoundVolume > 0)
				{
					if (GameData.Player[p].playerType != PlayerType.AI)
						GameData.Player[p].avatar.MySounds.Play(PlayerSounds.Hit);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// A secondary hit knocks this avatar out at once by zeroing health, and stamps the time
		/// used for FiringSecondary's 0.5 second grace period.
		/// </summary>
		public bool HitBySecondaryAmmo(int p)
		{
				RestartAnimation(MyAnimations.strFall, false, 1.0f);
				falling = true;
				if (GameData.SoundVolume > 0)
				{
					if (GameData.Player[p].playerType != PlayerType.AI)
						GameData.Player[p].avatar.MySounds.Play(PlayerSounds.Fall);
				}
				if (!finished)
				{
					health = 0;
					lastHitBySecondary = TimeManager.CurrentTime;
					if (GameData.SoundVolume > 0)
					{
						if (GameData.Player[p].playerType != PlayerType.AI)
							GameData.Player[p].avatar.MySounds.Play(PlayerSounds.Hit);
					}
					return true;
				}
			return false;
		}

		/// <summary>
		/// Advances the primary projectile of avatar p and then starts or continues a throw; it
		/// mixes GameData.Player[p].avatar with this instance's own fields, so p must index this
		/// avatar for the two to agree.
		/// </summary>
		public void ThrowingSnowball(int p)
		{
			//Get Ball Moving
			if (GameData.Player[p].avatar.primary.Visible)
			{
				//Check if ball is below ground level, set invisible & scale to 0 if so
				if (GameData.Player[p].avatar.primary.Position.Y <= GameData.Player[p].avatar.primary.ScaleX)
				{
					// The ball counts as landed once its height is at or below its own radius; it
					// is reset to hand size, stopped and hidden.
					GameData.Player[p].avatar.primary.ScaleXVelocity = 0.0f;
					GameData.Player[p].avatar.primary.ScaleYVelocity = 0.0f;
					GameData.Player[p].avatar.primary.ScaleX = Scale / 10;
					GameData.Player[p].avatar.primary.ScaleY = Scale / 10;
					GameData.Player[p].avatar.primary.Acceleration = Vector3.Zero;
					GameData.Player[p].avatar.primary.Velocity = Vector3.Zero;
					GameData.Player[p].avatar.primary.Visible = false;
				}
				//else continue moving
				else if (GameData.Player[p].avatar.primary.Velocity != Vector3.Zero)
				{
					//Check if ball is big enough to knock out when rolling on the ground
					if (GameData.Player[p].avatar.primary.ScaleX >= 0.3f)
					{
						// The ball grows in flight through ScaleXVelocity; growth stops at 0.3.
						GameData.Player[p].avatar.primary.ScaleX = 0.3f;
						GameData.Player[p].avatar.primary.ScaleY = 0.3f;
						GameData.Player[p].avatar.primary.ScaleXVelocity = 0;
						GameData.Player[p].avatar.primary.ScaleYVelocity = 0;
					}
					//Check if primary ammo is hitting any player
					for (int x = 0; x < GameData.Player.Count; x++)
					{
						//if ball is not this player and within range of this player
						if (p != x && Vector3.Distance(GameData.Player[p].avatar.primary.Position,
							GameData.Player[x].avatar.boundingSphere.Center) <=
							GameData.Player[p].avatar.primary.ScaleX + GameData.Player[x].avatar.boundingSphere.Radius)
						{
							//Check body parts
							bool isHit = false;
							float hitRadius = (GameData.Player[p].avatar.primary.ScaleX * 2f) + GameData.Player[p].avatar.Torso.Radius;
							//Check Torso
							if (Vector3.Distance(GameData.Player[p].avatar.primary.Position,
								GameData.Player[x].avatar.Torso.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							//Check Head
							else if (Vector3.Distance(GameData.Player[p].avatar.primary.Position,
								GameData.Player[x].avatar.Head.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							//Check Left Foot
							else if (Vector3.Distance(GameData.Player[p].avatar.primary.Position,
								GameData.Player[x].avatar.LeftFoot.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							//Check Right Foot
							else if (Vector3.Distance(GameData.Player[p].avatar.primary.Position,
								GameData.Player[x].avatar.RightFoot.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							if (isHit)
							{
								//if the other player gets hit then play fall animation
								if (GameData.Player[x].avatar.HitByPrimaryAmmo(p))
								{
									// The reward grows with both rankings: 10 coins per combined
									// ranking point, for example rankings 2 and 3 give 50.
									GameData.Player[p].avatar.coins += ((int)GameData.Player[p].ranking + (int)GameData.Player[x].ranking) * 10;
									GameData.Player[p].avatar.hits++;
								}
								//set ball to 0 again
								GameData.Player[p].avatar.primary.ScaleXVelocity = 0.0f;
								GameData.Player[p].avatar.primary.ScaleYVelocity = 0.0f;
								GameData.Player[p].avatar.primary.ScaleX = Scale / 10;
								GameData.Player[p].avatar.primary.ScaleY = Scale / 10;
								GameData.Player[p].avatar.primary.Acceleration = Vector3.Zero;
								GameData.Player[p].avatar.primary.Velocity = Vector3.Zero;
								GameData.Player[p].avatar.primary.Visible = false;
							}
						}
					}
				}
			}
			if (!GameData.Player[p].avatar.finished)
			{
				// No new primary throw starts while a secondary is being wound up; with no throw
				// animation running a new throw may start, otherwise the current one is steered
				// and released.
				if (!launchingSecondary)
				{
					throwAnimation = GameData.Player[p].avatar.MultiAnimationExists(MyAnimations.strThrow);
					if (throwAnimation == null)
					{
						StartThrow(p);
					}
					else
					{
						AutoAimAndThrow(p);
					}
				}
			}
			else
			{
				// Finished avatars keep no aiming UI.
				if (GameData.Player[p].avatar.aim.Visible)
					GameData.Player[p].avatar.aim.Visible = false;
				if (GameData.Player[p].avatar.AimingBar.Visible)
					GameData.Player[p].avatar.AimingBar.SetVisible(false, p);
			}
		}

		/// <summary>
		/// Humans throw on a fresh right-trigger press. AI throws only when not in first place,
		/// with ammo, during the first 10 milliseconds of each second, and when a 0..99 roll beats
		/// 65 + 5 * ranking, for example above 75 (24%) at ranking 2.
		/// </summary>
		private void StartThrow(int p)
		{
			if (GameData.Player[p].playerType != PlayerType.AI)
			{
				if (InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].ButtonPushed(Xbox360GamePad.Button.RightTrigger) &&
					primaryAmmo > 0)
				{
					GetTarget(p, true, true);
				}
			}
			else //AI teams
			{
				if(GameData.Player[p].avatar.currentPlace > 1 && primaryAmmo > 0 &&
					(Math.Round(FlatRedBall.TimeManager.CurrentTime, 3) * 1000) % 1000 <= 10 &&
					FlatRedBallServices.Random.Next(0, 100) > 65 + (5 * (int)GameData.Player[p].ranking))
				{
					GetTarget(p, true, true);
				}
			}
		}

		/// <summary>
		/// Picks the nearest other player within 50 units who is also within π/3 (60°) of the
		/// avatar's facing, and places the aim marker 2.5 bounding radii above them.
		/// </summary>
		private void GetTarget(int p, bool startAnimationOver, bool useAmmo)
		{
			float distancex = 50;
			primaryTarget = -1;
			for (int x = 0; x < GameData.Player.Count; x++)
			{
				if (p != x)
				{
					float distance = Vector3.Distance(Position, GameData.Player[x].avatar.Position);
					if (distance < distancex)
					{
						float angle = MathHelper.PiOver2
							+ (float)-Math.Atan2(GameData.Player[x].avatar.Position.Z -
								Position.Z,
								GameData.Player[x].avatar.Position.X - Position.X);

						float curRotation = MathHelper.PiOver2
							+ (float)-Math.Atan2(RotationMatrix.Forward.Z,
								RotationMatrix.Forward.X);
						if (Math.Abs(MathFunctions.AngleToAngle(curRotation, angle)) < MathHelper.Pi / 3f)
						{
							aim.Position.X = GameData.Player[x].avatar.Position.X;
							aim.Position.Z = GameData.Player[x].avatar.Position.Z;
							aim.Position.Y = GameData.Player[x].avatar.Position.Y + GameData.Player[x].avatar.boundingSphere.Radius * 2.5f;
							distancex = distance;
							primaryTarget = x;
						}
					}
				}
			}
			// When no one qualifies, primaryTarget stays -1 and nothing is consumed or shown.
			if (primaryTarget != -1)
			{
				if (startAnimationOver)
				{
					RestartAnimation(MyAnimations.strThrow, false, 0.33);
					if (GameData.SoundVolume > 0)
					{
						if (GameData.Player[p].playerType != PlayerType.AI)
							GameData.Player[p].avatar.MySounds.Play(PlayerSounds.StartThrow);
					}
				}

				// Ammo and the shot counter change only on a fresh throw; re-targeting calls pass
				// false for both flags.
				if (useAmmo)
				{
					primaryAmmo--;
					shots++;
				}
				
				//position the ball in the player's hand
				primary.Position = GameData.Player[p].avatar.RightHandPos;
				primary.Visible = true;
				aim.Visible = true;
				primary.ScaleXVelocity = 0;
				primary.ScaleYVelocity = 0;
				primary.ScaleX = Scale / 10;
				primary.ScaleY = Scale / 10;
				primary.Acceleration = Vector3.Zero;
				primary.Velocity = Vector3.Zero;
				autoAimChangedAt = 0;
				autoAimAdjustment = 0;
				// The aiming bar takes the target's color, and throwingPrimary blocks secondary
				// fire until release.
				AimingBar.UpdateColor(GameData.Player[primaryTarget].color);
				AimingBar.SetVisible(true, p);
				throwingPrimary = true;
			}
		}

        /// <summary>
        /// For the first 60% of the throw animation it handles aiming and target switching with the
        /// ball held in hand; after that it releases the ball once on a ballistic arc that leads
        /// the target.
        /// </summary>
        private void AutoAimAndThrow(int p)
        {
			if(throwAnimation.CurrentPercentage() < 0.6)
            {
				// rs is a signed sideways X range used to look for a new target next to the
				// current one.
				int rs = 0; //50 = right, 0 = none, -50 = left
				
				if (GameData.Player[p].playerType != PlayerType.AI)
				{
					// Letting go of the trigger speeds the wind-up to double and locks the aiming
					// bar value used as Accuracy at release.
					if (InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].ButtonReleased(Xbox360GamePad.Button.RightTrigger))
					{
						throwAnimation.speedFactor = 2;
						AimingBar.SetCurrentRelativeY();
						AimingBar.SetVisible(false, p);
					}

					if (InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].RightStick.Position.X > 0.5)
					{
						rs = 50;
					}
					else if (InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].RightStick.Position.X < -0.5)
					{
						rs = -50;
					}
				}
				else
				{
					// AI players lock the bar automatically once the animation passes 30%.
					if (AimingBar.Visible && throwAnimation.CurrentPercentage() > 0.3f)
					{
						throwAnimation.speedFactor = 2;
						AimingBar.SetCurrentRelativeY();
						AimingBar.SetVisible(false, p);
					}
				}
				
				// A target switch is allowed only with the stick held sideways, a target already
				// set, and at least 0.1 seconds since the last switch.
				if (rs != 0 && (TimeManager.CurrentTime >= autoAimChangedAt + 0.1) && primaryTarget != -1)
				{
					float distancex = 50;
					int newTarget = -1;
					for (int x = 0; x < GameData.Player.Count; x++)
					{
						if (p != x && x != primaryTarget)
						{
							float distance = Vector3.Distance(GameData.Player[primaryTarget].avatar.Position, GameData.Player[x].avatar.Position);
							if (distance < distancex)
							{
								// The candidate's X must lie strictly between the current target's
								// X and that X plus rs, that is up to 50 units on the side the
								// stick points.
								if((GameData.Player[x].avatar.Position.X > GameData.Player[primaryTarget].avatar.Position.X &&
								    GameData.Player[x].avatar.Position.X < GameData.Player[primaryTarget].avatar.Position.X + rs) ||
									(GameData.Player[x].avatar.Position.X < GameData.Player[primaryTarget].avatar.Position.X &&
								    GameData.Player[x].avatar.Position.X > GameData.Player[primaryTarget].avatar.Position.X + rs))
								{
									float angle = MathHelper.PiOver2
										+ (float)-Math.Atan2(GameData.Player[x].avatar.Position.Z -
											Position.Z,
											GameData.Player[x].avatar.Position.X - Position.X);

									float curRotation = MathHelper.PiOver2
										+ (float)-Math.Atan2(RotationMatrix.Forward.Z,
											RotationMatrix.Forward.X);
									if (Math.Abs(MathFunctions.AngleToAngle(curRotation, angle)) < MathHelper.Pi / 3f)
									{
										aim.Position.X = GameData.Player[x].avatar.Position.X;
										aim.Position.Z = GameData.Player[x].avatar.Position.Z;
										aim.Position.Y = GameData.Player[x].avatar.Position.Y + GameData.Player[x].avatar.boundingSphere.Radius * 2.5f;
										distancex = distance;
										newTarget = x;
										autoAimChangedAt = TimeManager.CurrentTime;
										autoAimAdjustment = 0;

									}
								}
							}
						}
					}
					if (newTarget != -1)
					{
						primaryTarget = newTarget;
					}
				}

				// The marker keeps tracking the target horizontally; without a target a search is
				// repeated without consuming ammo or restarting the animation.
				if (primaryTarget != -1)
				{
					aim.Position.X = GameData.Player[primaryTarget].avatar.Position.X;
					aim.Position.Z = GameData.Player[primaryTarget].avatar.Position.Z;
				}
				else
				{
					GetTarget(p, false, false);
				}
				
				AimingBar.Update();
				primary.Position = RightHandPos;
			}
			else
			{
				// Zero velocity with a visible marker means the ball has not been released yet, so
				// this branch runs once per throw.
				if (primary.Velocity.Length() == 0 && aim.Visible)
				{
					aim.Position.Y = RightHandPos.Y;
                    // Accuracy is scaled down as Throw rises, plus 1, and the result multiplies
                    // the launch velocity.
                    float A = AimingBar.Accuracy / (Throw / MIN_THROW) + 1;
                    // tweaky sets throw speed: Throw² / 2 plus the larger of MaxSpeed and
                    // curSpeed, for example Throw 3 and MaxSpeed 4 give 4.5 + 4 = 8.5.
                    float tweaky = (((Throw * Throw)) / 2);
                    if (MaxSpeed > curSpeed)
                        tweaky += MaxSpeed;
                    else
                        tweaky += curSpeed;

                    // Arc height grows with range, for example 17 units at tweaky 8.5 gives a 2
                    // unit apex.
                    float Height = Vector3.Distance(aim.Position, primary.Position) / tweaky;
                    double DeltaTime = 2 * Math.Sqrt(2 * (Math.Pow(Height, 2) + Math.Pow((Vector3.Distance(aim.Position, primary.Position) / 2f), 2)));

                    double tweak2 = DeltaTime / tweaky;

                    if (primaryTarget != -1)
                    {
                        // Leads the target by moving the aim point along the target's forward
                        // vector by curSpeed times the squared time factor, then recomputes height
                        // and time for the new point.
                        Microsoft.Xna.Framework.Vector3 project = aim.Position + (GameData.Player[primaryTarget].avatar.World.Forward * GameData.Player[primaryTarget].avatar.curSpeed * (float)(tweak2 * tweak2));
                        aim.Position = project;
                        Height = Vector3.Distance(project, primary.Position) / tweaky;
                        DeltaTime = 2 * Math.Sqrt(2 * (Math.Pow(Height, 2) + Math.Pow((Vector3.Distance(project, primary.Position) / 2f), 2)));
                        tweak2 = DeltaTime / tweaky;
                    }

                    // The apex is the midpoint between ball and aim point raised by Height; the
                    // velocity aims at the apex and gravity of -9.8 brings the ball down.
                    aim.Position = Vector3.Lerp(aim.Position, primary.Position, 0.5f);
                    aim.Position.Y += Height;
                    tweak2 = Vector3.Distance(aim.Position, primary.Position) / tweaky;
                    primary.Velocity = A * (aim.Position - primary.Position) / (float)tweak2;
                    primary.Acceleration.Y = -9.8f;

					// In flight the ball grows at Throw / 18 per second, until the 0.3 cap in
					// ThrowingSnowball.
					primary.ScaleXVelocity = Throw / (MAX_THROW * 2);
					primary.ScaleYVelocity = Throw / (MAX_THROW * 2);
					aim.Visible = false;
					AimingBar.SetVisible(false, p);
					throwAnimation.speedFactor = 0.33;
					throwingPrimary = false;
					if (GameData.SoundVolume > 0)
						GameData.Player[p].avatar.MySounds.Play(PlayerSounds.Throw);
				}
			}
        }

		/// <summary>
		/// Re-targets when turning has moved the aim point outside the avatar's 60° forward cone;
		/// ammo and animation are left alone.
		/// </summary>
		public void AdjustAimForAvatarRotationChange(int p, float prevCurRotY)
		{
			if (this.RotationY != prevCurRotY && aim.Visible)
			{
				float angle = MathHelper.PiOver2
					+ (float)-Math.Atan2(aim.Position.Z -
						Position.Z,
						aim.Position.X - Position.X);

				float curRotation = MathHelper.PiOver2
					+ (float)-Math.Atan2(RotationMatrix.Forward.Z,
						RotationMatrix.Forward.X);
				if (Math.Abs(MathFunctions.AngleToAngle(curRotation, angle)) >= MathHelper.Pi / 3f)
				{
					GetTarget(p, false, false);
				}
			}
		}

        private void ControlledAimAndThrow(int p)
        {
			if (throwAnimation.CurrentPercentage() < 0.6)
			{
				if (InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].ButtonPushed(Xbox360GamePad.Button.RightTrigger))
				{
					throwAnimation.speedFactor = 2;
				}

				if (InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].RightStick.Magnitude > 0)
				{
					float anglex =
						-MathHelper.PiOver2 + (float)InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].RightStick.Angle;

					Matrix rotationAmount = Matrix.CreateRotationY(anglex);

					Vector3 leftStickDirection = SpriteManager.Camera.RotationMatrix.Forward;
					leftStickDirection.Y = 0;
					leftStickDirection.Normalize();
					Vector3 playerDirection = Vector3.Transform(leftStickDirection, rotationAmount);
					playerDirection.Normalize();

					playerDirection = GameData.Player[p].avatar.aim.Position + playerDirection * TimeManager.SecondDifference * GameData.Player[p].avatar.Throw;

					float angle = MathHelper.PiOver2
						+ (float)-Math.Atan2(playerDirection.Z -
							GameData.Player[p].avatar.Position.Z,
							playerDirection.X - GameData.Player[p].avatar.Position.X);

					float curRotation = MathHelper.PiOver2
						+ (float)-Math.Atan2(GameData.Player[p].avatar.RotationMatrix.Forward.Z,
							GameData.Player[p].avatar.RotationMatrix.Forward.X);
					if (Math.Abs(MathFunctions.AngleToAngle(curRotation, angle)) < MathHelper.Pi / 3f)
					{
						GameData.Player[p].avatar.aim.Position.X = playerDirection.X;
						GameData.Player[p].avatar.aim.Position.Z = playerDirection.Z;
					}
				}
				else
				{
					GameData.Player[p].avatar.aim.Position += GameData.Player[p].avatar.World.Forward * GameData.Player[p].avatar.curSpeed * TimeManager.SecondDifference;
				}
				GameData.Player[p].avatar.primary.Position = GameData.Player[p].avatar.RightHandPos;
				return;
			}
			else
			{
				if (GameData.Player[p].avatar.primary.Velocity.Length() == 0)
				{
					GameData.Player[p].avatar.primary.Velocity = GameData.Player[p].avatar.aim.Position - GameData.Player[p].avatar.Position;
					GameData.Player[p].avatar.primary.Velocity.Y = 4.1f;
					GameData.Player[p].avatar.primary.Acceleration.Y = -9.8f;
					GameData.Player[p].avatar.aim.Visible = false;
					throwAnimation.speedFactor = 0.33;
				}
			}
        }

        /// <summary>
        /// Moves the secondary projectile of avatar p along the track and knocks out players it
        /// touches, then starts or completes a secondary launch.
        /// </summary>
        public void FiringSecondary(int p)
        {
            if (secondary.Visible)
            {
				// Drag slows a launched projectile; once its speed is 0.5 or less it is reset,
				// hidden and its looping sound stopped.
				if (secondary.Velocity.Length() <= 0.5f && !launchingSecondary)
				{
					secondary.ScaleXVelocity = 0;
					secondary.ScaleYVelocity = 0;
					secondary.ScaleX = Scale / 10;
					secondary.ScaleY = Scale / 10;
					secondary.Acceleration = Vector3.Zero;
					secondary.Velocity = Vector3.Zero;
					secondary.Visible = false;
					if (GameData.SoundVolume > 0)
						GameData.Player[p].avatar.MySounds.StopImmediately(PlayerSounds.Secondary);
				}
				else if (secondary.Velocity != Vector3.Zero)
                {
					// IsInBounds updates the track index through ref and reports -1 off track, in
					// which case the last known segment is kept.
					int curTrackPos = secondaryLastTrackPos;
					Race.Track.IsInBounds(secondary.Position, Vector3.Zero, ref curTrackPos, 0.20f);

					if (curTrackPos != -1)
					{
						secondaryLastTrackPos = curTrackPos;
					}

					// Steers toward a point three segments ahead at a random lateral fraction
					// between 0.10 and 0.94, keeping the same speed and changing only direction.
					Vector3 pointInTrack =
						Race.Track.GetLaneAtPointAhead(secondaryLastTrackPos, 3,
						FlatRedBallServices.Random.Next(10, 95) * 0.01f);

					float tmpSPeed = secondary.Velocity.Length();
					Vector3 direction = pointInTrack - secondary.Position;
                    // Keeps the projectile at or above 0.33 height and flat along the ground.
                    if (secondary.Position.Y <= 0.33f)
                    {
                        direction.Y = 0;
                        secondary.Position.Y = 0.33f;
                    }
					
					secondary.Velocity = Vector3.Normalize(direction) * tmpSPeed;

					if (GameData.Player[p].avatar.secondary.ScaleX >= 0.3f)
					{
						GameData.Player[p].avatar.secondary.ScaleX = 0.3f;
						GameData.Player[p].avatar.secondary.ScaleY = 0.3f;
						GameData.Player[p].avatar.secondary.ScaleXVelocity = 0;
						GameData.Player[p].avatar.secondary.ScaleYVelocity = 0;
					}
					//Check if secondary ammo is hitting any player
					for (int x = 0; x < GameData.Player.Count; x++)
					{
						//if ball is not this player and within range of this player
						if (p != x && !GameData.Player[x].avatar.falling &&
							TimeManager.CurrentTime > GameData.Player[x].avatar.lastHitBySecondary + 0.5 &&
							Vector3.Distance(GameData.Player[p].avatar.secondary.Position,
							GameData.Player[x].avatar.boundingSphere.Center) <=
							GameData.Player[p].avatar.secondary.ScaleX + GameData.Player[x].avatar.boundingSphere.Radius)
						{
							//Check body parts
							bool isHit = false;
							float hitRadius = (GameData.Player[p].avatar.secondary.ScaleX * 2f) + GameData.Player[p].avatar.Torso.Radius;
							//Check Torso
							if (Vector3.Distance(GameData.Player[p].avatar.secondary.Position,
								GameData.Player[x].avatar.Torso.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							//Check Head
							else if (Vector3.Distance(GameData.Player[p].avatar.secondary.Position,
								GameData.Player[x].avatar.Head.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							//Check Left Foot
							else if (Vector3.Distance(GameData.Player[p].avatar.secondary.Position,
								GameData.Player[x].avatar.LeftFoot.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							//Check Right Foot
							else if (Vector3.Distance(GameData.Player[p].avatar.secondary.Position,
								GameData.Player[x].avatar.RightFoot.Center) <=
								hitRadius)
							{
								isHit = true;
							}
							if (isHit)
							{
								//if the other player gets hit then play fall animation
								if (GameData.Player[x].avatar.HitBySecondaryAmmo(p))
								{
									GameData.Player[p].avatar.coins += ((int)GameData.Player[p].ranking + (int)GameData.Player[x].ranking) * 10;
									GameData.Player[p].avatar.knockOuts++;
								}
							}
						}
					}
				}
			}

			// A secondary throw cannot start or launch while a primary throw is in progress.
			if (!GameData.Player[p].avatar.finished && !throwingPrimary)
			{
				throwAnimation = GameData.Player[p].avatar.MultiAnimationExists(MyAnimations.strThrow);
				if (throwAnimation == null)
				{
					StartSecondaryFire(p);
				}
				else //If primary is not being used, enter secondtary charge/aim mode
				{
					// Launch fires only while the animation is at 70% or less, and LaunchSecondary
					// itself waits for 60%, so release happens inside that window.
					if (launchingSecondary && throwAnimation.CurrentPercentage() <= 0.7f && secondary.Velocity.Length() == 0)
					{
						LaunchSecondary(p);
					}
				}
			}
		}

		/// <summary>
		/// Humans fire on a fresh left-trigger press with ammo. AI fires like the primary throw but
		/// needs a roll above 75 + 4 * ranking, for example above 83 (16%) at ranking 2.
		/// </summary>
		private void StartSecondaryFire(int p)
		{
			bool launchSecondary = false;
			if (GameData.Player[p].playerType != PlayerType.AI)
			{
				if (InputManager.Xbox360GamePads[(int)GameData.Player[p].pIndex].ButtonPushed(Xbox360GamePad.Button.LeftTrigger) && secondaryAmmo > 0)
				{
					launchSecondary = true;
				}
			}
			else
			{
				if ((GameData.Player[p].avatar.currentPlace > 1 && secondaryAmmo > 0 &&
					(Math.Round(TimeManager.CurrentTime, 3) * 1000) % 1000 <= 10 &&
					FlatRedBallServices.Random.Next(0, 100) > 75 + (4 * (int)GameData.Player[p].ranking))
					)
				{
					launchSecondary = true;
				}
			}
			if (launchSecondary)
			{
				RestartAnimation(MyAnimations.strThrow, false, 1.0f);
				secondaryAmmo--;
				secondaryUsed++;
				secondary.Position = GameData.Player[p].avatar.RightHandPos;
				secondary.Visible = true;
				secondary.ScaleXVelocity = 0;
				secondary.ScaleYVelocity = 0;
				secondary.RotationXVelocity = 0;
				secondary.RotationYVelocity = 0;
				secondary.RotationY = 0;
				secondary.RotationX = 0;
				secondary.ScaleX = Scale / 10;
				secondary.ScaleY = Scale / 10;
				secondary.Acceleration = Vector3.Zero;
				secondary.Velocity = Vector3.Zero;
				launchingSecondary = true;
				if (GameData.SoundVolume > 0)
					GameData.Player[p].avatar.MySounds.Play(PlayerSounds.StartThrow);
			}
		}

		/// <summary>
		/// Before 60% of the animation the projectile stays in the right hand; at 60% it launches
		/// once, flat along the avatar's forward vector.
		/// </summary>
		private void LaunchSecondary(int p)
		{
			if (throwAnimation.CurrentPercentage() >= 0.6)
			{
				if (secondary.Velocity.Length() == 0)
				{
					// Launch speed is Throw² plus the larger of MaxSpeed and curSpeed, for example
					// 9 + 4 = 13 for Throw 3 and MaxSpeed 4.
					float launchSpeed = (Throw * Throw);
					if (MaxSpeed > curSpeed)
						launchSpeed += MaxSpeed;
					else
						launchSpeed += curSpeed;

					// Tracking starts one segment past the thrower and wraps around the end of the
					// track's collide list.
					secondaryLastTrackPos = lastTrackPos + 1;
					if (secondaryLastTrackPos >= Race.Track.collideCount)
					{
						secondaryLastTrackPos -= Race.Track.collideCount;
					}

                    Vector3 direction = World.Forward * launchSpeed;
                    direction.Y = 0;
                    secondary.Velocity = direction;
					// Drag slows the projectile until FiringSecondary's 0.5 speed threshold
					// retires it; the rotation velocities spin it at π radians per second.
					secondary.Drag = 0.5f;
					secondary.ScaleXVelocity = Throw / (MAX_THROW * 2);
					secondary.ScaleYVelocity = Throw / (MAX_THROW * 2);
					secondary.RotationYVelocity = MathHelper.Pi;
					secondary.RotationXVelocity = MathHelper.Pi;
					
					launchingSecondary = false;
					if (GameData.SoundVolume > 0)
					{
						GameData.Player[p].avatar.MySounds.Play(PlayerSounds.Throw2);
						GameData.Player[p].avatar.MySounds.Play(PlayerSounds.Secondary);
					}
				}
			}
			else
			{
				secondary.Position = GameData.Player[p].avatar.RightHandPos;
			}
		}
        #region calculatescores
        /// <summary>
        /// Adds place, time and coin score to the avatar and player, grants bonus attribute points
        /// unless the player quit, and folds race counters into lifetime totals.
        /// </summary>
        public void CalculateScoresAndBonuses(int p, bool quit)
        {
            double smallprobability = 0.05 * (int)GameData.Player[p].ranking; //a precalculation reflecting higher rankings receiving part of the bonus score/skill gained
            double timeFaster = 0.0;
            if (!quit)
            {
                // Expected time per lap: distance per lap divided by an expected speed of 60% of
                // MaxSpeed plus the ranking term.
                double average = Competition.RaceInfo[Competition.curRace].distance / Competition.RaceInfo[Competition.curRace].laps / ((MaxSpeed * 0.6) + smallprobability);

                //check for bonus score for time (if player crosses the line within the average expected time)
                for (int lap = 0; lap < lapFinishedTime.Count; lap++)
                {
                    // Each lap at or under the expected time gives one bonus point, and the
                    // seconds saved add up into timeFaster.
                    if (lapFinishedTime[lap] <= average)
                    {
                        //count for bonus receiving skill pts
                        BonusTime++;
                        //add score for every second they beat the average expected time
                        timeFaster += average - lapFinishedTime[lap];
                    }
                }
                //base score is the combination of position scores and extra time scores
                GameData.Player[p].avatar.score += (GameData.Player.Count - GameData.Player[p].avatar.currentPlace) * 100;
                // 100 points per player behind this one (for example 400 for second of six) plus
                // 10 per whole second saved.
                GameData.Player[p].avatar.score += (int)timeFaster * 10;

                // The primary bonus needs at least the race's ammo per lap times laps in shots,
                // and a hit rate above 0.05 * ranking; it is worth one point per lap.
                if (shots >= Competition.RaceInfo[Competition.curRace].primaryAmmoPerLap * Competition.RaceInfo[Competition.curRace].laps && shots > 0)
                {
                    float goaver;

                    goaver = ((float)hits / (float)shots);

                    if (goaver > smallprobability)
                        BonusPrimary = Competition.RaceInfo[Competition.curRace].laps;
                }
                // The secondary bonus needs knockouts per use above player count times 0.05 *
                // ranking, for example above 0.6 with six players at ranking 2.
                if (secondaryUsed > 0 && (float)knockOuts / (float)secondaryUsed > GameData.Player.Count * smallprobability)
                {
                    BonusSecondary = secondaryUsed;
                }
                //jump ability: only if jumps were attempted (to avoid the /0 error)
                if (jumpsAttempted > 0 && (double)jumpsCompleted / ((double)jumpsAttempted * 4.0f) > smallprobability)
                {
                    // Integer division, so attempts fewer than the lap count give no jump bonus
                    // points.
                    BonusJump = jumpsAttempted / Competition.RaceInfo[Competition.curRace].laps;
                }

                //one for each powerup still stored
                int all_powerups = 0;
                all_powerups += primaryAmmo;
                all_powerups += secondaryAmmo;
                // Unspent ammo and whole boosters each count as one bonus point.
                all_powerups += (int)Math.Floor(booster);
                BonusPowerups = all_powerups;

                AbilityGained = 0;
                AbilityGained += BonusTime;
                AbilityGained += BonusPrimary;
                AbilityGained += BonusSecondary;
                AbilityGained += BonusJump;
                AbilityGained += BonusPowerups;
			}
			else
			{
				AbilityGained = 0;
			}
            // Coins count toward score even when the player quit.
            GameData.Player[p].avatar.score += GameData.Player[p].avatar.coins;
            GameData.Player[p].Score += GameData.Player[p].avatar.score;
            GameData.Player[p].RaceScore = GameData.Player[p].avatar.score;
            AvailableAttributes += AbilityGained;
			// The points just granted become the new spending baseline.
			OriginallyAvailableAttributes = AvailableAttributes;
			Total2ndUsed += secondaryUsed;
			TotalDistance += Competition.RaceInfo[Competition.curRace].distance;
			TotalFalls += falls;
			TotalHits += hits;
			TotalJumpsAttempted += jumpsAttempted;
			TotalJumpsCompleted += jumpsCompleted;
			TotalKnockOuts += knockOuts;
			TotalShots += shots;
		}
        #endregion
		/// <summary>
		/// percentMale is a probability from 0 to 1, compared with a uniform draw in [0, 1); for
		/// example 0.7 gives Male about 70% of the time.
		/// </summary>
		public static AvatarBodyType BodyType(float percentMale)
		{
			double rand = FlatRedBallServices.Random.NextDouble();
			if (rand <= percentMale)
			{
				return AvatarBodyType.Male;
			}
			else
			{
				return AvatarBodyType.Female;
			}
		}
    }
}
