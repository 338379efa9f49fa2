/*
 * Wraps a texture with a draw origin, an optional color list and a set of square collision masks,
 * one per equal slice of a full turn; CollDataRotated picks the mask for an angle through
 * CollDataIndex.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceDataTypes
{
    public class Sprite
    {
        public readonly Texture2D Tex;
        public bool HasColorList;
        public Color[] ColorList;

        public int CollDataPrecision;
        public int CollDataSize;
        public List<bool[]> CollData;

        public bool RotateQuartTour;
        public Vector2 Origin;
        Rectangle fullRectangle;

        public Sprite(Texture2D t)
        {
            Tex = t;
            HasColorList = false;
            ColorList = null;
            CollDataPrecision = 0;
            CollDataSize = 0;
            CollData = null;
            fullRectangle = Rectangle.Empty;
        }

        public bool[] CollDataRotated(float rotation) { return CollData[CollDataIndex(rotation)]; }

        /// <summary>
        /// Maps an angle in radians to one of CollDataPrecision masks; any angle is first moved
        /// into the range 0 to 2π.
        /// </summary>
        public int CollDataIndex(float rotation)
        {
            // With precision 8 and rotation -π/2: adding 2π gives 3π/2, dividing by 2π gives 0.75,
            // and times 8 gives index 6; the final modulo maps a product that reaches 8 back to 0.
            // A precision of 0 throws DivideByZeroException.
            float a = rotation % MathHelper.TwoPi;
            if (a < 0) a += MathHelper.TwoPi;
            a /= MathHelper.TwoPi;
            int index = ((int)(a * CollDataPrecision) % CollDataPrecision);

            return index;
        }
    }
}
