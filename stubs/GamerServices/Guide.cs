// Stand-in for XNA's Xbox Live Guide (Microsoft.Xna.Framework.GamerServices), which does not exist off the Xbox:
// panes (sign-in, marketplace, message box) only open and close again on the next GamerServicesComponent update;
// billing can't be had, so the game always answers unpaid (trial) unless a test sets SimulateTrialMode = false.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Alert
    }

    public static class Guide
    {
        #region Fields

        // for tests only: the game itself never changes it
        public static bool SimulateTrialMode = true;

        #endregion

        #region Properties

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        // true while a pane is open
        public static bool IsVisible { get; internal set; }

        #endregion

        #region Methods

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            IsVisible = true;
            return Task.CompletedTask;
        }

        // signs in one local profile at the first free PlayerIndex, named "Player <pad>-<process id>" so that no other
        // running game has the same gamertag, as on Xbox Live
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            IsVisible = true;
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (!Gamer.SignedInGamers.Exists(g => g.PlayerIndex == index))
                {
                    Gamer.SignedInGamers.Add(new SignedInGamer("Player " + ((int)index + 1) + "-" + Environment.ProcessId, index));
                    return;
                }
            }
        }

        // opens the pane; nothing is bought
        public static void ShowMarketplace(PlayerIndex player)
        {
            IsVisible = true;
        }

        #endregion
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        // open panes close
        public override void Update(GameTime gameTime)
        {
            Guide.IsVisible = false;
        }
    }
}
