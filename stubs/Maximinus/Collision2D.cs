// Replacement of the maker's library (Maximinus): per-pixel collision of two masks in world space.
using System;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public static class Collision2D
    {
        public static bool IntersectPixels(Rectangle rectA, bool[] dataA, Rectangle rectB, bool[] dataB)
        {
            var contact = Point.Zero;
            return IntersectPixels(rectA, dataA, rectB, dataB, Vector2.Zero, ref contact, false);
        }

        public static bool IntersectPixels(Rectangle rectA, bool[] dataA, Rectangle rectB, bool[] dataB,
                                           Vector2 motion, ref Point contact, bool firstAlongMotion)
        {
            return Intersect(rectA, i => dataA[i], rectB, dataB, motion, ref contact, firstAlongMotion);
        }

        public static bool IntersectPixels(Rectangle rectA, Color[] dataA, Rectangle rectB, bool[] dataB,
                                           Vector2 motion, ref Point contact, bool firstAlongMotion)
        {
            return Intersect(rectA, i => dataA[i].A != 0, rectB, dataB, motion, ref contact, firstAlongMotion);
        }

        // Each mask row is as wide as its rectangle. The contact is in rectA's own coordinates: the
        // first overlap found, or with firstAlongMotion the one B meets first moving along motion.
        private static bool Intersect(Rectangle rectA, Func<int, bool> solidA, Rectangle rectB, bool[] dataB,
                                      Vector2 motion, ref Point contact, bool firstAlongMotion)
        {
            var overlap = Rectangle.Intersect(rectA, rectB);
            bool found = false;
            float best = 0;
            for (int y = overlap.Top; y < overlap.Bottom; y++)
            {
                for (int x = overlap.Left; x < overlap.Right; x++)
                {
                    if (!dataB[(y - rectB.Top) * rectB.Width + x - rectB.Left]
                        || !solidA((y - rectA.Top) * rectA.Width + x - rectA.Left))
                        continue;
                    float along = x * motion.X + y * motion.Y;
                    if (!found || along < best)
                    {
                        contact = new Point(x - rectA.Left, y - rectA.Top);
                        best = along;
                    }
                    found = true;
                    if (!firstAlongMotion)
                        return true;
                }
            }
            return found;
        }
    }
}
