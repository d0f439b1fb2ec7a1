/*
 * Keeps the match configuration and live match state in static fields of GameData, so menus,
 * networking and gameplay all read and write one shared copy. Menu handlers step settings such as
 * laps, venue, difficulty, player count and round count through wrap-around ranges, and each of
 * those steppers refuses changes while the platform reports trial mode. Initialize must run before
 * the player lists are used. InitializePlayers then builds a roster for the current gameType, and
 * the Player property returns either that list or a cached copy ordered by SortPlayers. The lookup
 * and update helpers find players by name or playerID within whichever view Player returns.
 * EndOfRound advances the round counter and the status.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace LORDELIO
{
    public class GameData
    {
        #region Vector3Max
        public static Vector3 Vector3Max = new Vector3(99999, 99999, 99999);
        #endregion
        #region Title
        public static string title = "Avatars Skate: Old Spice Championship";
        public static string tagline = "Where Freshness Smells From";
        #endregion

        #region Menu

        public static GameMenus GameMenu = new GameMenus();
        public static string CurrentMenu = "Main";

        #endregion

        #region Controller
        /// <summary>
        /// new PlayerIndex() is the enum's zero value, which in XNA is PlayerIndex.One.
        /// </summary>
        public static PlayerIndex controllingPlayer = new PlayerIndex();
        public static Matrix defaultAvatarProjection = Matrix.Identity;
        public static Matrix defaultAvatarView = Matrix.Identity;
        #endregion

        #region Console

        public static Console console = new Console();
        #endregion

        #region Sound and Music

        public static int SoundVolume = 100;
        public static int MusicVolume = 100;
        #endregion

        #region Trial Mode

        /// <summary>
        /// Reads Guide.IsTrialMode on each access instead of caching it, so every setter below
        /// checks the current licence state each time it runs.
        /// </summary>
        public static bool IsTrialMode
        {
            get
            {
                return Guide.IsTrialMode;
            }
        }
        #endregion
        #region Settings

        public static int menuLineSize = 50;

        #endregion

        #region Game Variables
        #region General
        public static bool usingController = false;
        public static GameStatus status = GameStatus.Loading;
        public static GameType gameType = GameType.Local;
        public static string gamePass = "WW3";
        public static GameDataUpdate gameDataUpdate = GameDataUpdate.Idle;
        #endregion
        #region Inititalize Game
        public static double StartTime = 0;
        /// <summary>
        /// Index into Player of the local player, -1 until InitializePlayers (when hosting) or
        /// UpdateMyPlayerFromPlayerID sets it.
        /// </summary>
        public static int myPlayer = -1;
        /// <summary>
        /// MinLaps never ends above MaxLaps, because both lap setters clamp MinLaps down to MaxLaps
        /// after stepping.
        /// </summary>
        public static int MinLaps = 3;
        public static int MaxLaps = 3;
        public static Venue Venue = Venue.Random;
        public static Ranking Difficulty = Ranking.Highschool;
        public static GameMode gameMode = GameMode.Single_Shot;
        public static string gameTitle = "WW3";

        /// <summary>
        /// Steps MinLaps by move. A result below 1 wraps to 10, and the value is then clamped to
        /// MaxLaps. With MaxLaps 3, stepping down from 1 gives 10 and then 3, and stepping up from
        /// 3 gives 4 and then 3, so MinLaps stays within 1..MaxLaps.
        /// </summary>
        public static void SetMinLaps(int move)
        {
            if (!IsTrialMode)
            {
                MinLaps += move;
                if (MinLaps < 1)
                {
                    MinLaps = 10;
                }
                if (MinLaps > MaxLaps)
                {
                    MinLaps = MaxLaps;
                }
            }
        }
        /// <summary>
        /// Steps MaxLaps through 1..10 with wrap-around (10+1 becomes 1, 1-1 becomes 10), then
        /// pulls MinLaps down if it now exceeds the new maximum. For example, with MinLaps 5 and
        /// MaxLaps going from 10 to 1, both end at 1.
        /// </summary>
        public static void SetMaxLaps(int move)
        {
            if (!IsTrialMode)
            {
                MaxLaps += move;
                if (MaxLaps > 10)
                {
                    MaxLaps = 1;
                }
                if (MaxLaps < 1)
                {
                    MaxLaps = 10;
                }

                if (MinLaps > MaxLaps)
                {
                    MinLaps = MaxLaps;
                }
            }
        }
        /// <summary>
        /// Display name for Venue. Any value without its own case shows as Random.
        /// </summary>
        public static string GetVenue
        {
            get
            {
                switch (Venue)
                {
                    case Venue.Cyprus: { return "Cyprus"; }
                    case Venue.Denali: { return "Denali"; }
                    case Venue.Fiji: { return "Fiji"; }
                    case Venue.Matterhorn: { return "Matterhorn"; }
                    case Venue.Random: { return "Random"; }
                    default: { return "Random"; }
                }
            }
        }
        /// <summary>
        /// Adds move to Venue's underlying integer and wraps it into 0..2: a result above 2 becomes
        /// 0 and one below 0 becomes 2, so from 2 a step of +1 lands on 0. Only enum members whose
        /// values lie in that range can be reached through this method.
        /// </summary>
        public static void SetVenue(int move)
        {
            if (!IsTrialMode)
            {
                int num = (int)Venue;
                num = num + move;
                if (num > 2)
                {
                    num = 0;
                }
                if (num < 0)
                {
                    num = 2;
                }

                Venue = (Venue)num;
            }
        }

        /// <summary>
        /// Display name for Difficulty. Any value without its own case shows as Amateur.
        /// </summary>
        public static string GetDifficulty
        {
            get
            {
                switch (Difficulty)
                {
                    case Ranking.Amateur: { return "Amateur"; }
                    case Ranking.Champion: { return "Champion"; }
                    case Ranking.College: { return "College"; }
                    case Ranking.Highschool: { return "Highschool"; }
                    case Ranking.Professional: { return "Professional"; }
                    default: { return "Amateur"; }
                }
            }
        }
        /// <summary>
        /// The cast back to Ranking accepts any integer, so the wrap here is what keeps Difficulty
        /// within 1..5: 5+1 becomes 1 and 1-1 becomes 5.
        /// </summary>
        public static void SetDifficulty(int move)
        {
            if (!IsTrialMode)
            {
                int num = (int)Difficulty;
                num = num + move;
                if (num > 5)//indexs start at 1 for dividion 
                {
                    num = 1;
                }
                if (num < 1)
                {
                    num = 5;
                }

                Difficulty = (Ranking)num;
            }
        }
        #endregion Venue, Difficulty

        #region Track
        public static int gameInProgress = 0;
        /// <summary>
        /// volley and simultaneous are copied into GameDataSave and back. terrainSize starts at
        /// 1280 (640 doubled) and is copied in neither direction.
        /// </summary>
        public static int volley = 3;
        public static int simultaneous = 30;
        public static int terrainSize = 640 * 2;
        #endregion Track

        #region GameData
        #region Ranking
        /// <summary>
        /// The active ordering. None means Player returns the unsorted roster.
        /// </summary>
        private static PlayerSort _sortPlayers = PlayerSort.None;
        /// <summary>
        /// The roster in creation order. sortedPlayer holds the same Players objects, reordered by
        /// SortPlayersBy.
        /// </summary>
        private static List<Players> player;
        private static List<Players> sortedPlayer;
        /// <summary>
        /// With a sort active, the cached list is rebuilt only when its count differs from the
        /// roster's. A change in scores alone keeps the previous order until SortPlayers is
        /// assigned again. In that case sortedPlayer must already exist (Initialize creates it), or
        /// reading its Count throws. The setter replaces only the unsorted list.
        /// </summary>
        public static List<Players> Player
        {
            get
            {
                if (SortPlayers == PlayerSort.None)
                {
                    return player;
                }
                else
                {
                    if (sortedPlayer.Count != player.Count)
                    {
                        sortedPlayer = SortPlayersBy(SortPlayers);
                    }
                    return sortedPlayer;
                }
            }
            set
            {
                player = value;
            }
        }
        #endregion Player

        public static int curPlayerTurn = 0;
        public static int curTankTurn = 0;
        public static int curShot = 0;

        public static int numRounds = 2;//current number of rounds
        public static int maxNumRounds = 16;
        public static int numPlayers = 4;//current number of players
        public static int curNumPlayers = 0;
        /// <summary>
        /// minNumPlayers and maxNumPlayers are the two ends ChangeNumPlayers wraps between, and
        /// maxNumRounds is the top of ChangeNumRounds's range.
        /// </summary>
        public static int minNumPlayers = 1;
        public static int maxNumPlayers = 12;
        public static int shotsPerTurn = 1;
        public static int curRound = 1;
        public static int curShotsTaken = 0;
        public static int non_AI_left = 0;


        public static bool receivedRoundStart = false;
        public static int receivedTerrainPackets = 0;
        public static bool receivedInitialTerrain = false;
        public static bool receivedEndTurnInfo = false;
        public static bool processedEndTurnInfo = false;
        public static bool receivedEndRoundInfo = false;

        /// <summary>
        /// Assigning any value other than None re-sorts immediately, so assigning the same value
        /// again is how a caller refreshes the order after scores change. Assigning None leaves the
        /// old cached list in place, but Player stops returning it.
        /// </summary>
        public static PlayerSort SortPlayers {
            get
            {
                return _sortPlayers;
            }
            set
            {
                if (value != PlayerSort.None)
                {
                    sortedPlayer = SortPlayersBy(value);
                }
                _sortPlayers = value;
            }
        }
        #region Player
        #endregion Player
        #endregion GameData
        #endregion Game Variables

        #region Colors
        /// <summary>
        /// Exactly 16 colours. InitializePlayers gives the i-th player entry (i % 16) - 1, so
        /// colours repeat from the 17th player on.
        /// </summary>
        public static List<GCColor> GameColors = new List<GCColor>{
            new GCColor(Color.Green),
            new GCColor(Color.Red),
            new GCColor(Color.Blue),
            new GCColor(Color.Yellow),
            new GCColor(Color.Cyan),
            new GCColor(Color.Purple),
            new GCColor(Color.Gray),
            new GCColor(Color.HotPink),
            new GCColor(Color.Tan),
            new GCColor(Color.Orange),
            new GCColor(Color.Navy),
            new GCColor(Color.Olive),
            new GCColor(Color.Teal),
            new GCColor(Color.Maroon),
            new GCColor(Color.Lime),
            new GCColor(Color.Plum)};

        #endregion Colors

        #region Initialize Players
        /// <summary>
        /// Creates both empty lists. It must run before ResetInfo or before any sort is set, since
        /// those dereference the lists.
        /// </summary>
        public static void Initialize()
        {
            player = new List<Players>();
            sortedPlayer = new List<Players>();
        }
        /// <summary>
        /// Rebuilds the roster for the current gameType. Sorting is switched off first, so Player
        /// returns the fresh list, and sounds are removed from any existing avatars before those
        /// Players are dropped. Every branch gives player i (1-based) playerID 100 + i, the current
        /// Difficulty and a colour from GameColors. Player 1 is named Player1 and the rest get
        /// names from RandomNames. A gameType none of the cases lists leaves the old list in place,
        /// although numPlayers has already been overwritten.
        /// </summary>
        public static void InitializePlayers(int numberOfPlayers)
        {
            SortPlayers = PlayerSort.None;
            #region Baggage

            if (player != null)
            {
                for (int i = 0; i < player.Count; i++)
                {
                    if (player[i].avatar != null)
                    {
                        player[i].avatar.MySounds.RemoveAll();
                    }
                }
            }
            #endregion

            numPlayers = numberOfPlayers;
            switch (gameType)
            {
                case (GameType.Local):
                    {
                        numPlayers = numberOfPlayers;
                        if (player != null)
                        {
                            player.Clear();
                        }
                        player = new List<Players>(numPlayers);
                        for (int i = 1; i <= numPlayers; i++)
                        {
                            if (player.Count < i)
                            {
                                Players newPlayer;
                                // Maps i to a colour index from 0 to 15: i=1 gives 0, i=16 gives
                                // -1, which the next line lifts to 15, and i=17 gives 0 again.
                                int x = (i % 16) - 1;
                                if (x < 0)
                                    x += 16;
                                newPlayer = new Players(GameColors[x]);
                                if (i == 1)
                                {
                                    newPlayer.Name = "Player1";
                                }
                                else
                                {
                                    // The argument is the current count, which at this point
                                    // equals i - 1.
                                    newPlayer.Name = RandomNames.GetFullNameUnique(player.Count);
                                }
                                // In a local game only player 1 keeps the playerType set by the
                                // Players constructor, and every other slot becomes AI.
                                if (i != 1)
                                {
                                    newPlayer.playerType = PlayerType.AI;
                                }
                                // IDs run 101, 102 and so on. UpdateMyPlayerFromPlayerID,
                                // UpdatePlayerInfo and the ID lookups match players by this value
                                // rather than by list position.
                                newPlayer.playerID = 100 + i;
                                newPlayer.ranking = Difficulty;
                                player.Add(newPlayer);
                            }
                        }
                      break;
                    }
                // When hosting, every slot starts as AI and is therefore marked Ready. Slot 0 is
                // then made the Host and becomes myPlayer. SetPlayerStatusByName later turns an AI
                // slot into Multiplayer when that player reports Ready.
                case (GameType.Host_Network):
                    {
                        numPlayers = numberOfPlayers;
                        if (player != null)
                        {
                            player.Clear();
                        }
                        player = new List<Players>(numPlayers);
                        for (int i = 1; i <= numPlayers; i++)
                        {
                            if (player.Count < i)
                            {
                                Players newPlayer;
                                int x = (i % 16) - 1;
                                if (x < 0)
                                    x += 16;
                                newPlayer = new Players(GameColors[x]);
                                if (i == 1)
                                {
                                    newPlayer.Name = "Player1";
                                }
                                else
                                {
                                    newPlayer.Name = RandomNames.GetFullNameUnique(player.Count);
                                }
                                newPlayer.playerType = PlayerType.AI;
                                newPlayer.playerID = 100 + i;
                                newPlayer.ranking = Difficulty;

                                if (newPlayer.playerType == PlayerType.AI)
                                {
                                    newPlayer.status = PlayerStatus.Ready;
                                }
                                else
                                {
                                    newPlayer.status = PlayerStatus.Waiting_For_Players;
                                }
                                player.Add(newPlayer);
                            }
                        }
                        // Needs numberOfPlayers of at least 1. With zero, player[0] throws.
                        player[0].playerType = PlayerType.Host;
                        myPlayer = 0;
                        break;
                    }
                // Joining and observing build the same slots, all AI and Waiting_For_Players, with
                // slot 0 marked Host. myPlayer is not changed here; UpdateMyPlayerFromPlayerID can
                // set it.
                case (GameType.Join_Network):
                case (GameType.Observe_Network):
                    {
                        numPlayers = numberOfPlayers;
                        if (player != null)
                        {
                            player.Clear();
                        }
                        player = new List<Players>(numPlayers);
                        for (int i = 1; i <= numPlayers; i++)
                        {
                            if (player.Count < i)
                            {
                                Players newPlayer;
                                int x = (i % 16) - 1;
                                if (x < 0)
                                    x += 16;
                                newPlayer = new Players(GameColors[x]);
                                if (i == 1)
                                {
                                    newPlayer.Name = "Player1";
                                }
                                else
                                {
                                    newPlayer.Name = RandomNames.GetFullNameUnique(player.Count);
                                }
                                newPlayer.playerType = PlayerType.AI;
                                newPlayer.playerID = 100 + i;
                                newPlayer.ranking = Difficulty;

                                newPlayer.status = PlayerStatus.Waiting_For_Players;
                                
                                player.Add(newPlayer);
                            }
                        }
                        player[0].playerType = PlayerType.Host;
                        break;
                    }
            }
        }

        /// <summary>
        /// Joins the names with commas in Player's current order, which is the sorted order if a
        /// sort is active. An empty list throws at Player[0].
        /// </summary>
        public static string GetPlayerNames()
        {
            string names = Player[0].Name;
            for (int i = 1; i < Player.Count; i++)
            {
                names = names + "," + Player[i].Name;
            }

            return names;
        }
        /// <summary>
        /// Parses id and sets myPlayer to the index of the player with that playerID. For example,
        /// "103" finds the third player created when the unsorted list is in use. The index refers
        /// to Player's current view, so with a sort active it is a position in the sorted list. A
        /// non-numeric id is caught, and an id no player has also returns -1; in both cases
        /// myPlayer is left unchanged.
        /// </summary>
        public static int UpdateMyPlayerFromPlayerID(string id)
        {
            int _id = -1;
            try
            {
                _id = int.Parse(id);
                for (int i = 0; i < Player.Count; i++)
                {
                    if (Player[i].playerID == _id)
                    {
                        myPlayer = i;
                        return i;
                    }

                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Sets the status of the first player with exactly this name and keeps playerType in step.
        /// Ready turns an AI slot into Multiplayer, Left_Game turns a Multiplayer slot back into
        /// AI, and a Host slot is never changed. An unknown name does nothing.
        /// </summary>
        public static void SetPlayerStatusByName(string name, PlayerStatus _status)
        {
            Players t = GetPlayerByName(name);
            if (t != null)
            {
                t.status = _status;
                switch (_status)
                {
                    case PlayerStatus.Ready:
                        {
                            if (t.playerType == PlayerType.AI)
                            {
                                t.playerType = PlayerType.Multiplayer;
                            }
                            break;
                        }
                    case PlayerStatus.Left_Game:
                        {
                            if (t.playerType == PlayerType.Multiplayer)
                            {
                                t.playerType = PlayerType.AI;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Copies the listed fields from a received Players onto the local entry with the same
        /// playerID. Status comes from the second argument, not from the copy's own status. The
        /// parameter named player hides the static list, which is why the body goes through
        /// GameData.Player. RaceScore, RaceTime and avatar are not copied, and an unknown ID
        /// changes nothing.
        /// </summary>
        public static void UpdatePlayerInfo(Players player, PlayerStatus _status)
        {
            int id = GetPlayerNumByID(player.playerID);
            if (id > -1 && id < GameData.Player.Count)
            {
                GameData.Player[id].color = player.color;
                GameData.Player[id].Funds = player.Funds;
                GameData.Player[id].Name = player.Name;
                GameData.Player[id].playerType = player.playerType;
                GameData.Player[id].ranking = player.ranking;
                GameData.Player[id].Score = player.Score;
                GameData.Player[id].TotalDamageCaused = player.TotalDamageCaused;
                GameData.Player[id].TotalHits = player.TotalHits;
                GameData.Player[id].TotalKills = player.TotalKills;
                GameData.Player[id].TotalShots = player.TotalShots;

                GameData.Player[id].status = _status;
            }
        }

        /// <summary>
        /// Linear search in Player's current view. Returns the first exact name match or null.
        /// </summary>
        public static Players GetPlayerByName(string name)
        {
            for (int i = 0; i < Player.Count; i++)
            {
                if (Player[i].Name == name)
                {
                    return Player[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search by playerID in Player's current view, returning null if no player matches.
        /// </summary>
        public static Players GetPlayerByID(int id)
        {
            for (int i = 0; i < Player.Count; i++)
            {
                if (Player[i].playerID == id)
                {
                    return Player[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns a position in Player's current view, or -1. UpdatePlayerInfo indexes that same
        /// view with the result.
        /// </summary>
        public static int GetPlayerNumByID(int id)
        {
            for (int i = 0; i < Player.Count; i++)
            {
                if (Player[i].playerID == id)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Swaps two positions in the cached sorted list only, not in the roster. Both items are
        /// removed and then reinserted lower index first, so the second insert lands at its
        /// original index. For example, [A,B,C,D] with 1 and 3 becomes [A,C], then [A,D,C], then
        /// [A,D,C,B].
        /// </summary>
        public static void SwapSortedPlayers(int p1, int p2)
        {
            Players a = sortedPlayer[p1];
            Players b = sortedPlayer[p2];
            sortedPlayer.Remove(a);
            sortedPlayer.Remove(b);

            if (p1 > p2)
            {
                sortedPlayer.Insert(p2, a);
                sortedPlayer.Insert(p1, b);
            }
            else
            {
                sortedPlayer.Insert(p1, b);
                sortedPlayer.Insert(p2, a);
            }
        }

        /// <summary>
        /// Builds a new list by insertion. Each player is compared with the already placed ones
        /// from the end backwards and inserted just after the first one it does not beat, or at the
        /// front if it beats them all. The result runs highest first for Score, Funds, TotalKills
        /// and RaceScore, and lowest RaceTime first. Ties go after the earlier player, so equal
        /// values keep roster order. For example, scores 50, 80, 80, 20 build [50], then [80,50],
        /// then [80,80,50], then [80,80,50,20].
        /// </summary>
        public static List<Players> SortPlayersBy(PlayerSort sort)
        {
            List<Players> sorted = new List<Players>();
            // HumanScore puts every non-AI player first, highest score first, followed by the AI
            // players as their own block. human counts the first block, so an AI that beats every
            // AI placed so far goes to index human, the top of the AI block.
            if (sort == PlayerSort.HumanScore)
            {
                int human = 0;
                for (int i = 0; i < player.Count; i++)
                {
                    if (player[i].playerType != PlayerType.AI)
                    {
                        human++;
                        if (sorted.Count < 1)
                        {
                            sorted.Add(player[i]);
                        }
                        else
                        {
                            bool found = false;
                            for (int j = (sorted.Count - 1); j >= 0; j--)
                            {
                                if (player[i].Score <= sorted[j].Score)
                                {
                                    sorted.Insert(j + 1, player[i]);
                                    // Setting j to 0 lets the loop's j-- end the scan right after
                                    // this insert.
                                    j = 0;
                                    found = true;
                                }
                            }
                            if (!found)
                                sorted.Insert(0, player[i]);
                        }
                    }
                }
                for (int i = 0; i < player.Count; i++)
                {
                    if (player[i].playerType == PlayerType.AI)
                    {
                        //none are bigger than mine, put at end
                        bool found = false;
                        for (int j = (sorted.Count - 1); j >= 0; j--)
                        {
                            // Only AI entries are compared, so an AI never lands inside the human
                            // block.
                            if (sorted[j].playerType == PlayerType.AI && player[i].Score <= sorted[j].Score)
                            {
                                sorted.Insert(j + 1, player[i]);
                                j = 0;
                                found = true;
                            }
                        }
                        if (!found)
                            sorted.Insert(human, player[i]);
                    }
                }
            }
            else
            {
                // The other sorts seed the list with the first player, so the roster must not be
                // empty. A PlayerSort the switch doesn't list matches nothing, so each later
                // player goes to the front and the roster comes back reversed.
                sorted.Add(player[0]);
                for (int i = 1; i < player.Count; i++)
                {
                    bool found = false;
                    for (int j = (sorted.Count - 1); j >= 0; j--)
                    {
                        switch (sort)
                        {
                            case (PlayerSort.Score):
                                {
                                    if (player[i].Score <= sorted[j].Score)
                                    {
                                        sorted.Insert(j + 1, player[i]);
                                        j = 0;
                                        found = true;
                                    }
                                    break;
                                }
                            case (PlayerSort.Funds):
                                {
                                    if (player[i].Funds <= sorted[j].Funds)
                                    {
                                        sorted.Insert(j + 1, player[i]);
                                        j = 0;
                                        found = true;
                                    }
                                    break;
                                }
                            case (PlayerSort.Destroyed):
                                {
                                    if (player[i].TotalKills <= sorted[j].TotalKills)
                                    {
                                        sorted.Insert(j + 1, player[i]);
                                        j = 0;
                                        found = true;
                                    }
                                    break;
                                }
                            case (PlayerSort.RaceScore):
                                {
                                    if (player[i].RaceScore <= sorted[j].RaceScore)
                                    {
                                        sorted.Insert(j + 1, player[i]);
                                        j = 0;
                                        found = true;
                                    }
                                    break;
                                }
                            case (PlayerSort.RaceTime):
                                {
                                    if (player[i].RaceTime >= sorted[j].RaceTime)
                                    {
                                        sorted.Insert(j + 1, player[i]);
                                        j = 0;
                                        found = true;
                                    }
                                    break;
                                }
                        }
                    }
                    if (!found)
                        sorted.Insert(0, player[i]);
                }
            }
            return sorted;
        }
        #endregion
        #region Change Entities

        /// <summary>
        /// Steps numPlayers through the sequence 1, 2, 3, 4, 8, 12 with wrap-around: going up from
        /// 12 gives minNumPlayers (1), and going down from 1 gives maxNumPlayers (12). Going up, 4
        /// doubles to 8 and 8 jumps to 12; going down, 12 drops to 8 and 8 drops to 4. A value
        /// between the listed steps, such as 6, is returned unchanged in either direction. In trial
        /// mode nothing changes.
        /// </summary>
        public static int ChangeNumPlayers(bool increase)
        {
            if (!IsTrialMode)
            {
                if (increase)
                {
                    if (numPlayers < maxNumPlayers)
                    {
                        if (numPlayers < 4)
                        {
                            numPlayers++;
                        }
                        else if (numPlayers == 4)
                        {
                            numPlayers = 2 * numPlayers;
                        }
                        else if (numPlayers == 8)
                        {
                            numPlayers = 12;
                        }
                        else if (numPlayers == 12)
                        {
                            numPlayers = 1;
                        }

                        return numPlayers;
                    }
                    else
                    {
                        numPlayers = minNumPlayers;
                        return numPlayers;
                    }
                }
                else
                {
                    if (numPlayers > minNumPlayers)
                    {
                        if (numPlayers == 12)
                        {
                            numPlayers = 8;
                        }
                        else if (numPlayers == 8)
                        {
                            numPlayers = 4;
                        }
                        else if (numPlayers <= 4)
                        {
                            numPlayers--;
                        }
                        return numPlayers;
                    }
                    else
                    {
                        numPlayers = maxNumPlayers;
                        return numPlayers;
                    }
                }
            }
            else { return numPlayers; }
        }
        #endregion Change Entities

        #region Change GameType and Mode
        /// <summary>
        /// Pulls an out-of-range gameType back into the enum: a negative value becomes
        /// Observe_Network, and any other undefined value becomes Local. It then calls GetGameMode
        /// so the mode is re-checked against the new type, ignores the mode's display string, and
        /// returns gameType's display string.
        /// </summary>
        public static string GetGameType()
        {
            if (!Enum.IsDefined(gameType.GetType(), gameType))
            {
                if (gameType < 0)
                {
                    gameType = GameType.Observe_Network;
                }
                else
                {
                    gameType = GameType.Local;
                }
            }
            GetGameMode();
            switch (gameType)
            {
                case (GameType.Host_Network): { return "Host Network"; }
                case (GameType.Join_Network): { return "Join Network"; }
                case (GameType.Local): { return "Local"; }
                case (GameType.Observe_Network): { return "Observe_Network"; }
                default: { return ""; }
            }
        }

        /// <summary>
        /// Normalises gameMode before naming it. An undefined negative value becomes Battle in a
        /// local game and Simultaneous otherwise, and an undefined non-negative value becomes
        /// Single_Shot. For any non-local gameType, a defined mode whose value is above
        /// Simultaneous is reset to Single_Shot. The returned names use spaces, which
        /// GetGameMode(string) turns back into underscores.
        /// </summary>
        public static string GetGameMode()
        {
            if (!Enum.IsDefined(gameMode.GetType(), gameMode))
            {
                if (gameMode < 0)
                {
                    switch (gameType)
                    {
                        case (GameType.Local): { gameMode = GameMode.Battle; break; }
                        default: { gameMode = GameMode.Simultaneous; break; }
                    }
                }
                else
                {
                    gameMode = GameMode.Single_Shot;
                }
            }
            else
            {
                switch (gameType)
                {
                    case (GameType.Local): { break; }
                    default:
                        {
                            if (gameMode > GameMode.Simultaneous)
                            {
                                gameMode = GameMode.Single_Shot;
                            }
                            break;
                        }
                }
            }

            switch (gameMode)
            {
                case (GameMode.Battle): { return "Battle"; }
                case (GameMode.Simultaneous): { return "Simultaneous"; }
                case (GameMode.Simultaneous_Volley): { return "Simultaneous Volley"; }
                case (GameMode.Single_Shot): { return "Single Shot"; }
                case (GameMode.Volley): { return "Volley"; }
                default: { return ""; }
            }

        }

        /// <summary>
        /// The inverse of the display names: spaces become underscores and case is ignored, so
        /// "Simultaneous Volley" parses to Simultaneous_Volley. Enum.Parse throws on a name the
        /// enum lacks and also accepts a numeric string.
        /// </summary>
        public static GameMode GetGameMode(string gamemode)
        {
            return (GameMode)Enum.Parse(gameMode.GetType(), gamemode.Replace(" ", "_"), true);
        }
        #endregion Change GameType and Mode

        #region Update GameData
        public static void UpdateUnitCurPos()
        {
            for (int i = 0; i < Player.Count; i++)
            {
            }
        }

        public static void UpdateGameDataFromRoundStart()
        {
        }

        /// <summary>
        /// Steps numRounds through 1..maxNumRounds (16) with wrap-around: going up from 16 gives 1,
        /// and going down from 1 gives 16. In trial mode the current value is returned unchanged.
        /// </summary>
        public static int ChangeNumRounds(bool increase)
        {
            if (!IsTrialMode)
            {
                if (increase)
                {
                    if (numRounds < maxNumRounds)
                    {
                        numRounds++;
                        return numRounds;
                    }
                    else
                    {
                        numRounds = 1;
                        return numRounds;
                    }
                }
                else
                {
                    if (numRounds > 1)
                    {
                        numRounds--;
                        return numRounds;
                    }
                    else
                    {
                        numRounds = maxNumRounds;
                        return numRounds;
                    }
                }
            }
            else { return numRounds; }
        }
        public static int ChangeTerrainRandomness(bool increase)
        {
            return 1;
        }

        public static float ChangeTerrainFlatness(bool increase)
        {
            return 1;
        }

        public static int ChangeTerrainCliffs(bool increase)
        {
            return 1;
        }

        #endregion Update GameData

        #region EndState
        /// <summary>
        /// Resets the turn, tank, shot and start-time counters, then advances curRound. With
        /// numRounds 2, finishing round 2 makes curRound 3, which exceeds numRounds, so curRound
        /// goes back to 1 and status becomes EndOfGame; otherwise status becomes BetweenRounds.
        /// Both outcomes return the same screen name, so callers tell them apart by status.
        /// </summary>
        public static string EndOfRound()
        {
            curPlayerTurn = 0;
            curTankTurn = 0;
            curShot = 0;
            StartTime = 0;
            curRound++;


            if (curRound > numRounds)//End of Game
            {
                curRound = 1;
                status = GameStatus.EndOfGame;
                return "Screens.gcStatisticsScreen";
            }
            else
            {
                status = GameStatus.BetweenRounds;
                return "Screens.gcStatisticsScreen";
            }
        }

        /// <summary>
        /// Empties both lists in place but leaves SortPlayers as it is. Initialize must have run
        /// first.
        /// </summary>
        public static void ResetInfo()
        {
            player.Clear();
            sortedPlayer.Clear();
        }
        #endregion
    }

    /// <summary>
    /// Public fields and the parameterless constructor let XmlSerializer round-trip this class.
    /// ToString returns the XML with tag brackets turned into parentheses, the form
    /// RoundMessage.Initialize takes in.
    /// </summary>
    public class EndTurnInfo
    {
        public bool endRound = false;
        public int shotNum = -1;
        public List<string> OwnerName;
        public List<int> unitNum;
        public List<Vector3> position;
        public List<float> health;
        public List<int> score;
        public List<int> funds;

        public EndTurnInfo(){}
        public EndTurnInfo(bool _endRound){
            endRound = _endRound;
        }
        public override string ToString()
        {
            return XmlFunctions.XmlSerialize(this,null,true);
        }
    }
}
