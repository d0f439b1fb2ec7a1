// Stand-in for the FlatRedBall engine (not available): FlatRedBall.Input. The keyboard reads MonoGame's keyboard (or
// Keyboard.SimulatedState when set); the pads read MonoGame's GamePad (or their own SimulatedState when set). While
// InputManager.CurrentFrameInputSuspended is true nothing is down, pushed or released and the sticks rest.
//
// Pad One also follows the keyboard through this fixed table (KeyButtons and KeySticks below):
//   Arrow keys          left stick (full tilt) and d-pad      I / K / J / L   right stick up / down / left / right
//   Space               A                                     Enter           Start
//   Left Shift          B                                     Escape          Back
//   X                   X                                     Y               Y
//   Q                   left shoulder                         E               right shoulder
//   Z                   left trigger                          C               right trigger
// In a race: arrows run and steer, Space jumps, Left Shift or E sprints, Q brakes, C aims and throws (I/J/K/L
// point the throw), Z throws the secondary, Enter or Escape pauses.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FlatRedBall.Math;

namespace FlatRedBall.Input
{
    public static class InputManager
    {
        public static bool CurrentFrameInputSuspended;

        public static KeyboardInput Keyboard { get; } = new KeyboardInput();

        public static Xbox360GamePad[] Xbox360GamePads { get; } = new Xbox360GamePad[]
        {
            new Xbox360GamePad(PlayerIndex.One), new Xbox360GamePad(PlayerIndex.Two),
            new Xbox360GamePad(PlayerIndex.Three), new Xbox360GamePad(PlayerIndex.Four)
        };

        internal static void Update()
        {
            Keyboard.Update();
            foreach (Xbox360GamePad pad in Xbox360GamePads)
            {
                pad.Update();
            }
        }
    }

    public class KeyboardInput
    {
        // when set, read instead of MonoGame's keyboard (tests feed keys this way)
        public KeyboardState? SimulatedState;
        internal KeyboardState mNow, mLast;
        bool mCleared;

        bool Ignored
        {
            get => mCleared || InputManager.CurrentFrameInputSuspended;
        }

        internal void Update()
        {
            mLast = mNow;
            mNow = SimulatedState ?? Microsoft.Xna.Framework.Input.Keyboard.GetState();
            mCleared = false;
        }

        public bool KeyDown(Keys key)
        {
            return !Ignored && mNow.IsKeyDown(key);
        }

        public bool KeyPushed(Keys key)
        {
            return KeyDown(key) && mLast.IsKeyUp(key);
        }

        // letters, digits and spaces pushed this frame
        public string GetStringTyped()
        {
            string typed = "";
            bool shift = KeyDown(Keys.LeftShift) || KeyDown(Keys.RightShift);
            foreach (Keys key in mNow.GetPressedKeys())
            {
                if (KeyPushed(key) && (key >= Keys.A && key <= Keys.Z || key >= Keys.D0 && key <= Keys.D9 || key == Keys.Space))
                {
                    typed += shift ? (char)key : char.ToLower((char)key);
                }
            }
            return typed;
        }

        // forgets this frame's input
        public void Clear()
        {
            mCleared = true;
        }
    }

    public class AnalogStick
    {
        internal Vector2 mPosition, mLastPosition;

        public Vector2 Position
        {
            get => InputManager.CurrentFrameInputSuspended ? Vector2.Zero : mPosition;
        }

        public double Magnitude
        {
            get => Position.Length();
        }

        // radians, 0..2π, counterclockwise from right
        public double Angle
        {
            get => MathFunctions.RegulateAngle((float)System.Math.Atan2(Position.Y, Position.X));
        }

        // the stick used as a d-pad: pushed past half way in the direction this frame, not last frame
        public bool AsDPadPushed(Vector2 direction)
        {
            return Vector2.Dot(Position, direction) > .5f && Vector2.Dot(mLastPosition, direction) <= .5f;
        }
    }

    public class Xbox360GamePad
    {
        public enum Button
        {
            A, B, X, Y, LeftShoulder, RightShoulder, LeftTrigger, RightTrigger, Back, Start, DPadUp, DPadDown, DPadLeft, DPadRight
        }

        #region Key table (pad One)

        static readonly (Keys key, Button button)[] KeyButtons =
        {
            (Keys.Up, Button.DPadUp), (Keys.Down, Button.DPadDown), (Keys.Left, Button.DPadLeft), (Keys.Right, Button.DPadRight),
            (Keys.Space, Button.A), (Keys.LeftShift, Button.B), (Keys.X, Button.X), (Keys.Y, Button.Y),
            (Keys.Q, Button.LeftShoulder), (Keys.E, Button.RightShoulder), (Keys.Z, Button.LeftTrigger), (Keys.C, Button.RightTrigger),
            (Keys.Enter, Button.Start), (Keys.Escape, Button.Back)
        };

        static readonly (Keys key, Vector2 direction, bool right)[] KeySticks =
        {
            (Keys.Up, Vector2.UnitY, false), (Keys.Down, -Vector2.UnitY, false), (Keys.Left, -Vector2.UnitX, false), (Keys.Right, Vector2.UnitX, false),
            (Keys.I, Vector2.UnitY, true), (Keys.K, -Vector2.UnitY, true), (Keys.J, -Vector2.UnitX, true), (Keys.L, Vector2.UnitX, true)
        };

        #endregion

        // when set, read instead of MonoGame's GamePad (tests set pads this way)
        public GamePadState? SimulatedState;
        readonly PlayerIndex mIndex;
        int mNow, mLast;

        public AnalogStick LeftStick { get; } = new AnalogStick();
        public AnalogStick RightStick { get; } = new AnalogStick();

        internal Xbox360GamePad(PlayerIndex index)
        {
            mIndex = index;
        }

        internal void Update()
        {
            GamePadState state = SimulatedState ?? GamePad.GetState(mIndex);
            bool[] down =
            {
                state.Buttons.A == ButtonState.Pressed, state.Buttons.B == ButtonState.Pressed,
                state.Buttons.X == ButtonState.Pressed, state.Buttons.Y == ButtonState.Pressed,
                state.Buttons.LeftShoulder == ButtonState.Pressed, state.Buttons.RightShoulder == ButtonState.Pressed,
                state.Triggers.Left > 0.5f, state.Triggers.Right > 0.5f,
                state.Buttons.Back == ButtonState.Pressed, state.Buttons.Start == ButtonState.Pressed,
                state.DPad.Up == ButtonState.Pressed, state.DPad.Down == ButtonState.Pressed,
                state.DPad.Left == ButtonState.Pressed, state.DPad.Right == ButtonState.Pressed
            };
            Vector2 left = state.ThumbSticks.Left, right = state.ThumbSticks.Right;
            if (mIndex == PlayerIndex.One)
            {
                KeyboardState keys = InputManager.Keyboard.mNow;
                foreach ((Keys key, Button button) entry in KeyButtons)
                {
                    down[(int)entry.button] |= keys.IsKeyDown(entry.key);
                }
                foreach ((Keys key, Vector2 direction, bool right) entry in KeySticks)
                {
                    if (keys.IsKeyDown(entry.key))
                    {
                        if (entry.right)
                        {
                            right += entry.direction;
                        }
                        else
                        {
                            left += entry.direction;
                        }
                    }
                }
            }
            mLast = mNow;
            mNow = 0;
            for (int i = 0; i < down.Length; i++)
            {
                mNow |= down[i] ? 1 << i : 0;
            }
            LeftStick.mLastPosition = LeftStick.mPosition;
            LeftStick.mPosition = left.Length() > 1 ? Vector2.Normalize(left) : left;
            RightStick.mPosition = right.Length() > 1 ? Vector2.Normalize(right) : right;
        }

        public bool ButtonDown(Button button)
        {
            return !InputManager.CurrentFrameInputSuspended && (mNow & 1 << (int)button) != 0;
        }

        public bool ButtonPushed(Button button)
        {
            return ButtonDown(button) && (mLast & 1 << (int)button) == 0;
        }

        public bool ButtonReleased(Button button)
        {
            return !InputManager.CurrentFrameInputSuspended && (mNow & 1 << (int)button) == 0 && (mLast & 1 << (int)button) != 0;
        }
    }
}
