using System.Linq;

namespace LORDELIO
{
    // Lookup tables for the texts the HUD and the screens show every frame.
    public static class Strings
    {
        public static string[] singleDigits = Enumerable.Range(0, 100).Select(n => n.ToString()).ToArray();
        // long enough for coin counts (100 a coin) and editor counts
        public static string[] doubleDigits = Enumerable.Range(0, 100000).Select(n => n.ToString("00")).ToArray();
        public static string[] Player = Enumerable.Range(0, 13).Select(n => "Player" + n).ToArray();
        public static string[] laps = Enumerable.Range(0, 12).Select(n => "Lap " + n).ToArray();

        public static string bestLap = "Best Lap!";
        public static string finished = "Finished!";
        public static string perfect = "Perfect!";
        public static string great = "Great!";
        public static string good = "Good!";
        public static string of = "of";
        public static string period = ".";
        public static string colon = ":";
        public static string race = "Race";
        public static string best = "Best";
    }
}
