// Replacement of the maker's library (Maximinus): the 2D drawing context (device, sprite batch,
// fonts, a white pixel, the screen size) and lines drawn with the sprite batch.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
    public class Drawing2D
    {
        // Behind the map cells and the ship, in front of pawns and the level.
        const float LineDepth = 0.45f;

        public GraphicsDevice Device;
        public SpriteBatch SpriteBatch;
        public SpriteFont Font, Font2;
        public Texture2D BlankTex;

        public Vector2 ScreenSize { get { return new Vector2(Device.Viewport.Width, Device.Viewport.Height); } }
        public Point ScreenSizePoint { get { return new Point(Device.Viewport.Width, Device.Viewport.Height); } }

        // The content manager and the two null slots are not used.
        public Drawing2D(GraphicsDevice device, ContentManager content, SpriteBatch spriteBatch, SpriteFont font, object unused1, SpriteFont font2, object unused2)
        {
            Device = device;
            SpriteBatch = spriteBatch;
            Font = font;
            Font2 = font2;
            BlankTex = new Texture2D(device, 1, 1);
            BlankTex.SetData(new[] { Color.White });
        }

        // Draws the segment as a line of the given width into the open sprite batch; every
        // technique ("Glow") is drawn the same way.
        public void Draw(RoundLine line, float width, Color color, GameTime gameTime, string technique)
        {
            Vector2 d = line.P1 - line.P0;
            SpriteBatch.Draw(BlankTex, line.P0, null, color, (float)System.Math.Atan2(d.Y, d.X), new Vector2(0, 0.5f),
                new Vector2(d.Length(), width), SpriteEffects.None, LineDepth);
        }
    }

    public class RoundLine
    {
        public Vector2 P0, P1;

        public RoundLine(Vector2 p0, Vector2 p1)
        {
            Reset(p0, p1);
        }

        public void Reset(Vector2 p0, Vector2 p1)
        {
            P0 = p0;
            P1 = p1;
        }
    }
}
