// Tests of the collision rules the pawns and the ship rest on (replacement of the maker's library:
// Collision2D, RotatedRectangle, PixelLine, SplineTraj).
using System;
using System.Collections.Generic;
using System.Linq;
using Maximinus;
using Microsoft.Xna.Framework;
using Xunit;

namespace Space.Tests
{
    public class CollisionTests
    {
        static bool[] Solid(int n) { return Enumerable.Repeat(true, n).ToArray(); }

        [Fact]
        public void PixelsCollideOnlyWhereBothMasksAreSolid()
        {
            // A 4x4 colour mask solid only at (3, 2), transparent elsewhere.
            var a = new Rectangle(10, 10, 4, 4);
            var colors = new Color[16];
            colors[2 * 4 + 3] = Color.White;
            var contact = new Point(-1, -1);
            Assert.True(Collision2D.IntersectPixels(a, colors, new Rectangle(12, 11, 3, 3), Solid(9), Vector2.Zero, ref contact, false));
            Assert.Equal(new Point(3, 2), contact);
            // The rectangles overlap but the solid pixel of A is outside B.
            Assert.False(Collision2D.IntersectPixels(a, colors, new Rectangle(9, 9, 3, 3), Solid(9), Vector2.Zero, ref contact, false));
            // A bool mask is solid where true; the contact row index uses B's own width.
            var b = new bool[6];
            b[1 * 3 + 2] = true;
            Assert.True(Collision2D.IntersectPixels(new Rectangle(11, 12, 3, 2), b, a, Solid(16)));
            b[1 * 3 + 2] = false;
            Assert.False(Collision2D.IntersectPixels(new Rectangle(11, 12, 3, 2), b, a, Solid(16)));
        }

        [Fact]
        public void ContactIsTheFirstMetAlongTheMotion()
        {
            // A solid wall, and B overlapping it over columns 4 to 7 of the wall, rows 2 to 5.
            var wall = new Rectangle(100, 100, 10, 10);
            var b = new Rectangle(104, 102, 4, 4);
            var contact = Point.Zero;
            Collision2D.IntersectPixels(wall, Solid(100), b, Solid(16), new Vector2(1, 0), ref contact, true);
            Assert.Equal(new Point(4, 2), contact);
            Collision2D.IntersectPixels(wall, Solid(100), b, Solid(16), new Vector2(-1, 0), ref contact, true);
            Assert.Equal(new Point(7, 2), contact);
            Collision2D.IntersectPixels(wall, Solid(100), b, Solid(16), new Vector2(0, -1), ref contact, true);
            Assert.Equal(new Point(4, 5), contact);
            // Without the flag the motion is ignored.
            Collision2D.IntersectPixels(wall, Solid(100), b, Solid(16), new Vector2(-1, 0), ref contact, false);
            Assert.Equal(new Point(4, 2), contact);
        }

        [Fact]
        public void RotatedRectanglesIntersectByShapeNotBounds()
        {
            var square = new RotatedRectangle(new Rectangle(0, 0, 10, 10), 0, default(RotatedRectangle.RotationOrigin));
            Vector2? point;
            // A diamond (square turned 45° about its centre) whose bounds overlap the square, not its shape.
            var apart = new RotatedRectangle(new Rectangle(12, 12, 10, 10), MathHelper.PiOver4, default(RotatedRectangle.RotationOrigin));
            Assert.False(square.IntersectsWith(apart, out point));
            Assert.Null(point);
            // Closer, it covers the square's corner (10, 10): the point lies in the overlap.
            var touching = new RotatedRectangle(new Rectangle(8, 8, 10, 10), MathHelper.PiOver4, new Vector2(13, 13));
            Assert.True(square.IntersectsWith(touching, out point));
            Assert.InRange(point.Value.X, 8.9f, 10f);
            Assert.InRange(point.Value.Y, 8.9f, 10f);
            // A bar turned 90° about its top-left corner lies at x in [-2, 0].
            var bar = new RotatedRectangle(new Rectangle(0, 0, 10, 2), MathHelper.PiOver2, Vector2.Zero);
            var dot = new RotatedRectangle(new Rectangle(-2, 5, 1, 1), 0, default(RotatedRectangle.RotationOrigin));
            Assert.True(bar.IntersectsWith(dot, out point));
            Assert.False(bar.IntersectsWith(new RotatedRectangle(new Rectangle(5, 0, 1, 1), 0, default(RotatedRectangle.RotationOrigin)), out point));
        }

        [Fact]
        public void PixelLineHoldsEveryCellFromStartToEnd()
        {
            var line = new PixelLine(new Point(0, 0), new Point(5, -2));
            Assert.Equal(6, line.Points.Count);
            Assert.Equal(new Point(0, 0), line.Points[0]);
            Assert.Equal(new Point(5, -2), line.Points[5]);
            for (int i = 1; i < line.Points.Count; i++)
                Assert.Equal(1, line.Points[i].X - line.Points[i - 1].X);
            line.Reset(new Point(3, 4), new Point(3, 0));
            Assert.Equal(new[] { new Point(3, 4), new Point(3, 3), new Point(3, 2), new Point(3, 1), new Point(3, 0) }, line.Points);
            line.Reset(new Point(7, 7), new Point(7, 7));
            Assert.Equal(new[] { new Point(7, 7) }, line.Points);
        }

        [Fact]
        public void SplineLoopsThroughItsPointsAtEvenSpeed()
        {
            // A square loop A, B, C, D laid out as RobotDumb does: D, A, B, C, D, A, B.
            var corners = new[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(0, 100) };
            var traj = new SplineTraj(new List<Point> { corners[3], corners[0], corners[1], corners[2], corners[3], corners[0], corners[1] });
            Assert.Equal(Vector2.Zero, traj.GetByRatio2D(0));
            Assert.True(Vector2.Distance(Vector2.Zero, traj.GetByRatio2D(1)) < 0.01f);
            var samples = Enumerable.Range(0, 1001).Select(i => traj.GetByRatio2D(i / 1000f)).ToArray();
            foreach (var c in corners)
                Assert.True(samples.Min(s => Vector2.Distance(s, c.ToVector2())) < 1);
            // Equal steps of ratio cover equal distances, so the robot keeps its speed.
            for (int i = 1; i < samples.Length; i++)
                Assert.InRange(Vector2.Distance(samples[i], samples[i - 1]), traj.Length / 1000 * 0.9f, traj.Length / 1000 * 1.1f);
        }
    }
}
