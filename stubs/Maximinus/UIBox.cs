// Replacement of the maker's library (Maximinus): a rectangular frame drawn with the sprite batch.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
    public class UIBox
    {
        protected static SpriteBatch sb;
        protected static Texture2D blankTex;

        public Color borderCol;
        protected float depth;
        protected int border;
        protected float transitionRatio = 1.0f;
        protected Rectangle rect, insideRect;

        public static void Initialize(Drawing2D draw2D)
        {
            sb = draw2D.SpriteBatch;
            blankTex = draw2D.BlankTex;
        }

        public UIBox(Rectangle rect, float depth, int border, Color borderCol)
        {
            this.depth = depth;
            this.border = border;
            this.borderCol = borderCol;
            Rect = rect;
        }

        // The outer rectangle; the inside is the part within the border.
        public Rectangle Rect
        {
            get { return rect; }
            set
            {
                rect = value;
                insideRect = new Rectangle(rect.X + border, rect.Y + border, rect.Width - 2 * border, rect.Height - 2 * border);
            }
        }

        public Rectangle InsideRect { get { return insideRect; } }

        public virtual void Draw()
        {
            Color c = Utils.ColorWithAlpha(borderCol, borderCol.A / 255f * transitionRatio);
            sb.Draw(blankTex, new Rectangle(rect.X, rect.Y, rect.Width, border), null, c, 0, Vector2.Zero, SpriteEffects.None, depth);
            sb.Draw(blankTex, new Rectangle(rect.X, rect.Bottom - border, rect.Width, border), null, c, 0, Vector2.Zero, SpriteEffects.None, depth);
            sb.Draw(blankTex, new Rectangle(rect.X, insideRect.Y, border, insideRect.Height), null, c, 0, Vector2.Zero, SpriteEffects.None, depth);
            sb.Draw(blankTex, new Rectangle(insideRect.Right, insideRect.Y, border, insideRect.Height), null, c, 0, Vector2.Zero, SpriteEffects.None, depth);
        }

        // Draws the box (and what a derived box adds) faded by ratio.
        public void Draw(float ratio)
        {
            transitionRatio = ratio;
            Draw();
            transitionRatio = 1.0f;
        }
    }
}
