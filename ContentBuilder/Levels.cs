// Content builder: the 22 levels, in LevelReader's layout. Each is a closed cave of 320x180 level
// pixels of 8 world pixels (2560x1440, one tile): an outer wall, a pillar rising from the floor
// and one hanging from the roof, mirrored on even levels. Level 1 holds one key and no pawns; the
// others hold up to three keys and one pawn of every kind.
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentBuilder
{
    static class Levels
    {
        const int W = 320, H = 180, Scale = 8, Wall = 8, Floor = H - Wall;
        static readonly string[] Readers = { "SpaceDataTypes.LevelReader, SpaceDataTypes", Xnb.TextureReader };
        static readonly byte[] WallColour = { 96, 80, 64, 255 }, MapColour = { 255, 255, 255, 255 };

        public static void WriteAll(string contentDir)
        {
            for (int n = 1; n <= 22; n++)
            {
                int number = n;
                Xnb.Write(Path.Combine(contentDir, "levels", "L" + n.ToString("00") + ".xnb"), Readers, w => Write(w, number));
            }
        }

        static void Write(BinaryWriter w, int n)
        {
            // Positions are given in level pixels of the unflipped layout; X mirrors them.
            bool flip = n % 2 == 0;
            Func<int, int> X = c => flip ? W - 1 - c : c;
            int v = n % 5, pillarTop = Floor - 50 - 6 * v, pillarBottom = Wall + 50 + 6 * ((n + 2) % 5);
            bool[,] wall = new bool[W, H];
            for (int x = 0; x < W; x++)
                for (int y = 0; y < H; y++)
                    wall[x, y] = x < Wall || y < Wall || x >= W - Wall || y >= Floor
                        || (X(x) >= 100 && X(x) < 116 && y >= pillarTop) || (X(x) >= 204 && X(x) < 220 && y < pillarBottom);

            Xnb.Object(w, 0);
            w.Write(n);
            w.Write((float)X(40));
            w.Write(166f);
            w.Write(Scale);
            // Keys stand on the floor of the middle hall, button up (RecipientRoofStack).
            int[] keyXs = { 160, 130, 190 };
            int keys = n == 1 ? 1 : 1 + n % 3;
            w.Write(keys);
            for (int i = 0; i < keys; i++)
            {
                w.Write(X(keyXs[i]));
                w.Write(Floor);
            }
            for (int i = 0; i < keys; i++)
                w.Write(0);

            // TileSize: the one tile spans the level's width, and its rows are that wide.
            w.Write(W * Scale);
            w.Write(W);
            w.Write(H);
            // Edges: every wall pixel with open space among its 8 neighbours, its direction along
            // the wall being orthogonal to the sum of the steps towards that open space.
            var edges = new List<int[]>();
            for (int x = 0; x < W; x++)
                for (int y = 0; y < H; y++)
                {
                    if (!wall[x, y])
                        continue;
                    int nx = 0, ny = 0;
                    bool touches = false;
                    for (int dx = -1; dx <= 1; dx++)
                        for (int dy = -1; dy <= 1; dy++)
                            if (x + dx >= 0 && y + dy >= 0 && x + dx < W && y + dy < H && !wall[x + dx, y + dy])
                            {
                                nx += dx;
                                ny += dy;
                                touches = true;
                            }
                    if (touches)
                        edges.Add(new[] { x, y, ny, -nx });
                }
            w.Write(edges.Count);
            foreach (int[] e in edges)
            {
                float length = (float)Math.Sqrt(e[2] * e[2] + e[3] * e[3]);
                w.Write(e[0]);
                w.Write(e[1]);
                w.Write(e[2] / length);
                w.Write(e[3] / length);
            }

            w.Write(1);
            w.Write(1);
            Xnb.Object(w, 1);
            Xnb.Texture(w, W * Scale, H * Scale, Image(W * Scale, H * Scale, (x, y) => wall[x / Scale, y / Scale], WallColour));
            Xnb.Object(w, 1);
            Xnb.Texture(w, W, H, Image(W, H, (x, y) => wall[x, y], MapColour));
            // The map's borders (left, right) and (top, bottom): all of it, one pixel per level pixel.
            w.Write(0);
            w.Write(W);
            w.Write(0);
            w.Write(H);

            // The exit: a square of 8 level pixels around its centre, high in the right hall.
            int ex = X(290) * Scale, ey = 40 * Scale, side = 8 * Scale;
            w.Write(ex - side / 2);
            w.Write(ey - side / 2);
            w.Write(side);
            w.Write(side);
            w.Write(ex);
            w.Write(ey);
            Xnb.Object(w, 1);
            Xnb.Texture(w, side, side, Image(side, side, (x, y) => true, MapColour));

            // Pawns, in world pixels: mine, timer mine, vortex (top left, off the way), machine-gun
            // turret on the floor, missile turret under the roof, laser turret on the floor pillar.
            bool pawns = n > 1;
            int[][] single =
            {
                new[] { 70 + 4 * (v - 2), 112 }, new[] { 60, 40 + 4 * v }, new[] { 28, 28 },
                new[] { 265 + 4 * (v - 2), Floor - 4 }, new[] { 75, Wall + 4 }, new[] { 108, pillarTop - 4 }
            };
            foreach (int[] p in single)
                Points(w, pawns ? new[] { p } : new int[0][], X);
            // One robot on a loop of four points in the right hall.
            w.Write(pawns ? 1 : 0);
            if (pawns)
                Points(w, new[] { new[] { 236, 95 }, new[] { 290, 95 }, new[] { 290, 135 }, new[] { 236, 135 } }, X);
            // One rotating custom object high in the middle hall: x, y, sprite index, signed speed.
            w.Write(pawns ? 1 : 0);
            if (pawns)
            {
                w.Write(1);
                w.Write((float)(X(160) * Scale));
                w.Write((float)((50 + 2 * v) * Scale));
                w.Write((float)(n % 4));
                w.Write((float)((flip ? 1 : -1) * (2 + n % 3)));
            }
        }

        static void Points(BinaryWriter w, int[][] points, Func<int, int> X)
        {
            w.Write(points.Length);
            foreach (int[] p in points)
            {
                w.Write(X(p[0]) * Scale);
                w.Write(p[1] * Scale);
            }
        }

        static byte[] Image(int width, int height, Func<int, int, bool> solid, byte[] colour)
        {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    if (solid(x, y))
                        colour.CopyTo(rgba, (y * width + x) * 4);
            return rgba;
        }
    }
}
