/*
 * Holds one player's setup, race statistics and 3D avatar, and gives the menu screens small
 * helpers that step a setting by an offset and return its label. The avatar and signed-in gamer
 * fields are marked XmlIgnore, so XML serialization keeps only the plain settings and counters.
 * The avatar methods share the avatar field: LoadAvatar creates it once and later only refreshes
 * its description, RemoveAvatarFromScreen takes it out of the sprite managers without clearing the
 * field, and UpdateAvatar chains the two so the same instance is reused and put back on screen.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Math.Geometry;
using FlatRedBall.Graphics.Particle;
using FlatRedBall.Utilities;
using FlatRedBall.Content.AI.Pathfinding;
#endregion

namespace LORDELIO
{
    public class Players
    {
        #region Properties

        public int playerID = 0;
        /// <summary>
        /// pIndex counts only once assignedIndex is true; LoadAvatar checks the flag, not the
        /// index, to choose between the gamer's avatar and a random one.
        /// </summary>
        public Microsoft.Xna.Framework.PlayerIndex pIndex;
        public bool assignedIndex = false;
        [System.Xml.Serialization.XmlIgnore]
        public AvatarWrapper.MyAvatar avatar;
        [System.Xml.Serialization.XmlIgnore]
        public Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer;

        /// <summary>
        /// A new player starts as a Local, Amateur, Idle player in red; GetPlayerType and
        /// GetRanking change the first two from the menus.
        /// </summary>
        public PlayerType playerType = PlayerType.Local;
        public Ranking ranking = Ranking.Amateur;
        public PlayerStatus status = PlayerStatus.Idle;
        public string Name = "";
        public GCColor color = new GCColor(Microsoft.Xna.Framework.Color.Red);

        /// <summary>
        /// Race results and running totals are only stored here; no method in this class changes
        /// them.
        /// </summary>
        public int Score = 0;
        public double RaceTime = 0.0;
        public int RaceScore = 0;
        public int Funds = 0;
        public int TotalShots = 0;
        public int TotalHits = 0;
        public int TotalKills = 0;
        public int TotalDamageCaused = 0;

        #endregion

        #region Constructors
        /// <summary>
        /// Initialize a new player
        /// </summary>
        public Players()
        {
        }

        public Players(GCColor _color)
        {
            color = _color;
        }
        #endregion

        #region Get/Set Functions to help in the Menu Screens

        /// <summary>
        /// Any non-zero moved, whatever its sign or size, flips the player between Local and AI,
        /// but only when the game type is Local; in other game types, or with moved 0, the type is
        /// only read. The label is returned for display, and a value with no case gives an empty
        /// string.
        /// </summary>
        public string GetPlayerType(int moved)
        {
            if (moved != 0)
            {
                switch (GameData.gameType)
                {
                    case GameType.Local:
                        if (playerType == PlayerType.Local)
                            playerType = PlayerType.AI;
                        else
                            playerType = PlayerType.Local;
                        break;
                }
            }

            switch (playerType)
            {
                case PlayerType.AI:
                    return "AI";
                case PlayerType.Host:
                    return "Host";
                case PlayerType.Local:
                    return "Local";
                case PlayerType.Multiplayer:
                    return "Multiplayer";
                case PlayerType.Observer:
                    return "Observer";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Steps the ranking by moved for Local and AI players only, then clamps it to the
        /// Highschool..Champion range, so the comparisons take Highschool as the lowest value and
        /// Champion as the highest. For example, Champion with moved +1 goes past the end and is
        /// set back to Champion, and -10 from any rank stops at Highschool. Other player types keep
        /// their ranking, and passing 0 just reads the label.
        /// </summary>
        public string GetRanking(int moved)
        {
            switch (playerType)
            {
                case PlayerType.Local:
                case PlayerType.AI:
                    ranking += moved;
                    if (ranking < Ranking.Highschool)
                        ranking = Ranking.Highschool;
                    else if (ranking > Ranking.Champion)
                        ranking = Ranking.Champion;
                    break;
            }

            switch (ranking)
            {
                case Ranking.Highschool:
                    return "Highschool";
                case Ranking.College:
                    return "College";
                case Ranking.Amateur:
                    return "Amateur";
                case Ranking.Professional:
                    return "Professional";
                case Ranking.Champion:
                    return "Champion";
                default:
                    return "";
            }
        }
        #endregion

        #region Avatar Functions
        
        /// <summary>
        /// The first call creates the avatar; later calls keep the instance and only replace its
        /// description, with a signed-in gamer's avatar always taking priority. A random
        /// description is drawn only when none is set, so a player without a gamer keeps the same
        /// look across repeated calls. In every branch the view and projection are reset to the
        /// shared defaults and the looping standing animation restarts; pNum is passed straight to
        /// the avatar constructor.
        /// </summary>
        public void LoadAvatar(FlatRedBall.Camera cam, bool addToSpriteManager, int pNum)
        {
            // if the avatar doesn't exist already, create it
            if (avatar == null)
            {
                // if the player index has been assigned, use it to load the avatar
                if (assignedIndex)
                {
                    // if there is a gamer, load their avatar
                    if (gamer != null)
                        avatar = new AvatarWrapper.MyAvatar(gamer.Avatar, pNum);
                    // otherwise load a controller avatar
                    else
                        avatar = new AvatarWrapper.MyAvatar(Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom(AvatarWrapper.MyAvatar.BodyType(0.75f)), pNum);
                }
                // otherwise do a default load so it's always loaded
                else
                {
                    avatar = new AvatarWrapper.MyAvatar(Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom(AvatarWrapper.MyAvatar.BodyType(0.75f)), pNum);
                }
            }
            // if the avatar exists and is assigned a player index, update uses their gamer avatar
            else if (assignedIndex)
            {
                // if there is a gamer, update the avatar to their avatar
                if (gamer != null)
                    avatar.Description = gamer.Avatar;
                // otherwise update the avatar to a random one
                else
                    if (avatar.Description == null)
                        avatar.Description = Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom(AvatarWrapper.MyAvatar.BodyType(0.75f));
            }
            // otherwise use a random avatar description
            else
            {
                if (avatar.Description == null)
                    avatar.Description = Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom(AvatarWrapper.MyAvatar.BodyType(0.75f));
            }

            if (avatar != null)
            {
                avatar.Projection = GameData.defaultAvatarProjection;
                avatar.View = GameData.defaultAvatarView;
                avatar.StartAnimation(AvatarAnimationPreset.Stand0, true);
                // Without addToSpriteManager the avatar is configured but not placed in any layer,
                // so ShowAvatar or the caller has to add it.
                if (addToSpriteManager)
                    SpriteManager.AddToLayer(avatar, cam.Layer);
            }
        }

        /// <summary>
        /// Always replaces the avatar with a new random one, ignoring any gamer or earlier
        /// description. The old instance is not taken out of the managers here;
        /// RemoveAvatarAndLoadRandomOne removes it first.
        /// </summary>
        public void LoadRandomAvatar(FlatRedBall.Camera cam, bool addToSpriteManager, int pNum)
        {
            avatar = new AvatarWrapper.MyAvatar(Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom(AvatarWrapper.MyAvatar.BodyType(0.75f)), pNum);
            if (avatar != null)
            {
                avatar.View = GameData.defaultAvatarView;
                avatar.Projection = GameData.defaultAvatarProjection;
                avatar.StartAnimation(AvatarAnimationPreset.Stand0, true);
                if (addToSpriteManager)
                    SpriteManager.AddToLayer(avatar, cam.Layer);
            }
        }

        /// <summary>
        /// Needs the avatar to be loaded already. It clears looping multi-animations on the avatar
        /// of GameData.Player[pNum] before restarting the stand loop; with addToLayer false the
        /// avatar is drawn as an unlayered drawable batch instead of on the camera's layer.
        /// </summary>
        public void ShowAvatar(FlatRedBall.Camera cam, bool addToLayer, int pNum)
        {
            avatar.Projection = GameData.defaultAvatarProjection;
            avatar.View = GameData.defaultAvatarView;
            GameData.Player[pNum].avatar.RemoveAllMultiAnimationsLoopsNow();
            avatar.StartAnimation(AvatarAnimationPreset.Stand0, true);
            if (addToLayer)
                SpriteManager.AddToLayer(avatar, cam.Layer);
            else
                SpriteManager.AddDrawableBatch(avatar);
        }

        public void RemoveAvatarAndLoadRandomOne(FlatRedBall.Camera cam, bool addToSpriteManager, int pNum)
        {
            RemoveAvatarFromScreen();
            LoadRandomAvatar(cam, addToSpriteManager, pNum);
        }

        /// <summary>
        /// Removing first means LoadAvatar re-adds an instance that is no longer in the managers.
        /// </summary>
        public void UpdateAvatar(FlatRedBall.Camera cam, bool addToSpriteManager, int pNum)
        {
            RemoveAvatarFromScreen();
            LoadAvatar(cam, addToSpriteManager, pNum);
        }

        /// <summary>
        /// Does nothing when no avatar exists. The field keeps its reference, so the avatar can be
        /// shown again without being rebuilt.
        /// </summary>
        public void RemoveAvatarFromScreen()
        {
            if (avatar != null)
            {
                avatar.RemoveObjectsFromManagers();
                SpriteManager.RemoveDrawableBatch(avatar);
            }
        }
        #endregion
    }
}
