using System.Collections.Generic;
using System.Linq;
using FlatRedBall.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LORDELIO
{
    // Keyboard keys and their game pad equivalents, read through FlatRedBall's InputManager.
    public static class ControllerInput
    {
        // (int)PlayerIndex of the pads the players have taken
        public static List<int> usedControllers = new List<int>();

        static Keys[] menuKeys = { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Enter, Keys.Escape };

        // True on the frame that pad's equivalent of the key (d-pad or left stick for the arrows) was pushed.
        public static bool IsEquivalentPressed(Keys key, PlayerIndex index)
        {
            Xbox360GamePad pad = InputManager.Xbox360GamePads[(int)index];
            switch (key)
            {
                case Keys.Up:
                    return pad.ButtonPushed(Xbox360GamePad.Button.DPadUp) || pad.LeftStick.AsDPadPushed(Vector2.UnitY);
                case Keys.Down:
                    return pad.ButtonPushed(Xbox360GamePad.Button.DPadDown) || pad.LeftStick.AsDPadPushed(-Vector2.UnitY);
                case Keys.Left:
                    return pad.ButtonPushed(Xbox360GamePad.Button.DPadLeft) || pad.LeftStick.AsDPadPushed(-Vector2.UnitX);
                case Keys.Right:
                    return pad.ButtonPushed(Xbox360GamePad.Button.DPadRight) || pad.LeftStick.AsDPadPushed(Vector2.UnitX);
                case Keys.Enter:
                    return pad.ButtonPushed(Xbox360GamePad.Button.A) || pad.ButtonPushed(Xbox360GamePad.Button.Start);
                case Keys.Escape:
                case Keys.Back:
                    return pad.ButtonPushed(Xbox360GamePad.Button.Back) || pad.ButtonPushed(Xbox360GamePad.Button.B);
            }
            return false;
        }

        // Controller.Any: the keyboard key itself or any pad's equivalent.
        public static bool IsEquivalentPressed(Keys key, Controller controller)
        {
            return controller == Controller.Any &&
                (InputManager.Keyboard.KeyPushed(key) || Enumerable.Range(0, 4).Any(i => IsEquivalentPressed(key, (PlayerIndex)i)));
        }

        // The pad that pushed a menu key this frame drives the menu; with true, the game is played with it.
        public static void SetControllingPlayer(bool useController)
        {
            for (int i = 0; i < 4; i++)
            {
                if (menuKeys.Any(key => IsEquivalentPressed(key, (PlayerIndex)i)))
                {
                    GameData.controllingPlayer = (PlayerIndex)i;
                    break;
                }
            }
            if (useController)
            {
                GameData.usingController = true;
            }
        }
    }
}
