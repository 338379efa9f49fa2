// Replacement of the maker's library (Maximinus): black closing in on a point of the screen.
using System;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public static class FadeToBlack
    {
        // At ratio 0 the clear rectangle around center covers the whole screen; it shrinks
        // to nothing at ratio 1, where the screen is all black.
        public static void FadeRectangle(Drawing2D draw2D, Vector2 center, float ratio, float depth)
        {
            Point s = draw2D.ScreenSizePoint;
            float w = (1 - ratio) * Math.Max(center.X, s.X - center.X);
            float h = (1 - ratio) * Math.Max(center.Y, s.Y - center.Y);
            int l = Math.Max(0, (int)(center.X - w)), r = Math.Min(s.X, (int)Math.Ceiling(center.X + w));
            int t = Math.Max(0, (int)(center.Y - h)), b = Math.Min(s.Y, (int)Math.Ceiling(center.Y + h));
            Rectangle[] bands =
            {
                new Rectangle(0, 0, s.X, t), new Rectangle(0, b, s.X, s.Y - b),
                new Rectangle(0, t, l, b - t), new Rectangle(r, t, s.X - r, b - t)
            };
            foreach (Rectangle band in bands)
                draw2D.SpriteBatch.Draw(draw2D.BlankTex, band, null, Color.Black, 0, Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, depth);
        }
    }
}
