using System.Collections.Generic;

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
            string sound = GameData.SoundVolume > 0 ? "Sound FX: ON" : "Sound FX: OFF";
            string venue = "Venue: " + GameData.GetVenue;
            string difficulty = "Difficulty: " + GameData.GetDifficulty;
            Menu.Clear();
            // Main's Sound text is refreshed by the screen on every load
            Menu.Add(new Menus("Main", "Play Now", "PlayNow", "Practice", "Practice", "Track Editor", "Editor",
                "Settings", "Settings", "How to Play", "How", "Credits", "Credits", "Sound FX: ON", "Sound", "Exit", "Exit"));
            Menu.Add(new Menus("Settings", sound, "Sound", venue, "Venues", difficulty, "Difficulty", "Back to Main", "Back"));
            Menu.Add(new Menus("Competition", "Player Setup", "PlayerSetup",
                "Number of Races: " + GameData.numRounds, "Races", "Number of Players: " + GameData.numPlayers, "Players",
                venue, "Venues", difficulty, "Difficulty",
                "Minimum Laps: " + GameData.MinLaps, "MinLaps", "Maximum Laps: " + GameData.MaxLaps, "MaxLaps",
                "Back to Main", "Back"));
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
