// Stand-in for a device this machine lacks, the game pad (not part of the maker's library):
// where player one has no pad connected, the keyboard plays that pad. Arrows: left stick and
// D-pad; Space: A; Enter: Start; Escape: Back; B, X, Y: B, X, Y; Q and E: left and right
// shoulder. Keyboard.GetState is only meaningful on the game thread, where input is read.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Maximinus
{
    public static class PadKeyboard
    {
        static readonly Keys[] keys = { Keys.Space, Keys.Enter, Keys.Escape, Keys.B, Keys.X, Keys.Y, Keys.Q, Keys.E };
        static readonly Buttons[] buttons = { Buttons.A, Buttons.Start, Buttons.Back, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftShoulder, Buttons.RightShoulder };

        public static GamePadState GetState(PlayerIndex player)
        {
            GamePadState pad = GamePad.GetState(player);
            if (pad.IsConnected || player != PlayerIndex.One)
                return pad;
            return FromKeys(Keyboard.GetState());
        }

        public static GamePadState FromKeys(KeyboardState k)
        {
            Buttons down = 0;
            for (int i = 0; i < keys.Length; i++)
                if (k.IsKeyDown(keys[i]))
                    down |= buttons[i];
            ButtonState up = State(k, Keys.Up), below = State(k, Keys.Down), left = State(k, Keys.Left), right = State(k, Keys.Right);
            Vector2 stick = new Vector2((int)right - (int)left, (int)up - (int)below);
            // A diagonal is a full push, as on a round stick.
            if (stick != Vector2.Zero)
                stick.Normalize();
            return new GamePadState(new GamePadThumbSticks(stick, Vector2.Zero), new GamePadTriggers(0, 0), new GamePadButtons(down),
                                    new GamePadDPad(up, below, left, right));
        }

        static ButtonState State(KeyboardState k, Keys key)
        {
            return k.IsKeyDown(key) ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
