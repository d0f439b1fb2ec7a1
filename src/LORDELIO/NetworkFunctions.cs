using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using FlatRedBall;

namespace LORDELIO
{
    // The game's client of its lobby server (HTTP; the address is the setting AVATARSSKATE_LOBBY, by default this
    // machine). Requests are "?action=..." with the records' ToPhpString query parts as the body; the server answers
    // the XML of GameRoom, GameRoomTable, MessageRecord or MessageQue. A message is the base64 of a record's XML with
    // its brackets turned into ( ), as the setup screen sends it.
    public static class NetworkFunctions
    {
        #region Fields

        // the local player's lobby name and the game's id sent with a room
        public static string curUserName = "";
        public const string GameName = "AvatarsSkate";
        /// <summary>
        /// Read once, when the class is first used; changing the setting afterwards has no effect.
        /// </summary>
        public static string serverAddress = Environment.GetEnvironmentVariable("AVATARSSKATE_LOBBY") ?? "http://localhost:8080/";

        public static GameRoomTable gameRoomTable = new GameRoomTable();
        // the chosen room in gameRoomTable (a host's own room), -1 for none
        public static int grtRecord = -1;
        public static NetworkStatus networkStatus = NetworkStatus.Idle;
        public static string hostName = "";

        /// <summary>
        /// Send is synchronous, so a slow server stalls the frame for up to five seconds before the
        /// timeout throws.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        static int roomID;
        /// <summary>
        /// Advanced past every message read, this game's own included, and sent as seqID on the
        /// next read.
        /// </summary>
        static int lastMessage;
        /// <summary>
        /// Set once this game's entry into player setup has gone through; ResetNetworkInfo clears
        /// it.
        /// </summary>
        static bool entered;
        static double nextTry;
        static string lastError = "";

        #endregion

        #region Properties

        // the seqID of the last message read from the room
        public static int LastMessage
        {
            get { return lastMessage; }
        }

        // the server's id of the room this game opened or joined
        public static int GetServerRoomID
        {
            get { return roomID; }
        }

        #endregion

        #region Activity

        // Each frame: a host opens its room, the others fetch the room list; on entering player setup the host
        // publishes its settings and players, the others ask the host for a place (tried again every half second until
        // it goes through); then the room's messages are read (every half second) and applied.
        public static void Activity()
        {
            // Only the first try at entering player setup, with no error pending, runs at once;
            // everything else waits out the half second, and after an error even that try does.
            if (networkStatus != NetworkStatus.Entering_Player_Setup || entered || lastError != "")
            {
                if (TimeManager.CurrentTime < nextTry)
                {
                    return;
                }
                nextTry = TimeManager.CurrentTime + .5;
            }
            try
            {
                switch (networkStatus)
                {
                    case NetworkStatus.Idle:
                        // Filled from local player 0 only while empty; ResetNetworkInfo(true)
                        // empties it again.
                        if (curUserName == "")
                        {
                            curUserName = GameData.Player[0].Name;
                        }
                        if (GameData.gameType == GameType.Host_Network)
                        {
                            GameRoom room = new GameRoom();
                            room.Initialize();
                            // The server's reply replaces the local room, bringing the roomID it
                            // assigned.
                            room = (GameRoom)Read(typeof(GameRoom), "publish", room.ToPhpString());
                            gameRoomTable.gameRoom = new List<GameRoom> { room };
                            grtRecord = 0;
                            roomID = room.roomID;
                            networkStatus = NetworkStatus.Setting_Host_options;
                        }
                        else
                        {
                            gameRoomTable = (GameRoomTable)Read(typeof(GameRoomTable), "rooms", "&gameName=" + GameName);
                            networkStatus = NetworkStatus.Choose_Game_Room;
                        }
                        break;

                    case NetworkStatus.Entering_Player_Setup:
                        if (!entered)
                        {
                            if (GameData.gameType == GameType.Host_Network)
                            {
                                UpdateGameRoom(GameData.gameInProgress, false);
                            }
                            else
                            {
                                // grtRecord must be a valid index here, a room chosen from the
                                // list; -1 throws, and the catch turns that into lastError.
                                roomID = gameRoomTable.gameRoom[grtRecord].roomID;
                                // Stays -1 until the host's Players message naming this game
                                // arrives.
                                GameData.myPlayer = -1;
                                string[] names = gameRoomTable.gameRoom[grtRecord].player_names.Split(',');
                                // Names are copied by position and stop at the shorter of the two
                                // lists.
                                for (int i = 0; i < names.Length && i < GameData.Player.Count; i++)
                                {
                                    GameData.Player[i].Name = names[i];
                                }
                                SendMessage(XmlFunctions.base64Encode(new JoinRequest(curUserName, GameData.gamePass, "Join").ToString()));
                            }
                            // Reached only if the join was sent; a throw above leaves entered
                            // false, so the join is tried again.
                            entered = true;
                            break;
                        }
                        ReadMessages();
                        break;

                    case NetworkStatus.Host_Setting_up_Level:
                        ReadMessages();
                        break;
                }
                // Any pass without an exception clears the error, and the status text reverts.
                lastError = "";
            }
            catch (Exception e)
            {
                lastError = e.Message;
            }
        }

        // applies the room's new messages but this game's own: players (a host gives a joiner its place), and the
        // host's "Start"
        static void ReadMessages()
        {
            MessageQue que = (MessageQue)Read(typeof(MessageQue), "messages", "&roomID=" + roomID + "&seqID=" + lastMessage);
            foreach (MessageRecord record in que.messages)
            {
                // Moves before the sender test, so this game's own messages still advance the
                // mark.
                lastMessage = record.seqID;
                string xml = Decode(record.message);
                if (record.sender == curUserName)
                {
                    continue;
                }
                // The record type is told apart by a substring of its XML.
                if (xml.Contains("<Players"))
                {
                    Players player = (Players)XmlFunctions.XmlDeserialize(typeof(Players), new StringReader(xml));
                    GameData.UpdatePlayerInfo(player, player.status);
                    // A joiner takes its slot from the record with its own name; a host only
                    // applies the record.
                    if (GameData.gameType != GameType.Host_Network && player.Name == curUserName)
                    {
                        GameData.UpdateMyPlayerFromPlayerID(player.playerID.ToString());
                    }
                }
                else if (xml.Contains("<JoinRequest"))
                {
                    JoinRequest request = (JoinRequest)XmlFunctions.XmlDeserialize(typeof(JoinRequest), new StringReader(xml));
                    if (request.action == "Start")
                    {
                        networkStatus = NetworkStatus.Host_Setting_up_Level;
                    }
                    else if (request.action == "Leave")
                    {
                        GameData.SetPlayerStatusByName(request.sender, PlayerStatus.Left_Game);
                    }
                    else if (request.action == "Join" && GameData.gameType == GameType.Host_Network && request.gamePass == GameData.gamePass)
                    {
                        Players free = GameData.Player.Find(p => p.playerType == PlayerType.AI);
                        if (free != null)
                        {
                            free.Name = request.sender;
                            free.playerType = PlayerType.Multiplayer;
                            free.status = PlayerStatus.Waiting_For_Players;
                            // The reply goes to the whole room; the joiner finds its slot by Name.
                            SendMessage(XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(free, null, true)));
                        }
                    }
                }
            }
        }

        public static string GetNetworkStatus()
        {
            // Underscores become spaces: Choose_Game_Room reads "Choose Game Room".
            return lastError != "" ? lastError : networkStatus.ToString().Replace("_", " ");
        }

        #endregion

        #region Rooms and messages

        // copies room record of the table into GameData: its saved parameters, then the room's own fields
        public static void UpdateGameDataFromGameRoom(int record)
        {
            GameRoom room = gameRoomTable.gameRoom[record];
            if (!string.IsNullOrEmpty(room.parameters))
            {
                ((GameDataSave)XmlFunctions.XmlDeserialize(typeof(GameDataSave), new StringReader(Decode(room.parameters)))).UpdateGameDataFromSave();
            }
            GameData.gameTitle = room.gameTitle;
            GameData.gamePass = room.gamePass;
            GameData.numPlayers = room.players;
            GameData.gameMode = GameData.GetGameMode(room.gameMode);
            GameData.gameInProgress = room.gameInProgress;
        }

        public static void SetLastMessageFromGameData()
        {
            // gameInProgress doubles as the message mark to resume from.
            lastMessage = GameData.gameInProgress;
        }

        // the host republishes its room with GameData's settings and players (newRoom: under a new id)
        public static void UpdateGameRoom(int gameInProgress, bool newRoom)
        {
            GameRoom room = gameRoomTable.gameRoom[grtRecord];
            room.UpdateWithGameData();
            // Zero asks the server for a new id; otherwise the current room is republished.
            room.roomID = newRoom ? 0 : roomID;
            room.gameInProgress = gameInProgress;
            gameRoomTable.gameRoom[grtRecord] = room = (GameRoom)Read(typeof(GameRoom), "publish", room.ToPhpString());
            roomID = room.roomID;
        }

        // posts a message (already encoded) to the room
        public static void SendMessage(string message)
        {
            Post("post", "&roomID=" + roomID + new MessageRecord(curUserName, message).ToPhpString());
        }

        // leaves the room (a host closes it) and forgets the network game; offline there is nothing to forget
        public static void ResetNetworkInfo(bool clearAll)
        {
            try
            {
                // roomID 0 means no room, so nothing is sent; a host closes its room and anyone
                // else posts a Leave.
                if (roomID != 0 && GameData.gameType == GameType.Host_Network)
                {
                    Post("close", "&roomID=" + roomID);
                }
                else if (roomID != 0)
                {
                    SendMessage(XmlFunctions.base64Encode(new JoinRequest(curUserName, GameData.gamePass, "Leave").ToString()));
                }
            }
            catch (Exception e)
            {
                // A failed send is recorded, but the reset below still runs.
                lastError = e.Message;
            }
            gameRoomTable = new GameRoomTable();
            grtRecord = -1;
            networkStatus = NetworkStatus.Idle;
            roomID = lastMessage = 0;
            entered = false;
            // Zero lets the next Activity call run at once.
            nextTry = 0;
            if (clearAll)
            {
                curUserName = hostName = "";
            }
        }

        // the XML of a record sent as a message or a room's parameters: base64, with its brackets turned into ( )
        static string Decode(string encoded)
        {
            return XmlFunctions.base64Decode(encoded).Replace("(", "<").Replace(")", ">");
        }

        static string Post(string action, string phpString)
        {
            // The action goes in the query string; the record's query parts are sent as the body,
            // unchanged.
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, serverAddress + "?action=" + action);
            request.Content = new StringContent(phpString);
            using (HttpResponseMessage response = client.Send(request))
            {
                // A status outside 2xx throws here rather than returning a body.
                response.EnsureSuccessStatusCode();
                return new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            }
        }

        static object Read(Type type, string action, string phpString)
        {
            // The body must be the XML of the given type, or deserialising fails.
            return XmlFunctions.XmlDeserialize(type, new StringReader(Post(action, phpString)));
        }

        #endregion
    }
}
