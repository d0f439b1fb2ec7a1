using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using AvatarRace;
using LobbyServer;
using LORDELIO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace AvatarsSkate.Tests
{
    // The network lobby: each test starts the lobby server stand-in on a free port and points the game's
    // setting at it; the room's other side is played here over HTTP with the game's own records.
    [Collection("Game")]
    public class LobbyTests : IDisposable
    {
        /// <summary>
        /// One client serves every test; each call names the full address of the current test's
        /// lobby.
        /// </summary>
        static readonly HttpClient http = new HttpClient();
        readonly GameHarness game;
        /// <summary>
        /// Not readonly: the no-server test replaces the lobby with a new one on the same address,
        /// and Dispose stops whichever is current.
        /// </summary>
        Lobby lobby;
        readonly string address;

        public LobbyTests(GameHarness game)
        {
            this.game = game;
            // Port 0 asks the system for a free port. The listener only reads that port and is
            // stopped again, so the lobby can take it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            address = "http://localhost:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            lobby = new Lobby(address);
            lobby.Start();
            // The game sends its lobby requests to this address, so every test talks to its own
            // lobby.
            NetworkFunctions.serverAddress = address;
            // The host's players start from a gamer signed in on pad One. Dispose clears the
            // signed-in list again.
            Gamer.SignedInGamers.Add(new SignedInGamer("Skater", PlayerIndex.One));
        }

        /// <summary>
        /// The game's state is static and shared by the whole "Game" collection, so the settings go
        /// back to the values other tests assert. ToLobby expects "Game Type: Local", and
        /// ChooseRoom's "WW3x" room relies on the password being "WW3".
        /// </summary>
        public void Dispose()
        {
            game.ToMainMenu();
            NetworkFunctions.ResetNetworkInfo(true);
            GameData.gameType = GameType.Local;
            GameData.gamePass = "WW3";
            Gamer.SignedInGamers.Clear();
            // Stopped last, after the game has left the lobby screens.
            lobby.Stop();
        }

        #region Helpers

        T Read<T>(string action, string phpString)
        {
            // The body is a PHP-style string ("&key=value..."), and the answer is XML read back as
            // T. Both waits are synchronous.
            string xml = http.PostAsync(address + "?action=" + action, new StringContent(phpString)).Result.Content.ReadAsStringAsync().Result;
            return (T)XmlFunctions.XmlDeserialize(typeof(T), new StringReader(xml));
        }

        List<GameRoom> Rooms
        {
            // Only this game's rooms, by the game's own name.
            get { return Read<GameRoomTable>("rooms", "&gameName=" + NetworkFunctions.GameName).gameRoom; }
        }

        void Send(int roomID, string sender, object record)
        {
            // The record goes as XML, base64-encoded inside a MessageRecord from the sender, the
            // same form the game posts.
            Read<MessageRecord>("post", "&roomID=" + roomID + new MessageRecord(sender, XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(record, null, true))).ToPhpString());
        }

        // the room's messages that hold a T
        List<T> Messages<T>(int roomID)
        {
            // seqID 0 reads the room's messages from the first one on every call, so the counts
            // below take in everything sent so far. Brackets in the decoded text are turned back
            // into angle brackets before parsing. A message is kept when its XML has an element
            // starting with T's type name.
            return Read<MessageQue>("messages", "&roomID=" + roomID + "&seqID=0").messages
                .Select(m => XmlFunctions.base64Decode(m.message).Replace("(", "<").Replace(")", ">"))
                .Where(xml => xml.Contains("<" + typeof(T).Name))
                .Select(xml => (T)XmlFunctions.XmlDeserialize(typeof(T), new StringReader(xml))).ToList();
        }

        // Settings -> Game Type stepped to the right -> Back -> Play Now: the lobby screen
        void ToLobby(int steps)
        {
            game.ToMainMenu();
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            // Three Downs from Play Now reach Settings. Its first row is Game Type, and Right
            // steps it: one step makes this game the host, two the joiner.
            game.Press(Keys.Enter);
            Assert.Equal("Game Type: Local", game.Text("GameType"));
            for (int i = 0; i < steps; i++)
            {
                game.Press(Keys.Right);
            }
            game.Press(Keys.Escape);
            // Escape leaves the selector on Play Now, so Enter opens the lobby.
            game.Press(Keys.Enter);
            game.Until(() => Screen == "gcNetworkScreen");
        }

        // a host's lobby -> its room opened on the server -> Enter: player setup; answers the room's id
        int HostRoom()
        {
            ToLobby(1);
            // The Play line shows the room id only once the server has opened the room. Enter
            // before that stays on the lobby screen, as the no-server test shows.
            game.Until(() => game.Text("Play").StartsWith("Enter Room "));
            game.Press(Keys.Enter);
            Assert.Equal("gcSetupScreen", Screen);
            return NetworkFunctions.GetServerRoomID;
        }

        // a room published as another host does, found and chosen on a joiner's lobby screen
        GameRoom ChooseRoom(string gameTitle, string gamePass, string parameters)
        {
            // Four players, matching the four names, as a host's own room would list them.
            GameRoom room = new GameRoom { gameName = NetworkFunctions.GameName, gameMode = "Single Shot", gameTitle = gameTitle, gamePass = gamePass,
                players = 4, player_names = "Host,Ann,Bob,Cy", observer_names = "", parameters = parameters };
            // The server's answer carries the room id the lobby gave it.
            room = Read<GameRoom>("publish", room.ToPhpString());
            ToLobby(2);
            // The room must be listed in the first row before the selector moves to it.
            game.Until(() => game.Text("lineRoomID0") == room.roomID.ToString());
            Assert.Equal(gameTitle, game.Text("lineGameTitle0"));
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            // This leaves the selector on the Play line, which shows whether the joiner's password
            // matches the room's. When it does, one more Enter joins.
            game.Press(Keys.Enter);
            return room;
        }

        string Screen
        {
            get { return game.Current.GetType().Name; }
        }

        #endregion

        #region Jobs

        [Fact]
        public void HostOpensARoomAndStartsTheRaceOnceTheJoinerIsReady()
        {
            int roomID = HostRoom();
            // Each test starts a fresh lobby, so this host's room is the only one.
            GameRoom room = Rooms.Single();
            Assert.Equal(roomID, room.roomID);
            Assert.Equal(GameData.gamePass, room.gamePass);
            // The room lists the host's players by name, joined with commas.
            Assert.Equal(string.Join(",", GameData.Player.Select(p => p.Name)), room.player_names);

            // the joiner asks for a place, takes the one the host gives it and says it is ready
            Send(roomID, "Joiner", new JoinRequest("Joiner", room.gamePass, "Join"));
            // The host answers a join with a Players record that gives the joiner its place.
            game.Until(() => Messages<Players>(roomID).Count == 1, 60);
            Players place = Messages<Players>(roomID).Single();
            Assert.Equal("Joiner", place.Name);
            Assert.Equal("Waiting for Players", game.Text("Proceed"));
            // The joiner sends its own record back with status Ready. Until then the host waits.
            place.status = PlayerStatus.Ready;
            Send(roomID, "Joiner", place);
            game.Until(() => game.Text("Proceed") == "START GAME", 60);
            // The joiner has taken the second place.
            Assert.Equal(PlayerType.Multiplayer, GameData.Player[1].playerType);

            // the players of an earlier test, whose profiles it signed out, were seen as signing out
            Game1.signedOutAPlayer = false;
            game.Press(Keys.Space);
            Assert.Equal("MatterhornScreen", Screen);
            Assert.Equal("Start", Messages<JoinRequest>(roomID).Last().action);
            // Counts the place record and the joiner's Ready, plus one record per player sent at
            // the start. With 4 players that makes 6.
            Assert.Equal(GameData.Player.Count + 2, Messages<Players>(roomID).Count);
            Assert.Equal(NetworkFunctions.LastMessage, Rooms.Single().gameInProgress);
            game.StartRace(false);
        }

        [Fact]
        public void JoinerChoosesARoomWithItsPasswordAndLoadsWhenTheHostStarts()
        {
            // The room's password is the game's "WW3" plus "x", so the joiner's own password does
            // not match at first.
            GameRoom room = ChooseRoom("Race", "WW3x", "");
            Assert.Equal("Incorrect Password", game.Text("Play"));
            game.Press(Keys.Down);
            // Down and X change the joiner's password to the room's, and the Play line turns to
            // Join Game.
            game.Press(Keys.X);
            Assert.Equal("Join Game", game.Text("Play"));
            game.Press(Keys.Up);
            game.Press(Keys.Enter);
            Assert.Equal("gcSetupScreen", Screen);
            Assert.Equal("Host", game.Text("Player1"));

            // the host gives the joiner its place; the joiner's Ready reaches the room; then the host starts
            JoinRequest join = Messages<JoinRequest>(room.roomID).Single();
            // The join request carries the password the joiner entered.
            Assert.Equal(("Join", "WW3x"), (join.action, join.gamePass));
            // The host's reply puts the joiner in the second place, with the second game colour.
            Send(room.roomID, "Host", new Players(GameData.GameColors[1]) { playerID = 102, Name = join.sender, playerType = PlayerType.Multiplayer,
                status = PlayerStatus.Waiting_For_Players });
            game.Until(() => game.Text("Proceed") == "Ready", 60);
            Assert.Equal(join.sender, game.Text("Player2"));
            // Space on player setup sends the joiner's Ready.
            game.Press(Keys.Space);
            game.Until(() => Messages<Players>(room.roomID).Any(p => p.Name == join.sender && p.status == PlayerStatus.Ready), 60);
            Send(room.roomID, "Host", new JoinRequest("Host", room.gamePass, "Start"));
            game.Until(() => game.Text("Proceed") == "Loading Game...", 60);

            // Escape from "Loading Game..." leaves the room, and the room is told with a Leave
            // request.
            game.Press(Keys.Escape);
            Assert.Equal("gcMenuScreen", Screen);
            Assert.Equal("Leave", Messages<JoinRequest>(room.roomID).Last().action);
        }

        #endregion

        #region Rules

        // A host gives a place only to a join with its password, and takes it back when that player leaves
        [Fact]
        public void HostGivesAPlaceForItsPasswordOnlyAndTakesItBackWhenThePlayerLeaves()
        {
            int roomID = HostRoom();
            // The wrong password goes in first. A single Players reply then shows that it got no
            // place.
            Send(roomID, "Wrong", new JoinRequest("Wrong", GameData.gamePass + "x", "Join"));
            Send(roomID, "Joiner", new JoinRequest("Joiner", GameData.gamePass, "Join"));
            game.Until(() => Messages<Players>(roomID).Count == 1, 60);
            Assert.Equal(("Joiner", PlayerType.Multiplayer), (GameData.Player[1].Name, GameData.Player[1].playerType));
            Send(roomID, "Joiner", new JoinRequest("Joiner", GameData.gamePass, "Leave"));
            // Leaving turns the place back into an AI player.
            game.Until(() => GameData.Player[1].playerType == PlayerType.AI, 60);
            Assert.Equal(PlayerStatus.Left_Game, GameData.Player[1].status);
        }

        // On player setup Down steps a colour to the previous free one and Up to the next
        [Fact]
        public void PlayerColourStepsDownAndUpThroughTheFreeColours()
        {
            HostRoom();
            GCColor first = GameData.Player[0].color;
            game.Press(Keys.Down);
            game.Press(Keys.Right);
            game.Press(Keys.Right);
            game.Press(Keys.Right);
            // On the colour, Down takes the previous free colour, and the Up below must bring back
            // the first one.
            game.Press(Keys.Down);
            Assert.NotEqual(first, GameData.Player[0].color);
            // The colour's name is shown in the Funds1 text.
            Assert.Equal(GameData.Player[0].color.ToString(), game.Text("Funds1"));
            game.Press(Keys.Up);
            Assert.Equal(first, GameData.Player[0].color);
        }

        // With no server the lobby shows why and tries again until one answers, also the host's room on entering
        // player setup
        [Fact]
        public void WithNoServerTheLobbySaysWhyAndTriesAgain()
        {
            // Stopped before the lobby screen opens, so the first request already finds no server.
            lobby.Stop();
            ToLobby(1);
            // The urlTest text reports the connection. Not showing "Idle" means it gives the
            // failure.
            Assert.DoesNotContain("Idle", game.Text("urlTest"));
            game.Press(Keys.Enter);
            // With no room id yet, Enter stays on the lobby screen.
            Assert.Equal(("gcNetworkScreen", "Enter Room"), (Screen, game.Text("Play")));
            lobby = new Lobby(address);
            lobby.Start();
            // Once a server answers again, the game opens its room without another key.
            game.Until(() => game.Text("Play") == "Enter Room " + NetworkFunctions.GetServerRoomID, 60);

            lobby.Stop();
            game.Press(Keys.Enter);
            Assert.Equal("gcSetupScreen", Screen);
            lobby = new Lobby(address);
            lobby.Start();
            // A new Lobby starts with no rooms, so the one room found here was published again by
            // the host after entering setup.
            game.Until(() => Rooms.Count == 1, 60);
        }

        // A room's title keeps its '&', and its parameters and the host's messages their brackets
        [Fact]
        public void JoinerReadsTitlesAndNamesWithAmpersandsAndBrackets()
        {
            // The '&' must not split the title inside the "&key=value" strings. The parameters
            // carry a saved game whose title has brackets.
            GameRoom room = ChooseRoom("Fish&Chips", GameData.gamePass,
                XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(new GameDataSave(true) { gameTitle = "Fish (to go)" }, null, true)));
            game.Press(Keys.Enter);
            Assert.Equal("gcSetupScreen", Screen);
            // A player name with brackets must come through the host's message unchanged.
            Send(room.roomID, "Host", new Players(GameData.GameColors[1]) { playerID = 102, Name = "Ann (2)", playerType = PlayerType.Multiplayer });
            game.Until(() => game.Text("Player2") == "Ann (2)", 60);
        }

        // Escape on the host's lobby screen closes its room on the server
        [Fact]
        public void HostLeavingTheLobbyClosesItsRoom()
        {
            ToLobby(1);
            // Waits until the room is open, since Escape can only close a room the server holds.
            game.Until(() => Rooms.Count == 1);
            game.Press(Keys.Escape);
            Assert.Equal("gcMenuScreen", Screen);
            Assert.Empty(Rooms);
        }

        #endregion
    }
}
