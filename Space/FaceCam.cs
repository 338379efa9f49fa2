/*
 * Draws and animates the in-game face display: a bordered background box, a face sprite that tilts
 * with the ship's lateral g-force and swings on collisions, neck and overlay layers, a
 * static-noise layer that fades once play resumes, damage overlays, and a speech bubble that shows
 * one quote per level. Update sets the noise intensity, the border colour and the tilt state
 * machine, and Draw renders from that state and from static bubble timers shared through public
 * statics. The constructor needs Statics.draw2D and its font to exist already, because it measures
 * the quotes and creates the noise texture. It also rebinds the static Instance and noise to the
 * newest object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Maximinus;

namespace Space
{
    public class FaceCam : Obj
    {
        /// <summary>
        /// Holds a multi-line message that is measured once, so it can be drawn centred without
        /// measuring it again each frame.
        /// </summary>
        public class Quote
        {
            public List<string> lines;
            public List<Vector2> lineSizes;
            public Point size;

            public Quote(string message)
            {
                lines = new List<string>();
                lineSizes = new List<Vector2>();
                size = Point.Zero;
                foreach (string line in message.Split(Maximinus.Utils.newLineChar))
                {
                    lines.Add(line);
                    var lineSize = Statics.draw2D.Font.MeasureString(line);
                    lineSizes.Add(lineSize);
                    size = new Point(Math.Max(size.X, (int)lineSize.X), size.Y + Statics.draw2D.Font.LineSpacing);
                }
            }

            public void DrawCentered(Point pos, Color col)
            {
                DrawCentered(pos, col, 0f);
            }

            /// <summary>
            /// Starts half the block's height above pos, using integer arithmetic, plus 2 pixels.
            /// Each line is shifted left by half its own width, so every line is centred on pos.X.
            /// </summary>
            public void DrawCentered(Point pos, Color col, float depth)
            {
                var yStart = Vector2.UnitX * pos.X + Vector2.UnitY * (pos.Y + 2 - Statics.draw2D.Font.LineSpacing * lines.Count / 2);
                for (int i = 0; i < lines.Count; ++i)
                {
                    Statics.draw2D.SpriteBatch.DrawString(Statics.draw2D.Font, lines[i],
                        yStart - Vector2.UnitX * lineSizes[i].X / 2f, col, 0f, Vector2.Zero, 1f, SpriteEffects.None, depth);
                    yStart.Y += Statics.draw2D.Font.LineSpacing;
                }
            }
        }

        public const int noiseTileNumber = 10;
        /// <summary>
        /// PiOver4 * 2 / 3 is pi/6, so the g-force tilt is clamped to 30 degrees either way.
        /// </summary>
        const float maxRot = MathHelper.PiOver4 * 2 / 3;
        /// <summary>
        /// One sixtieth of a full turn, which is 6 degrees per update during the collision swing.
        /// </summary>
        const float collAnimSpeed = MathHelper.Pi * 2f / 60f;

        /// <summary>
        /// Normal follows g-force. Step1 swings toward the collision side, and Step2 swings back
        /// through to the other side.
        /// </summary>
        enum State
        {
            Normal = 0,
            CollisionAnimStep1 = 1,
            CollisionAnimStep2 = 2,
        }

        List<Texture2D> texes;
        List<Texture2D> brokenTex;
        Texture2D bgTex;
        Texture2D bgTex2;
        Texture2D bgTex3;
        Texture2D neckTex;

        Texture2D bulleTex;
        UIBoxColorBG bulle;
        Vector2 bulleArrowPos;
        Rectangle bulleMaxRect;

        /// <summary>
        /// -1 means no bubble is showing. Draw only treats values above zero as an active bubble.
        /// </summary>
        static double BulleStartTime = -1d;
        /// <summary>
        /// Set from outside to fade the bubble early over 0.25 seconds. -1 means no early dismissal
        /// was requested.
        /// </summary>
        public static double BulleDismissTime = -1d;
        /// <summary>
        /// Number of bubbles still allowed. Draw decrements it each time one appears, so nothing
        /// shows while it is zero.
        /// </summary>
        public static int BulleMaxOccurences = 0;
        public static Texture2D noise;

        static readonly List<string> messages = new List<string>
            {
                "Knowledge is power",
                "Act, don t react",
                "While there s life, there s hope",
                "Idleness is the root of evil",
                "Nothing that is worth knowing" + Maximinus.Utils.newLine + "can be taught",
                "From sublime to ridiculousness," + Maximinus.Utils.newLine + "there is only one step",
                "A small leak can sink a great ship",
                "Anger is never without a reason," + Maximinus.Utils.newLine + "but seldom with a good one",
                "Games lubricate the body and the mind",
                "Ability is nothing without opportunity",
                "It is double pleasure" + Maximinus.Utils.newLine + "to deceive the deceiver",
                "Face the truth",
                "He who is brave is free",
                "Victory is sweetest" + Maximinus.Utils.newLine + "when you ve known defeat",
                "Thinking is easy, acting is difficult",
                "True friends stab you in the front",
                "Never mistake knowledge for wisdom",
                "Luck is a matter of" + Maximinus.Utils.newLine + "preparation meeting opportunity",
                "I am so clever that sometimes" + Maximinus.Utils.newLine + "I don t understand a single word" + Maximinus.Utils.newLine + "of what I m saying",
                "If anything can go wrong, it will",
                "If you re going through hell," + Maximinus.Utils.newLine + "keep going",
                "The word impossible" + Maximinus.Utils.newLine + "is not in my dictionary",
            };
        /// <summary>
        /// Parallel to messages. Draw indexes it with Levels.Current - 1, so level 1 uses the first
        /// quote and the level must lie between 1 and quotes.Count.
        /// </summary>
        static List<Quote> quotes;

        static void InitializeMessages()
        {
            quotes = new List<Quote>();
            foreach (string msg in messages)
                quotes.Add(new Quote(msg));
        }

        /// <summary>
        /// Background rotation candidates: two entries are zero and one is a half turn.
        /// </summary>
        static readonly List<float> rotations = new List<float>
        {
            0, 0, MathHelper.Pi,
        };

        Rectangle rect;
        UIBoxCustomTexBG bg;

        float noiseIntensity;
        Color noiseColor = Color.White;
        public float BorderColorRatio;

        float rotation;
        Vector2 rotatingFaceOrigin;
        Rectangle rotatingFaceRect;

        Rectangle neckRect;

        State state;

        public static FaceCam Instance;

        int collAnimSens;

        /// <summary>
        /// The face sprite's first texture sets the on-screen box. On a 1280x720 screen its centre
        /// sits at x = 192 and y = 720 * 6 / 7 - 34 = 583.
        /// </summary>
        public FaceCam(int id, float depth,
            List<Texture2D> texes, Texture2D bgTex, Texture2D bgTex2, Texture2D bgTex3, Texture2D neckTex,
            List<Texture2D> brokenTex, Texture2D bulleTex)
            : base(id, depth)
        {
            InitializeMessages();
            this.texes = texes;
            this.bgTex = bgTex;
            this.bgTex2 = bgTex2;
            this.bgTex3 = bgTex3;
            this.neckTex = neckTex;
            this.brokenTex = brokenTex;
            this.bulleTex = bulleTex;

            bulle = new UIBoxColorBG(Rectangle.Empty, 0.001f, 6, Color.White, Color.White);

            rotation = 0f;

            rect = new Rectangle(Statics.draw2D.ScreenSizePoint.X * 15 / 100 - texes[0].Width / 2, -34 + Statics.draw2D.ScreenSizePoint.Y * 6 / 7 - texes[0].Height / 2, texes[0].Width, texes[0].Height);
            bg = new UIBoxCustomTexBG(new Point(rect.Center.X - bgTex.Width / 2, -5 + rect.Center.Y - bgTex.Height / 2), depth,
                2, Color.White, bgTex);

            // The pivot is horizontally centred and 90% down the face texture, so tilting swings
            // the face about a point near its bottom.
            rotatingFaceOrigin = new Vector2(texes[0].Width / 2, texes[0].Height * 9 / 10);
            // SpriteBatch places the origin at the destination position, so offsetting by the
            // origin keeps the unrotated face aligned with rect, shifted down 24 pixels like the
            // neck.
            rotatingFaceRect = new Rectangle(rect.X + (int)rotatingFaceOrigin.X, rect.Y + (int)rotatingFaceOrigin.Y + 24, rect.Width, rect.Height);

            neckRect = new Rectangle(rect.Center.X - neckTex.Width / 2, rect.Center.Y - neckTex.Height / 2 + 24, neckTex.Width, neckTex.Height);

            bulleArrowPos = Vector2.UnitX * rotatingFaceRect.Center.X + Vector2.UnitY * (rotatingFaceRect.Center.Y - 160);
            // Draw uses only this rectangle's X, which places the bubble to the right of the arrow
            // texture with a 6 pixel gap.
            bulleMaxRect = new Rectangle((int)(bulleArrowPos.X + Statics.Textures.Bulle1.Width + 6), (int)(bulleArrowPos.Y - 6) + 6, 300, 90 * 2 + 6);

            int noiseTexWidth = 375;
            // Ten square tiles of 375 pixels are stacked vertically, so the texture is 375 wide
            // and 3750 tall.
            noise = new Microsoft.Xna.Framework.Graphics.Texture2D(Statics.draw2D.Device, noiseTexWidth, noiseTexWidth * noiseTileNumber);

            Color[] data = new Color[noise.Width * noise.Height];

            // Each random grey fills a 2x2 block, which makes the static look coarser at half
            // resolution.
            for (var x = 0; x < noise.Width / 2; ++x)
                for (var y = 0; y < noise.Height / 2; ++y)
                {
                    var col = Utils.LerpColor(Color.Black, Color.White, Utils.RandomRatio);
                    data[((y * 2 + 0) * noise.Width) + x * 2 + 0] = col;
                    data[((y * 2 + 0) * noise.Width) + x * 2 + 1] = col;
                    data[((y * 2 + 1) * noise.Width) + x * 2 + 0] = col;
                    data[((y * 2 + 1) * noise.Width) + x * 2 + 1] = col;
                }

            noise.SetData<Color>(data);

            state = State.Normal;
            Instance = this;
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            bg.Rotation = rotations[Maximinus.Utils.IndexOnTime_Decreasing(45, rotations.Count)];
            bg.Draw();

            // The bubble opens only outside menus and fades, after the pawns' start animation is
            // past halfway, when no bubble is active and occurrences remain.
            if (!Draws.FadeToBlackTimer.Started &&
                !GameState.InMenu &&
                Pawns.StartAnimStartedAndPastHalfDistance &&
                BulleStartTime == -1d && BulleMaxOccurences > 0)
            {
                --BulleMaxOccurences;
                BulleStartTime = gameTime.TotalGameTime.TotalSeconds;
                int bulleHeight = quotes[Levels.Current - 1].size.Y + 20;
                // Extra lines raise the box by half a line each. For example, 3 lines at
                // LineSpacing 20 move it up 20 pixels. The 20 added to width and height is padding
                // around the quote.
                bulle.Rect = new Rectangle(bulleMaxRect.X, (int)bulleArrowPos.Y - Statics.draw2D.Font.LineSpacing * (quotes[Levels.Current - 1].lines.Count - 1) / 2,
                    quotes[Levels.Current - 1].size.X + 20, bulleHeight);
                BulleDismissTime = -1d;
            }

            if (BulleStartTime > 0d)
            {
                // These are progress ratios compared against 1. Fade-in takes 0.5 seconds from the
                // start, automatic fade-out starts 5 seconds after the start, and a manual
                // dismissal fades over 0.25 seconds.
                var dismiss = BulleDismissTime == -1d ? 0f : Timer.Ratio(gameTime, BulleDismissTime, 0.25d);
                var showUp = Timer.Ratio(gameTime, BulleStartTime, 0.5d);
                var dismissUp = Timer.Ratio(gameTime, BulleStartTime + 5d, 0.5d);
                // Once either fade-out completes, both timers reset to -1, so a later frame can
                // open a new bubble if occurrences remain.
                if (dismissUp >= 1f || dismiss >= 1f)
                {
                    BulleStartTime = -1d;
                    BulleDismissTime = -1d;
                }
                else
                {
                    // The further-along fade-out wins, and otherwise the fade-in is used. For
                    // example, 5.25 seconds after the start, dismissUp is 0.5, so the alpha is
                    // 0.5.
                    var amount = dismiss > dismissUp ? 1f - dismiss : dismissUp > 0f ? 1f - dismissUp : showUp;
                    Statics.draw2D.SpriteBatch.Draw(Statics.Textures.Bulle1, bulleArrowPos,
                        Utils.ColorWithAlpha(Color.White, amount));
                    bulle.Draw(amount);
                    quotes[Levels.Current - 1].DrawCentered(bulle.InsideRect.Center, Utils.ColorWithAlpha(Color.Black, amount));
                }
            }

            if (NoiseEnabled)
            {
                // The bgTex-sized source window steps down the noise texture by time index and
                // cycles through noiseTileNumber positions, which animates the static.
                Statics.draw2D.SpriteBatch.Draw(noise, bg.InsideRect,
                        new Rectangle(0, Utils.IndexOnTime_Increasing(15, noiseTileNumber) * bgTex.Height,
                        bgTex.Width, bgTex.Height), NoiseColor,
                        0f, Vector2.Zero, SpriteEffects.None, depth - 0.1f);
            }

            Statics.draw2D.SpriteBatch.Draw(texes[Maximinus.Utils.IndexOnTime_Increasing(60, texes.Count)], rotatingFaceRect,
                null, Color.White, rotation, rotatingFaceOrigin, SpriteEffects.None, depth);

            // The depth offsets here and below order the neck, the overlays and the damage layer
            // relative to the face.
            Statics.draw2D.SpriteBatch.Draw(neckTex, neckRect, null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, depth + 0.05f);

            Statics.draw2D.SpriteBatch.Draw(bgTex2, bg.InsideRect, null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, depth + 0.06f);
            Statics.draw2D.SpriteBatch.Draw(bgTex3, new Vector2(bg.InsideRect.X, bg.InsideRect.Y - 3), null,
                Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, depth + 0.06f - 0.0001f);

            var damagePercent = -1;
            if (Statics.ship.IsBroken(out damagePercent))
            {
                // The index is clamped, so any damage value past the last broken texture uses the
                // last one.
                Statics.draw2D.SpriteBatch.Draw(brokenTex[Math.Min(brokenTex.Count - 1, damagePercent)], bg.InsideRect, null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, depth - 0.01f);
            }
        }

        public bool NoiseEnabled { get { return !(NoiseColor.A == 0); } }
        public Color NoiseColor { get { return noiseColor; } }

        /// <summary>
        /// The noise goes full white while a level loads or the ship is disabled. It stays faded in
        /// a menu once a pad is found.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if ((Levels.Loading || !Statics.ship.Enabled) &&
                (!Statics.input.PadIndexFound || !GameState.InMenu))
            {
                noiseIntensity = 1f;
                noiseColor = Color.White;
            }
            else if ((!Levels.Loading && Statics.ship.Enabled) || GameState.InMenu)
            {
                // All four channels track the intensity, so the white fades together with its
                // alpha. For example, 0.5 gives 127 for each channel, because the byte cast
                // truncates 127.5.
                noiseIntensity = Utils.decrementRatio(noiseIntensity, 50);
                noiseColor.A = (byte)(noiseIntensity * byte.MaxValue);
                noiseColor.R = (byte)(noiseIntensity * byte.MaxValue);
                noiseColor.G = (byte)(noiseIntensity * byte.MaxValue);
                noiseColor.B = (byte)(noiseIntensity * byte.MaxValue);
            }

            // Outside active play the face snaps upright, any collision animation is cancelled and
            // the border returns to white.
            if (Levels.Loading || !Statics.ship.Enabled || GameState.InMenu)
            {
                rotation = 0f;
                state = State.Normal;
                bg.borderCol = Color.White;
            }
            else
            {
                if (Statics.ship.LifeCurrent == 1)
                {
                    // On the last life the border cycles from red to white every 30 frames. For
                    // example, frame 45 gives 15 / 30 = 0.5.
                    BorderColorRatio = Maximinus.MaximinusGame.CurrentFrame % 30 / 30f;
                    bg.borderCol = Utils.LerpColor(Color.Red, Color.White, BorderColorRatio);
                }
                else
                {
                    BorderColorRatio = 0f;
                    bg.borderCol = Color.White;
                }

                switch (state)
                {
                    case State.Normal:
                        {
                            if (Statics.ship.CollidedThisFrameDirection != 0)
                            {
                                state = State.CollisionAnimStep1;
                                collAnimSens = Statics.ship.CollidedThisFrameDirection;
                                // The state is now CollisionAnimStep1, so the recursive call runs
                                // the collision case once and takes the first swing step in this
                                // same frame.
                                Update(gameTime);//Redo the update to setup the jump
                            }
                            else
                            {
                                float gforce = Statics.ship.GForceLateral;
                                if (Math.Abs(gforce) > 0.2f)
                                {
                                    // Each update adds gforce * 3 degrees. It runs only above a
                                    // 0.2 dead zone and is clamped to plus or minus pi/6.
                                    rotation += gforce * MathHelper.TwoPi / 120f;
                                    rotation = MathHelper.Clamp(rotation, -maxRot, maxRot);
                                }
                                else
                                {
                                    // Below the dead zone the tilt decays by 10% per update and
                                    // snaps to zero under 0.031 radians, so it settles instead of
                                    // decaying forever.
                                    if (Math.Abs(rotation) < 0.031f)
                                        rotation = 0;
                                    else
                                        rotation *= 0.9f;
                                }
                            }

                            break;
                        }
                    case State.CollisionAnimStep1:
                    case State.CollisionAnimStep2:
                        {
                            // The swing continues until the tilt passes 0.26 pi, about 46.8
                            // degrees. With direction 1 from upright, 8 steps of 6 degrees reach
                            // 48 degrees.
                            if (Math.Abs(rotation) < MathHelper.Pi * 26f / 100f)
                            {
                                rotation += collAnimSpeed * collAnimSens;
                            }
                            else if (state == State.CollisionAnimStep1)
                            {
                                state = State.CollisionAnimStep2;
                                // The direction reverses and one step back is taken at once. Step2
                                // then swings through upright to the same limit on the opposite
                                // side, and Normal's decay returns the face to zero.
                                collAnimSens *= -1;

                                rotation += collAnimSpeed * collAnimSens;
                            }
                            else
                            {
                                state = State.Normal;
                            }

                            break;
                        }
                }
            }
        }
    }
}
