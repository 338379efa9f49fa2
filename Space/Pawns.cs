/*
 * Holds every in-level obstacle and enemy of the space game. It also runs the start-gate animation
 * and three shared particle systems. Each Pawn constructor adds itself to the static list. The
 * nested Instance object loads the shared sprites and particle systems, then each frame updates
 * alive pawns and draws visible ones, along with the start marker and the end-position sparks.
 * Pawn.Update spins the pawn, recentres its bounding rectangle and tests it against the ship. A
 * hit goes through CollisionCallback, which notifies the ship, emits sparks and kills destructible
 * pawns. Instance must be built before any collision, since its constructor is what assigns
 * collisionParticles.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceDataTypes;

#endregion

namespace Space
{
    /// <summary>Pawn management class - All classes that drive Pawns go in here</summary>
    public class Pawns
    {
        #region Static sprites

        /// <summary>
        /// Length handed to StartTimer.Reset as the second argument, so the start gate opens over
        /// this many timer units, here two seconds of game time.
        /// </summary>
        private const float StartAnimMax = 2.0f;
        /// <summary>
        /// Rebuilt by Instance.Update each frame as an unrotated square of side ship.Radius centred
        /// on the ship. With radius 20 at (100,100) it is (90,90,20,20). Custom.CheckCollision
        /// tests against it, so it must be refreshed before pawns update.
        /// </summary>
        public static RotatedRectangle ShipRotatedRect;

        private static Sprite texStart;

        private static Sprite texStartPart;

        /// <summary>
        /// Half the start texture size, used as the draw origin so the start marker is centred on
        /// the level's start point; both offsets are set once in the Instance constructor.
        /// </summary>
        private static Vector2 startOffset;
        private static Vector2 startPartOffset;
        /// <summary>
        /// Pivot points of the two gate halves inside the start-part texture, (0,42) and (66,42)
        /// after the scale by 6. Each is used both as the rotation origin and as an addition to the
        /// draw position so that the pivot stays fixed on screen.
        /// </summary>
        private static readonly Vector2 startPartOffsetForRotationLeft = new Vector2(0, 7)*6;
        private static readonly Vector2 startPartOffsetForRotationRight = new Vector2(11, 7)*6;

        /// <summary>
        /// Returned by StartEndAnimOffset while the level is ending and the start timer is not
        /// running; it is read here but assigned elsewhere.
        /// </summary>
        public static Vector2 endAnimOffset;
        public static Rectangle EndRect;
        public static Color[] EndPosCollData;
        public static EndPos_Particles endParticles;
        public static CollisionParticles collisionParticles;
        public static TailParticles tail;

        /// <summary>
        /// Every Pawn constructor appends itself here. Nothing in these classes removes entries, so
        /// dead pawns stay listed and are skipped through their Alive and Visible checks.
        /// </summary>
        public static List<Pawn> list = new List<Pawn>();
        /// <summary>
        /// Filled by the Vortex constructor with each vortex's spawn position.
        /// </summary>
        public static List<Vector2> VortexPositions = new List<Vector2>();

        /// <summary>
        /// Drives the start-gate animation: StartAnim_StartPos resets it, and Instance.Draw stops
        /// it once its elapsed ratio reaches 1.
        /// </summary>
        public static Timer StartTimer = new Timer();

        public static bool StartAnimPlaying
        {
            // True only between the timer's start and its end, evaluated against the shared
            // Updates.gameTime rather than a passed-in time.
            get { return StartTimer.Started && !StartTimer.IsFinished(Updates.gameTime); }
        }

        public static bool StartAnimStartedAndPastHalfDistance
        {
            // Becomes true once more than 35 percent of the start timer has elapsed and stays true
            // until the timer is stopped.
            get { return StartTimer.Started && StartTimer.ElapsedRatio(Updates.gameTime) > 0.35f; }
        }

        public static Vector2 StartEndAnimOffset
        {
            // While the start timer runs, the offset is straight down and shrinks as the remaining
            // ratio falls. With half the time left it is (0,21), and at the end (0,0). When the
            // timer is not running, endAnimOffset applies during level end, otherwise zero.
            get
            {
                if (StartTimer.Started)
                {
                    var result = (float) StartTimer.RemainingRatio(Updates.gameTime);

                    return Vector2.UnitY*42*result;
                }
                return GameState.EndLevel ? endAnimOffset : Vector2.Zero;
            }
        }

        public static Texture2D texEnd = null;

        public static void StartAnim_StartPos()
        {
            // The timer begins half a second after the current game time, so the gate stays closed
            // for that delay; Instance.Draw clamps the elapsed ratio before using it.
            StartTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds + 0.5, StartAnimMax);
        }

        #region Instance

        /// <summary>Loads the shared sprites and particle systems, updates and draws all the pawns</summary>
        public class Instance : Obj
        {
            /// <summary>
            /// Writes the static sprites, offsets and particle systems that every pawn and
            /// Instance.Draw share; building a second Instance replaces them all.
            /// </summary>
            public Instance(int id, Game game, float depth, ContentManager content) : base(id, depth)
            {
                texStart = content.Load<Sprite>(Statics.ContentDirs.Sprites + "start");
                texStartPart = content.Load<Sprite>(Statics.ContentDirs.Sprites + "startPart1");
                // Integer halves of the texture size, so an odd width such as 33 gives an origin
                // of 16 rather than 16.5.
                startOffset = new Vector2(texStart.Tex.Width/2, texStart.Tex.Height/2);
                startPartOffset = new Vector2(texStartPart.Tex.Width/2, texStartPart.Tex.Height/2);
                // Both spark systems use the thrust particle depth range shifted by 0.1. The end
                // sparks use the spark texture and the collision sparks the plain pixel texture.
                endParticles = new EndPos_Particles(game, Statics.draw2D.SpriteBatch, Statics.ContentDirs.Textures + "spark-particle", 82,
                                                     Statics.Depths.ThrustParticlesMin + 0.1f, Statics.Depths.ThrustParticlesMax + 0.1f);
                collisionParticles = new CollisionParticles(game, Statics.draw2D.SpriteBatch, Statics.ContentDirs.PixelTex, 10,
                                                            Statics.Depths.ThrustParticlesMin + 0.1f, Statics.Depths.ThrustParticlesMax + 0.1f);
                tail = new TailParticles(game);
            }

            public override void Update(GameTime gameTime)
            {
                // Nothing runs while a level is loading, so the ship rectangle and all pawn state
                // stay as they were until loading ends.
                if (Levels.Loading)
                    return;
                // The ship rectangle is rebuilt before the pawn loop so that every Custom pawn
                // this frame tests against the ship's current position.
                ShipRotatedRect = new RotatedRectangle(new Rectangle((int) (Statics.ship.Position.X - Statics.ship.Radius*0.5f),
                                                                     (int) (Statics.ship.Position.Y - Statics.ship.Radius*0.5f),
                                                                     (int) (Statics.ship.Radius*2*0.5f),
                                                                     (int) (Statics.ship.Radius*2*0.5f)),
                                                       0, default(RotatedRectangle.RotationOrigin));
                // Pawns must not be constructed during this loop, because adding to a List while
                // it is being enumerated throws. Only alive pawns get Update.
                foreach (var pawn in list)
                {
                    if (pawn.Alive)
                        pawn.Update(gameTime);
                }
                // Once every key is activated, end sparks are added on two frames out of three,
                // those where CurrentFrame modulo 3 is 1 or 2.
                if (MaximinusGame.CurrentFrame%3 != 0 && Key.AllKeysActivated)
                    endParticles.AddParticles(Levels.CurrentLevel.EndPos1);
            }

            public override void Draw(GameTime gameTime)
            {
                if (Levels.Loading)
                    return;
                // Visible does the screen culling; Pawn.Draw separately skips dead pawns, so both
                // checks decide whether anything appears.
                foreach (var pawn in list)
                {
                    if (pawn.Visible)
                        pawn.Draw(gameTime);
                }

                // The level's start point is in level cells, so it is multiplied by Scale to get
                // world units before the camera converts it to screen space.
                var startPos = Camera.WorldPosToScreenPos_Float(Levels.CurrentLevel.start*Levels.CurrentLevel.Scale);
                Statics.draw2D.SpriteBatch.Draw(texStart.Tex, startPos, null, Color.White, 0, startOffset, 1.0f,
                                                SpriteEffects.None, depth);

                // The gate halves are drawn while the start timer runs or the ship's transition
                // timer is started; during a ship transition the ratio is forced to 0, which keeps
                // the gate shut.
                if (StartTimer.Started || Statics.ship.transitionTimer.Started)
                {
                    var ratio = Statics.ship.transitionTimer.Started
                                    ? 0f
                                    : Utils.clampRatio((float) StartTimer.ElapsedRatio(gameTime));
                    // Stopping at ratio 1 clears StartTimer.Started, which also ends
                    // StartAnimPlaying and the vertical StartEndAnimOffset.
                    if (ratio >= 1)
                        StartTimer.Stop();
                    // The halves swing half a turn in opposite directions, the left one by minus
                    // angle and the right one by plus angle, reaching pi when the ratio is 1.
                    var angle = ratio*MathHelper.Pi;
                    // Fade stays 0 until the ratio reaches 0.85 and then rises linearly to 1. At
                    // ratio 0.925 it is 0.5, so the halves are drawn with alpha 0.5.
                    var fade = ratio < 0.85f ? 0f : MathHelper.Lerp(0, 1, (ratio - 0.85f)/(1 - 0.85f));
                    var color = fade == 0 ? Color.White : Utils.ColorWithAlpha(Color.White, 1 - fade);
                    // The left half is drawn just in front of the right one (depth minus 0.01).
                    // The right half reuses the same texture flipped horizontally, with its own
                    // pivot.
                    Statics.draw2D.SpriteBatch.Draw(texStartPart.Tex, startPos + startPartOffsetForRotationLeft - startPartOffset, null,
                                                    color, -angle, startPartOffsetForRotationLeft, 1.0f, SpriteEffects.None,
                                                    depth - 0.01f);
                    Statics.draw2D.SpriteBatch.Draw(texStartPart.Tex, startPos + startPartOffsetForRotationRight - startPartOffset, null,
                                                    color, angle, startPartOffsetForRotationRight, 1.0f,
                                                    SpriteEffects.FlipHorizontally, depth);
                }

                // End sparks are drawn only when a square of side twice the spark radius around
                // the end position is on screen.
                if (Utils.IsVisible(Camera.WorldPosToScreenPos_Float(Levels.CurrentLevel.EndPos1), 1, 1,
                                    2*EndPos_Particles.Radius, 2*EndPos_Particles.Radius, false, Statics.draw2D.ScreenSizePoint))
                    endParticles.DrawManual(gameTime);
                // These systems are drawn here explicitly; the collision sparks turn off their
                // base drawing, so this is their only draw path.
                collisionParticles.DrawManual(gameTime);
                tail.DrawManual(gameTime);
            }
        }

        #endregion

        #region Particle systems

        /// <summary>
        /// Trail puffs added through Pawns.tail by missiles and robots, one particle per call with
        /// a short 0.3 to 1 second life; the constructor registers it for updates.
        /// </summary>
        public class TailParticles : TailTextureParticleSystem2D
        {
            public TailParticles(Game game)
                : base(game, Statics.draw2D.SpriteBatch, Statics.ContentDirs.PixelTex, 160, false)
            {
                depthMin = Statics.Depths.ThrustParticlesMin;
                depthMax = Statics.Depths.ThrustParticlesMax;
                Updates.RegisterParticleSystem(this);
            }

            protected override void InitializeConstants()
            {
                base.InitializeConstants();

                // Particles keep their initial speed of 2 to 10 since acceleration is zero, and
                // each AddParticles call emits exactly one particle of scale 2 to 5.
                minInitialSpeed = 2;
                maxInitialSpeed = 10;

                minAcceleration = 0;
                maxAcceleration = 0;

                minLifetime = 0.3f;
                maxLifetime = 1.0f;

                minScale = 2;
                maxScale = 5;

                minNumParticles = 1;
                maxNumParticles = 1;
            }
        }

        public class EndPos_Particles : ParticleSystem2D
        {
            public EndPos_Particles(Game game, SpriteBatch sb, string texFileName, int howManyEffects, float depthMin,
                                    float depthMax) : base(game, sb, texFileName, howManyEffects, false, true)
            {
                // With base drawing off, Instance.Draw is the only place these sparks appear, and
                // only while the end position is on screen.
                UseBaseDraw = false;
                this.depthMin = depthMin;
                this.depthMax = depthMax;
                Updates.RegisterParticleSystem(this);
            }

            // Note that this will stay constant while the level is still
            public static int Radius
            {
                // Scales with the level, for example 8 times a scale of 4 gives 32. Instance.Draw
                // also uses it for the on-screen test.
                get { return 8*Levels.CurrentLevel.Scale;}
            }

            protected override void InitializeParticle(Particle2D p, Vector2 where)
            {
                Vector2 finalWhere = where;
                // The spawn point circles the end position, moving 2 pi divided by 80 each frame
                // and completing a circle every 80 frames. At frame 20 the angle is pi/2, so
                // particles start at where plus (0, Radius).
                finalWhere += Vector2.Transform(Vector2.UnitX*Radius, Matrix.CreateRotationZ(MaximinusGame.CurrentFrame%80/80f*MathHelper.Pi*2));

                base.InitializeParticle(p, finalWhere);
            }

            protected override void InitializeConstants()
            {
                // Each AddParticles call emits two particles living 1 to 1.5 seconds, spinning at
                // up to pi/8 either way, blended additively.
                minScale = 2;
                maxScale = 4;
                minNumParticles = 2;
                minLifetime = 1f;
                maxLifetime = minLifetime*3/2;
                minInitialSpeed = 5;
                maxInitialSpeed = 10;
                maxNumParticles = 2;
                minRotationSpeed = -MathHelper.Pi/8;
                maxRotationSpeed = minRotationSpeed*-1;
                blendState = BlendState.Additive;
            }
        }

        #region Collision sparks

        /// <summary>
        /// A burst of 100 sparks at each impact, each coloured from the colors array. After the
        /// base update, every particle is passed to Ship.CollisionParticles.
        /// </summary>
        public class CollisionParticles : ExplosionParticleSystem2D
        {
            /// <summary>
            /// Callers must assign this just before AddParticles, since pawns and vortices share
            /// this system. An empty array makes the index lookup throw, and a null array fails as
            /// well.
            /// </summary>
            public Color[] colors;

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);

                foreach (var p in GetParticles)
                {
                    Ship.CollisionParticles(p);
                }
            }

            protected override void InitializeParticle(Particle2D p, Vector2 where)
            {
                base.InitializeParticle(p, where);
                // Each particle picks its colour independently at random from the current colors
                // array.
                p.color = colors[Utils.Random.Next(colors.Length)];
            }

            protected override void InitializeConstants()
            {
                base.InitializeConstants();

                // Every burst has exactly 100 particles at speeds from 400 to 800, fixed scale
                // 1.25, spinning up to pi/4 either way.
                minNumParticles = 100;
                maxNumParticles = minNumParticles;
                minInitialSpeed = 800 / 2;
                maxInitialSpeed = 2 * minInitialSpeed;
                minScale = 1.25f;
                maxScale = minScale;
                minRotationSpeed = -MathHelper.Pi/4;
                maxRotationSpeed = -minRotationSpeed;
            }

            public CollisionParticles(Game game, SpriteBatch sb, string texFileName, int howManyEffects, float depthMin, float depthMax)
                : base(game, sb, texFileName, howManyEffects, true)
            {
                this.depthMin = depthMin;
                this.depthMax = depthMax;
                // Base drawing is off, so Instance.Draw draws these sparks through DrawManual
                // every frame.
                UseBaseDraw = false;
                Updates.RegisterParticleSystem(this);
            }
        }

        #endregion

        #endregion

        #endregion

        #region Pawn base class

        /// <summary>
        /// Base of every pawn. It owns the world position, rotation, depth and collision mask, and
        /// it registers itself in Pawns.list.
        /// </summary>
        public abstract class Pawn : Obj
        {
            #region Special values for NonDestructibleIDs

            /// <summary>
            /// A NonDestructibleID equal to this marks a pawn that dies on its first collision. In
            /// this file only Mine and MineTimer go through the constructor that picks it.
            /// </summary>
            public const int Destructible = -1;

            public const int NonDestructibleIDRobot = 0;
            public const int NonDestructibleIDCustom = 1;
            public const int NonDestructibleIDVortex = 2;
            public const int NonDestructibleIDTurret = 3;

            #endregion

            #region Instance vars

            /// <summary>
            /// About 6.67, passed to the ship's collision callbacks by pawns, vortices, projectiles
            /// and the laser alike.
            /// </summary>
            public const float BlastSpeed = 200.0f/30;

            #region Vars

            /// <summary>
            /// Creation index taken from TotalCount, used once to spread pawn depths.
            /// </summary>
            private int num;
            /// <summary>
            /// Shared by all turrets: while false they neither aim nor fire, and their projectiles
            /// cannot be launched.
            /// </summary>
            public static bool Started;
            /// <summary>
            /// Radians added to Rotation on every Update call, so spin is per frame rather than per
            /// second.
            /// </summary>
            protected float RotSpeed;
            private Vector2 origin;

            #endregion

            #region Properties

            protected bool IsDestructible
            {
                get { return NonDestructibleID == Destructible; }
            }

            protected int Num
            {
                get { return num; }
            }

            /// <summary>
            /// Sprites with a positive precision supply a collision mask per rotation through
            /// CollDataRotated. Precision 0 uses the single mask built from texture alpha in the
            /// constructor.
            /// </summary>
            private bool HasCollDataRotated
            {
                get { return sprite.CollDataPrecision > 0; }
            }

            #endregion

            /// <summary>
            /// Returns true if the actual distance is closer than the maximum sum of the radii of the object
            /// defined as the maximum sprite dimension last. If this property returns false, no collision
            /// detection is executed.
            /// </summary>
            public virtual bool CloseEnoughForCollisionCheck
            {
                // False whenever the ship is disabled. Otherwise the threshold is the ship radius
                // plus half the collision size, or half the larger texture side; a 64x32 texture
                // and radius 20 give 52. The halving is integer division.
                get
                {
                    return (!Statics.ship.Enabled)
                               ? false
                               : Vector2.Distance(Statics.ship.Position, Position) <
                                 (Statics.ship.Radius +
                                  ((sprite.CollDataPrecision > 0) ? sprite.CollDataSize / 2 : Math.Max(sprite.Tex.Width, sprite.Tex.Height) / 2));
                }
            }

            #region Destructibility

            public int NonDestructibleID;

            #endregion

            /// <summary>
            /// Incremented by each pawn constructor; its value at creation sets each pawn's depth
            /// ratio.
            /// </summary>
            public static int TotalCount;

            #region protected instance vars

            /// <summary>
            /// Set by IntersectPixels or by Custom.CheckCollision as an offset from the bounding
            /// rectangle's corner; CollisionCallback adds it back to get the world impact point.
            /// </summary>
            protected Point collisionCoordInSprite;
            protected readonly Sprite sprite;
            /// <summary>
            /// World position of the pawn's centre; Update recentres the bounding rectangle on it
            /// each frame.
            /// </summary>
            protected Vector2 Position;

            #endregion

            #endregion

            /// <summary>
            /// Width and height are fixed in the constructor; only X and Y change in Update.
            /// </summary>
            protected Rectangle boundingRect;

            #region protected instance functions

            /// <summary>
            /// Null when the sprite has rotated collision data; otherwise one entry per texture
            /// pixel in row-major order.
            /// </summary>
            protected bool[] collData;
            public float Rotation;
            public bool Alive;

            #endregion

            #region Constructor

            public Pawn(Vector2 p, Sprite t, bool a) : this(p, t, a, Destructible)
            {
            }

            /// <summary>
            /// The Obj id is always -1 here, and depth starts at the minimum pawn depth before
            /// being spread below.
            /// </summary>
            public Pawn(Vector2 p, Sprite t, bool a, int NonDestructibleID) : base(-1, Statics.Depths.PawnsMin)
            {
                this.NonDestructibleID = NonDestructibleID;
                Position = p;
                Rotation = 0.0f;
                sprite = t;
                Alive = a;

                // The pawn takes the old count as num and then the count rises. The fourth pawn
                // gets num 3 over 4, so 0.75 of the way from PawnsMin to PawnsMax. The first pawn
                // sits at PawnsMin, and no pawn reaches PawnsMax.
                num = TotalCount++;
                depth = MathHelper.Lerp(Statics.Depths.PawnsMin, Statics.Depths.PawnsMax, num/(float) TotalCount);
                // Registration happens before the sprite check, so sprite-less pawns such as the
                // Vortex built with a null sprite are still updated.
                Pawns.list.Add(this);
                // With no sprite, origin, bounding rectangle and mask stay unset; this works for
                // Vortex only because it overrides Update, Draw and Visible without touching the
                // sprite.
                if (sprite == null)
                    return;
                origin = sprite.Origin;
                // A negative precision is rejected at construction.
                if (sprite.CollDataPrecision < 0)
                    throw new Exception("collision data precion not supported : " + sprite.CollDataPrecision);

                if (HasCollDataRotated)
                {
                    // A square of side CollDataSize, matching the masks CollDataRotated returns.
                    boundingRect = new Rectangle(0, 0, sprite.CollDataSize, sprite.CollDataSize);
                    collData = null;
                }
                else
                {
                    // The mask marks a pixel solid when its alpha is above zero, so a 64x32
                    // texture yields 2048 entries, and semi-transparent pixels count as solid.
                    boundingRect = new Rectangle(0, 0, t.Tex.Width, t.Tex.Height);
                    var colors = new Color[t.Tex.Width*t.Tex.Height];
                    collData = new bool[t.Tex.Width*t.Tex.Height];
                    t.Tex.GetData(colors);
                    for (var i = 0; i < colors.Count(); ++i)
                        collData[i] = colors[i].A > 0; 
                }
            }

            #endregion

            #region Draw
            /// <summary>Regular draw function. Should only be used for non-multiple draw objects</summary>
            public override void Draw(GameTime gameTime)
            {
                // Uses the shared sprite batch; subclasses that override the two-argument overload
                // still go through this one.
                Draw(gameTime, Statics.draw2D.SpriteBatch);
            }

            /// <summary>
            /// Draws the pawn using the provided spritebatch
            /// </summary>
            /// <param name="gameTime"></param>
            /// <param name="spriteBatch"> </param>
            public virtual void Draw(GameTime gameTime, SpriteBatch spriteBatch)
            {
                // Dead pawns and pawns in a level that is not loaded are not drawn.
                if (!Levels.Loaded || !Alive)
                    return;

                // The sprite's origin is pinned to the pawn's screen position and the sprite is
                // rotated about it by Rotation.
                spriteBatch.Draw(sprite.Tex, Camera.WorldPosToScreenPos_Float((Position)), null,
                                 Color.White, Rotation, origin, 1.0f, SpriteEffects.None, depth);
            }

            #endregion

            #region Collisions

            /// <summary>
            /// Throttles CollisionCallback. After a hit, further calls within 0.5 seconds return
            /// before doing anything, so one touch does not fire every frame.
            /// </summary>
            private Timer lastCollTimer = new Timer();
            /// <summary>
            /// Computes the world impact point, optionally tells the ship, emits sparks in the
            /// sprite's colours and kills the pawn if it is destructible.
            /// </summary>
            protected virtual void CollisionCallback(bool alsoSendCallbackToShip)
            {
                if (!lastCollTimer.IsFinished(Updates.gameTime))
                {
                    return;
                }

                lastCollTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, 0.5f);

                // Bounding rectangle corner plus the hit offset. With a rectangle at X 90 and a
                // hit offset of 5, the impact X is 95.
                var impactPoint = new Vector2(boundingRect.X + collisionCoordInSprite.X, boundingRect.Y + collisionCoordInSprite.Y);
                // MineTimer passes false when the ship is outside its blast range, so sparks and
                // death still happen without hurting the ship.
                if (alsoSendCallbackToShip) {Statics.ship.CollisionPawnCallback(impactPoint, BlastSpeed);}

                // The shared collision system takes this pawn's sprite colours immediately before
                // the burst is added.
                Pawns.collisionParticles.colors = sprite.ColorList;
                Pawns.collisionParticles.AddParticles(impactPoint);

                // Destructible pawns die here; every other kind keeps Alive true.
                Alive = !IsDestructible;
            }

            #endregion

            #region Update

            public override void Update(GameTime gameTime)
            {
                if(!Alive)
                    return;
                // The remainder keeps Rotation within one turn. It keeps the sign of a negative
                // spin, since the C# remainder follows the dividend.
                if(RotSpeed != 0.0f)
                    Rotation = (Rotation + RotSpeed)%MathHelper.TwoPi;

                // If not moving, we must still Recompute the rectangle on each Update because we cannot know about the rotation
                boundingRect.X = (int) (Position.X - boundingRect.Width/2);
                boundingRect.Y = (int) (Position.Y - boundingRect.Height/2);
                // The test runs after the rectangle is recentred, so it uses this frame's position
                // and rotation.
                CheckCollision();
            }

            virtual protected void CheckCollision()
            {
                if (CloseEnoughForCollisionCheck)
                {
                    // Rotated sprites pass the mask matching the current Rotation. Others pass the
                    // constructor mask, which does not follow Rotation. The ship side uses its
                    // bounding rectangle and its own rotated mask.
                    if (Collision2D.IntersectPixels(
                        boundingRect, HasCollDataRotated ? sprite.CollDataRotated(Rotation) : collData,
                        Statics.ship.BoundingRect, Statics.ship.TestedCollisionDataRotated,
                        Vector2.Zero,
                        ref collisionCoordInSprite, false))
                    {
                        CollisionCallback(true);
                    }   
                }
            }
            #endregion

            public virtual bool Visible { get
            {
                // Culls with the texture size around the screen position.
                return Utils.IsVisible(Camera.WorldPosToScreenPos_Float(Position), 1,1, sprite.Tex.Width, sprite.Tex.Height, true, Statics.draw2D.ScreenSizePoint);
            } }
        }

        #endregion

        #region Keyz

        /// <summary>Locked door key indicator</summary>
        public class Key : Pawn
        {
            #region Animation of key activation that shows up

            /// <summary>
            /// The activation animation lasts one second.
            /// </summary>
            private static readonly double duration = 1;
            /// <summary>
            /// Minus one means the key is not yet activated; activation stores the game time in
            /// seconds.
            /// </summary>
            private double AnimStartTime = -1;
            private bool KeyActivated
            {
                get { return AnimStartTime != -1; }
            }
            #endregion
            /// <summary>
            /// Key sprites are picked by orientation index. NonDestructibleIDCustom keeps keys
            /// alive, though Key never runs the base collision test.
            /// </summary>
            public Key(Vector2 p, LevelData.KeyOrientation orientation) : base(p, Statics.Textures.KeyOriented[(int)orientation], true, NonDestructibleIDCustom)
            {
                this.orientation = orientation;
                AnimStartTime = -1;
                // sens is the unit direction of the key's recipient: roof is +Y, down -Y, left +X,
                // right -X. Any other orientation leaves sens zero, so recipient and button sit at
                // Position and the button never moves.
                switch (orientation)
                {
                    case LevelData.KeyOrientation.RecipientRoofStack:
                        sens = Vector2.UnitY * 1f;
                        break;
                    case LevelData.KeyOrientation.RecipientDownStack:
                        sens = Vector2.UnitY * -1f;
                        break;
                    case LevelData.KeyOrientation.RecipientLeftStack:
                        sens = Vector2.UnitX * 1f;
                        break;
                    case LevelData.KeyOrientation.RecipientRightStack:
                        sens = Vector2.UnitX * -1f;
                        break;
                }
                // Moves the recipient along sens by minus half a level cell plus half the key
                // texture height, both in integer division. With scale 16 and height 40 that is
                // minus 8 plus 20, so 12 units.
                recipientPos = Position + sens * (-Levels.CurrentLevel.Scale / 2 + Statics.Textures.KeyOriented[0].Tex.Height / 2);

                // The button rests half a cell back from the recipient. Its drawn and touch
                // position is further offset by three cells against sens, 48 units at scale 16.
                buttonPosition = recipientPos + (sens * (Levels.CurrentLevel.Scale / -2));
                buttonMovement = sens*Levels.CurrentLevel.Scale*-3;
                // Touch radius: a tail particle within 30 percent of the key texture width of the
                // offset button activates the key.
                buttonWidth = Statics.Textures.KeyOriented[0].Tex.Width*0.3f;
            }

            /// <summary>
            /// Shared countdown of keys left for the level. Reset sets it, each key's first touch
            /// decrements it, and zero enables the end sparks.
            /// </summary>
            private static int nbKeysNotActivated;

            public static void Reset(int nb)
            {
                nbKeysNotActivated = nb;
            }

            public static bool AllKeysActivated { get { return nbKeysNotActivated == 0;} }

            /// <summary>The key remains there until the player has his ship on it</summary>
            public override void Update(GameTime gameTime)
            {
                // Key never calls base.Update, so it does not spin, recentre its rectangle or run
                // pixel collision. Touching is detected only through the ship's tail particles.
                if (KeyActivated)
                    // already
                    return;
                var touched = false;
                // Only every tenth tail particle is checked (indices 0, 10, 20 and so on). The
                // loop stops at the first active one close enough to the offset button.
                for (var i = 0; !touched && i < Ship.tail.Particles.Length; ++i)
                {
                    if (i%10 != 0)
                        continue;
                    var curPart = Ship.tail.Particles[i];
                    if (curPart.Active && Vector2.Distance(curPart.Position, buttonPosition + buttonMovement) < buttonWidth)
                    {
                        touched = true;
                    }
                }
                // After this point the key is activated exactly once, because later Updates return
                // at the KeyActivated check.
                if (!touched) return;
                Audio.PlaySFX(Audio.SFXID.Key);
                AnimStartTime = Updates.gameTime.TotalGameTime.TotalSeconds;
                nbKeysNotActivated--;
            }

            private Vector2 buttonPosition;
            private Vector2 recipientPos;
            private readonly LevelData.KeyOrientation orientation;
            private Vector2 sens;
            private Vector2 buttonMovement;
            private float buttonWidth;

            public override void Draw(GameTime gameTime)
            {
                // draw the white dot in the map if key is not activated.
                if (!KeyActivated && Statics.ship.Enabled)
                {
                    // The map dot position is the pawn position divided by the level size in world
                    // units. Position (800,400) in a 100x50 level at scale 16 gives (0.5,0.5).
                    Statics.draw2D.SpriteBatch.Draw(Statics.draw2D.BlankTex,
                                        Levels.Drawer.DotInMapWithRatio(new Vector2(
                                                                            Position.X /
                                                                            (Levels.CurrentLevel.LevelSize.X *
                                                                             Levels.CurrentLevel.Scale),
                                                                            Position.Y /
                                                                            (Levels.CurrentLevel.LevelSize.Y *
                                                                             Levels.CurrentLevel.Scale))), null, Color.Red,
                                        0,
                                        Vector2.Zero, SpriteEffects.None, Statics.Depths.UI);
                }
                // Pawn's own screen test is used here, because this class's Visible always returns
                // true so that the map dot is drawn while the key is off screen.
                if (!base.Visible)
                    return;
                // The recipient is drawn unrotated at its offset position.
                Statics.draw2D.SpriteBatch.Draw(sprite.Tex, Camera.WorldPosToScreenPos_Float(recipientPos), null,
                                Color.White,
                                0, sprite.Origin, 1.0f, SpriteEffects.None, depth);
                // Before activation the button is drawn fully offset. Afterwards the offset
                // shrinks by 1 minus r squared over the one-second duration, so at r 0.5 three
                // quarters of it remains. The world offset is added to a screen position.
                var finalOffset = Camera.WorldPosToScreenPos_Float(buttonPosition) + buttonMovement*(!KeyActivated ? 1 : (1 - (float)Math.Pow(Timer.Ratio(Updates.gameTime, AnimStartTime, duration), 2.0)));
                // On activation the button colour runs from red through gold to green within the
                // first third of the duration, then stays green.
                Statics.draw2D.SpriteBatch.Draw(Statics.Textures.KeyOrientedRed[(int) orientation].Tex, finalOffset, null, !KeyActivated ? Color.Red : 
                    Utils.Lerp3Color(Color.Red, Color.Gold, Color.Green, (float)Timer.Ratio(Updates.gameTime, AnimStartTime, duration / 3)), 0,
                                Statics.Textures.KeyOrientedRed[(int) orientation].Origin, 1.0f, SpriteEffects.None, depth - 0.01f);
                // The arrow overlay follows the same moving offset as the red button.
                Statics.draw2D.SpriteBatch.Draw(Statics.Textures.KeyOrientedArrow[(int) orientation].Tex, finalOffset, null,
                                Color.White, 0, Statics.Textures.KeyOrientedArrow[(int) orientation].Origin, 1.0f,
                                SpriteEffects.None, depth - 0.01f);
            }

            /// <summary>
            /// Always true so that Instance.Draw calls Draw every frame; culling happens inside
            /// Draw itself.
            /// </summary>
            public override bool Visible
            {
                get
                {
                    return true; // do not do culling... too difficult to finish on time
                }
            }
        }

        #endregion

        #region Custom object

        /// <summary>Contains all classes that either behave like walls or are decorative</summary>
        public class Custom : Pawn
        {
            /// <summary>
            /// True when the sprite origin sits exactly on the integer half of the texture size. A
            /// 33-pixel width needs origin 16, not 16.5.
            /// </summary>
            private readonly bool IsCentered;

            /// <summary>
            /// Only a sprite flagged RotateQuartTour gets a twin, and only for the original, never
            /// for a twin.
            /// </summary>
            private bool HasRotatedOtherPart {get { return !skipRecursion && sprite.RotateQuartTour; } }
            private bool skipRecursion;

            public Custom(Vector4 data) : this(data, false)
			{
			}

            /// <summary>Custom object, z coordinate contains the sprite number</summary>
            private Custom(Vector4 data, bool skipRecursion)
                : base(new Vector2(data.X, data.Y), Statics.Textures.CustomSprites[(int) data.Z], true, NonDestructibleIDCustom)
            {
                // W is truncated to an integer before scaling: W of 3.7 gives 3 times 0.005, or
                // 0.015 radians per frame, and a negative W spins the other way.
                RotSpeed = (int) data.W*0.005f;
                this.skipRecursion = skipRecursion;
                // The twin uses the same data with skipRecursion true, so it creates no further
                // twin. It registers itself in Pawns.list through the base constructor and is
                // turned a quarter turn and pushed 0.01 deeper.
                if (HasRotatedOtherPart && !skipRecursion)
                {
                    var other = new Custom(data, true);
                    other.depth += 0.01f;
                    other.Rotation += MathHelper.PiOver2;
                }
                IsCentered = sprite.Origin.X == sprite.Tex.Width / 2 &&
                             sprite.Origin.Y == sprite.Tex.Height / 2;
            }

            public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
            {
                base.Draw(gameTime, spriteBatch);
            }

            #region Collision override for better accuracy

            public override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
            }

            #region Rotated rectangle method vars

            /// <summary>Preferred method to check collisions against rotated objects. </summary>
            protected override void CheckCollision()
            {
                // Rebuilt here, after base.Update has turned the pawn and before the test.
                var rect = new Rectangle((int) (Position.X - sprite.Origin.X), (int) (Position.Y - sprite.Origin.Y),
                                         sprite.Tex.Width, sprite.Tex.Height);
                // The pivot works out to Position, since the rectangle corner plus the origin
                // returns to it, so the rectangle turns about the pawn's world position by
                // Rotation.
                rotatedRect = new RotatedRectangle(rect, Rotation, new Vector2(rect.X + sprite.Origin.X, rect.Y + sprite.Origin.Y));
                Vector2? collPoint = Vector2.Zero;
                // The rotated rectangle is refreshed before this return, but no hit is tested
                // while the ship is disabled or the level is ending.
                if (!Statics.ship.Enabled || GameState.EndLevel)
                    return;
                if (CloseEnoughForCollisionCheck)
                {
                    // Tests against the ship square built in Instance.Update this frame. On a hit
                    // the point is made relative to boundingRect so CollisionCallback's sum gives
                    // it back. A point at X 123.7 with a rectangle at X 100 becomes 23, then 123.
                    if (rotatedRect.IntersectsWith(Pawns.ShipRotatedRect, out collPoint))
                    {
                        collisionCoordInSprite = new Point((int)collPoint.Value.X - boundingRect.X, (int)collPoint.Value.Y - boundingRect.Y);
                        CollisionCallback(true);
                    }
                }
            }
            #endregion

            #region Distance behaviors, collision distance is larger than regular Pawn class

            public override bool CloseEnoughForCollisionCheck
            {
                get
                {
                    // A non-centred sprite can extend its full size away from Position, so the
                    // full larger side is added to the ship radius. A 64x32 sprite with radius 20
                    // gives 84 when not centred and 52 when centred.
                    return (!Statics.ship.Enabled)
                               ? false
                               : Vector2.Distance(Statics.ship.Position, Position) <
                                 (Statics.ship.Radius +
                                  Math.Max(sprite.Tex.Width, sprite.Tex.Height) /
                                  (IsCentered ? 2 : 1));
                }
            }

            public override bool Visible { get
            {
                // A non-centred sprite is culled with a box twice its texture size, matching the
                // wider reach used for collision.
                if (!IsCentered)
                    return Utils.IsVisible(Camera.WorldPosToScreenPos_Float(Position), 1, 1, sprite.Tex.Width * 2, 
                        sprite.Tex.Height * 2, true, Statics.draw2D.ScreenSizePoint);
                return base.Visible;
            } }
            #endregion
            private Maximinus.RotatedRectangle rotatedRect;

            #endregion
        }

        #endregion

        #region Vortex - object

        /// <summary>Attractive object that hides in inner core</summary>
        public class Vortex : Pawn
        {
            /// <summary>
            /// This overload passes a null sprite, so the vortex has no texture, bounding rectangle
            /// or mask.
            /// </summary>
            public Vortex(Vector2 p, bool a) : this(p, null, a)
            {
            }

            public Vortex(Vector2 p, Sprite texture, bool a) : base(p, texture, a, NonDestructibleIDVortex)
            {
                RotSpeed = 0.05f;
                // Each vortex records where it was created in the shared Pawns.VortexPositions
                // list.
                VortexPositions.Add(p);
            }

            /// <summary>The vortex pulls the ship</summary>
            public override void Update(GameTime gameTime)
            {
                // Vortex never calls base.Update, so it neither spins nor runs pixel collision;
                // its pull and blast are distance tests alone.
                if(!Statics.ship.Enabled)
                    return;
                var distance = Vector2.Distance(Statics.ship.Position, Position);
                // The ratio is 1 at half of VortexDistanceMin. If that distance is 200, a ship 25
                // units away gives ratio 0.25, and the callback gets its square root, 0.5.
                var distanceRatio = distance/(LevelData.VortexDistanceMin/2);
                if (distanceRatio < 1)
                {
                    Statics.ship.CollisionVortexCallback((float)Math.Sqrt(distanceRatio), Position);
                }
                // Inside the ship radius the ship is blasted with white sparks on every Update,
                // with no throttle timer as in CollisionCallback.
                if (distance < Statics.ship.Radius)
                {
                    Pawns.collisionParticles.colors = collColors;
                    Pawns.collisionParticles.AddParticles(Position);
                    Statics.ship.CollisionPawnCallback(Position, BlastSpeed);
                }
            }

            /// <summary>
            /// Draws nothing; Visible is false as well, so Instance.Draw never calls it.
            /// </summary>
            public override void Draw(GameTime gameTime)
            {
            }

            public override bool Visible
            {
                get
                {
                    return false;
                }
            }
            #region Vortex blast colors
            /// <summary>
            /// The single colour every spark in a vortex burst takes.
            /// </summary>
            static readonly Color[] collColors = new[]
                                                     {
                                                       Color.White
                                                     };

            #endregion
        }

        #endregion

        #region TurretMachineGun object

        /// <summary>Turret that shoots machine gun projectiles ;)</summary>
        public class TurretMachineGun : Pawn
        {
            /// <summary>
            /// The public constructor always builds the machine-gun variant; the other types come
            /// through the protected constructor in subclasses.
            /// </summary>
            public TurretMachineGun(Vector2 p)
                : this(p, ProjectileType.MachineGun) { }

            #region Parameters

            #region Vars

            private float IdleRotSpeed;
            private float LockonRotSpeed;
            private float AngleMaxForShootDecision;
            private double TimeBetweenShots;
            private int MaxProjectiles;
            private float ProjSpeed;
            private float ProjLifeTime;
            private float ProjTurnSpeed;
            private float ProjRotSpeed;
            protected ProjectileType ProjType;

            #endregion

            /// <summary>
            /// Missile and Laser call this first, so any value their branch does not override keeps
            /// the machine-gun setting.
            /// </summary>
            private void SetDefaultParameters()
            {
                SetParameters(ProjectileType.MachineGun);
            }

            /// <summary>
            /// Fills every tuning field for the projectile type. Any type other than the three
            /// handled ones throws.
            /// </summary>
            private void SetParameters(ProjectileType typeAsParameter)
            {
                switch (typeAsParameter)
                {
                    case ProjectileType.MachineGun:
                        IdleRotSpeed = 0.01f;
                        LockonRotSpeed = 0.025f;
                        AngleMaxForShootDecision = 0.05f * MathHelper.Pi;
                        // The machine gun fires at most once every half second, with up to 30
                        // rounds in flight at 200 units per second for 15 seconds.
                        TimeBetweenShots = 0.5;
                        MaxProjectiles = 30;
                        ProjSpeed = 200f;
                        ProjLifeTime = 15f;
                        // No guidance
                        ProjTurnSpeed = 0f;
                        ProjRotSpeed = 5;
                        break;
                    case ProjectileType.Missile:
                        SetDefaultParameters();
                        IdleRotSpeed = 0;// by default
                        LockonRotSpeed = 0;// by default
                        // try and shoot even if the ship awfully leaves the view
                        AngleMaxForShootDecision = 2 * MathHelper.Pi;
                        TimeBetweenShots = 0.6;
                        MaxProjectiles = 1;
                        // Homing strength is pi/80, about 0.039, used by Projectile.Update as the
                        // blend factor toward the ship each frame.
                        ProjTurnSpeed = MathHelper.Pi / 80;
                        ProjSpeed = 300f;
                        // until it hits something
                        ProjLifeTime = -1;
                        // pointing target
                        ProjRotSpeed = 0f;
                        break;
                    case ProjectileType.Laser:
                        SetDefaultParameters();
                        IdleRotSpeed = 0;// by default
                        LockonRotSpeed = 0;// by default
                        AngleMaxForShootDecision = 0.05f * MathHelper.Pi;
                        // For the laser, ProjSpeed is the reticule's step per frame in Aim.
                        // ProjRotSpeed is the distance that matters in CloseEnoughForShootDecision
                        // and the attractor in Aim.
                        ProjSpeed = 6f; // for custom behavior!
                        ProjRotSpeed = 50f; // for mouvement
                        TimeBetweenShots = 1;
                        // instant
                        ProjLifeTime = 1;
                        MaxProjectiles = 1;
                        break;
                    default:
                        throw new Exception("not supported " + typeAsParameter);
                }
            }

            /// <summary>
            /// Static so that the constructor chain can pick the sprite before the base Pawn
            /// constructor runs.
            /// </summary>
            private static Sprite GetSprite(ProjectileType type)
            {
                switch (type)
                {
                    case ProjectileType.MachineGun:
                        return Statics.Textures.TurretBase;
                    case ProjectileType.Missile:
                        return Statics.Textures.TurretMissile;
                    case ProjectileType.Laser:
                        return Statics.Textures.TurretLaser;
                    default:
                        throw new Exception("not supported " + type);
                }
            }

            /// <summary> If this returns true, the turret shoots. So if you tweak this you shouldn't have to touch anything
            /// else than AngleMaxForShootDecision to make it work for any unit. </summary>
            protected bool CloseEnoughForShootDecision
            {
                // The laser fires only when no charge or beam is active and the reticule is within
                // ProjRotSpeed of the ship. The reticule must also be nearer the turret than the
                // ship is. Other types fire when the absolute aim error is below
                // AngleMaxForShootDecision, 0.05 pi (9 degrees) for the machine gun.
                get
                {
                    return ProjType == ProjectileType.Laser
                               ? Started && !LaserTimer.Started && !Projectiles[0].Alive && Vector2.Distance(Statics.ship.Position, LaserReticule) < ProjRotSpeed && 
                               Vector2.Distance(Position, LaserReticule) < Vector2.Distance(Position, Statics.ship.Position)
                               : Started && Math.Abs(angleToShip) < AngleMaxForShootDecision;
                }
            }

            protected bool CanShootAnotherTime
            {
                // Strictly more than TimeBetweenShots since the last shot. The constructor sets
                // the last shot to minus twice the interval, so the first shot is allowed at once.
                get { return Updates.gameTime.TotalGameTime.TotalSeconds > timeLastShot + TimeBetweenShots; }
            }

            protected bool IsLockingOn
            {
                get { return lockon; }
            }
            
            #endregion

            #region Vars

            /// <summary>
            /// Rotation minus the direction to the ship, wrapped by Utils.AngleRadInPiRange. Aim
            /// reads its sign to pick the turn direction.
            /// </summary>
            private float angleToShip;
            private double timeLastShot;

            #endregion

            /// <summary>
            /// Fixed pool of MaxProjectiles; firing reuses the first dead entry, and if none is
            /// free the shot is skipped.
            /// </summary>
            protected Projectile[] Projectiles;

            /// <summary>
            /// One line-of-sight trace shared by all turrets and reset at the start of every use in
            /// Aim.
            /// </summary>
            protected static PixelLine raycast = new PixelLine(Point.Zero, Point.Zero);

            #region Projectile class

            public enum ProjectileType
            {
                MachineGun,
                Missile,
                Laser,
            }

            /// <summary>
            /// A pooled shot: dead until Shoot arms it. Update moves and tests it and returns true
            /// on the frame it dies.
            /// </summary>
            protected class Projectile
            {
                private Vector2 Position;
                /// <summary>
                /// For the laser this holds the beam's world end point rather than a velocity; Draw
                /// and the laser sparks read it that way.
                /// </summary>
                public Vector2 Velocity;
                private float Rotation;
                private float RotSpeed;
                /// <summary>Speed at what the projectile turns towards the ship's direction - both directions and angles remain normed</summary>
                private float TurnSpeed;
                private float Depth;
                /// <summary>
                /// Minus one means the projectile only dies on impact.
                /// </summary>
                private float LifeTime;
                private float startTime;
                private int startFrame;
                private RoundLine LaserLine;
                private ProjectileType type;
                public Timer LifeTimer;

                /// <summary>
                /// Returns the frame number at launch, not seconds.
                /// </summary>
                public int StartTime { get { return startFrame; } }
                private bool alive;
                public bool Alive
                {
                    get { return alive; }
                }
                public Projectile(ProjectileType type, float Depth, float LifeTime, float RotSpeed, float TurnSpeed)
                {
                    this.type = type;
                    alive = false;
                    Position = Vector2.Zero;
                    Rotation = 0.0f;
                    this.TurnSpeed = TurnSpeed;
                    // Projectiles are drawn 0.1 below their turret's depth.
                    this.Depth = Depth - 0.1f;
                    this.LifeTime = LifeTime;
                    this.RotSpeed = RotSpeed;
                    if (type == ProjectileType.Laser)
                        LaserLine = new RoundLine(Vector2.Zero, Vector2.Zero);

                    // Created with the current time, then reset to the launch time on every Shoot.
                    LifeTimer = new Timer(Updates.gameTime.TotalGameTime.TotalSeconds, LifeTime);
                }

                /// <summary>
                ///  Frame-based thingy
                /// </summary>
                /// <returns>When projectile dies</returns>
                public virtual bool Update()
                {
                    // Dead projectiles report no death and do nothing.
                    if (!alive)
                        return false;
                    // Expiry reports true once and marks the projectile dead before any movement.
                    if (LifeTime != -1 && LifeTimer.IsFinished(Updates.gameTime))
                    {
                        alive = false;
                        return true;
                    }

                    // The start of the wall-collision trace.
                    var previousPosition = Position;
                    // Disable the turn towards the ship if it isn't there no more
                    if (!Statics.ship.Enabled)
                        TurnSpeed = 0;
                    // Homing blends the current direction toward the ship by TurnSpeed,
                    // renormalises and keeps the speed. A missile moves about 4 percent toward the
                    // ship's direction each frame.
                    if (TurnSpeed != 0 && !GameState.EndLevel)
                        Velocity = Velocity.Length() * Vector2.Normalize(Utils.LerpVector2(Vector2.Normalize(Velocity), Vector2.Normalize(Statics.ship.Position - Position), Utils.clampRatio(TurnSpeed / 1f)));
                    
                    // The laser does not move; the machine gun and missile advance by velocity
                    // times elapsed seconds and spin by RotSpeed per second.
                    if (type != ProjectileType.Laser)
                    {
                        Position += Velocity * (float)Updates.gameTime.ElapsedGameTime.TotalSeconds;
                        Rotation += RotSpeed * (float)Updates.gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    // no matter what kind of projectile, it has to be destroyed when it gets close to a wall
                    collTraj.Reset(Camera.LevelPos(previousPosition), Camera.LevelPos(Position));
                    // Walks every level cell between last frame's and this frame's position, so a
                    // fast shot cannot skip through a thin wall.
                    for (var j = 0; alive && j < collTraj.Points.Count; ++j)
                    {
                        var curP = collTraj.Points[j];
                        var collNow = false;
                        if (type == ProjectileType.MachineGun)
                        {
                            // A machine-gun round dies on any edge cell; its explosion sound plays
                            // only when the round is on screen.
                            if (Levels.CurrentLevel.PixelPointData[curP.X, curP.Y].isEdge)
                            {
                                if (Utils.IsVisible(Camera.WorldPosToScreenPos_Float(Position), 1, 1, 1, 1, false, Statics.draw2D.ScreenSizePoint))
                                    Audio.PlaySFX(Audio.SFXID.ProjExplode);
                                collNow = true;
                            }   
                        }
                        else if (type == ProjectileType.Missile)
                        {
                            // check arround the missile, depending on...
                            var rad = Radius;
                            // A missile checks a square around each cell from minus rad to rad
                            // minus 1 on both axes; rad 2 gives a 4x4 block of 16 cells.
                            for (var x = -rad; !collNow && x < rad; ++x)
                            {
                                for (var y = -rad; !collNow && y < rad; ++y)
                                {
                                    if (Levels.CurrentLevel.PixelPointData[curP.X + x, curP.Y + y].isEdge)
                                    {
				                        if(Utils.IsVisible(Camera.WorldPosToScreenPos_Float(Position), 1, 1, Statics.Textures.Missile.Tex.Width, Statics.Textures.Missile.Tex.Height, false, Statics.draw2D.ScreenSizePoint))
                                            Audio.PlaySFX(Audio.SFXID.ProjExplode);
                                        collNow = true;
                                    }
			                    }
		                    }
                        }
                        else if(type != ProjectileType.Laser)
                            throw new Exception("not supported " + type);
                        
                        // The first wall hit sparks, kills the projectile and reports its death.
                        if (collNow)
                        {
                            Ship.sparks.AddParticles(Position);
                            alive = false;
                            return true;
                        }
                    }

                    // The ship hit compares world distance with ship radius plus Radius scaled
                    // back to world units; machine-gun rounds use the ship radius alone. The
                    // laser's hit test is done in the turret's Update instead.
                    if (type != ProjectileType.Laser && !GameState.EndLevel && Statics.ship.Enabled && Vector2.Distance(Statics.ship.Position, Position) <
                        Statics.ship.Radius + Radius * Levels.CurrentLevel.Scale)
                    {
                        Statics.ship.CollisionPawnCallback(Position, BlastSpeed);
                        Ship.sparks.AddParticles(Position);
                        alive = false;
                        return true;
                    }

                    // Missiles drop a trail puff 15 units behind them on every even frame.
                    if (type == ProjectileType.Missile && MaximinusGame.CurrentFrame % 2 == 0)
                        Pawns.tail.AddParticles(Position - Vector2.Normalize(Velocity) * 15);

                    return false;
                }

                /// <summary>
                /// Shared by every projectile and reset before each use, so the traces run one at a
                /// time.
                /// </summary>
                static PixelLine collTraj = new PixelLine(Point.Zero, Point.Zero);

                /// <summary>0 for particles, bigger value for bigger reasons... seem to be in the same units as presently used</summary>
                private int Radius { get { 
                	// The cast truncates: a collision size of 32 at scale 12 gives 1.33, so 1
                	// cell.
                	switch(type)
                	{
                		case ProjectileType.Missile:
                			// The radius is converted from world units to level cells. The
                			// ship-hit test scales it back to world units.
                			return (int) (Statics.Textures.Missile.CollDataSize * 0.5f / Levels.CurrentLevel.Scale);
                		case ProjectileType.MachineGun: case ProjectileType.Laser:
                		    return 0;
                		default:		throw new Exception("not supported " + type);
                	}
                }}

                /// <summary>Draws the projectile using the specified spritebatch</summary>
                public virtual void Draw()
                {
                    if (!alive)
                        return;
                    // Machine-gun rounds are the blank texel scaled by 8 about its centre,
                    // spinning with Rotation.
                    switch(type)
                    {
                        case ProjectileType.MachineGun:
                            Statics.draw2D.SpriteBatch.Draw(Statics.draw2D.BlankTex, Camera.WorldPosToScreenPos_Float(Position), null,
		                                          Color.White, Rotation, new Vector2(0.5f, 0.5f), 8f, SpriteEffects.None, Depth);
                            break;
                        case ProjectileType.Missile:
		                    // Missiles are drawn facing along their current velocity.
		                    Statics.draw2D.SpriteBatch.Draw(Statics.Textures.Missile.Tex, Camera.WorldPosToScreenPos_Float(Position), null,
                                                  Color.White, (float)MyMath.AngleRadFromVectorNorm(Vector2.Normalize(Velocity)), 
                                                  Statics.Textures.Missile.Origin, 1.0f, SpriteEffects.None, Depth);
                            break;
                        case ProjectileType.Laser:
                            // The beam runs from the turret-side start to the stored end point.
                            // Its width moves between 4 and 1 with the pulse, and while the game
                            // is frozen it stays at 2.5.
                            LaserLine.Reset(Camera.WorldPosToScreenPos_Float(Position), Camera.WorldPosToScreenPos_Float(Velocity));
                            Statics.draw2D.Draw(LaserLine, MathHelper.Lerp(4, 1, GameState.Frozen? 0.5f : Maximinus.MaximinusGame.PulsingRatio(Updates.gameTime, LifeTime/2, startTime)), Color.Red, 
                                Updates.gameTime, "Glow");
                            break;
                        default:
                            throw new Exception("not supported " + type);
                    }
                }

                /// <summary>
                /// Arms the projectile, resets its lifetime from now, gives it a random starting
                /// spin, and plays a sound by type.
                /// </summary>
                public void Shoot(Vector2 pos, Vector2 velo)
                {
                    Position = pos;
                    Velocity = velo;
                    alive = true;
                    startTime = (float)Updates.gameTime.TotalGameTime.TotalSeconds;
                    startFrame = MaximinusGame.CurrentFrame;
                    Rotation = Utils.RandomRatio * 2 * MathHelper.Pi;
                    LifeTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, LifeTime);

                    var visible = Utils.IsVisible(Camera.WorldPosToScreenPos_Float(Position), 1, 1,
                                                  Statics.Textures.TurretBase.Tex.Width,
                                                  Statics.Textures.TurretBase.Tex.Height,
                                                  false, Statics.draw2D.ScreenSizePoint);
                    // The machine-gun sound needs the launch point on screen within a
                    // turret-base-sized box; missile and laser sounds play wherever the turret is.
                    if (type == ProjectileType.MachineGun && visible)
                        Audio.PlaySFX(Audio.SFXID.ProjExplode);
                    else if (type == ProjectileType.Missile)
                        Audio.PlaySFX(Audio.SFXID.MissileLaunch);
                    else if (type == ProjectileType.Laser)
                        Audio.PlaySFX(Audio.SFXID.LaserFire);
                }
            }

            #endregion

            #region Instance vars

            /// <summary>
            /// Last lock-on turn direction, plus or minus 1. It is kept so that the idle spin after
            /// losing sight continues the same way.
            /// </summary>
            private int SensLock;

            #endregion

            #region Constructor

            /// <summary>
            /// Sets the parameters before sizing the pool, so the projectile count and projectile
            /// settings match the type.
            /// </summary>
            protected TurretMachineGun(Vector2 p, ProjectileType type)
                : base(p, GetSprite(type), true, NonDestructibleIDTurret)
            {
                ProjType = type;
                SetParameters(ProjType);
                RotSpeed = IdleRotSpeed;
                SensLock = 0;
                angleToShip = 0;
                // With a half-second interval this is minus 1.0, well before any game time, so
                // CanShootAnotherTime is true at once.
                timeLastShot = TimeBetweenShots * -2;
                lockon = false;
                // The pool holds 30 projectiles for the machine gun and 1 for missile and laser.
                Projectiles = new Projectile[MaxProjectiles];
                for (var i = 0; i < MaxProjectiles; ++i)
                    Projectiles[i] = new Projectile(ProjType, depth, ProjLifeTime, ProjRotSpeed, ProjTurnSpeed);

                // The laser timer and trace are created for every turret type, though only laser
                // turrets drive them.
                LaserTimer = new Timer();
                LaserRaycast = new PixelLine(Point.Zero, Point.Zero);
            }

            #endregion

            #region Update
            /// <summary>
            /// True when the turret saw the ship on the last Aim call; Aim compares it with the new
            /// value to play the lock sound.
            /// </summary>
            private bool lockon;

            /// <summary>Update AI</summary>
            public override void Update(GameTime gameTime)
            {
                // Runs in a fixed order: body spin and collision, aiming, shot decision, freeze
                // handling, laser firing, projectile updates, then the laser hit test.
                base.Update(gameTime);
                
                Aim();
                
                // A shot needs lock-on from Aim, the type's firing condition and the cooldown.
                if (IsLockingOn && CloseEnoughForShootDecision && CanShootAnotherTime)
                {
                    Shoot();
                }

                // While frozen, the laser and lifetime timers are paused and projectiles are not
                // updated, so shots hang in place; aiming and the shot decision above still ran.
                if(GameState.Frozen)
                {
                    // No update
                    if (LaserTimer.Started) LaserTimer.Pause(gameTime);

                    foreach (var p in Projectiles)
                    {
                        if (p.LifeTimer.Started)
                            p.LifeTimer.Pause(gameTime);
                    }
                    return;
                }
                else if (LaserTimer.Paused) LaserTimer.UnPause(gameTime);
                // Any paused lifetime is resumed on the first unfrozen frame, so frozen time does
                // not count toward expiry.
                foreach (var p in Projectiles)
                {
                    if (p.LifeTimer.Paused)
                        p.LifeTimer.UnPause(gameTime);
                }

                // When the one-second charge completes and no beam is alive, the beam is traced
                // from the turret toward the reticule over 2500 world units.
                if (ProjType == ProjectileType.Laser && !Projectiles[0].Alive && LaserTimer.Started && LaserTimer.IsFinished(Updates.gameTime))
                {
                    LaserCollOccurred = false;
                    // execute raycast with a wide enough distance that it sure hits something. Will walk cell by cell
                    var direction = Vector2.Normalize(LaserReticule - Position);
                    // The trace runs in level cells, with both ends converted through
                    // Camera.LevelPos.
                    LaserRaycast.Reset(Camera.LevelPos(Position), Camera.LevelPos(Position + direction*2500));
                    // default behavior: end point is the last point
                    var found = false;
                    // If no wall is met, the beam ends at the trace's last cell scaled back to
                    // world units.
                    var endPoint = new Vector2(LaserRaycast.Points[LaserRaycast.Points.Count-1].X * Levels.CurrentLevel.Scale, LaserRaycast.Points[LaserRaycast.Points.Count-1].Y * Levels.CurrentLevel.Scale);
                    for(int c = 0; !found && c < LaserRaycast.Points.Count; ++c)
                    {
                        var pt = LaserRaycast.Points[c];
                        if(Levels.CurrentLevel.PixelPointData[pt.X, pt.Y].isEdge)
                        {
                            found = true;
                            // The trace is cut at the first edge cell, so the ship hit test below
                            // only walks the visible part of the beam.
                            LaserRaycast.Reset(LaserRaycast.Points[0], pt);
                            endPoint = new Vector2(pt.X * Levels.CurrentLevel.Scale, pt.Y * Levels.CurrentLevel.Scale);
                        }
                    }
                    // The charge ends and the beam starts at the trace's first cell in world
                    // units, with the end point stored in its Velocity.
                    LaserTimer.Stop();
                    Projectiles[0].Shoot(new Vector2(LaserRaycast.Points[0].X*Levels.CurrentLevel.Scale, LaserRaycast.Points[0].Y*Levels.CurrentLevel.Scale), endPoint);
                }
                
                foreach (var p in Projectiles)
                {
                    // A missile's cooldown restarts when it dies rather than at launch, so the
                    // next missile comes 0.6 seconds after the last one hits or expires.
                    var action = p.Update();
                    if (action && ProjType == ProjectileType.Missile)
                        timeLastShot = Updates.gameTime.TotalGameTime.TotalSeconds;
                }
                // While the beam lives, the ship can be hit at most once per beam;
                // LaserCollOccurred is cleared only when the next beam fires.
                if (ProjType == ProjectileType.Laser && Projectiles[0].Alive)
                {
                    if (!LaserCollOccurred)
                    {
                        // player is touched by laser ?
                        // test each pixel
                        var found = false;
                        var shipPosLvl = Camera.LevelPos(Statics.ship.Position);
                        for (int c = 0; !found && c < LaserRaycast.Points.Count; ++c)
                        {
                            // The distance is in level cells against 90 percent of the ship radius
                            // converted to cells: radius 20 at scale 8 gives 2.25 cells.
                            if (Utils.PointDistance(shipPosLvl, LaserRaycast.Points[c]) < Statics.ship.Radius * 0.9f / Levels.CurrentLevel.Scale)
                            {
                                found = true;
                                LaserCollOccurred = true;
                                Statics.ship.CollisionPawnCallback(new Vector2(LaserRaycast.Points[c].X*Levels.CurrentLevel.Scale, LaserRaycast.Points[c].Y * Levels.CurrentLevel.Scale), BlastSpeed);
                            }
                        }
                    }
                    // Laser sparks appear 10 units back from the beam's end, toward the turret.
                    Ship.sparks.AddLaserParticles(Projectiles[0].Velocity + Vector2.Normalize(Position - Projectiles[0].Velocity) * 10);
                }
            }

            #endregion

            /// <summary>
            /// The machine gun fires along its facing; TurretMissile overrides this to fire
            /// straight at the ship.
            /// </summary>
            protected virtual Vector2 ShootDirection
            {
                get { return MyMath.VectorNormFromAngleRad(Rotation); }
            }

            /// <summary>Starts the laser charge, or fires the first free projectile</summary>
            private void Shoot()
            {
                // For the laser, the first call only starts the charge timer; the beam itself
                // fires from Update when the timer finishes.
                if (ProjType == ProjectileType.Laser && !LaserTimer.Started)
                {
                    LaserTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, (float) TimeBetweenShots);
                    return;
                }
                // The cooldown restarts even when every pool slot is busy and nothing is launched.
                timeLastShot = Updates.gameTime.TotalGameTime.TotalSeconds;
                var found = false;
                // The first dead projectile is launched one texture width ahead of the turret. Its
                // velocity is in units per second, since Projectile.Update scales by elapsed time.
                for (var i = 0; !found && i < MaxProjectiles; ++i)
                {
                    found = !Projectiles[i].Alive;
                    if (found)
                    {
                        var direction = ShootDirection;
                        Projectiles[i].Shoot(Position + direction*sprite.Tex.Width, direction*ProjSpeed);
                    }
                }
            }

            /// <summary>Aims - the rotation is modified</summary>
            private void Aim()
            {
                // With no ship or before the shared Started flag, the turret idles at its idle
                // spin and drops lock-on.
                if (!Statics.ship.Enabled || !Started)
                {
                    RotSpeed = IdleRotSpeed;
                    lockon = false;
                    return;
                }

                var dirToShip = Vector2.Normalize(Statics.ship.Position - Position);
                var angleToShipRad = (float) MyMath.AngleRadFromVectorNorm(dirToShip);
                // Computed before the line-of-sight test, so the shot decision uses the current
                // angle even if sight is then blocked.
                angleToShip = (float) Utils.AngleRadInPiRange(Rotation - angleToShipRad);

                var shipLevelPos = Camera.LevelPos(Statics.ship.Position);
                var turretLevelPos = Camera.LevelPos(Position);
                bool LineOfSightData = false;

                // don't bother if the player is already dead
                if (Statics.ship.Enabled && !GameState.EndLevel)
                {
                    // The trace runs from ship cell to turret cell; any edge cell on it blocks
                    // sight.
                    raycast.Reset(shipLevelPos, turretLevelPos);
                    LineOfSightData = true;
                    for (int c = 0; c < raycast.Points.Count; ++c)
                        if (LineOfSightData && Levels.CurrentLevel.PixelPointData[raycast.Points[c].X, raycast.Points[c].Y].isEdge)
                            LineOfSightData = false;
                }

                // With sight, RotSpeed is set to 0 so the base spin stops and only the
                // type-specific aiming turns the turret.
                if (LineOfSightData)
                {
                    RotSpeed = 0;
                    if (ProjType == ProjectileType.MachineGun)
                    {
                        // Turn speed is full when facing away (dot below 0) and fades as dot nears
                        // 1. At dot 0.99 the factor is 1 minus 0.366, about 0.63, so the turret
                        // eases onto the ship.
                        var dot = Vector2.Dot(dirToShip, MyMath.VectorNormFromAngleRad(Rotation));
                        var dotClamp = dot < 0 ? 1 : (float)(1 - Math.Pow(Math.Abs(dot), 100));
                        // A negative angleToShip means Rotation lags the ship's direction, so the
                        // turret turns in the positive direction.
                        SensLock = angleToShip < 0 ? 1 : -1;
                        Rotation += LockonRotSpeed * SensLock * dotClamp;
                    }
                    else if(ProjType == ProjectileType.Missile) {}
                    else if (ProjType == ProjectileType.Laser && !Projectiles[0].Alive)
                    {                        
                        if(!IsLockingOn)
                        {
                            // reset reticule
                            LaserReticule = Position + (dirToShip * 5);
                        }
                        else if(!LaserTimer.Started) // to stop moving once shot is done, for our eyes.
                        {
                            // fake aim point: the reticule is attracted to a point just in front of the ship
                            var attractorPoint = Statics.ship.Position + Vector2.Normalize(Position - Statics.ship.Position) * ProjRotSpeed * 0.9f;
                            // While locked and not charging, the reticule steps ProjSpeed, 6 units
                            // per frame, toward a point 45 units in front of the ship on the
                            // turret's side; on the first lock frame it starts 5 units from the
                            // turret.
                            LaserReticule += Vector2.Normalize(attractorPoint - LaserReticule) * ProjSpeed;
                        }
                    }
                }
                else if (IsLockingOn)
                {
                    // On the frame sight is lost, IsLockingOn still holds the old value, so the
                    // turret spins at idle speed in its last lock direction.
                    RotSpeed = IdleRotSpeed * SensLock;
                }

                // The lock sound plays on the frame sight is gained, for every type except
                // missiles.
                if (!lockon)
                {
                    if (LineOfSightData && ProjType != ProjectileType.Missile)
                    {
                        Audio.PlaySFX(Audio.SFXID.Lock);
                    }
                }

                // Lock-on simply mirrors line of sight, so losing sight drops it on the same Aim
                // call.
                lockon = LineOfSightData;
            }
            #region Laser

            /// <summary>
            /// World point the laser aims at; it is placed and moved in Aim and frozen while the
            /// charge runs.
            /// </summary>
            protected Vector2 LaserReticule;
            protected Timer LaserTimer;
            private PixelLine LaserRaycast;
            private bool LaserCollOccurred;

            #endregion

            /// <summary>
            /// Always true so that projectiles and the reticule are drawn even when the turret body
            /// is off screen; the body is culled below through base.Visible.
            /// </summary>
            public override bool Visible
            {
                get { return true; }
            }

            /// <summary>Draws AI</summary>
            public override void Draw(GameTime gameTime)
            {
                // draw all projectiles
                foreach (var c in Projectiles)
                    c.Draw();
                // The reticule shows while locked, charging or firing. It fades from white to red
                // over the charge and stays red while the beam lives, at a depth between UI and
                // ship set by the turret depth.
                if (ProjType == ProjectileType.Laser)
                {
                    if (IsLockingOn || LaserTimer.Started || Projectiles[0].Alive)
                    {
                        var reticulePos = Camera.WorldPosToScreenPos_Float(LaserReticule);
                        var laserTimerRatio = (float)LaserTimer.ElapsedRatio(Updates.gameTime);
                        Statics.draw2D.SpriteBatch.Draw(Statics.Textures.LaserReticuleInside.Tex, reticulePos, null,
                                      LaserTimer.Started ? Utils.LerpColor(Color.White, Color.Red, laserTimerRatio) : Projectiles[0].Alive ? Color.Red : Color.White, 0, 
                                      Statics.Textures.LaserReticuleInside.Origin, 1.0f, SpriteEffects.None, 
                                      MathHelper.Lerp(Statics.Depths.UI + 0.01f, Statics.Depths.Ship - 0.01f, depth));
                        if(LaserTimer.Started)
                        {
                            // The charge streak grows from the reticule back toward the turret as
                            // 120 times the ratio to the fifth power, so at ratio 0.5 it is only
                            // 3.75 long.
                            var laserDir = Vector2.Normalize(LaserReticule - Position) * 30 * 4 * (float)Math.Pow(laserTimerRatio, 5);
                            Statics.draw2D.Draw(new RoundLine(reticulePos, reticulePos - laserDir), 1.5f, Color.Red, Updates.gameTime, "Glow");
                        }
                    }
                }
                // The turret body is culled here with Pawn's own screen test.
                if (!base.Visible) return;
                base.Draw(gameTime);
            }
        }
        #endregion

        #region TurretMissile

        /// <summary>
        /// Its parameters give zero idle and lock-on turn speed, and Aim does nothing for missiles,
        /// so this turret keeps its Rotation and fires by direction to the ship instead.
        /// </summary>
        public class TurretMissile : TurretMachineGun
        {
            public TurretMissile(Vector2 p) : base(p, ProjectileType.Missile)
            {
            }
            protected override Vector2 ShootDirection
            {
                get { return Vector2.Normalize(Statics.ship.Position - Position); }
            }
        }

        #endregion

        #region TurretLaser

        /// <summary>Draws a laser instead of projectile textures</summary>
        public class TurretLaser : TurretMachineGun
        {
            /// <summary>
            /// The cannon is drawn CannonOffset times 22 units back along its aim direction. Offset
            /// 1 is fully back and 0 is at the turret centre.
            /// </summary>
            private const float CannonOffsetMax = -22f;
            private const int CannonOffsetAnimSteps = 30;
            private Vector2 CannonDirection;
            private float CannonOffset;

            public TurretLaser(Vector2 p) : base(p, ProjectileType.Laser)
            {
                CannonOffset = 1;
                CannonDirection = Vector2.UnitX;
            }

            public override void Draw(GameTime gameTime)
            {
                base.Draw(gameTime);
                // While the turret is active, the cannon points at the reticule and its offset is
                // run down toward 0; otherwise it is run back up toward 1. The steps happen per
                // Draw call.
                if (IsLockingOn || LaserTimer.Started || Projectiles[0].Alive)
                {
                    CannonDirection = Vector2.Normalize(LaserReticule - Position);
                    if (CannonOffset > 0)
                        CannonOffset = CannonOffset.decrementRatio(CannonOffsetAnimSteps);
                }
                else
                {
                    if (CannonOffset < 1)
                        CannonOffset = CannonOffset.incrementRatio(CannonOffsetAnimSteps);
                }
                var angleRad = MyMath.AngleRadFromVectorNorm(CannonDirection);
                // The cannon sits 0.01 deeper than the turret body it is drawn over.
                Statics.draw2D.SpriteBatch.Draw(Statics.Textures.LaserCannon.Tex, Camera.WorldPosToScreenPos_Float(Position + CannonDirection * CannonOffset * CannonOffsetMax), null,
                                      Color.White, (float)angleRad,
                                      Statics.Textures.LaserCannon.Origin, 1.0f, SpriteEffects.None, depth + 0.01f);
            }
        }

        #endregion

        #region Mine

        /// <summary>
        /// Just a mine, just a mine.. :D
        /// </summary>
        public class Mine : Pawn
        {
            /// <summary>
            /// Mines use the destructible constructor, so their first hit kills them through
            /// CollisionCallback.
            /// </summary>
            public Mine(Vector2 p, bool a) : 
                this(p, Statics.Textures.Mine, a)
            {
            }

            public Mine(Vector2 p, Sprite texture, bool a)
                : base(p, texture, a)
            {
                // Spins 0.05 radians per frame.
                RotSpeed = 0.05f;
            }

            protected override void CollisionCallback(bool alsoSendCallbackToShip)
            {
                // The explosion sound is played after the base callback has run.
                base.CollisionCallback(alsoSendCallbackToShip);
                Audio.PlaySFX(Audio.SFXID.MineExplode);
            }

        }

        #endregion

        #region MineTimer        

        /// <summary>
        /// Hide and Seek mine. 
        /// </summary>
        public class MineTimer : Mine
        {
            /// <summary>
            /// The halo uses the range sprite's collision size for its test rectangle. The blast
            /// reach is 80 percent of the halo texture width.
            /// </summary>
            public MineTimer(Vector2 p, bool a)
                : base(p, Statics.Textures.MineTimer, a)
            {
                originHalo = new Vector2(Statics.Textures.MineTimerRange.Tex.Width / 2, Statics.Textures.MineTimerRange.Tex.Height / 2);
                boundingRectHalo = new Rectangle(0, 0, Statics.Textures.MineTimerRange.CollDataSize, Statics.Textures.MineTimerRange.CollDataSize);
                rangeDistance = Statics.Textures.MineTimerRange.Tex.Width * 0.8f;
            }

            private Vector2 originHalo;
            private Rectangle boundingRectHalo;
            /// <summary>
            /// The halo is dim grey when idle and blinks between grey and blue while armed.
            /// </summary>
            readonly Color colorNormal = new Color(Vector3.One * 0.3f);
            readonly Color colorAmorced = new Color(0, 0.5803922f, 1);

            /// <summary>
            /// Fuse length in seconds between the ship touching the halo and the explosion.
            /// </summary>
            const float amorceSeconds = 0.66f;
            private Timer amorceTimer = new Timer();
            private bool Amorced
            {
                get { return amorceTimer.Started; }
            }

            private float rangeDistance;

            /// <summary>
            /// Actual display function... wow
            /// </summary>
            /// <param name="gameTime"></param>
            /// <param name="spriteBatch"> </param>
            public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
            {
                // The mine body is drawn first, then the halo just above the level geometry. While
                // armed, the halo shrinks from scale 1 to 0.2 as the fuse runs down; while frozen
                // it stays grey.
                if (!Alive)
                    return;
                base.Draw(gameTime, spriteBatch);
                spriteBatch.Draw(Statics.Textures.MineTimerRange.Tex, Camera.WorldPosToScreenPos_Float(Position), null,
                                !Amorced || GameState.Frozen ? colorNormal : (Utils.IndexOnTime_Increasing(5, 2) == 0 ? colorAmorced : colorNormal), 0,
                                originHalo, Amorced ? MathHelper.Lerp(0.2f, 1.0f, amorceTimer.RemainingRatio(gameTime)) : 1, SpriteEffects.None, Statics.Depths.LevelGeometry + 0.01f);
            }

            public override void Update(GameTime gameTime)
            {
                if (!Alive)
                    return;
                // The mine body's own pixel test runs first, so touching the body itself still
                // explodes it at once.
                base.Update(gameTime);
                // The fuse is paused and resumed with the game freeze so frozen time does not
                // count toward the explosion.
                if (GameState.Frozen && amorceTimer.Started && !amorceTimer.Paused)
                    amorceTimer.Pause(gameTime);
                else if (!GameState.Frozen && amorceTimer.Started && amorceTimer.Paused)
                    amorceTimer.UnPause(gameTime);
                boundingRectHalo.X = (int)(Position.X - boundingRectHalo.Width/2);
                boundingRectHalo.Y = (int)(Position.Y - boundingRectHalo.Height/2);
                // The fuse is lit once, when the ship's mask overlaps the unrotated halo mask;
                // later overlaps are ignored while it is armed.
                if (!Amorced && Statics.ship.Enabled && Collision2D.IntersectPixels(
                    boundingRectHalo, Statics.Textures.MineTimerRange.CollDataRotated(0),
                    Statics.ship.BoundingRect, Statics.ship.TestedCollisionDataRotated))
                {
                        amorceTimer.Reset(gameTime.TotalGameTime.TotalSeconds, amorceSeconds);
                        Audio.PlaySFX(Audio.SFXID.Lock);
                }
                // When the fuse ends the ship is hurt only if it is within rangeDistance at that
                // moment. Either way the mine dies, being destructible, and the timer is stopped.
                if (Amorced && amorceTimer.IsFinished(gameTime))
                {
                    CollisionCallback(Vector2.Distance(Statics.ship.Position, Position) < rangeDistance);
                    amorceTimer.Stop();
                }
            }

            public override bool Visible
            {
                // Culled by the larger halo size, so the halo stays drawn when only its edge is on
                // screen.
                get { return Utils.IsVisible(Camera.WorldPosToScreenPos_Float(Position), 1, 1, 
                    Statics.Textures.MineTimerRange.Tex.Width, Statics.Textures.MineTimerRange.Tex.Height, 
                    false, Statics.draw2D.ScreenSizePoint); }
            }
        }
        #endregion

        #region RobotDumb

        public class RobotDumb : Pawn
        {
            /// <summary>
            /// The start position is zero; Update places the robot on its path, and
            /// NonDestructibleIDRobot keeps it alive through hits.
            /// </summary>
            public RobotDumb(List<Point> trajPoints, bool a) : base(Vector2.Zero, Statics.Textures.RobotDumb, a, NonDestructibleIDRobot)
            {
                // The list is changed in place to wrap the loop. A path A, B, C becomes C, A, B,
                // C, A, B, giving the spline neighbours at both ends. An empty list throws.
                trajPoints.Insert(0, trajPoints[trajPoints.Count-1]);
                trajPoints.Add(trajPoints[1]);
                trajPoints.Add(trajPoints[2]);
                traj = new SplineTraj(trajPoints);
                // Loop time grows with path length, about 8 seconds for a length of 1000.
                loopTime = traj.Length*0.008f;
                firstFrame = true;
            }

            private SplineTraj traj;
            private double totalTime;
            private double loopTime;
            private bool firstFrame;
            private Vector2 velocity;

            public override void Update(GameTime gameTime)
            {
                // The collision test runs at the previous frame's position before the robot moves.
                base.Update(gameTime);
                totalTime += gameTime.ElapsedGameTime.TotalSeconds;
                // Total time wraps into a 0 to 1 ratio along the path, so the robot loops forever.
                var timeRatio = (float)(totalTime % loopTime / loopTime);
                var nextPos = traj.GetByRatio2D(timeRatio);
                firstFrame = false;
                // Velocity is this frame's displacement to the next path point, so moving by it
                // lands exactly on that point.
                velocity = nextPos - Position;
                var dir = Vector2.Normalize(velocity);
                // The angle comes from the arccosine of the direction's X with the sign of Y.
                // Because the sign of 0 is 0, the horizontal case is set separately.
                Rotation = (float)Math.Acos(dir.X) * Math.Sign(dir.Y);
                if (dir.Y == 0) Rotation = dir.X > 0? 0 : -MathHelper.Pi;
                Position += velocity;
                // A trail puff is dropped 15 units behind the robot every frame.
                Pawns.tail.AddParticles(Position - Vector2.Normalize(velocity) * 15);
            }

            public override bool Visible
            {
                // Always true so Instance.Draw calls Draw; culling is done inside Draw with Pawn's
                // own test.
                get { return true; }
            }

            public override void Draw(GameTime gameTime, SpriteBatch spriteBatch)
            {
                if (!base.Visible)
                    return;
                // Nothing is drawn before the first Update has placed the robot on its path.
                if (!firstFrame)
                    base.Draw(gameTime, spriteBatch);
            }
        }


        #endregion

    }
}
