/*
 * Carries a snapshot of GameData's match counters and settings as a plain object, so it can travel
 * as XML or as one comma-separated line and be applied on another machine. The bool constructor
 * copies from GameData's static fields, and UpdateGameDataFromSave writes the same fields back,
 * with gameMode passing through its display string in both directions. ToCSVString and GetFromCSV
 * share one fixed order of 24 fields. The terrain and scoring fields are carried in the save and
 * the CSV but are neither read from nor written to GameData.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace LORDELIO
{
    public class GameDataSave
    {
        public int gameInProgress = 0;//if any other player has started this match
        public int non_AI_left = 0;
        public int shotsLeftInRound = 0;
        public int curPlayerTurn = 0;
        public int curTankTurn = 0;
        public int curShot = 0;
        public int curNumPlayers = 0;
        public int curShotsTaken = 0;
        #region Variables Local
        #region Terrain
        public int volley = 3;
        public int simultaneous = 30;
        public int terrainSize = 640;
        public float terrainFlatness = 100;
        public int terrainRandomness = 10;
        #endregion Terrain

        #region GameData
        public int numRounds = 3;
        public int numPlayers = 8;
        public int shotsPerTurn = 1;
        #endregion GameData

        #region Player
        #region Score
        public int ScoreForKill = 1000;
        public int ScoreForDirectHit = 500;
        public int ScoreForWinningRound = 2500;//first time winning Round
        public float ScoreForDamageFactor = 10.0f;
        public int FundsFactor = 10;
        #endregion Score
        #region Race
        #endregion Race
        #endregion Player
        #endregion Variables Local

        public string gameMode = "";
        public string gameTitle = "";
        public int curRound = 1;

        #region Constructors
        public GameDataSave() { }
        /// <summary>
        /// Copies from GameData whatever the argument's value. Calling GetGameMode here also
        /// normalises GameData.gameMode as a side effect.
        /// </summary>
        public GameDataSave(bool pullFromGameData)
        {
            this.curNumPlayers = GameData.curNumPlayers;
            this.curPlayerTurn = GameData.curPlayerTurn;
            this.curRound = GameData.curRound;
            this.curShot = GameData.curShot;
            this.curShotsTaken = GameData.curShotsTaken;
            this.curTankTurn = GameData.curTankTurn;
            this.gameInProgress = GameData.gameInProgress;
            this.gameMode = GameData.GetGameMode();
            this.gameTitle = GameData.gameTitle;
            this.non_AI_left = GameData.non_AI_left;
            this.numPlayers = GameData.numPlayers;
            this.numRounds = GameData.numRounds;
            this.shotsPerTurn = GameData.shotsPerTurn;
            this.simultaneous = GameData.simultaneous;
            this.volley = GameData.volley;
        }
        #endregion Constructors

        #region Update
        /// <summary>
        /// Applies the snapshot to GameData. gameMode goes through GetGameMode(string), which
        /// throws if the stored name is not a GameMode, and by then the seven assignments before it
        /// have already taken effect.
        /// </summary>
        public void UpdateGameDataFromSave()
        {
            GameData.curNumPlayers = this.curNumPlayers;
            GameData.curPlayerTurn = this.curPlayerTurn;
            GameData.curRound = this.curRound;
            GameData.curShot = this.curShot;
            GameData.curShotsTaken = this.curShotsTaken;
            GameData.curTankTurn = this.curTankTurn;
            GameData.gameInProgress = this.gameInProgress;
            GameData.gameMode = GameData.GetGameMode(this.gameMode);
            GameData.gameTitle = this.gameTitle;
            GameData.non_AI_left = this.non_AI_left;
            GameData.numPlayers = this.numPlayers;
            GameData.numRounds = this.numRounds;
            GameData.shotsPerTurn = this.shotsPerTurn;
            GameData.simultaneous = this.simultaneous;
            GameData.volley = this.volley;
        }
        #endregion Update

        #region egg
        #region ToString
        /// <summary>
        /// The order here must match the indices in GetFromCSV. gameTitle escapes % first and then
        /// commas, so a title cannot split the line. Floats use the invariant culture, so a decimal
        /// comma from the current culture cannot add a field. gameMode is written unescaped.
        /// </summary>
        public string ToCSVString()
        {
            return
                curNumPlayers.ToString() + "," +
                curPlayerTurn.ToString() + "," +
                curRound.ToString() + "," +
                curShot.ToString() + "," +
                curShotsTaken.ToString() + "," +
                curTankTurn.ToString() + "," +
                FundsFactor.ToString() + "," +
                gameInProgress.ToString() + "," +
                gameMode + "," +
                gameTitle.Replace("%", "%25").Replace(",", "%2C") + "," +
                non_AI_left.ToString() + "," +
                numPlayers.ToString() + "," +
                numRounds.ToString() + "," +
                ScoreForDamageFactor.ToString(CultureInfo.InvariantCulture) + "," +
                ScoreForDirectHit.ToString() + "," +
                ScoreForKill.ToString() + "," +
                ScoreForWinningRound.ToString() + "," +
                shotsLeftInRound.ToString() + "," +
                shotsPerTurn.ToString() + "," +
                simultaneous.ToString() + "," +
                terrainFlatness.ToString(CultureInfo.InvariantCulture) + "," +
                terrainRandomness.ToString() + "," +
                terrainSize.ToString() + "," +
                volley.ToString();
        }
        #endregion ToString

        #region ParseFrom
        /// <summary>
        /// Reads the 24 fields by position. Too few fields throw IndexOutOfRangeException, and a
        /// non-number throws FormatException. Unescaping runs in the reverse order of ToCSVString:
        /// a title "%2C" is written as "%252C", decoding %2C first leaves it alone, and %25 then
        /// restores "%2C", whereas the other order would yield a comma.
        /// </summary>
        public static GameDataSave GetFromCSV(string csv)
        {
            string[] split = csv.Split(",".ToCharArray());
            return new GameDataSave() { curNumPlayers = int.Parse(split[0]), curPlayerTurn = int.Parse(split[1]), curRound = int.Parse(split[2]), curShot = int.Parse(split[3]), curShotsTaken = int.Parse(split[4]), curTankTurn = int.Parse(split[5]), FundsFactor = int.Parse(split[6]), gameInProgress = int.Parse(split[7]), gameMode = split[8], gameTitle = split[9].Replace("%2C", ",").Replace("%25", "%"), non_AI_left = int.Parse(split[10]), numPlayers = int.Parse(split[11]), numRounds = int.Parse(split[12]), ScoreForDamageFactor = float.Parse(split[13], CultureInfo.InvariantCulture), ScoreForDirectHit = int.Parse(split[14]), ScoreForKill = int.Parse(split[15]), ScoreForWinningRound = int.Parse(split[16]), shotsLeftInRound = int.Parse(split[17]), shotsPerTurn = int.Parse(split[18]), simultaneous = int.Parse(split[19]), terrainFlatness = float.Parse(split[20], CultureInfo.InvariantCulture), terrainRandomness = int.Parse(split[21]), terrainSize = int.Parse(split[22]), volley = int.Parse(split[23]) }; ;
        }
        #endregion ParseFrom
        #endregion egg

        /// <summary>
        /// Returns bracket-replaced XML, the form RoundMessage expects to wrap.
        /// </summary>
        public override string ToString()
        {
            return XmlFunctions.XmlSerialize(this, null, true);
        }
    }
}
