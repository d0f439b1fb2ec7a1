/*
 * Describes the races of a competition and builds them. Each RaceEntry holds one race's settings,
 * and SetupCurrentRace copies them into the static Race and resets its clock. Competition makes
 * either a practice, which is a single entry on the list's first track, or a championship of
 * random tracks, venues and lap counts. Both reset curRace to 0.
 */
using System;
using System.Collections.Generic;
using FlatRedBall;

namespace LORDELIO
{
    // One race of a competition.
    public class RaceEntry
    {
        public string name;
        public Venue venue;
        /// <summary>
        /// trackNumber stays 0 unless it is set, which is how a practice lands on the list's first
        /// track.
        /// </summary>
        public int trackNumber, laps = 1;
        public int primaryAmmoPerLap = 2, secondaryAmmoPerLap = 1, boostersPerLap = 2;
        public int NumberOfPowerUps = 50;
        public float boosterPercent = .2f, primaryAmmoPercent = .2f, secondaryAmmoPercent = .1f;
        public TrackDirection direction = TrackDirection.Normal;
        public float distance;

        public void SetupCurrentRace()
        {
            Race.trackNumber = trackNumber;
            Race.venue = venue;
            Race.direction = direction;
            Race.laps = laps;
            Race.primaryAmmoPerLap = primaryAmmoPerLap;
            Race.secondaryAmmoPerLap = secondaryAmmoPerLap;
            Race.boostersPerLap = boostersPerLap;
            Race.NumberOfPowerUps = NumberOfPowerUps;
            Race.boosterPercent = boosterPercent;
            Race.primaryAmmoPercent = primaryAmmoPercent;
            Race.secondaryAmmoPercent = secondaryAmmoPercent;

            // Clearing the flags and setting raceFinishedTime back to MaxValue keeps the next race
            // from starting out already finished.
            Race.startedRace = false;
            Race.raceFinished = false;
            Race.raceStart = -4;
            Race.raceFinishedTime = double.MaxValue;
            Race.curRaceTime = 0;
        }
    }

    // The races of the game in progress (a practice is a competition of one race on the tutorial track).
    public static class Competition
    {
        public static string Name = "";
        public static int numRaces, curRace;
        public static List<RaceEntry> RaceInfo = new List<RaceEntry>();

        /// <summary>
        /// Matterhorn and Fiji are kept, while Random, Cyprus and Denali all become one of those
        /// two at even odds.
        /// </summary>
        static Venue PickVenue(Venue venue)
        {
            if (venue == Venue.Matterhorn || venue == Venue.Fiji) return venue;
            return FlatRedBallServices.Random.Next(2) == 0 ? Venue.Matterhorn : Venue.Fiji;
        }

        public static void MakeRandomPractice(Ranking difficulty, Venue venue)
        {
            RaceEntry r = new RaceEntry();
            r.name = TrackSet.customList[0].Name;
            r.venue = PickVenue(venue);
            // A practice gets 100 power-ups, twice the default of 50.
            r.NumberOfPowerUps = 100;

            Name = "Practice";
            RaceInfo = new List<RaceEntry>();
            RaceInfo.Add(r);
            numRaces = 1;
            curRace = 0;
        }

        public static void MakeRandomCompetition(int races, Ranking difficulty, Venue venue, int minLaps, int maxLaps)
        {
            Name = difficulty + " Championship";
            RaceInfo = new List<RaceEntry>();
            for (int i = 0; i < races; i++)
            {
                RaceEntry r = new RaceEntry();
                // Next(Count - 1) gives 0..Count-2, so the tracks picked run 1..Count-1 and track
                // 0 is never drawn; with 5 tracks the result is 1 to 4. The list needs at least
                // two tracks.
                r.trackNumber = 1 + FlatRedBallServices.Random.Next(TrackSet.customList.Count - 1);
                r.name = "Race " + (i + 1) + ": " + TrackSet.customList[r.trackNumber].Name;
                r.venue = PickVenue(venue);
                // Random.Next excludes its upper bound, hence the + 1: minLaps 2 and maxLaps 4
                // give 2, 3 or 4.
                r.laps = FlatRedBallServices.Random.Next(minLaps, maxLaps + 1);
                RaceInfo.Add(r);
            }
            numRaces = races;
            curRace = 0;
        }

        // Scores and totals are summed by MyAvatar.CalculateScoresAndBonuses; nothing more is kept here.
        public static void UpdateStatistics()
        {
        }
    }
}
