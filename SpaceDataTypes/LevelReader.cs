/*
 * Reads a compiled level from a content stream into LevelData in a fixed field order that must
 * match the writer exactly, and builds the on-disk path names for level data. While reading it
 * bumps the static LoadStatus once per stage, ten times in all, and sets Status to a level label
 * that it clears at the end. The tile collision cache is computed partway through, after all
 * textures have loaded and before the pawn lists are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SpaceDataTypes
{
    public class LevelReader : ContentTypeReader<LevelData>
    {
        /// <summary>
        /// Equals the number of LoadStatus increments in Read, so LoadStatus / LoadStatusMax runs
        /// from 0 to 1 over one level.
        /// </summary>
        public const int LoadStatusMax = 10;
        public static int LoadStatus = 0;
	    public static string Status = "";

	    public static GraphicsDevice dev;

        private const string MapName = "MAP";
        private const string EndPosName = "ENDPOS";

        /// <summary>
        /// For output dir "out\\" and level 3 this gives "out\\levels\\L03\\".
        /// </summary>
        public static string DataDir(String outputDir, int levelNum)
        { return outputDir + LevelPath(levelNum); }
        static string LevelPath(int levelNum)
        { return "levels\\L" + levelNum.ToString("00") + "\\"; }
        /// <summary>
        /// Indices are padded to two digits: tile (2, 5) yields "TILE_02_05", while 100 or more
        /// gives three digits.
        /// </summary>
        static string TilePath(int tileX, int tileY)
        { return "TILE_" + tileX.ToString("00") + "_" + tileY.ToString("00"); }

        public static string TilePath(string outputDir, int levelNum, int tileX, int tileY)
        { return DataDir(outputDir, levelNum) + TilePath(tileX, tileY); }

        public static String MapPath(string outputDir, int levelNum)
        { return DataDir(outputDir, levelNum) + MapName; }
        public static String EndPosPath(string outputDir, int levelNum)
        { return DataDir(outputDir, levelNum) + EndPosName; }

        /// <summary>
        /// existingInstance is ignored; every call builds a new LevelData and resets LoadStatus to
        /// 0.
        /// </summary>
        protected override LevelData Read(ContentReader input, LevelData existingInstance)
        {
            LoadStatus = 0;

            LevelData level = new LevelData();

            // read level stuff
            level.Number = input.ReadInt32();
            Status = " LEVEL " + level.Number.ToString("00");

            level.start = input.ReadVector2();
            level.Scale = input.ReadInt32();

            {
                LoadStatus ++;

                // The stored count becomes the list capacity, which then serves as the loop bound;
                // a negative count throws. Coordinates are scaled, so with Scale 4 a stored (10,
                // 20) becomes (40, 80).
                level.keys = new List<Vector2>(input.ReadInt32());
                for (int i = 0; i < level.keys.Capacity; i++)
                    level.keys.Add(new Vector2(input.ReadInt32() * level.Scale, input.ReadInt32() * level.Scale));

                // One orientation per key, read after all keys; each int is cast straight to the
                // enum.
                level.keyOrientations = new List<LevelData.KeyOrientation>(level.keys.Count);
                for (int i = 0; i < level.keys.Count; i++)
                    level.keyOrientations.Add((LevelData.KeyOrientation)input.ReadInt32());

                LoadStatus ++;
            }

            level.TileSize = input.ReadInt32();
            level.LevelSize = new Point(input.ReadInt32(), input.ReadInt32());
            LoadStatus ++;
            level.PixelPointData = ReadPixelPointData(input, level.LevelSize);
            LoadStatus ++;

            {
                level.TileArraySize = new Point(input.ReadInt32(), input.ReadInt32());
                level.Tiles = new Texture2D[level.TileArraySize.X, level.TileArraySize.Y];
                // Tiles are stored X-major: every Y of column 0, then every Y of column 1, and so
                // on.
                for (int i = 0; i < level.TileArraySize.X; i++)
				for (int j = 0; j < level.TileArraySize.Y; j++)
					level.Tiles[i, j] = input.ReadObject<Texture2D>();
            }
            LoadStatus ++;

            level.Map = input.ReadObject<Texture2D>();
            LoadStatus ++;

            // MapSize comes from the texture itself, not from the stream.
            level.MapSize = new Point(level.Map.Width, level.Map.Height);

            {
                level.MapBorderX = new Point(input.ReadInt32(), input.ReadInt32());
                level.MapBorderY = new Point(input.ReadInt32(), input.ReadInt32());
            }

            {
                level.EndPosRect = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
                level.EndPos1 = new Vector2(input.ReadInt32(), input.ReadInt32());
                LoadStatus ++;
                level.EndPosSprite = input.ReadObject<Texture2D>();
            }
            LoadStatus ++;

            // Must follow the tile reads, since it pulls pixel data from every texture in Tiles.
            level.ComputePostLoad();
            LoadStatus ++;

            { // points
                // Six flat point lists in this fixed order, then robotsDumb as a count of point
                // arrays and rotating as a count of Vector4 arrays.
                level.pawns.mines = ReadPointArray(input);
                level.pawns.minesTimer = ReadPointArray(input);
                level.pawns.vortexes = ReadPointArray(input);
                level.pawns.turretsMachineGun = ReadPointArray(input);
                level.pawns.turretsMissile = ReadPointArray(input);
                level.pawns.turretsLaser = ReadPointArray(input);

                level.pawns.robotsDumb = new List<Point[]>(input.ReadInt32());
				for (int i = 0; i < level.pawns.robotsDumb.Capacity; i ++)
					level.pawns.robotsDumb.Add(ReadPointArray(input));

				level.pawns.rotating = new List<Vector4[]>(input.ReadInt32());
				for (int i = 0; i < level.pawns.rotating.Capacity; i ++)
					level.pawns.rotating.Add(ReadVec4Array(input));
            }
            LoadStatus ++;

			Status = "";

            return level;
        }
        Vector4[] ReadVec4Array(ContentReader input)
        {
            Vector4[] array = new Vector4[input.ReadInt32()];
			for (int i = 0; i < array.Length; i ++)
			{
                array[i] = input.ReadVector4();
			}
			return array;
        }
        /// <summary>
        /// Layout is a count followed by X, Y int pairs; a count of 0 gives an empty array.
        /// </summary>
        Point[] ReadPointArray(ContentReader input)
        {
			Point[] array = new Point[input.ReadInt32()];
			for (int i = 0; i < array.Length; i ++)
			{
				array[i] = new Point(input.ReadInt32(), input.ReadInt32());
			}
			return array;
        }
        /// <summary>
        /// The stream lists only edge pixels, each as an index plus a direction; a repeated index
        /// keeps the last entry, an index outside LevelSize throws, and every pixel not listed
        /// becomes a non-edge point with a zero direction.
        /// </summary>
        protected PixelPoint[,] ReadPixelPointData(ContentReader input, Point LevelSize)
        {
            PixelPoint[,] array = new PixelPoint[LevelSize.X, LevelSize.Y];
			int nodeCount = input.ReadInt32();
			for (int i = 0; i < nodeCount; i ++)
			{
                Point index = new Point(input.ReadInt32(), input.ReadInt32());
                array[index.X, index.Y] = new PixelPoint(true, input.ReadVector2());
			}
			for (int x = 0; x < LevelSize.X; x ++)
			for (int y = 0; y < LevelSize.Y; y ++)
				if (array[x, y] == null)
                    array[x, y] = new PixelPoint(false, Vector2.Zero);
			return array;
		}
    }
}
