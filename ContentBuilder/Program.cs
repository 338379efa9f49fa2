// Content builder: writes every asset the game loads as an .xnb file in the Content folder given
// as the first argument. Pictures are blank placeholders of one plain colour per kind, sounds are
// silent, videos hold only their size and length for the video stand-in.
using System;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// Main builds every asset in turn through helpers that share the output folder in dir: Texture
    /// and Sprite draw their pixels with Paint, Sound writes silence, and each hands its payload to
    /// Xnb.Write, which creates the asset's subfolder before writing.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Paint tests each shape per pixel on coordinates scaled to the image: Box fills all of
        /// it, Disc the ellipse touching all four sides (a circle when square), and Nose a triangle
        /// with its apex at the top centre and its base along the bottom row.
        /// </summary>
        enum Shape { Box, Disc, Nose }

        // Straight (not premultiplied) RGBA colours, one per kind.
        static readonly byte[] ShipColor = { 0, 220, 255, 255 };
        static readonly byte[] PawnColor = { 255, 130, 0, 255 };
        static readonly byte[] KeyColor = { 255, 220, 0, 255 };
        static readonly byte[] PadColor = { 150, 150, 160, 255 };
        static readonly byte[] ScreenColor = { 40, 70, 110, 255 };
        static readonly byte[] BoxColor = { 60, 160, 60, 255 };
        static readonly byte[] FaceColor = { 230, 180, 140, 255 };
        static readonly byte[] FaceBackColor = { 70, 40, 60, 255 };
        static readonly byte[] BackColor = { 30, 15, 60, 255 };
        static readonly byte[] White = { 255, 255, 255, 255 };
        static readonly byte[] Dark = { 30, 30, 30, 255 };

        /// <summary>
        /// Assembly-qualified reader name; Sprite lists it before Texture2DReader, so the sprite is
        /// reader index 0 and its embedded texture is index 1.
        /// </summary>
        const string SpriteReader = "SpaceDataTypes.SpriteReader, SpaceDataTypes";

        /// <summary>
        /// Set once from the first argument before any asset is written; every helper joins asset
        /// names onto it.
        /// </summary>
        static string dir;

        static void Main(string[] args)
        {
            // With no argument this throws before any file is created.
            dir = args[0];

            Texture("textures/ship16", 16, 16, ShipColor, Shape.Nose);
            Texture("textures/thrust", 8, 16, ShipColor, Shape.Box);
            Texture("textures/speedRatio", 8, 8, ShipColor, Shape.Box);
            Texture("textures/bg12", 1280, 720, BackColor, Shape.Box);
            Texture("textures/pixel-particle", 4, 4, White, Shape.Disc);
            Texture("textures/spark-particle", 4, 4, White, Shape.Box);
            Texture("textures/explosion-particle", 8, 8, White, Shape.Disc);
            Texture("pixel/pixelTexNoGradient", 2, 2, White, Shape.Box);

            Texture("textures/maximinus", 1280, 720, ScreenColor, Shape.Box);
            Texture("textures/screen-howto", 640, 720, ScreenColor, Shape.Box);
            Texture("textures/screen-pause", 48, 80, ScreenColor, Shape.Box);
            Texture("textures/screen-retry", 90, 140, ScreenColor, Shape.Box);
            Texture("textures/screen-retry2", 40, 40, ScreenColor, Shape.Box);
            Texture("textures/screen-endlevel", 80, 140, ScreenColor, Shape.Box);
            Texture("textures/screen-quit", 300, 200, ScreenColor, Shape.Box);
            Texture("textures/screen-credits", 400, 300, ScreenColor, Shape.Box);
            Texture("textures/screen-unlockedmode", 538, 400, ScreenColor, Shape.Box);
            Texture("textures/screen-final", 538, 400, ScreenColor, Shape.Box);
            Texture("textures/screen-purchaseonquit", 566, 400, ScreenColor, Shape.Box);
            Texture("textures/button-purchase", 120, 40, ScreenColor, Shape.Box);
            Texture("textures/button-purchase-item", 260, 80, ScreenColor, Shape.Box);
            Texture("textures/button-endtrial", 160, 60, ScreenColor, Shape.Box);
            Texture("textures/mode-chooser", 260, 190, ScreenColor, Shape.Box);
            Texture("textures/game-name", 320, 100, ScreenColor, Shape.Box);
            // My Games centres the box art at x 819 and writes the description from 65 pixels left
            // of it: 460 wide, the description ends left of the video panel at x 720.
            foreach (string name in new[] { "gc", "pool", "missile", "slamdunk" })
                Texture("textures/boxart-" + name, 460, 180, BoxColor, Shape.Box);

            // The face cam: its backgrounds fit one 375-pixel noise tile.
            Texture("faces/faceBG", 200, 200, FaceBackColor, Shape.Box);
            Texture("faces/faceBG2", 200, 200, FaceBackColor, Shape.Box);
            Texture("faces/faceBG3", 200, 16, FaceBackColor, Shape.Box);
            Texture("faces/faceNECK", 40, 60, FaceColor, Shape.Box);
            // Gives still-0 to still-2 and, because the index is appended after the 8, broken80 to
            // broken82 with alphas 60, 110 and 160.
            for (int i = 0; i < 3; i++)
            {
                Texture("faces/still-" + i, 110, 130, FaceColor, Shape.Disc);
                // Broken glass in front of the face: more opaque as the damage grows.
                Texture("faces/broken8" + i, 200, 200, new byte[] { 255, 255, 255, (byte)(60 + 50 * i) }, Shape.Box);
            }
            Texture("faces/bulle1", 24, 24, White, Shape.Box);

            // Pawns that can be hit carry a colour list for their particles; those tested with
            // rotated masks carry one mask per rotation step.
            Sprite("pawns/mine", 24, 24, PawnColor, Shape.Disc, true, 0);
            Sprite("pawns/mine-timer", 24, 24, PawnColor, Shape.Disc, true, 0);
            // Precision 1 writes a single unturned mask; for 128x128 the diagonal of 181.02 rounds
            // up to 182, which is already even.
            Sprite("pawns/mine-timer-range", 128, 128, new byte[] { 255, 255, 255, 100 }, Shape.Disc, false, 1);
            // 32 masks, one per 11.25-degree step.
            Sprite("pawns/robot-dumb", 24, 24, PawnColor, Shape.Box, true, 32);
            Sprite("pawns/turret-base", 32, 32, PawnColor, Shape.Box, true, 32);
            Sprite("pawns/turret-missile", 32, 32, PawnColor, Shape.Box, true, 32);
            Sprite("pawns/turret-laser", 32, 32, PawnColor, Shape.Box, true, 32);
            Sprite("pawns/laser-reticule-inside", 16, 16, White, Shape.Disc, false, 0);
            Sprite("pawns/laser-cannon", 32, 8, PawnColor, Shape.Box, false, 0);
            Sprite("pawns/missile", 16, 8, PawnColor, Shape.Box, false, 32);
            Sprite("pawns/missile-alt", 16, 8, PawnColor, Shape.Box, false, 32);
            // Twelve sprites, three per direction: key-up, key-up-red, key-up-arrow, and so on.
            foreach (string side in new[] { "up", "down", "left", "right" })
            {
                Sprite("pawns/key-" + side, 32, 32, KeyColor, Shape.Box, false, 0);
                Sprite("pawns/key-" + side + "-red", 16, 16, White, Shape.Box, false, 0);
                Sprite("pawns/key-" + side + "-arrow", 8, 8, Dark, Shape.Box, false, 0);
            }
            Sprite("pawns/custom00", 128, 16, PawnColor, Shape.Box, true, 0);
            // Only custom01 passes true for the flag that Sprite writes straight after the
            // texture.
            Sprite("pawns/custom01", 128, 16, PawnColor, Shape.Box, true, 0, true);
            Sprite("pawns/custom02", 48, 48, PawnColor, Shape.Box, true, 0);
            Sprite("pawns/custom03", 96, 32, PawnColor, Shape.Box, true, 0);

            Sprite("sprites/start", 66, 84, PadColor, Shape.Box, false, 0);
            Sprite("sprites/startPart1", 66, 84, new byte[] { 100, 100, 110, 255 }, Shape.Box, false, 0);
            Sprite("sprites/level-choose-items", 48, 48, White, Shape.Box, false, 0);
            Sprite("sprites/level-choose-items-overlay", 56, 56, new byte[] { 255, 255, 255, 80 }, Shape.Box, false, 0);
            Sprite("sprites/load1", 120, 120, PadColor, Shape.Disc, false, 0);
            Sprite("sprites/load2", 120, 24, PadColor, Shape.Box, false, 0);
            Sprite("sprites/dot", 8, 8, White, Shape.Disc, false, 0);

            Fonts.Write(Path.Combine(dir, "fonts/font1.xnb"), 18);
            Fonts.Write(Path.Combine(dir, "fonts/font2.xnb"), 18);
            Fonts.Write(Path.Combine(dir, "fonts/fontmedium.xnb"), 30);
            Fonts.Write(Path.Combine(dir, "fonts/fontsmall.xnb"), 14);

            foreach (string name in new[] { "menu4", "key12", "death4", "coll-wall1", "exit-reached3", "mine-explode4",
                "proj-explode2", "missile-launch1", "lock4", "laser-fire4" })
                Sound(name, 0.2);
            // The songs and the engine get 5 s each; the effects above get 0.2 s.
            foreach (string name in new[] { "song1", "song2", "engine" })
                Sound(name, 5);

            // Each video payload is width 320, height 180, then the float 10.
            foreach (string name in new[] { "video-pool", "videoME", "videoGC", "videoASD" })
                Xnb.Write(Path.Combine(dir, "videos", name + ".xnb"), new[] { "XnaStandIns.Media.VideoReader, XnaStandIns" }, w =>
                {
                    Xnb.Object(w, 0);
                    w.Write(320);
                    w.Write(180);
                    w.Write(10f);
                });

            Effect.Write(Path.Combine(dir, "shaders/twist.xnb"));

            Levels.WriteAll(dir);
        }

        /// <summary>
        /// Each pixel is sampled at its centre, mapped to -0.5..0.5 on both axes; pixels outside
        /// the shape keep all four bytes zero, so they are transparent. For a 4x4 Disc the corner
        /// pixel gives dx = dy = -0.375, and 0.28125 &gt; 0.25, so the four corners stay empty
        /// while the rest fills.
        /// </summary>
        static byte[] Paint(int width, int height, byte[] color, Shape shape)
        {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    double dx = (x + 0.5) / width - 0.5, dy = (y + 0.5) / height - 0.5;
                    // Nose's allowed half-width grows from 0 at the top edge to 0.5 at the bottom:
                    // in the 16x16 ship, row 0 allows 0.0156 and holds no pixel, row 1 allows
                    // 0.047 and holds the two centre pixels (|dx| 0.031), and row 15 holds the
                    // full width.
                    bool inside = shape == Shape.Box
                        || (shape == Shape.Disc && dx * dx + dy * dy <= 0.25)
                        || (shape == Shape.Nose && Math.Abs(dx) <= (dy + 0.5) / 2);
                    // The four colour bytes land in the pixel's slot at (y * width + x) * 4, with
                    // rows running top to bottom.
                    if (inside)
                        Array.Copy(color, 0, rgba, (y * width + x) * 4, 4);
                }
            return rgba;
        }

        /// <summary>
        /// Writes a one-reader XNB whose root object is the texture itself, at reader index 0.
        /// </summary>
        static void Texture(string name, int width, int height, byte[] color, Shape shape)
        {
            byte[] rgba = Paint(width, height, color, shape);
            Xnb.Write(Path.Combine(dir, name + ".xnb"), new[] { Xnb.TextureReader }, w =>
            {
                Xnb.Object(w, 0);
                Xnb.Texture(w, width, height, rgba);
            });
        }

        // A sprite in SpriteReader's layout, its origin at the centre. With precision > 0 it
        // carries that many square masks, mask i being the sprite's alpha turned by i * 2π / precision
        // about its centre, in a square whose side is the sprite's diagonal.
        static void Sprite(string name, int width, int height, byte[] color, Shape shape, bool colorList, int precision, bool quarterTurn = false)
        {
            // The same painted bytes feed both the texture and the alpha test of every mask.
            byte[] rgba = Paint(width, height, color, shape);
            // The mask square must hold the sprite at any angle, so its side is the diagonal
            // rounded up: 24x24 gives 33.94, so 34; 128x16 gives 128.996, so 129.
            int size = (int)Math.Ceiling(Math.Sqrt(width * width + height * height));
            // Rounding up to even (129 becomes 130) makes size / 2 the exact centre used by the
            // integer division below.
            size += size % 2;
            Xnb.Write(Path.Combine(dir, name + ".xnb"), new[] { SpriteReader, Xnb.TextureReader }, w =>
            {
                // The root object is the sprite (reader 0); its first field is the texture,
                // introduced by its own reader index 1.
                Xnb.Object(w, 0);
                Xnb.Object(w, 1);
                Xnb.Texture(w, width, height, rgba);
                w.Write(quarterTurn);
                // The origin is the centre; integer division would round down for an odd size,
                // though every size passed here is even.
                w.Write(width / 2);
                w.Write(height / 2);
                w.Write(colorList);
                if (colorList)
                {
                    // A count, then the RGBA bytes of each colour: the sprite's own colour, then
                    // white.
                    w.Write(2);
                    w.Write(color);
                    w.Write(White);
                }
                w.Write(precision);
                // With precision 0 only the zero count is written, and no size or masks follow.
                if (precision == 0)
                    return;
                // The masks follow as precision blocks of size x size bools, each written row by
                // row.
                w.Write(size);
                for (int i = 0; i < precision; i++)
                {
                    // Mask i is turned by i times 360 / precision degrees.
                    double angle = i * 2 * Math.PI / precision, cos = Math.Cos(angle), sin = Math.Sin(angle);
                    for (int y = 0; y < size; y++)
                        for (int x = 0; x < size; x++)
                        {
                            // Turn the mask pixel back by the angle to find the sprite pixel under it.
                            double px = x + 0.5 - size / 2, py = y + 0.5 - size / 2;
                            // The inverse rotation maps the mask pixel's centre into sprite
                            // coordinates, with the sprite's centre matched to the square's
                            // centre.
                            double sx = px * cos + py * sin + width / 2.0, sy = -px * sin + py * cos + height / 2.0;
                            // The bounds check runs before the cast, so the truncating (int) acts
                            // as a floor and stays within width and height. A mask pixel is true
                            // only where the sprite pixel under it has nonzero alpha.
                            w.Write(sx >= 0 && sy >= 0 && sx < width && sy < height && rgba[((int)sy * width + (int)sx) * 4 + 3] > 0);
                        }
                }
            });
        }

        // Silent 16-bit PCM, mono, 44100 Hz.
        static void Sound(string name, double seconds)
        {
            // Truncated to whole samples: 0.2 s gives 8820 and 5 s gives 220500.
            int samples = (int)(44100 * seconds);
            Xnb.Write(Path.Combine(dir, "sound", name + ".xnb"), new[] { "Microsoft.Xna.Framework.Content.SoundEffectReader" }, w =>
            {
                Xnb.Object(w, 0);
                // WAVEFORMATEX: PCM, 1 channel, rate, bytes per second, block align, bits, extra size.
                w.Write(18);
                // The 18 written before this is the byte size of this format block: five shorts
                // and two ints.
                w.Write((short)1);
                w.Write((short)1);
                w.Write(44100);
                // 88200 bytes per second is the rate times the block align of 2 bytes (one 16-bit
                // channel).
                w.Write(44100 * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write((short)0);
                // Data size in bytes, two per sample; the zero-filled array that follows is the
                // silence.
                w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
                // Loop start 0 and a loop length covering every sample, then the duration in
                // milliseconds: 200 or 5000.
                w.Write(0);
                w.Write(samples);
                w.Write((int)(seconds * 1000));
            });
        }
    }
}
