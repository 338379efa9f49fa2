/*
 * Reads a Sprite from a content stream in a fixed order: texture, the RotateQuartTour flag, an
 * integer origin, an optional color list, then the collision masks.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SpaceDataTypes
{
    public class SpriteReader : ContentTypeReader<Sprite>
    {
        protected override Sprite Read(ContentReader input, Sprite existingInstance)
        {
            Sprite sprite = new Sprite(input.ReadObject<Texture2D>());
            sprite.RotateQuartTour = input.ReadBoolean();
            sprite.Origin = new Vector2(input.ReadInt32(), input.ReadInt32());
            sprite.HasColorList = input.ReadBoolean();
            // The count and colors are present only when the flag is true; otherwise ColorList
            // stays null.
            if (sprite.HasColorList)
            {
                int colors = input.ReadInt32();
                sprite.ColorList = new Color[colors];
                for (int i = 0; i < colors; i++)
                    sprite.ColorList[i] = input.ReadColor();
            }

            sprite.CollDataPrecision = input.ReadInt32();
            // With a precision of 0 or less the size is not read and CollData stays null, so the
            // loop below never runs.
            if (sprite.CollDataPrecision > 0)
            {
                sprite.CollDataSize = input.ReadInt32();
                sprite.CollData = new List<bool[]>(sprite.CollDataPrecision);
            }

            // Each mask holds CollDataSize squared booleans, so precision 4 with size 16 reads 4
            // masks of 256 values.
            for (int i = 0; i < sprite.CollDataPrecision; i++)
            {
                sprite.CollData.Add(new bool[sprite.CollDataSize * sprite.CollDataSize]);

                for (int j = 0; j < sprite.CollDataSize * sprite.CollDataSize; j++)
                    sprite.CollData[i][j] = input.ReadBoolean();
            }

            return sprite;
        }
    }
}
