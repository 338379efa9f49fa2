// Tests of the 22 levels the content builder writes, read back through the game's LevelReader.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SpaceDataTypes;
using Xunit;

namespace Space.Tests
{
    [Collection("Game")]
    public class LevelContentTests
    {
        readonly GameFixture f;
        public LevelContentTests(GameFixture f) { this.f = f; }

        // Loads each level on the game thread with a content manager of its own, as Levels.loadCB
        // does, and hands it with its walls: a level pixel is wall where its tile pixels are opaque,
        // and all around the level is wall.
        void EachLevel(Action<int, LevelData, Func<int, int, bool>> check)
        {
            for (int n = 1; n <= Levels.nbLevels; n++)
                f.On(() =>
                {
                    using (var content = new ContentManager(f.Game.Content.ServiceProvider, f.Game.Content.RootDirectory))
                    {
                        LevelData level = content.Load<LevelData>(Statics.ContentDirs.Levels + "L" + n.ToString("00"));
                        Color[] tile = level.CollisionData(Point.Zero);
                        int s = level.Scale, width = level.Tiles[0, 0].Width;
                        check(n, level, (x, y) => x < 0 || y < 0 || x >= level.LevelSize.X || y >= level.LevelSize.Y
                            || tile[y * s * width + x * s].A != 0);
                    }
                });
        }

        [Fact]
        public void LevelsAreClosedCavesWithEdgesOnTheWallPixelsThatTouchOpenSpace()
        {
            EachLevel((n, level, wall) =>
            {
                Assert.Equal(n, level.Number);
                // At least 160x90, as the minimap crop needs, in one tile as large as the level.
                Assert.True(level.LevelSize.X >= 160 && level.LevelSize.Y >= 90);
                Assert.Equal(new Point(1, 1), level.TileArraySize);
                Assert.Equal(level.LevelSize.X * level.Scale, level.TileSize);
                Assert.Equal(level.LevelSize.Y * level.Scale, level.Tiles[0, 0].Height);
                for (int x = 0; x < level.LevelSize.X; x++)
                    for (int y = 0; y < level.LevelSize.Y; y++)
                    {
                        bool touches = false;
                        for (int i = 0; i < 9; i++)
                            touches |= !wall(x + i % 3 - 1, y + i / 3 - 1);
                        PixelPoint p = level.PixelPointData[x, y];
                        Assert.Equal(wall(x, y) && touches, p.isEdge);
                        if (p.isEdge)
                            Assert.Equal(1f, p.edgeDir.Length(), 3);
                        // Closed, with walls thick enough that the missiles' look-around stays inside.
                        if (Math.Min(Math.Min(x, y), Math.Min(level.LevelSize.X - 1 - x, level.LevelSize.Y - 1 - y)) < 3)
                            Assert.True(wall(x, y) && !p.isEdge);
                    }
            });
        }

        [Fact]
        public void StartKeyButtonsExitAndPawnsLieInOpenSpace()
        {
            int keyHeight = Statics.Textures.KeyOriented[0].Tex.Height;
            Vector2[] sens = { Vector2.UnitY, -Vector2.UnitY, Vector2.UnitX, -Vector2.UnitX };
            EachLevel((n, level, wall) =>
            {
                int s = level.Scale;
                // Level pixel i is drawn centred on world pixel i * Scale.
                Action<Vector2> open = p => Assert.False(wall((int)Math.Round(p.X / s), (int)Math.Round(p.Y / s)), "level " + n + " at " + p);
                Action<Point[]> allOpen = a => { foreach (Point p in a) open(p.ToVector2()); };
                open(level.start * s);
                // The button the thrust blows on, where Pawns.Key puts it.
                for (int i = 0; i < level.keys.Count; i++)
                {
                    Vector2 d = sens[(int)level.keyOrientations[i]];
                    open(level.keys[i] + d * (-s / 2 + keyHeight / 2) - d * s / 2 - d * s * 3);
                }
                Assert.Equal(level.EndPosRect.Size, new Point(level.EndPosSprite.Width, level.EndPosSprite.Height));
                Assert.True(level.EndPosRect.Contains(level.EndPos1));
                open(level.EndPos1);

                LevelData.PawnsInfo pawns = level.pawns;
                Point[][] kinds = { pawns.mines, pawns.minesTimer, pawns.vortexes, pawns.turretsMachineGun, pawns.turretsMissile, pawns.turretsLaser };
                if (n == 1)
                {
                    Assert.Single(level.keys);
                    Assert.All(kinds, a => Assert.Empty(a));
                    Assert.Empty(pawns.robotsDumb);
                    Assert.Empty(pawns.rotating);
                    return;
                }
                Assert.All(kinds, a => Assert.NotEmpty(a));
                Assert.All(kinds, allOpen);
                Assert.NotEmpty(pawns.robotsDumb);
                Assert.All(pawns.robotsDumb, r => Assert.Equal(4, r.Length));
                Assert.All(pawns.robotsDumb, allOpen);
                Assert.NotEmpty(pawns.rotating);
                Assert.All(pawns.rotating, things => Assert.All(things, t =>
                {
                    Assert.InRange((int)t.Z, 0, Statics.Textures.CustomSprites.Count - 1);
                    open(new Vector2(t.X, t.Y));
                }));
            });
        }
    }
}
