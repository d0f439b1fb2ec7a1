/*
 * Keeps a list of game room listings and converts one listing to outgoing text. GameRoomTable owns
 * the list, can fill it with blank rooms, finds a room's index by roomID and turns itself into XML
 * through XmlFunctions.XmlSerialize. GameRoom holds one hosted game's public details. Initialize
 * and UpdateWithGameData fill it from the shared GameData and NetworkFunctions state, and
 * ToPhpString turns the fields into a URL-encoded query fragment.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace LORDELIO
{
    public class GameRoomTable
    {
        public List<GameRoom> gameRoom = new List<GameRoom>();

        public GameRoomTable()
        {        
        }

        public GameRoomTable(int numRooms)
        {
            Initialize(numRooms);
        }
                

        /// <summary>
        /// Replaces the list rather than appending to it, so calling this again drops any rooms
        /// already held. Each room comes from the empty constructor, so every room has roomID 0 and
        /// null strings until it is filled in.
        /// </summary>
        public void Initialize(int numRooms)
        {
            gameRoom = new List<GameRoom>(numRooms);
            for (int i = 0; i < numRooms; i++)
            {
                GameRoom room = new GameRoom();
                gameRoom.Add(room);
            }
        }

        /// <summary>
        /// Linear scan that returns the list index, not the roomID, of the first room whose roomID
        /// matches, or -1 if none does. With duplicate IDs the earliest room wins, so after
        /// Initialize a lookup of 0 returns index 0.
        /// </summary>
        public int GetRecordByRoomID(int _roomID)
        {
            for (int i = 0; i < gameRoom.Count; i++)
            {
                if (gameRoom[i].roomID == _roomID)
                    return i;
            }
            return -1;
        }


        public override string ToString()
        {
            string theString = XmlFunctions.XmlSerialize(this, null, false);
            return theString;
        }
        
    }

    public class GameRoom
    {
        public int roomID;
        public string gameName;
        public string gameMode;
        public string gameTitle;
        public string gamePass;
        public int players;
        public string player_names;
        public int observers;
        public string observer_names;
        public string parameters;
        public string gameStarted;
        /// <summary>
        /// Sent as this int by ToPhpString.
        /// </summary>
        public int gameInProgress; //0 = false, 1 = true
              

        public GameRoom()
        {
        }

        /// <summary>
        /// Default values. gameTitle comes from the tagline and gamePass is the fixed "GC", while
        /// UpdateWithGameData takes both from GameData. roomID and gameInProgress are reset to 0
        /// here.
        /// </summary>
        public void Initialize()
        {
            roomID = 0;
            gameName = NetworkFunctions.GameName;
            gameMode = GameData.GetGameMode();
            gameTitle = GameData.tagline;
            gamePass = "GC";
            players = GameData.numPlayers;
            player_names = GameData.GetPlayerNames();
            observers = 0;
            observer_names = "";
            parameters = "";
            gameStarted = System.DateTime.Now.ToString();
            gameInProgress = 0;
        }

        /// <summary>
        /// Leaves roomID and gameInProgress as they were. parameters carries a GameDataSave as XML,
        /// then base64, and ToPhpString URL-encodes it again on top of that.
        /// </summary>
        public void UpdateWithGameData()
        {
            gameName = NetworkFunctions.GameName;
            gameMode = GameData.GetGameMode();
            gameTitle = GameData.gameTitle;
            gamePass = GameData.gamePass;
            players = GameData.numPlayers;
            player_names = GameData.GetPlayerNames();
            observers = 0;
            observer_names = "";
            gameStarted = System.DateTime.Now.ToString();
            GameDataSave gameDataSave = new GameDataSave(true);
            parameters = XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(gameDataSave, null, true));
        }

        /// <summary>
        /// Every pair starts with '&amp;', so the result is meant to follow other query text.
        /// String fields are URL-encoded and ints are written as decimals. gameStarted is not sent.
        /// Example: roomID 5 and gameName "My Game" give "&amp;roomID=5&amp;gameName=My+Game...".
        /// </summary>
        public string ToPhpString()
        {
            string phpString = 
                                    "&roomID=" + roomID +
                                    "&gameName=" + WebUtility.UrlEncode(gameName) +
                                    "&gameMode=" + WebUtility.UrlEncode(gameMode) +
                                    "&gameTitle=" + WebUtility.UrlEncode(gameTitle) + 
                                    "&gamePass=" + WebUtility.UrlEncode(gamePass) + 
                                    "&players=" + players +
                                    "&player_names=" + WebUtility.UrlEncode(player_names) +
                                    "&observers=" + observers +
                                    "&observer_names=" + WebUtility.UrlEncode(observer_names) +
                                    "&gameInProgress=" + gameInProgress +
                                    "&parameters=" + WebUtility.UrlEncode(parameters);
            return phpString;

        }

        public override string ToString()
        {
            string theString = XmlFunctions.XmlSerialize(this, null, false);
            return theString;
        }


    }//end class

}
