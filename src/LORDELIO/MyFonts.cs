using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Graphics;

namespace LORDELIO
{
    // The game's four bitmap fonts, loaded once at start-up (placeholders when the content is missing).
    public static class MyFonts
    {
        static Dictionary<string, BitmapFont> fonts = new Dictionary<string, BitmapFont>();

        public static void Initialize()
        {
            foreach (string name in new string[] { "Traktor", "GingerMint", "Arial", "DryGultchBlack" })
            {
                fonts[name] = FlatRedBallServices.Load<BitmapFont>("Content\\" + name);
            }
        }

        public static BitmapFont FindByName(string name)
        {
            return fonts[name];
        }
    }
}
