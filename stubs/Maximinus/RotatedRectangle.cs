// Replacement of the maker's library (Maximinus): a rectangle turned about an origin, tested
// against another by separating axes.
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public struct RotatedRectangle
    {
        public enum RotationOrigin { Center }

        private Vector2 c0, c1, c2, c3;

        // origin is the world point the rectangle turns about.
        public RotatedRectangle(Rectangle rect, float rotation, Vector2 origin)
        {
            var turn = Matrix.CreateTranslation(-origin.X, -origin.Y, 0) * Matrix.CreateRotationZ(rotation)
                       * Matrix.CreateTranslation(origin.X, origin.Y, 0);
            c0 = Vector2.Transform(new Vector2(rect.Left, rect.Top), turn);
            c1 = Vector2.Transform(new Vector2(rect.Right, rect.Top), turn);
            c2 = Vector2.Transform(new Vector2(rect.Right, rect.Bottom), turn);
            c3 = Vector2.Transform(new Vector2(rect.Left, rect.Bottom), turn);
        }

        public RotatedRectangle(Rectangle rect, float rotation, RotationOrigin origin)
            : this(rect, rotation, rect.Center.ToVector2())
        {
        }

        private Vector2[] Corners
        {
            get { return new[] { c0, c1, c2, c3 }; }
        }

        // point: the mean of the corners of each inside the other and of the edge crossings.
        public bool IntersectsWith(RotatedRectangle other, out Vector2? point)
        {
            point = null;
            var a = Corners;
            var b = other.Corners;
            foreach (var axis in new[] { a[1] - a[0], a[3] - a[0], b[1] - b[0], b[3] - b[0] })
            {
                var pa = a.Select(c => Vector2.Dot(c, axis)).ToArray();
                var pb = b.Select(c => Vector2.Dot(c, axis)).ToArray();
                if (pa.Max() < pb.Min() || pb.Max() < pa.Min())
                    return false;
            }
            var sum = Vector2.Zero;
            int n = 0;
            for (int i = 0; i < 4; i++)
            {
                if (Inside(b, a[i])) { sum += a[i]; n++; }
                if (Inside(a, b[i])) { sum += b[i]; n++; }
                for (int j = 0; j < 4; j++)
                {
                    Vector2 cross;
                    if (Crossing(a[i], a[(i + 1) % 4], b[j], b[(j + 1) % 4], out cross)) { sum += cross; n++; }
                }
            }
            point = n > 0 ? sum / n : (a[0] + a[2] + b[0] + b[2]) / 4;
            return true;
        }

        private static float Cross(Vector2 u, Vector2 v)
        {
            return u.X * v.Y - u.Y * v.X;
        }

        private static bool Inside(Vector2[] quad, Vector2 p)
        {
            bool neg = false, pos = false;
            for (int i = 0; i < 4; i++)
            {
                float s = Cross(quad[(i + 1) % 4] - quad[i], p - quad[i]);
                neg |= s < 0;
                pos |= s > 0;
            }
            return !(neg && pos);
        }

        private static bool Crossing(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out Vector2 at)
        {
            Vector2 r = p2 - p, s = q2 - q;
            float d = Cross(r, s);
            float t = d == 0 ? -1 : Cross(q - p, s) / d;
            float u = d == 0 ? -1 : Cross(q - p, r) / d;
            at = p + t * r;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }
    }
}
