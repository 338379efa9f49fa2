// Stand-in for a device this machine lacks, the game pad (not part of the maker's library):
// where player one has no pad connected, the keyboard plays that pad. Arrows: the D-pad alone,
// as the game turns the ship once for each stick and once for the D-pad, and the map and menus
// read the D-pad too; Space: A; Enter: Start; Escape: Back; B, X, Y: B, X, Y; Q and E: left and
// right shoulder. Keyboard.GetState is only meaningful on the game thread, where input is read.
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
            return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(0, 0), new GamePadButtons(down),
                                    new GamePadDPad(State(k, Keys.Up), State(k, Keys.Down), State(k, Keys.Left), State(k, Keys.Right)));
        }

        static ButtonState State(KeyboardState k, Keys key)
        {
            return k.IsKeyDown(key) ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
