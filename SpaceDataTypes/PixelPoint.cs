/*
 * Records whether one level pixel is an edge and its edge direction; LevelReader builds one per
 * pixel, and Blank is a shared non-edge instance.
 */
using Microsoft.Xna.Framework;

namespace SpaceDataTypes
{
    public class PixelPoint
    {
        public bool isEdge;
        public Vector2 edgeDir;
        public static readonly PixelPoint Blank = new PixelPoint(false, Vector2.Zero);

        static Vector2 Vector2Orthogonal(Vector2 v)
        {
            return new Vector2(v.Y, -v.X);
        }

        public PixelPoint(bool isEdge, Vector2 edgeDir)
        {
            this.isEdge = isEdge;
            this.edgeDir = edgeDir;
        }
    }
}
