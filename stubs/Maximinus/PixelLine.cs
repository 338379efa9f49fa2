// Replacement of the maker's library (Maximinus): the cells of a line between two cells (Bresenham).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public class PixelLine
    {
        // From a to b, both included.
        public List<Point> Points = new List<Point>();

        public PixelLine(Point a, Point b)
        {
            Reset(a, b);
        }

        public void Reset(Point a, Point b)
        {
            Points.Clear();
            int dx = Math.Abs(b.X - a.X), dy = -Math.Abs(b.Y - a.Y);
            int sx = Math.Sign(b.X - a.X), sy = Math.Sign(b.Y - a.Y);
            int error = dx + dy;
            var p = a;
            while (true)
            {
                Points.Add(p);
                if (p == b)
                    return;
                int e2 = 2 * error;
                if (e2 >= dy)
                {
                    error += dy;
                    p.X += sx;
                }
                if (e2 <= dx)
                {
                    error += dx;
                    p.Y += sy;
                }
            }
        }
    }
}
