namespace LORDELIO
{
    // The race being run: its settings (copied from Competition.RaceInfo by SetupCurrentRace), its track and its clock.
    public static class Race
    {
        #region Settings
        public static int trackNumber;
        public static track Track;
        public static TrackDirection direction = TrackDirection.Normal;
        public static Venue venue = Venue.Matterhorn; // avatars are built before the first race
        public static int laps = 1;
        public static int primaryAmmoPerLap, secondaryAmmoPerLap, boostersPerLap;
        public static int NumberOfPowerUps; // percent
        public static float boosterPercent, primaryAmmoPercent, secondaryAmmoPercent; // the rest are coins
        #endregion

        #region Clock
        public static bool startedRace, raceFinished;
        public static double raceStart = -4; // counts up to 0, then holds the start time
        public static double raceFinishedTime = double.MaxValue;
        public static double curRaceTime;
        #endregion
    }
}
