// Replacement of the maker's library (Maximinus): a Catmull-Rom path through points, walked by
// distance ratio.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public class SplineTraj
    {
        private const int Steps = 16;
        private readonly Vector2[] points;
        // Path length at each of Steps samples per segment.
        private readonly float[] distances;

        public float Length { get; private set; }

        // The curve runs from points[1] to points[Count - 2]: the first and last points only shape it.
        public SplineTraj(List<Point> points)
        {
            this.points = points.Select(p => p.ToVector2()).ToArray();
            distances = new float[(this.points.Length - 3) * Steps + 1];
            for (int i = 1; i < distances.Length; i++)
                distances[i] = distances[i - 1] + Vector2.Distance(At((i - 1f) / Steps), At((float)i / Steps));
            Length = distances[distances.Length - 1];
        }

        // s counts segments from points[1].
        private Vector2 At(float s)
        {
            int k = Math.Min((int)s, points.Length - 4);
            return Vector2.CatmullRom(points[k], points[k + 1], points[k + 2], points[k + 3], s - k);
        }

        // ratio 0 is at the start, 1 at the end, and equal steps of ratio cover equal distances.
        public Vector2 GetByRatio2D(float ratio)
        {
            float d = ratio * Length;
            int i = 1;
            while (i < distances.Length - 1 && distances[i] < d)
                i++;
            float span = distances[i] - distances[i - 1];
            float t = span > 0 ? (d - distances[i - 1]) / span : 0;
            return At((i - 1 + t) / Steps);
        }
    }
}
