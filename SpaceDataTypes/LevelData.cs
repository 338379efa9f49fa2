/*
 * Holds one loaded level: scaled key positions, per-pixel edge data, tile textures, the map and
 * end sprite, and the pawn spawn lists, all filled by LevelReader. Once the tiles are set,
 * ComputePostLoad copies every tile's pixels into collisionData so CollisionData can return them
 * by tile index. Dispose then frees the textures and drops that cache, after which CollisionData
 * throws.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SpaceDataTypes
{
    public class LevelData
    {
        public enum KeyOrientation { RecipientRoofStack, RecipientDownStack, RecipientLeftStack, RecipientRightStack };
		public static readonly Vector2 VortexSize = new Vector2(0.06f, 0.15f);
        /// <summary>
        /// With VortexSize.Y at 0.15 this is 2560 × 0.15 = 384; unlike VortexSize it is static but
        /// not readonly.
        /// </summary>
        public static float VortexDistanceMin = (2560 * VortexSize.Y);

        // Dynamic and collective stuff to GameScreen
        public int Number;
        public Vector2 start;
        public int Scale;
        public List<Vector2> keys;
        public List<KeyOrientation> keyOrientations;

        public Point LevelSize;
        [ContentSerializer]
        public PixelPoint[,] PixelPointData;

        public class PawnsInfo
        {
            public Point[] mines, minesTimer;
			public Point[] vortexes;
			public Point[] turretsMachineGun, turretsMissile, turretsLaser;
            public List<Point[]> robotsDumb;
            public List<Vector4[]> rotating;
        }

        public Point TileArraySize;
        public Texture2D[,] Tiles;

        public int TileSize;

        public Point MapSize;
        public Texture2D Map;
        public Point MapBorderX;
        public Point MapBorderY;

        public Rectangle EndPosRect;
        public Texture2D EndPosSprite;
        public Vector2 EndPos1;

        public PawnsInfo pawns;

        List<List<Color[]>> collisionData = new List<List<Color[]>>();

        // Functions
        public LevelData()
        {
            pawns = new PawnsInfo();
        }

        /// <summary>
        /// Indexed X then Y like Tiles; the list is empty until ComputePostLoad runs, so an earlier
        /// call throws ArgumentOutOfRangeException.
        /// </summary>
        public Color[] CollisionData(Point tileIndex) { return collisionData[tileIndex.X][tileIndex.Y]; }

        /// <summary>
        /// Needs TileArraySize and a fully filled Tiles; each array holds Width × Height colors in
        /// the order GetData returns them, e.g. 4096 for a 64×64 tile.
        /// </summary>
        public void ComputePostLoad()
        {
            collisionData = new List<List<Color[]>>(TileArraySize.X);
            for (int i = 0; i < TileArraySize.X; i++)
            {
                collisionData.Add(new List<Color[]>(TileArraySize.Y));

                for (int j = 0; j < TileArraySize.Y; j++)
                {
                    Texture2D tile = Tiles[i, j];
                    collisionData[i].Add(new Color[tile.Width * tile.Height]);
                    tile.GetData<Color>(collisionData[i][j]);
                }
            }
        }

        public void Dispose()
        {
            Texture2D tile;
			for (int i = Tiles.GetLowerBound(0), toI = Tiles.GetUpperBound(0); i <= toI; i++)
			for (int j = Tiles.GetLowerBound(1), toJ = Tiles.GetUpperBound(1); j <= toJ; j++)
			{
				tile = Tiles[i, j];
				tile.Dispose();
			}
            Map.Dispose();
            EndPosSprite.Dispose();

            // With the cache cleared, any later CollisionData call throws NullReferenceException.
            collisionData = null;
        }
    }
}
