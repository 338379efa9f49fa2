/*
 * Draws the level loading screen on each frame and publishes InTransition, which the level loading
 * thread in Levels waits on. Draw clears InTransition first. During the menu-off transition it
 * fades a rectangle from the selected level's position and resets its own fade state. Otherwise,
 * while a level loads outside the menu or while DisableTimer runs, it fades the overlay in. It
 * then draws a dot circling the Load1 graphic and progress dots from LevelReader.LoadStatus, and
 * slides everything away as DisableTimer runs.
 */
using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceDataTypes;

namespace Space
{
    public class LoadScreen
    {
        #region Members

        /// <summary>
        /// -1 marks that the current loading screen has not started yet. The first loading frame
        /// stores the time, and the menu transition resets it.
        /// </summary>
        static double startTime = -1d;
        public static Timer DisableTimer = new Timer();
        static float alpha = 0f;
        public static bool InTransition = false;
        static Vector2[] dotOffset = { Vector2.UnitX * 5f, Vector2.UnitX * 6f, Vector2.UnitX * 7f, Vector2.UnitX * 8f, new Vector2(10, 1f), new Vector2(11, 1f), new Vector2(12, 2f),        new Vector2(13, 3f), new Vector2(13, 4f),       new Vector2(14, 5f), new Vector2(14, 6f), new Vector2(14, 7f), new Vector2(14, 8f),     new Vector2(13, 10f), new Vector2(13, 11f),     new Vector2(12, 12f), new Vector2(11, 13f), new Vector2(10, 13f), new Vector2(9, 14f), new Vector2(8, 14f), new Vector2(7, 14f), new Vector2(6, 14f), new Vector2(5, 14f), new Vector2(4, 13f), new Vector2(3, 13f), new Vector2(2, 12f), new Vector2(1, 11f), new Vector2(1, 10f), Vector2.UnitY * 9f, Vector2.UnitY * 8f, Vector2.UnitY * 7f, Vector2.UnitY * 6f, Vector2.UnitY * 5f, new Vector2(1f, 4f), new Vector2(1, 3f), new Vector2(2f, 2f), new Vector2(3, 1f), new Vector2(4, 1f) };
        #endregion
        #region Update and Draw

        public static void Draw()
        {
            InTransition = false;
            if (GameState.TransitionMenuOff)
            {
                startTime = -1d;
                alpha = 0f;
                // The square root eases the fade: with half the timer remaining, a ratio of 0.5
                // becomes about 0.71.
                float ratio = 1f - GameState.TransitionMenuTimer.RemainingRatio(Updates.gameTime);
                ratio = (float)Math.Sqrt(ratio);
                Maximinus.FadeToBlack.FadeRectangle(Statics.draw2D, Draws.levelChoosePositions[Updates.MenuSelection], ratio, 0f);
                return;
            }
            // && binds tighter than ||, so this branch runs while loading outside the menu, or
            // whenever DisableTimer is running.
            if (!GameState.InMenu && Levels.Loading || DisableTimer.Started)
            {
                alpha = Utils.incrementRatio(alpha, 20);
                // InTransition is true only on frames where alpha has reached exactly 1, since
                // Draw clears it at the start of every call.
                InTransition = alpha == 1f;
                if (startTime == -1d)
                    startTime = Updates.gameTime.TotalGameTime.TotalSeconds;
                Vector2 centerPos = new Vector2(Statics.draw2D.ScreenSize.X * 0.3f, Statics.draw2D.ScreenSize.Y * 0.4f);

                float ratio = 0f;
                if (DisableTimer.Started)
                {
                    // As the elapsed ratio rises, the loading graphics slide half a screen left
                    // and the how-to image moves from X 640 toward 1280. The fade rectangle's
                    // strength drops from 1 toward 0 at the same time.
                    ratio = (float)Math.Sqrt(DisableTimer.ElapsedRatio(Updates.gameTime));
                    centerPos.X = MathHelper.Lerp(centerPos.X, centerPos.X - (Statics.draw2D.ScreenSize.X * 0.5f), ratio);
                }
                Maximinus.FadeToBlack.FadeRectangle(Statics.draw2D, Statics.draw2D.ScreenSize * 0.5f, 1-ratio, 0.02f);
                Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ScreenHowto, Vector2.UnitX * MathHelper.Lerp(640, 1280, ratio), null, Utils.ColorWithAlpha(Color.White, alpha), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.0f);
                Statics.draw2D.SpriteBatch.Draw(Statics.Textures.Load1.Tex, centerPos, null, Utils.ColorWithAlpha(Color.White, alpha), 0f, Statics.Textures.Load1.Origin, 1f, SpriteEffects.None, 0.01f);
                // Steps the dot around the outline at 10 positions per second from startTime and
                // wraps with %.
                int offset = ((int)((Updates.gameTime.TotalGameTime.TotalSeconds - startTime) * 10)) % dotOffset.Length;
                // The origin is Load1's origin, because Dot's origin is multiplied by 0. dotOffset
                // is therefore measured in dot widths from the same point as the Load1 graphic.
                Statics.draw2D.SpriteBatch.Draw(Statics.Textures.Dot.Tex, centerPos + dotOffset[offset] * Statics.Textures.Dot.Tex.Width, null, Utils.ColorWithAlpha(Color.Red, alpha), 0f, Statics.Textures.Dot.Origin * 0 + Statics.Textures.Load1.Origin, 1f, SpriteEffects.None, 0f);
                centerPos.Y += Statics.draw2D.ScreenSize.Y * 0.125f;
                Statics.draw2D.SpriteBatch.Draw(Statics.Textures.Load2.Tex, centerPos + Vector2.UnitY * Statics.Textures.Dot.Tex.Height / 2f, null, Utils.ColorWithAlpha(Color.White, alpha), 0f, Statics.Textures.Load2.Origin, 1f, SpriteEffects.None, 0f);
                // Draws one column of two stacked dots per LevelReader.LoadStatus step. Columns
                // are one dot width apart, starting 1.5 widths in.
                for (int i = 0; i < LevelReader.LoadStatus; i++)
                {
                    Statics.draw2D.SpriteBatch.Draw(Statics.Textures.Dot.Tex, centerPos + Vector2.UnitX * (Statics.Textures.Dot.Tex.Width * (i + 1.5f) - Statics.Textures.Load2.Origin.X), null, Utils.ColorWithAlpha(Color.Red, alpha), 0f, Statics.Textures.Dot.Origin, 1f, SpriteEffects.None, 0f);
                    Statics.draw2D.SpriteBatch.Draw(Statics.Textures.Dot.Tex, centerPos + Vector2.UnitX * (Statics.Textures.Dot.Tex.Width * (i + 1.5f) - Statics.Textures.Load2.Origin.X) + Vector2.UnitY * Statics.Textures.Dot.Tex.Height, null, Utils.ColorWithAlpha(Color.Red, alpha), 0f, Statics.Textures.Dot.Origin, 1f, SpriteEffects.None, 0f);
                }
                // Once the slide completes the timer stops, which ends this branch unless a level
                // is still loading.
                if (ratio >= 1f)
                    DisableTimer.Stop();
            }
        }
        #endregion
    }
}
