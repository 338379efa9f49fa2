/*
 * Exposes one shared static color, Transparent, set to black and reassignable.
 */
using Microsoft.Xna.Framework;

namespace SpaceDataTypes
{
    public class ColorCode
    {
        public ColorCode()
        {
        }

        public static Color Transparent = Color.Black;
    }
}
