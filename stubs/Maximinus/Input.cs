// Replacement of the maker's library (Maximinus): menu input actions, the controlling pad and the
// pad states of the four players.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Maximinus
{
    public static partial class Utils
    {
        public class Input
        {
            public enum ActionMenu
            {
                Up, Down, Left, Right, Press, B, Start,
                MENU_SELECT = Press, MENU_BACK = B, MENU_CANCEL = Start
            }

            public enum PressOrRelease { Press, Release }

            public static readonly ActionMenu[] ActionMenuArray =
            {
                ActionMenu.Up, ActionMenu.Down, ActionMenu.Left, ActionMenu.Right, ActionMenu.Press, ActionMenu.B, ActionMenu.Start
            };

            // The controlling pad, once found.
            protected PlayerIndex playerIndex;
            public PlayerIndex PlayerIndex { get { return playerIndex; } }
            public bool PadIndexFound { get; protected set; }

            // A menu action fires on the update in which it goes down on the controlling pad.
            public bool ButtonEventTriggered(ActionMenu action)
            {
                return IsDown(Multiplayer.CurrentState(playerIndex), action) && !IsDown(Multiplayer.PreviousState(playerIndex), action);
            }

            // Whether action was already down on a pad in the update before, as when a button is held.
            public static bool WasDown(ActionMenu action)
            {
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    if (IsDown(Multiplayer.PreviousState(i), action))
                        return true;
                return false;
            }

            // Directions come from the D-pad or the left stick.
            static bool IsDown(GamePadState s, ActionMenu action)
            {
                switch (action)
                {
                    case ActionMenu.Up: return s.IsButtonDown(Buttons.DPadUp) || s.IsButtonDown(Buttons.LeftThumbstickUp);
                    case ActionMenu.Down: return s.IsButtonDown(Buttons.DPadDown) || s.IsButtonDown(Buttons.LeftThumbstickDown);
                    case ActionMenu.Left: return s.IsButtonDown(Buttons.DPadLeft) || s.IsButtonDown(Buttons.LeftThumbstickLeft);
                    case ActionMenu.Right: return s.IsButtonDown(Buttons.DPadRight) || s.IsButtonDown(Buttons.LeftThumbstickRight);
                    case ActionMenu.Press: return s.IsButtonDown(Buttons.A);
                    case ActionMenu.B: return s.IsButtonDown(Buttons.B);
                }
                return s.IsButtonDown(Buttons.Start);
            }
        }
    }

    public class InputV2 : Utils.Input
    {
        // The controlling pad's state, as read by GetCurrentState.
        protected GamePadState padState;

        // Until a pad is found, the first one on which A or Start is pressed becomes the
        // controlling pad. Says whether there is one.
        public bool UpdatePre(GameTime gameTime)
        {
            for (PlayerIndex i = PlayerIndex.One; !PadIndexFound && i <= PlayerIndex.Four; i++)
            {
                GamePadState s = PadKeyboard.GetState(i);
                if (s.IsButtonDown(Buttons.A) || s.IsButtonDown(Buttons.Start))
                {
                    playerIndex = i;
                    PadIndexFound = true;
                }
            }
            return PadIndexFound;
        }

        public void GetCurrentState()
        {
            Multiplayer.Read();
            padState = Multiplayer.CurrentState(playerIndex);
        }

        public void UpdatePreviousStates()
        {
            Multiplayer.KeepAsPrevious();
        }

        public static bool isPressed(GamePadState state, Buttons button)
        {
            return state.IsButtonDown(button);
        }

        public static bool justReleased(GamePadState current, GamePadState previous, Buttons button)
        {
            return current.IsButtonUp(button) && previous.IsButtonDown(button);
        }

        // The D-pad as a stick: up is +Y.
        public static Vector2 DPadVectorStatic(GamePadState state)
        {
            return new Vector2((state.DPad.Right == ButtonState.Pressed ? 1 : 0) - (state.DPad.Left == ButtonState.Pressed ? 1 : 0),
                               (state.DPad.Up == ButtonState.Pressed ? 1 : 0) - (state.DPad.Down == ButtonState.Pressed ? 1 : 0));
        }

        public bool XboxButtonIsPushed(Buttons button)
        {
            return padState.IsButtonDown(button);
        }

        // Read live, so a pad pulled out is seen even while input is not being handled.
        public bool SinglePadDisconnected
        {
            get { return PadIndexFound && !PadKeyboard.GetState(playerIndex).IsConnected; }
        }
    }

    // The pad states of the four players, read on the game thread by InputV2.GetCurrentState.
    public static class Multiplayer
    {
        static readonly GamePadState[] current = new GamePadState[4];
        static readonly GamePadState[] previous = new GamePadState[4];

        public static GamePadState CurrentState(PlayerIndex player)
        {
            return current[(int)player];
        }

        public static GamePadState PreviousState(PlayerIndex player)
        {
            return previous[(int)player];
        }

        internal static void Read()
        {
            for (int i = 0; i < 4; i++)
                current[i] = PadKeyboard.GetState((PlayerIndex)i);
        }

        internal static void KeepAsPrevious()
        {
            Array.Copy(current, previous, 4);
        }
    }
}
