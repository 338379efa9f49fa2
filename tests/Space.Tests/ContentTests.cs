// Tests of the content builder's output: each asset reads back through the game's own readers
// and MonoGame's, in the running game's ContentManager.
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceDataTypes;
using Xunit;

namespace Space.Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameFixture f;
        ContentManager Content { get { return f.Game.Content; } }

        public ContentTests(GameFixture f) { this.f = f; }

        // The width and height of the solid part of a square mask.
        static Point Extent(bool[] mask, int size)
        {
            int[] on = Enumerable.Range(0, mask.Length).Where(i => mask[i]).ToArray();
            return new Point(on.Max(i => i % size) - on.Min(i => i % size) + 1, on.Max(i => i / size) - on.Min(i => i / size) + 1);
        }

        [Fact]
        public void SpritesCarryTheMasksAndColoursThePawnsUse()
        {
            Sprite missile = f.On(() => Content.Load<Sprite>("pawns/missile"));
            Assert.Equal(missile.CollDataPrecision, missile.CollData.Count);
            Assert.All(missile.CollData, m => Assert.Equal(missile.CollDataSize * missile.CollDataSize, m.Length));
            // The 16x8 missile lies flat at 0 and stands up a quarter turn later, centred in its mask.
            Assert.Equal(new Point(16, 8), Extent(missile.CollDataRotated(0), missile.CollDataSize));
            Assert.Equal(new Point(8, 16), Extent(missile.CollDataRotated(MathHelper.PiOver2), missile.CollDataSize));
            Assert.True(missile.CollDataRotated(0)[missile.CollDataSize / 2 * (missile.CollDataSize + 1)]);
            // Turns built up past a whole negative turn give the same mask.
            Assert.Same(missile.CollDataRotated(1f), missile.CollDataRotated(1f - 2 * MathHelper.TwoPi));
            Assert.Equal(new Vector2(8, 4), missile.Origin);

            // The timer mine's halo is tested at rotation 0 only: a disc as wide as its texture.
            Sprite halo = f.On(() => Content.Load<Sprite>("pawns/mine-timer-range"));
            Assert.Equal(new Point(halo.Tex.Width, halo.Tex.Height), Extent(halo.CollDataRotated(0), halo.CollDataSize));

            // Every pawn that can be hit hands colours to the collision particles.
            foreach (string name in new[] { "mine", "mine-timer", "robot-dumb", "turret-base", "turret-missile", "turret-laser", "custom00", "custom01", "custom02", "custom03" })
                Assert.NotEmpty(f.On(() => Content.Load<Sprite>("pawns/" + name)).ColorList);
        }

        [Fact]
        public void FontsHoldRealGlyphsForPrintableAscii()
        {
            SpriteFont font = f.On(() => Content.Load<SpriteFont>("fonts/font1"));
            string ascii = new string(Enumerable.Range(32, 95).Select(c => (char)c).ToArray());
            Assert.Equal(ascii.ToCharArray(), font.Characters.OrderBy(c => c).ToArray());
            Assert.True(font.MeasureString("W").X > font.MeasureString("i").X);
            // The glyph of 'A' is drawn: its bounds in the atlas hold opaque pixels.
            Rectangle a = font.GetGlyphs()['A'].BoundsInTexture;
            Color[] pixels = new Color[a.Width * a.Height];
            f.On(() => font.Texture.GetData(0, a, pixels, 0, pixels.Length));
            Assert.Contains(pixels, p => p.A == 255);
        }

        [Fact]
        public void TwistEffectTakesTheGameParametersAndKeepsTheSpriteShaders()
        {
            Effect twist = f.On(() => Content.Load<Effect>("shaders/twist"));
            twist.Parameters["RatioOutput"].SetValue(16 / 9f);
            twist.Parameters["RatioRadius"].SetValue(LevelData.VortexSize);
            twist.Parameters["MaxColor"].SetValue(10f);
            twist.Parameters["CurrentTime"].SetValue(1f);
            twist.Parameters["Position"].SetValue(new Vector2(0.5f, 0.5f));
            twist.Parameters["frozen"].SetValue(true);
            Assert.Equal(new Vector2(0.5f, 0.5f), twist.Parameters["Position"].GetValueVector2());
            Assert.True(twist.Parameters["frozen"].GetValueBoolean());
            Assert.Single(twist.CurrentTechnique.Passes);

            // Drawn through the effect, a texture comes out unchanged.
            Color[] shot = f.On(() =>
            {
                GraphicsDevice device = f.Game.GraphicsDevice;
                using (RenderTarget2D target = new RenderTarget2D(device, 4, 4))
                using (SpriteBatch batch = new SpriteBatch(device))
                {
                    device.SetRenderTarget(target);
                    device.Clear(Color.Black);
                    batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, twist);
                    batch.Draw(Content.Load<Texture2D>("textures/boxart-gc"), new Rectangle(0, 0, 4, 4), Color.White);
                    batch.End();
                    device.SetRenderTarget(null);
                    Color[] data = new Color[16];
                    target.GetData(data);
                    return data;
                }
            });
            Color[] box = new Color[1];
            f.On(() => Content.Load<Texture2D>("textures/boxart-gc").GetData(0, new Rectangle(0, 0, 1, 1), box, 0, 1));
            Assert.All(shot, c => Assert.Equal(box[0], c));
        }
    }
}
