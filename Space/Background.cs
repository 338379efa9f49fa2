/*
 * Renders a scrolling, layered background into an off-screen render target. Initialize copies the
 * layer textures and sizes Render to the viewport. RenderToTexture then fills a flat colour and
 * tiles each layer in a 2x2 grid, offset by the camera focus and scaled per layer so the layers
 * move at different speeds. Initialize must run first, because Render and texs are null until
 * then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;
using SpaceDataTypes;

namespace Space
{
    public class Background
    {
        static List<Texture2D> texs;
        public static RenderTarget2D Render;
        
        public static void Initialize(List<Texture2D> baseTexes)
        {
            texs = new List<Texture2D>(baseTexes.Count);
            for (int i = 0; i < baseTexes.Count; i ++)
                texs.Add(baseTexes[i]);

            Render = new RenderTarget2D(Statics.draw2D.Device, Statics.draw2D.Device.Viewport.Width, Statics.draw2D.Device.Viewport.Height);
        }


        public static void RenderToTexture()
        {
            Statics.draw2D.Device.SetRenderTarget(Render);
            Statics.draw2D.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            Statics.draw2D.SpriteBatch.Draw(Statics.draw2D.BlankTex, new Rectangle(0, 0, 1280, 720), null, Color.FromNonPremultiplied(62, 32, 128, 255), 0f, Vector2.Zero, SpriteEffects.None, 1f);
            for (int i = 0; i < texs.Count; i++)
            {
                // Layer 1 moves at 1.1 times the camera and the others at (i + 2) / count. With 3
                // layers, layer 0 moves at 2/3 and layer 2 at 4/3.
                Vector2 focus = Camera.Focus * ((i == 1) ? 1.1f : (float)(i + 2) / texs.Count);
                Texture2D tex = texs[i];
                float depth = (float)i / texs.Count;
                focus *= -1f;
                // C# % keeps the sign of the dividend, so negative results are shifted by one
                // texture size to land in [0, size).
                focus = new Vector2(focus.X % (tex.Width), focus.Y % (tex.Height));
                if (focus.X < 0)
                    focus.X += tex.Width;
                if (focus.Y < 0)
                    focus.Y += tex.Height;
                // Example: a width of 512 and focus.X of 100 put orig.X at -412, so the two
                // columns are drawn at X -412 and X 100.
                Vector2 orig = Vector2.UnitX * (focus.X - tex.Width) + Vector2.UnitY * (focus.Y - tex.Height);
                for (int sideX = 0; sideX < 2; sideX++)
                    for (int sideY = 0; sideY < 2; sideY++)
                        Statics.draw2D.SpriteBatch.Draw(tex, orig + Vector2.UnitX * sideX * tex.Width + Vector2.UnitY * sideY * tex.Height, null, Color.DarkGray, 0, Vector2.Zero, 1f, SpriteEffects.None, MathHelper.Lerp(Statics.Depths.BackgroundMax, Statics.Depths.BackgroundMin, depth));
            }
            Statics.draw2D.SpriteBatch.End();
        }
    }
}
