/*
 * Keeps the last ten messages for an on-screen console. Initialize adds a hidden text object,
 * Activity flips SHOW on a tilde push and redraws the joined messages, and DeInitialize removes
 * the text and hides the console. AddMessage works whether or not the text exists.
 */
using System.Collections.Generic;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using Microsoft.Xna.Framework.Input;

namespace LORDELIO
{
    // A small in-game message console: keeps the last messages; ~ shows or hides them on screens that call Activity.
    public class Console
    {
        List<string> messages = new List<string>();
        Text text;

        public bool SHOW { get; private set; }

        public void Initialize()
        {
            text = TextManager.AddText(new Text());
            text.Visible = false;
        }

        public void Activity()
        {
            if (InputManager.Keyboard.KeyPushed(Keys.OemTilde))
            {
                SHOW = !SHOW;
            }
            // Before Initialize or after DeInitialize, the key still flips SHOW but nothing is
            // shown.
            if (text != null)
            {
                text.Visible = SHOW;
                text.DisplayText = string.Join("\n", messages);
            }
        }

        public void DeInitialize()
        {
            if (text != null)
            {
                TextManager.RemoveText(text);
                text = null;
            }
            SHOW = false;
        }

        public void AddMessage(string message)
        {
            messages.Add(message);
            // The eleventh message pushes out the oldest.
            if (messages.Count > 10)
            {
                messages.RemoveAt(0);
            }
        }
    }
}
