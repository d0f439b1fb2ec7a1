using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace LORDELIO
{
    // The Guide flow: which Guide pane the game opened last, until a screen clears it.
    public static class GuideState
    {
        public static GuideScreen curGuide = GuideScreen.None;
        public static string lastChange = "";
        // Guide.IsVisible of the last frame, kept by Game1
        public static bool wasVisible;

        public static void RunGuideScreen(GuideScreen screen, Controller controller, object state = null)
        {
            RunGuideScreen(screen, GameData.controllingPlayer, state);
        }

        // Opens the pane unless one is up already.
        public static void RunGuideScreen(GuideScreen screen, PlayerIndex player, object state = null)
        {
            if (!Guide.IsVisible)
            {
                if (screen == GuideScreen.ShowSignIn)
                {
                    Guide.ShowSignIn(1, false);
                }
                else if (screen == GuideScreen.ShowMarketplace)
                {
                    Guide.ShowMarketplace(player);
                }
            }
            curGuide = screen;
        }

        public static void ClearGuideScreen(GuideScreen screen)
        {
            curGuide = GuideScreen.None;
        }
    }
}
