using System.Collections.Generic;
using System.Linq;

namespace LORDELIO
{
    // The menus gcMenuScreen shows. ProcessMenu picks a row by keywords in its DisplayText and rewrites rows found by Name.
    public class GameMenus
    {
        public List<Menus> Menu = new List<Menus>();

        // Runs first in GameData's static initialiser: the settings texts read defaults until Initialize runs again,
        // which the screen does before it shows Settings or Competition.
        public GameMenus()
        {
            Initialize();
        }

        public int FindMenuNumber(string name)
        {
            return Menu.FindIndex(m => m.Name == name);
        }

        // (Re)builds the menus, their texts from GameData's current values.
        public void Initialize()
        {
            string[] settings = { "Number of Races: " + GameData.numRounds, "Races",
                "Number of Players: " + GameData.numPlayers, "Players", "Venue: " + GameData.GetVenue, "Venues",
                "Difficulty: " + GameData.GetDifficulty, "Difficulty", "Minimum Laps: " + GameData.MinLaps, "MinLaps",
                "Maximum Laps: " + GameData.MaxLaps, "MaxLaps", "Back to Main", "Back" };
            Menu.Clear();
            // Main's Sound text is refreshed by the screen on every load
            Menu.Add(new Menus("Main", "Play Now", "PlayNow", "Practice", "Practice", "Track Editor", "Editor",
                "Settings", "Settings", "How to Play", "How", "Credits", "Credits", "Sound FX: ON", "Sound", "Exit", "Exit"));
            Menu.Add(new Menus("Settings", new[] { "Game Type: " + GameData.GetGameType(), "GameType" }.Concat(settings).ToArray()));
            Menu.Add(new Menus("Competition", new[] { "Player Setup", "PlayerSetup" }.Concat(settings).ToArray()));
        }
    }

    public class Menus
    {
        public string Name;
        public List<MenuItem> items = new List<MenuItem>();

        // texts: DisplayText, Name pairs
        public Menus(string name, params string[] texts)
        {
            Name = name;
            for (int i = 0; i < texts.Length; i += 2)
            {
                items.Add(new MenuItem { DisplayText = texts[i], Name = texts[i + 1] });
            }
        }
    }

    public class MenuItem
    {
        public string DisplayText;
        public string Name;
    }
}
