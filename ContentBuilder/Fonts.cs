// Content builder: sprite fonts of DejaVu Sans, rasterized with StbTrueTypeSharp for the
// printable ASCII characters into a white, premultiplied atlas.
using System;
using System.IO;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    /// <summary>
    /// Bakes the glyphs of a TrueType font at the requested pixel height into a grayscale bitmap,
    /// widens it to RGBA and writes it as a SpriteFont XNB through Xnb.Write. The baked-character
    /// records drive three parallel lists (atlas rectangles, cropping and kerning), each written in
    /// array order, so entry i of every list belongs to character First + i. The font's vertical
    /// metrics give the baseline offset and the line spacing. The position of each name in the
    /// readers array is the index passed to Xnb.Object.
    /// </summary>
    static class Fonts
    {
        const string Font = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        const int First = 32, Count = 95, Width = 512, Height = 256;

        // Writes a SpriteFontReader payload: texture, glyph bounds, cropping (the glyph's offset
        // from the pen and the top of the line), characters, line spacing, spacing, kerning
        // (left bearing, advance, right bearing), default character.
        public static void Write(string path, float pixelHeight)
        {
            byte[] ttf = File.ReadAllBytes(Font);
            byte[] gray = new byte[Width * Height];
            StbTrueType.stbtt_bakedchar[] chars = new StbTrueType.stbtt_bakedchar[Count];
            // Fills gray with glyph coverage and fills chars, in the order of First + i, with each
            // glyph's atlas box, its offset from the pen and its advance.
            StbTrueType.stbtt_BakeFontBitmap(ttf, 0, pixelHeight, gray, Width, Height, First, Count, chars);
            StbTrueType.stbtt_fontinfo info = StbTrueType.CreateFont(ttf, 0);
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(info, pixelHeight);
            int ascent, descent, gap;
            unsafe
            {
                StbTrueType.stbtt_GetFontVMetrics(info, &ascent, &descent, &gap);
            }
            // stb's descent is negative, so ascent - descent + gap adds up the full line height;
            // for example, ascent 30, descent -8 and gap 2 give 40 font units before scaling.
            float top = ascent * scale;
            int lineSpacing = (int)Math.Round((ascent - descent + gap) * scale);
            byte[] rgba = new byte[Width * Height * 4];
            // Each gray byte fills all four channels of its pixel at offset i * 4, so rows keep
            // the same order and width.
            for (int i = 0; i < gray.Length; i++)
                rgba[i * 4] = rgba[i * 4 + 1] = rgba[i * 4 + 2] = rgba[i * 4 + 3] = gray[i];

            string[] readers =
            {
                "Microsoft.Xna.Framework.Content.SpriteFontReader",
                Xnb.TextureReader,
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]",
                "Microsoft.Xna.Framework.Content.RectangleReader",
                "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, System.Private.CoreLib]]",
                "Microsoft.Xna.Framework.Content.CharReader",
                "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]",
                "Microsoft.Xna.Framework.Content.Vector3Reader",
            };
            Xnb.Write(path, readers, w =>
            {
                Xnb.Object(w, 0);
                Xnb.Object(w, 1);
                Xnb.Texture(w, Width, Height, rgba);
                Xnb.Object(w, 2);
                w.Write(Count);
                foreach (StbTrueType.stbtt_bakedchar c in chars)
                {
                    w.Write((int)c.x0);
                    w.Write((int)c.y0);
                    // The fields are integers, so their difference is an int and width and height
                    // are written as four-byte values, like x and y.
                    w.Write(c.x1 - c.x0);
                    w.Write(c.y1 - c.y0);
                }
                Xnb.Object(w, 2);
                w.Write(Count);
                foreach (StbTrueType.stbtt_bakedchar c in chars)
                {
                    w.Write((int)Math.Round(c.xoff));
                    // yoff is measured from the baseline and is negative above it, so adding top
                    // turns it into the offset from the line's top; for example, top 24 and yoff
                    // -18 give 6.
                    w.Write((int)Math.Round(top + c.yoff));
                    w.Write(c.x1 - c.x0);
                    w.Write(c.y1 - c.y0);
                }
                Xnb.Object(w, 4);
                w.Write(Count);
                for (int i = 0; i < Count; i++)
                    w.Write((char)(First + i));
                w.Write(lineSpacing);
                w.Write(0f);
                Xnb.Object(w, 6);
                w.Write(Count);
                foreach (StbTrueType.stbtt_bakedchar c in chars)
                {
                    w.Write(0f);
                    // The bearings are zero, so the pen moves by the advance alone.
                    w.Write(c.xadvance);
                    w.Write(0f);
                }
                // The flag says a default character follows, which is used for characters outside
                // the list.
                w.Write(true);
                w.Write('?');
            });
        }
    }
}
