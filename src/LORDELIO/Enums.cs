namespace LORDELIO
{
    #region Game

    // Local lowest, Observe_Network highest: GameData.GetGameType wraps out-of-range values to them.
    public enum GameType { Local, Host_Network, Join_Network, Observe_Network }

    // Single_Shot = 0, Simultaneous = 1 (network games allow only <= 1), Battle highest; names are the display names.
    public enum GameMode { Single_Shot, Simultaneous, Volley, Simultaneous_Volley, Battle }

    public enum GameStatus
    {
        Loading, NetworkSetup, PlayerSetup, PlayerOptions, Purchasing, LoadingRound, Playing, Pausing,
        BetweenRounds, BetweenRoundsTime, BetweenRoundsScore, BetweenRoundsTotal, BetweenRoundsUpgrade,
        BetweenRoundsNextRound, EndOfGame
    }

    public enum GameDataUpdate { Idle }

    // GameData.SetVenue cycles 0..2; value 0 gives the avatars their ball.
    public enum Venue { Matterhorn, Fiji, Random, Cyprus, Denali }

    // Numbered 1..5: clamped, cycled and used in formulas.
    public enum Ranking { Highschool = 1, College, Amateur, Professional, Champion }

    public enum NetworkStatus { Idle, Choose_Game_Room, Setting_Host_options, Entering_Player_Setup, Host_Setting_up_Level }

    #endregion

    #region Players

    public enum PlayerSort { None, Score, Funds, Destroyed, RaceScore, RaceTime, HumanScore }

    public enum PlayerType { Local, AI, Host, Multiplayer, Observer }

    public enum PlayerStatus { Unknown, Idle, Waiting_For_Players, Waiting_For_Host, Ready, Left_Game }

    // Exactly 21 values; the first five are the avatar's own sounds (AvatarSounds.Play).
    public enum PlayerSounds
    {
        JumpStart, JumpUp, JumpDown, almostFinished, almostFinishedRace, Finished, Ready, Start, BestLap, Booster,
        Endurance, Fall, Hit, pickupBooster, pickupCoin, pickupPrimary, pickupSecondary, Secondary, StartThrow,
        Throw, Throw2
    }

    public enum PowerUpType { Boost, Coin, PrimaryAmmo, SecondaryAmmo, Random }

    #endregion

    #region Input and Guide

    // None is the idle value (not Unknown).
    public enum GuideScreen { None, ShowSignIn, ShowMarketplace, Unknown }

    public enum Controller { None, Any }

    #endregion

    #region Track

    public enum TrackDirection { Normal }

    public enum TrackEditorSelection { None, Point, Extended, Inner, Outer }

    #endregion
}
