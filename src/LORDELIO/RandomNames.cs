using FlatRedBall;

namespace LORDELIO
{
    // Names for the AI skaters.
    public static class RandomNames
    {
        static string[] first = { "Ace", "Billie", "Casey", "Dusty", "Eddie", "Frankie", "Gus", "Holly", "Izzy", "Jules", "Kit", "Lou" };
        static string[] last = { "Blaze", "Carver", "Drift", "Edge", "Flip", "Grind", "Hawk", "Jumper", "Kicker", "Rails", "Slide", "Wheeler" };

        public static string GetFullName()
        {
            return first[FlatRedBallServices.Random.Next(first.Length)] + " " + last[FlatRedBallServices.Random.Next(last.Length)];
        }

        // A name none of the players made so far (count of them) has.
        public static string GetFullNameUnique(int count)
        {
            string name = GetFullName();
            while (GameData.Player.Exists(p => p.Name == name))
            {
                name = GetFullName();
            }
            return name;
        }
    }
}
