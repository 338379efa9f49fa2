using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Maximinus;

namespace Space
{
    /// <summary>
    /// class where collision detection and response is made
    /// at level scale
    /// </summary>
    public class Collision
    {
        /// <summary>
        /// Currently empty, but it is still called at the start of every position test.
        /// </summary>
        public static void Reset()
        {
        }

        //this could easily be extended to test missiles etc - only ships atm
        //for a ship at the origin r, we only need to check tile indexes in the bounding rect
        //since if the rect is disjoint, we are not intersecting
        //therefore, the MAXIMUM number of tiles involved (disregarding level boundaries) is 4
        private static readonly Point TileIndexInvalid = new Point(-1, -1);
        /// <summary>
        /// This array is shared and static. Each CheckNewPos call overwrites all four entries
        /// before reading them.
        /// </summary>
        private static Point[] tileIndexes = new Point[4];

        /// <summary>
        /// tests if new pos results in collision, ans sets fields in the out parameters
        /// </summary>
        /// <param name="previousPos">previous pos of ship</param>
        /// <param name="testedPos">tested pos</param>
        /// <param name="radius">ship radius</param>
        /// <param name="testedShipCollData">ship alpha data</param>
        /// <param name="outSens">directing obstacle</param>
        /// <param name="outPoint">impact point on obstacle</param>
        /// <param name="outImpactDirNorm">ship direction on collision impact</param>
        /// <returns></returns>
        public static bool CheckNewPos(Vector2 previousPos, Vector2 testedPos, int radius, bool[] testedShipCollData,
            out Vector2 outSens, out Vector2 outPoint, out Vector2 outImpactDirNorm)
        {
            // The outs are zeroed first so that they are defined on every return path, including
            // the early return.
            outSens = Vector2.Zero;
            outPoint = Vector2.Zero;
            outImpactDirNorm = Vector2.Zero;
            //this occurs if the ship is coming from another scene that has been destroyed
            //(arriving at the level by pod)
            if (Levels.Loading)
            {
                // true here means no collision, so the ship moves freely while a level is loading.
                return true;
            }
            // The tile lookup box below is the ship rectangle, 2*radius wide.
            Reset();
            //test and obtain indexes - and bounding rects if required
            //the tested pos is made an int array since it is the position of the ship
            Rectangle testedRect = new Rectangle((int)(testedPos.X - radius),
                (int)(testedPos.Y - radius), radius * 2, radius * 2);

            Vector2 top_left = testedPos - new Vector2(radius, radius);
            Vector2 bottom_right = testedPos + new Vector2(radius, radius);
            tileIndexes[0] = Levels.TileIndexForPos(new Vector2(top_left.X, top_left.Y));
            tileIndexes[1] = Levels.TileIndexForPos(new Vector2(bottom_right.X, top_left.Y));
            //the two elements from above may be the same
            if (tileIndexes[0].X == tileIndexes[1].X)
            {
                tileIndexes[1] = TileIndexInvalid;
            }
            tileIndexes[2] = Levels.TileIndexForPos(new Vector2(bottom_right.X, bottom_right.Y));
            // Each later corner is compared with all earlier entries, so every tile appears at
            // most once and duplicates become (-1,-1).
            if ((tileIndexes[2] == tileIndexes[1]) || (tileIndexes[2] == tileIndexes[0]))
            {
                tileIndexes[2] = TileIndexInvalid;
            }
            tileIndexes[3] = Levels.TileIndexForPos(new Vector2(top_left.X, bottom_right.Y));
            if ((tileIndexes[3] == tileIndexes[2]) ||
                (tileIndexes[3] == tileIndexes[1]) || (tileIndexes[3] == tileIndexes[0]))
            {
                tileIndexes[3] = TileIndexInvalid;
            }

            //first, test if we are touching the final key area
            //yes, this will be evaluted whether or not we are in the level
            //but if the sprite is of zero size it evaluates quickly
            //this test does not cause a block on the ship for now
            Point collPoint = new Point(-1, -1);
            // Touching the exit ends the level but does not block movement; the tile test below
            // still runs.
            if (Pawns.Key.AllKeysActivated && Collision2D.IntersectPixels(Pawns.EndRect, Pawns.EndPosCollData,
                testedRect, testedShipCollData, testedPos - previousPos, ref collPoint, false))
            {
                GameState.EndLevelCB();
            }
            float distance = -1;
            //final impact dir
            Vector4 impactDir = new Vector4(-1, -1, -1, -1);
            //impact point in x/y only for dir
            Vector2 impactDirNorm = Vector2.Zero;
            //point
            Vector2 towardObstacle = Vector2.Zero;
            // Entries set to (-1,-1) and tiles outside the level array are skipped by the bounds
            // test.
            foreach (Point tileIndex in tileIndexes)
            {
                collPoint = new Point(-1, -1);
                // Tile rectangles are shifted by Scale/2, so a tile's origin is at its centre and
                // not at its corner.
                if (tileIndex.X >= 0 && tileIndex.X < Levels.CurrentLevel.TileArraySize.X &&
                    tileIndex.Y >= 0 && tileIndex.Y < Levels.CurrentLevel.TileArraySize.Y &&
                    Collision2D.IntersectPixels
                    (new Rectangle(tileIndex.X * Levels.CurrentLevel.TileSize - Levels.CurrentLevel.Scale / 2,
                    tileIndex.Y * Levels.CurrentLevel.TileSize - Levels.CurrentLevel.Scale / 2,
                    Levels.CurrentLevel.TileSize, Levels.CurrentLevel.TileSize),
                    Levels.CurrentLevel.CollisionData(tileIndex), testedRect, testedShipCollData,
                    testedPos - previousPos, ref collPoint, true))
                {
                    Vector2 impact = new Vector2(tileIndex.X * Levels.CurrentLevel.TileSize + collPoint.X
                        - Levels.CurrentLevel.Scale / 2, tileIndex.Y * Levels.CurrentLevel.TileSize + collPoint.Y
                        - Levels.CurrentLevel.Scale / 2);
                    //we require the minimum distance between previous pos and the impact pos
                    float d = Vector2.Distance(impact, previousPos);
                    // -1 means nothing has been hit yet. Of several hit tiles, the one whose
                    // impact point is closest to previousPos wins.
                    if (distance == -1 || d < distance)
                    {
                        //get the corresponding pawn
                        Point pawnIndex = new Point((int)((impact.X + Levels.CurrentLevel.Scale / 2) / Levels.CurrentLevel.Scale),
                            (int)((impact.Y + Levels.CurrentLevel.Scale / 2) / Levels.CurrentLevel.Scale));
                        distance = d;

                        //where we impact on the obstacle
                        towardObstacle = new Vector2(pawnIndex.X * Levels.CurrentLevel.Scale - impact.X,
                            pawnIndex.Y * Levels.CurrentLevel.Scale - impact.Y);
                        towardObstacle.Normalize();

                        //impact is orthogonal to the ship
                        Vector2 impDir = MyMath.Vector2Orthogonal(Vector2.Normalize(towardObstacle));
                        // If the impact is exactly at the tile centre, towardObstacle is zero and
                        // normalizing gives NaN. In that case the direction falls back to the
                        // ship's own motion.
                        if (float.IsNaN(impDir.X) || float.IsNaN(impDir.Y))
                        {
                            //hand fix, if the ship collides exactly between two sprites, we get NaN collision direction
                            towardObstacle = Vector2.Normalize(testedPos - previousPos);
                            impDir = MyMath.Vector2Orthogonal(towardObstacle);
                        }
                        impactDir.X = impDir.X;
                        impactDir.Y = impDir.Y;
                        impactDir.Z = impact.X;
                        impactDir.W = impact.Y;

                        impactDirNorm = towardObstacle;
                    }
                }
            }
            // false means the move collides, and the outs then carry the direction, the impact
            // point and the normalized offset.
            if (distance != -1)
            {
                Vector2 impactDirection = new Vector2(impactDir.X, impactDir.Y);
                //point after cast
                Vector2 impactPoint = new Vector2(impactDir.Z, impactDir.W);
                //unfortunately these outs are required since we modif them even if they are never used
                outSens = impactDirection;
                outPoint = impactPoint;
                outImpactDirNorm = impactDirNorm;
                return false;
            }
            //no collision
            return true;
        }
    }
}
