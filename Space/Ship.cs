/*
 * Implements the player ship as a textured object that moves under thrust, gravity and a speed
 * cap, and tests each step against the level through rotation-bucketed pixel masks. It also runs
 * the particle effects tied to that movement. Update reads thrust and rotation requests queued by
 * SetThrust and ChangeRotation since the last frame, moves or rebounds the ship, then clears them.
 * CollisionCallback is the single damage path for wall and pawn hits, and it starts a
 * frame-counted recovery window during which input is ignored and no more life is lost. The three
 * particle systems are static and shared by every ship, and all of them run their particles
 * through CollisionParticles so they bounce off level edges.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Space
{
    public class ObjTextured : Obj
    {
        /// <summary>
        /// Drawn by subclasses; for the ship it is also the source of the alpha collision mask.
        /// </summary>
        protected Texture2D baseTex;

        public ObjTextured(int id , Texture2D baseTex, float depth) : base(id, depth)
        {
            this.baseTex = baseTex;
        }
    }

	public class Ship : ObjTextured
	{
        public const float SpeedFactor = 1f / 2f;

        /// <summary>
        /// Speed cap in world units per update, applied after thrust and gravity are added.
        /// </summary>
        const float maxVelo = 5.5f;
        const float thrustFactor = 0.175f;
        /// <summary>
        /// After a wall rebound the speed is clamped into [veloMinAfterRebound,
        /// veloMaxAfterRebound], so any hit leaves the ship moving at 1 to 1.5.
        /// </summary>
        const float veloMaxAfterRebound = 1.5f;
        const float veloMinAfterRebound = 1f;

        /// <summary>
        /// Distance behind the ship's center where thrust particles are emitted.
        /// </summary>
        const float thrustOffsetFromShipFactor = 15f;
        /// <summary>
        /// Number of precomputed rotated masks; each one covers 360/15 = 24 degrees of rotation.
        /// </summary>
        const int collDataTileNumber = 15;

        public static readonly int LifeMax = 5;

        Vector2 position;
        Vector2 previousPos;
        Rectangle boundingRect;
        Vector2 velocity;
        bool recoveringFromExplosionImpulse;
        float rotation;
        float previousRot;
        /// <summary>
        /// Rotation requested since the last Update; it is applied only if the move with it
        /// succeeds, and it is discarded otherwise.
        /// </summary>
        float wantedRotationOffset;
        float thrust;
        Texture2D thrustTex;

        public readonly Color[] collisionDataOriginal;
        public readonly int MaxHalfSize;
        public readonly int Radius;
        public readonly Vector2 Offset;
        public readonly Point TexSize;

        public static ThrustParticles tail;
        public static Sparks sparks;
        public static Explosion explosion;

        /// <summary>
        /// Side of the ship hit this frame as -1, 0 or 1; cleared at the start of each normal
        /// Update.
        /// </summary>
        int collidedThisFrameDirection;
        int lifeCurrent;
        public float alpha;
        public Color colorEnd;
        List<bool[]> collDataRotated;
        public bool IsThrustEngaged;
        public float ThrustRatio;

        public Vector2 Position { get { return position; } }
        public Vector2 PreviousPos { get { return previousPos; } }
        public Rectangle BoundingRect { get { return boundingRect; } }
        public bool Enabled { get { return enabled; } }
        public Texture2D Texture { get { return baseTex; } }
        public bool RecoveringFromCollision
        {
            get
            {
                // Frame-based window: 5*4 = 20 frames, multiplied by SlowMo when that is not -1
                // (SlowMo 2 gives 40 frames).
                if (lastFrameCollision != -1)
                    return (Maximinus.MaximinusGame.CurrentFrame - lastFrameCollision) < (5 * 4) * (Game1.SlowMo == -1 ? 1 : Game1.SlowMo);
                else
                    return false;
            }
        }


        public void Disable()
        {
            enabled = false;
        }

        /// <summary>
        /// Starts a two-second eased slide from the current position to newPos; Update finishes it
        /// by calling Reset and starting the pawn start animation.
        /// </summary>
        public void ResetWithTransition(Vector2 newPos)
        {
            transitionStart = Position;
            transitionEnd = newPos;
            transitionTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, 2f);
        }

        public void Reset(Vector2 newPos)
        {
            enabled = true;
            recoveringFromExplosionImpulse = false;
            // Zero rather than -1, so the thrust trail waits for four fresh emitter positions
            // before it emits again.
            positionsCount = 0;
            position = newPos;
            // The bounding rect keeps size 2*Radius from the constructor; only its corner is moved
            // to center it on the ship.
            boundingRect.X = (int)(position.X - Radius);
            boundingRect.Y = (int)(position.Y - Radius);
            previousPos = position;
            velocity = Vector2.Zero;
            collidedThisFrameDirection = 0;
            lifeCurrent = LifeMax;
            wantedRotationOffset = 0;
            rotation = 0;
            previousRot = rotation;
            thrust = 0f;
            // -1 means no collision yet, which makes RecoveringFromCollision false.
            lastFrameCollision = -1;
        }

        public Vector2 Velocity
        {
            get { return velocity; }
        }

        /// <summary>
        /// Works out to (0, 0.03) added to velocity each update, pointing down the screen.
        /// </summary>
        static readonly Vector2 gravity = (0.5f * Vector2.UnitY * 1 * 0.06f);

        /// <summary>
        /// Knocks the ship straight away from the pawn at the given speed. changeVelo is false, so
        /// the wall rebound is skipped but damage, sound and recovery still apply. Ignored once the
        /// level is ending.
        /// </summary>
        public void CollisionPawnCallback(Vector2 pawnPos, float speed)
        {
            if (GameState.EndLevel)
                return;
            velocity = Vector2.Normalize(position - pawnPos) * speed;
            recoveringFromExplosionImpulse = true;
            CollisionCallback(false, Updates.gameTime, Vector2.Zero, Vector2.Zero, Vector2.Zero);
        }

        /// <summary>
        /// Called per update while in range; pulls velocity toward the vortex by a quarter of
        /// distanceRatio.
        /// </summary>
        public void CollisionVortexCallback(float distanceRatio, Vector2 vortexPos)
        {
            velocity += (distanceRatio * Vector2.Normalize(vortexPos - position)) * 0.25f;
        }

        public float Rotation
        {
            get { return rotation;}
        }
        public int CollidedThisFrameDirection
        {
            get { return collidedThisFrameDirection; }
        }

        public int LifeCurrent
        {
            get { return lifeCurrent; }
        }

        /// <summary>
        /// Maps lost life to a zero-based damage index: LifeCurrent 4 gives 0 and LifeCurrent 3
        /// gives 1. Full life gives -1 and false.
        /// </summary>
        public bool IsBroken(out int brokenIndex)
        {
            if (LifeCurrent == LifeMax)
            {
                brokenIndex = -1;
                return false;
            }
            else
            {
                brokenIndex = LifeMax - LifeCurrent - 1;
                return true;
            }
        }

        public void ResetLife()
        {
            lifeCurrent = LifeMax;
        }


        /// <summary>
        /// Must run before any ship updates or draws, because both use these static systems; each
        /// constructor registers itself with Updates.
        /// </summary>
        public static void Initialize()
        {
            Maximinus.ParticleSystem2D.SetOffsetPositions(Statics.draw2D.ScreenSize, Vector2.Zero);
            tail = new ThrustParticles(Statics.game, Statics.draw2D.SpriteBatch, Statics.ContentDirs.Textures + @"pixel-particle", 11, Statics.Depths.ThrustParticlesMin, Statics.Depths.ThrustParticlesMax, false);
            sparks = new Sparks(Statics.game, Statics.draw2D.SpriteBatch, Statics.ContentDirs.Textures + @"spark-particle", 10, Statics.Depths.ThrustParticlesMin, Statics.Depths.ThrustParticlesMax, false);
            explosion = new Space.Explosion(Statics.game, Statics.draw2D.SpriteBatch, Statics.ContentDirs.Textures + @"explosion-particle", 10, Statics.Depths.ThrustParticlesMin, Statics.Depths.ThrustParticlesMax);
        }

        /// <summary>
        /// Last four thrust emitter positions, oldest first, with Z always 0; used as the trail's
        /// emission path.
        /// </summary>
        Vector3[] positions = new Vector3[4];
        int positionsCount = -1;
        bool enabled = true;
        public Maximinus.Timer transitionTimer = new Maximinus.Timer();

        public Ship(int id, Texture2D baseTex, Texture2D ratioTex, Texture2D thrustTex) : base (id, baseTex, Statics.Depths.Ship)
        {
            DeadTimer = new Maximinus.Timer(0, 0);
            DeadTimer.Stop();
            // Half of the larger texture side; e.g. a 32x24 texture gives 16.
            MaxHalfSize = Math.Max(baseTex.Width, baseTex.Height) / 2;

            // Half-diagonal of a square of side 2*MaxHalfSize plus one, so the sprite fits at any
            // rotation: 16*1.414 = 22.6 becomes 22, then 23, for a 46x46 mask and bounding rect.
            Radius = (int)(MaxHalfSize * Math.Sqrt(2)) + 1;
            boundingRect = new Rectangle(0, 0, 2 * Radius, 2 * Radius);

            // Negative half size, so texture pixel coordinates become offsets from the sprite
            // center for rotation.
            Offset = new Vector2(baseTex.Width / 2 * -1, baseTex.Height / 2 * -1);
            TexSize = new Point(baseTex.Width, baseTex.Height);

            collisionDataOriginal = new Color[TexSize.X * TexSize.Y];
            baseTex.GetData<Color>(collisionDataOriginal);

            this.thrustTex = thrustTex;

            ComputeCollisionDataRotated();
            // Reset initializes every field and enables the ship, so enabled is cleared
            // afterwards; the ship stays hidden and inert until it is reset again.
            Reset(Vector2.Zero);
            enabled = false;
        }

        /// <summary>
        /// For each of the 15 angles, rotates every texture pixel about the sprite center and marks
        /// its cell in a (2*Radius)x(2*Radius) grid when the pixel's alpha is nonzero. Cells are
        /// stored row-major as y*2R + x.
        /// </summary>
        private void ComputeCollisionDataRotated()
        {
            collDataRotated = new List<bool[]>(collDataTileNumber);

            for (int i = 0; i < collDataTileNumber; ++i)
            {
                float theta = (MathHelper.TwoPi * i) / collDataTileNumber;

                Matrix mat = Matrix.CreateRotationZ(theta);

                collDataRotated.Add(new bool[Radius * Radius * 4]);

                for (int j = 0; j < Radius * Radius * 4; ++j)
                {
                    collDataRotated[i][j] = false;
                }

                for (int x = 0; x < MaxHalfSize * 2; ++x)
                {
                    for (int y = 0; y < MaxHalfSize * 2; ++y)
                    {
                        Vector2 p;
                        p.X = x + Offset.X;
                        p.Y = y + Offset.Y;

                        Vector2 pTransform = Vector2.Transform(p, mat);

                        // Shifts the rotated, center-relative point back into grid coordinates;
                        // points outside the grid are skipped.
                        Point pRot = new Point((int)pTransform.X + Radius, (int)pTransform.Y + Radius);
                        if (pRot.X < 0 || pRot.Y < 0 || pRot.X >= Radius * 2 || pRot.Y >= Radius * 2)
                            continue;

                        collDataRotated[i][pRot.Y * Radius * 2 + pRot.X] = (collisionDataOriginal[y * MaxHalfSize * 2 + x].A != 0);
                    }
                }
            }
        }

        public bool[] TestedCollisionDataRotated
        {
            // Includes the pending rotation offset, so the mask tested for a move matches the
            // rotation the ship would have after it. The modulo keeps the index inside the list.
            get { return collDataRotated[RotationIndex % collDataRotated.Count]; }
        }

        private int RotationIndex
        {
            get
            {
                // C# % keeps the sign of the dividend, so negative angles are shifted into [0, 2π)
                // before bucketing.
                float t = (rotation + wantedRotationOffset) % MathHelper.TwoPi;

                if (t < 0)
                {
                    t = MathHelper.TwoPi + t;
                }

                // Example: π/2 gives 0.25*15 = 3.75, bucket 3; -π/2 becomes 3π/2 and gives 11.25,
                // bucket 11.
                int ri = (int)(collDataTileNumber * (t / MathHelper.TwoPi));

                return ri;
			}
		}
		
		private Vector2 DirectionOpposite
		{
			get
			{
				// Unit vector for the current rotation: rotation 0 gives (0,-1), straight up on
				// screen. Thrust pushes along this vector.
				Vector2 direction = Vector2.Zero;
				direction.X = (float)Math.Sin(rotation);
				direction.Y = (float)-Math.Cos(rotation);

				return direction;
			}
		}

		public override void Draw(GameTime gameTime)
		{
            DrawSpaceShip(gameTime, Statics.draw2D.ScreenSize);
            DrawNonCollidingStuff(gameTime);
        }

        /// <summary>
        /// The ship is always drawn at the screen center, offset only by camera shake and the
        /// start/end animation, so the world is expected to scroll around it.
        /// </summary>
        public void DrawSpaceShip(GameTime gameTime, Vector2 screenSize)
        {
            if (!enabled || Levels.Loading)
            {
                return;
            }
            // Blinks while recovering by skipping every third frame.
            if (RecoveringFromCollision && (Maximinus.MaximinusGame.CurrentFrame % 3) == 0)
                return;
            //draw rotated
            Statics.draw2D.SpriteBatch.Draw(
                        baseTex,
                        screenSize / 2 + Camera.ShakingOffset + Pawns.StartEndAnimOffset,
                        null,
                        GameState.EndLevel ? colorEnd : Color.White,
                        rotation,
                        new Vector2(baseTex.Width / 2, baseTex.Height / 2),
                        1,
                        SpriteEffects.None,
                        Pawns.StartAnimPlaying ? (Space.Statics.Depths.LevelThings + 0.01f) : depth);
        }
        public void DrawNonCollidingStuff(GameTime gameTime)
        {
            explosion.DrawManual(gameTime);
            tail.DrawManual(gameTime);
            sparks.DrawManual(gameTime);
        }

        /// <summary>
        /// Nonzero only at thrust above 0.6 and speed above 60% of maxVelo (3.3). Magnitude is
        /// 1-|cos| between the travel and facing directions: 0 when aligned or reversed, 1 when
        /// perpendicular. The sign gives the side. Update clears thrust at its end, so this is
        /// nonzero only between SetThrust and the next Update.
        /// </summary>
        public float GForceLateral
        {
            get
            {
                if (thrust > 0.6f && velocity.Length() / maxVelo > 0.6f)
                {
                    var vdir = Vector2.Normalize(velocity);
                    var shipDir = DirectionOpposite;
                    float dot = Vector2.Dot(vdir, shipDir);
                    Vector2.Normalize(vdir - shipDir);
                    double cross = Maximinus.MyMath.AngleDegBetweenVectors(vdir, shipDir);
                    if (cross < 0)
                        cross += 360;
                    // Shifts the angle from [0,360) to [-180,180) so that its sign tells left from
                    // right.
                    cross -= 180;
                    float crossDotRes = (float)(1 - Math.Abs(dot));
                    return (crossDotRes * Math.Sign(cross));
                }
                else
                    return 0;
            }
        }

        void ResetThrust()
        {
            thrust = 0;
        }
        public override void Update(GameTime gameTime)
		{
            // Runs even when the ship is disabled, so a pending slide completes before gameplay
            // checks apply.
            if(transitionTimer.Started)
            {
                float trRatio = MathHelper.SmoothStep(0, 1, (float)transitionTimer.ElapsedRatio(Updates.gameTime));
                position = Maximinus.Utils.LerpVector2(transitionStart, transitionEnd, trRatio);
                if (trRatio >= 1f)
                {
                    transitionTimer.Stop();
                    Reset(transitionEnd);
                    Pawns.StartAnim_StartPos();
                }
            }

            if (DeadTimer.Started)
            {
                // Respawn countdown started on death; it is abandoned if the ship comes back, the
                // menu opens or a level loads.
                if (Enabled || GameState.InMenu || Levels.Loading)
                {
                    DeadTimer.Stop();
                }
                else
                {
                    float deadRatio = (float)DeadTimer.ElapsedRatio(Updates.gameTime);
                    if (deadRatio >= 1)
                    {
                        DeadTimer.Stop();

                        // After five seconds dead, the Y-button action is invoked.
                        Callbacks.ButtonY();
                    }
                }
            }

            if (!enabled || !GameState.GameplayAllowed || !GameState.MovementStarted)
                return;

            // During the level end, the ship's position is frozen. Damped velocity (5% lost per
            // frame) moves the drawing offset instead, while alpha fades colorEnd for
            // DrawSpaceShip.
            if (GameState.EndLevel)
            {
                velocity *= 0.95f;
                Pawns.endAnimOffset += velocity;
                alpha = Maximinus.Utils.decrementRatio(alpha, 15);
                colorEnd.A = (byte)(alpha * 255);
                return;
            }

			collidedThisFrameDirection = 0;
			
			previousPos = position;
            previousRot = rotation;

            // Full throttle overrides input thrust, but never during collision recovery.
            if(GameState.IsFullThrottle && !RecoveringFromCollision && GameState.MovementStarted)
                thrust = 1;

            IsThrustEngaged = (thrust > 0);
            ThrustRatio = thrust;
            if (thrust > 0)
            {
                velocity += (thrust * thrustFactor) * DirectionOpposite;

                // The trail is emitted only after four emitter positions are known, with particle
                // velocity of 900 opposite the ship's facing.
                if(positionsCount == 4)
                    tail.AddParticles_WithVelocity(thrust, positions, Vector2.Normalize(DirectionOpposite) * -1 * 900);
            }

            velocity += gravity;

			// Clamped after gravity, so the cap also limits falling speed.
			if (velocity.Length() > maxVelo)
			{
				velocity = Vector2.Normalize(velocity) * maxVelo;
			}

            if (recoveringFromExplosionImpulse && velocity.Length() <= maxVelo)
                recoveringFromExplosionImpulse = false;

            Vector2 criticitySens = Vector2.Zero;
			Vector2 collisionPos = Vector2.Zero;
            Vector2 impactDirNorm = Vector2.Zero;

			// CheckNewPos returns true when the swept move is free; the ship then advances and
			// commits the pending rotation. Otherwise it stays put and rebounds.
			if (Collision.CheckNewPos(position, position + velocity, Radius, TestedCollisionDataRotated, out criticitySens, out collisionPos, out impactDirNorm))
			{
				position += velocity;
				boundingRect.X = (int)(position.X - Radius);
				boundingRect.Y = (int)(position.Y - Radius);
                if(wantedRotationOffset != 0)
                    rotation += wantedRotationOffset;
			}
			else
			{
				CollisionCallback(true, gameTime, criticitySens, collisionPos, impactDirNorm);
			}

            // Cleared on both paths, so a rotation blocked by a wall is dropped, not retried.
            wantedRotationOffset = 0;

            // DirectionOpposite * -1 points behind the ship; the emitter sits 15 units back.
            Vector2 thrustOffset = DirectionOpposite * -1 * thrustOffsetFromShipFactor;

            positions[0] = positions[1];
            positions[1] = positions[2];
            positions[2] = positions[3];
            positions[3] = new Vector3(position.X + thrustOffset.X, position.Y + thrustOffset.Y, 0);
            // Counts up to 4 and stays there; Reset sets it back to 0.
            positionsCount = Math.Min(4, (positionsCount + 1));

            // Thrust lasts one update only, so input must call SetThrust every frame to keep
            // accelerating.
            ResetThrust();
        }

        /// <summary>
        /// Offsets add up until the next Update. During recovery, all pending rotation is
        /// discarded.
        /// </summary>
        public void ChangeRotation(float offset)
        {
            if(RecoveringFromCollision)
            {
                wantedRotationOffset = 0;
                return;
            }

            wantedRotationOffset += offset;
        }

        public void SetThrust(float value)
        {
            if(RecoveringFromCollision)
            {
                thrust = 0;
                return;
            }
            // Zero is ignored rather than stored; thrust is cleared only by Update or by recovery.
            if(value != 0)
                thrust = value;
        }

        #region Collision
        void CollisionCallback(bool changeVelo, GameTime gameTime, Vector2 sensCollision, Vector2 posCollision, Vector2 impactDirNorm)
        {
            // Read before lastFrameCollision is updated; otherwise every call would see itself as
            // already recovering and never deal damage.
            bool alreadyRecoveringFromCollision = RecoveringFromCollision;
            lastFrameCollision = Maximinus.MaximinusGame.CurrentFrame;

            var veloBeforeCollision = velocity;
            //Ajustement de la vitesse du vaisseau
            if (changeVelo)
            {
                var normeV = sensCollision;
                // Flips the edge vector so its Y sign matches the velocity, making the angle
                // measurement consistent.
                if (Math.Sign(normeV.Y) != Math.Sign(velocity.Y))
                    normeV *= -1;
                // At least 30 degrees, so glancing hits still get a noticeable push off the edge.
                float angleVelocityBande = Math.Max(30, angle_0_90_BetweenBandeAndVelocity(normeV, velocity));

                //collisions a 90
                if (Vector2.Dot(Vector2.Normalize(velocity), impactDirNorm) < 0)
                {
                    // When moving into the impact normal, the ship bounces straight back along it.
                    velocity = impactDirNorm * -1;
                    velocity = Vector2.Normalize(velocity) * Math.Min(veloMaxAfterRebound, Math.Max(veloMinAfterRebound, veloBeforeCollision.Length()));
                }
                else
                {
                    Vector2 normeOrtho = Maximinus.MyMath.Vector2Orthogonal(sensCollision);
                    // Picks the edge-perpendicular direction that points against the current
                    // velocity.
                    int orthoNormeDir = Vector2.Dot(normeOrtho, Vector2.Normalize(velocity)) <= 0 ? 1 : -1;

                    velocity += createForceBande(position, velocity.Length(), normeOrtho * orthoNormeDir, angleVelocityBande);

                    // Clamps the speed to [1, 1.5] from the speed before the hit: 5.5 gives 1.5
                    // and 0.4 gives 1.
                    velocity = Vector2.Normalize(velocity) * Math.Min(veloMaxAfterRebound, Math.Max(veloMinAfterRebound, veloBeforeCollision.Length()));
                }
            }

            if (!alreadyRecoveringFromCollision)
            {
                // Angle from the ship's rear to the contact point, shifted to [-180,180); its sign
                // records which side was hit.
                double angle = Maximinus.MyMath.AngleDegBetweenVectors(DirectionOpposite * -1, Vector2.Normalize(posCollision - position));
                if (angle < 0)
                    angle += 360;
                angle -= 180;
                collidedThisFrameDirection = Math.Sign(angle);
            }

            // One life is lost per recovery window, so contacts within the next 20 (or slowed)
            // frames cost nothing.
            if (!alreadyRecoveringFromCollision)
            {
                lifeCurrent -= 1;

                Camera.StartShaking(gameTime);
                // In fragile mode any damage is fatal. Otherwise the ship dies when life reaches
                // zero.
                if (lifeCurrent == 0 || (GameState.IsFragile && lifeCurrent < LifeMax))
                {
                    Audio.PlaySFX(Audio.SFXID.Death);
                    Disable();
                    // Update watches this timer and calls the respawn action after 5 seconds.
                    DeadTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, 5);
                    explosion.AddParticles(position);
                }
            }

            // The sound plays on every call, including contacts during recovery.
            if (changeVelo)
                Audio.PlaySFX(Audio.SFXID.CollWall);
            else
                Audio.PlaySFX(Audio.SFXID.CollPawn);


            // Sparks appear halfway between the ship center and the contact point, only on the
            // first hit and only if the ship survived.
            if(!alreadyRecoveringFromCollision && enabled)
                sparks.AddParticles((position + posCollision)/2, veloBeforeCollision, sensCollision);
        }

        /// <summary>
        /// Push along the given unit vector with magnitude sin(angle) * veloLen * 2; at 30 degrees
        /// sin is 0.5, so the push equals veloLen.
        /// </summary>
        public static Vector2 createForceBande(Vector2 position, float veloLen, Vector2 vectorUnitaireRejet, float angleVelocityBande)
        {
            Vector2 force = vectorUnitaireRejet;
            force *= (float)Math.Sin(MathHelper.ToRadians(angleVelocityBande));
            force *= veloLen;
            force *= 2;

            return force;
        }

        /// <summary>
        /// Compares the two directions using only the X component of each normalized vector. acos
        /// gives 0-180 degrees, 180 wraps to 0, and the difference is folded into [0,90]. Example:
        /// (1,0) against (-1,1) gives 0 and 135, then 135, folded to 45. A zero-length input gives
        /// 0.
        /// </summary>
        public static float angle_0_90_BetweenBandeAndVelocity(Vector2 v1, Vector2 v2)
        {
            float res, angle1, angle2;

            if (v1.Length() == 0 || v2.Length() == 0)
                return 0;

            v1.Normalize();
            v2.Normalize();

            angle1 = (float)Math.Acos(v1.X);
            angle2 = (float)Math.Acos(v2.X);

            angle1 = MathHelper.ToDegrees(angle1);
            angle2 = MathHelper.ToDegrees(angle2);

            angle1 %= 180;
            angle2 %= 180;

            res = angle1 - angle2;

            if (res < 0)
                res *= -1;

            if (res > 90)
                res = 180 - res;

            return res;
        }
        #endregion
        /// <summary>
        /// Frame number of the last hit; drives RecoveringFromCollision.
        /// </summary>
        int lastFrameCollision = -1;
        Maximinus.Timer DeadTimer;
        Vector2 transitionStart;
        Vector2 transitionEnd;

        /// <summary>
        /// Applied to every particle of all three systems each update. On a level edge pixel, it
        /// steps the particle back by velocity/60 and deflects it off the edge. Every active
        /// particle in a loaded level also gets 150 times gravity, (0, 4.5) per call. Returns true
        /// only when a deflection happened.
        /// </summary>
        public static bool CollisionParticles(Maximinus.Particle2D p)
        {
            bool hasBeenResolvedAsCollision = false;
            if (Levels.Loaded && p.Active)
            {
                var pixel = Levels.DataWithWorldPos(p.Position);
                Vector2 collisionDir = Vector2.Zero;
                if (pixel.isEdge && collisionDir == Vector2.Zero)
                {
                    collisionDir = pixel.edgeDir;
                }
                if (pixel.isEdge && collisionDir != Vector2.Zero)
                {
                    Vector2 normeV = collisionDir;
                    if (Math.Sign(normeV.Y) != Math.Sign(p.Velocity.Y))
                        normeV *= -1;
                    float angleVelocityBande = Ship.angle_0_90_BetweenBandeAndVelocity(normeV, p.Velocity);

                    //collisions a 90
                    Vector2 normeOrtho = Maximinus.MyMath.Vector2Orthogonal(collisionDir);
                    // Uses a strict comparison, unlike the ship's <=, so a velocity exactly along
                    // the perpendicular picks the opposite side here.
                    int orthoNormeDir = Vector2.Dot(normeOrtho, Vector2.Normalize(p.Velocity)) < 0 ? 1 : -1;
                    p.Position -= (p.Velocity / 60);
                    p.Velocity += Ship.createForceBande(p.Position, p.Velocity.Length(), normeOrtho * orthoNormeDir, angleVelocityBande);

                    hasBeenResolvedAsCollision = true;
                }
                p.Velocity += 150*gravity;
            }
            return hasBeenResolvedAsCollision;
        }
    }

    public class Explosion : Maximinus.ExplosionParticleSystem2D
    {
        /// <summary>
        /// White appears three times out of six, so half of the particles are white.
        /// </summary>
        static readonly List<Color> colors = new List<Color>()
        {
            Color.Blue,
            Color.White,
            Color.White,
            Color.White,
            Color.Red,
            Color.Gold,
        };

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Runs after the base update so collisions act on the positions just advanced.
            foreach (var p in GetParticles)
            {
                Ship.CollisionParticles(p);
            }
        }

        protected override void InitializeParticle(Maximinus.Particle2D p, Vector2 where)
        {
            base.InitializeParticle(p, where);
            p.color = colors[Maximinus.Utils.Random.Next(colors.Count)];
        }

        protected override void InitializeConstants()
        {
            base.InitializeConstants();

            minNumParticles = 120;
            // 120 to 180 particles per explosion.
            maxNumParticles = minNumParticles * 3/2;
        }

        public Explosion(Game game, SpriteBatch sb, string texFileName, int howManyEffects, float depthMin, float depthMax) : base(game, sb, texFileName, howManyEffects, true)
        {
            this.depthMin = depthMin;
            this.depthMax = depthMax;

            // Not drawn by the base system; Ship.DrawNonCollidingStuff draws it through
            // DrawManual.
            UseBaseDraw = false;

            Updates.RegisterParticleSystem(this);
        }
    }

    public class Sparks : Maximinus.TailTextureParticleSystem2D
    {
        /// <summary>
        /// Set by AddParticles just before emitting; InitializeParticle adds it to each new
        /// particle. It keeps its last value, so laser particles inherit it too.
        /// </summary>
        Vector2 velo;
        bool isLaserPart;

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            foreach (var p in GetParticles)
            {
                Ship.CollisionParticles(p);
            }
        }

        protected override void InitializeParticle(Maximinus.Particle2D p, Vector2 where)
        {
            base.InitializeParticle(p, where);

            p.Velocity += velo;

            if (isLaserPart)
            {
                p.color = Color.Red;
                // Cleared after the first initialized particle, so only that one particle is red.
                isLaserPart = false;
            }
            else
                p.color = Color.White;
        }

        public void AddLaserParticles(Vector2 pos)
        {
            isLaserPart = true;
            base.AddParticles(pos, 1);
        }

        public void AddParticles(Vector2 pos, Vector2 previousShipVelo, Vector2 collisionSens)
        {
            // Orients the edge vector against the ship's incoming velocity and scales it by 50, so
            // sparks fly back off the wall.
            velo = (Vector2.Dot(Vector2.Normalize(previousShipVelo), collisionSens) < 0 ? collisionSens : collisionSens * -1) * 50f;
            base.AddParticles(pos);
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100f;
            maxInitialSpeed = minInitialSpeed * 3f;
            minAcceleration = 0;
            maxAcceleration = minAcceleration;
            // Fixed 0.52-second life, 100 particles, initial speed 100 to 300.
            minLifetime = 0.52f; // in seconds
            maxLifetime = minLifetime;
            minScale = 1f;
            maxScale = minScale;
            minNumParticles = 100;
            maxNumParticles = minNumParticles;
            minRotationSpeed = -MathHelper.Pi / 32;
            maxRotationSpeed = MathHelper.Pi / 32;
            blendState = BlendState.AlphaBlend;
            DrawOrder = 100;
        }

        public Sparks(Game game, SpriteBatch sb, string texFileName, int howManyEffects, float depthMin, float depthMax, bool dontUseGameTime) : base(game, sb, texFileName, howManyEffects, dontUseGameTime)
        {
            this.depthMin = depthMin;
            this.depthMax = depthMax;

            Updates.RegisterParticleSystem(this);

            isLaserPart = false;
        }
    }

    public class ThrustParticles : Maximinus.TailTextureParticleSystem2D
    {
        static readonly List<Color> colors = new List<Color>()
        {
            Color.Transparent,
            new Color(Vector3.One * 0.5f),
            Color.Red,
            Color.Orange,
            Color.Gold,
        };

        /// <summary>
        /// Exposes the live particle array.
        /// </summary>
        public Maximinus.Particle2D[] Particles { get { return GetParticles; } }

        /// <summary>
        /// Smallest age ratio among particles that have hit a wall this update; reset to 1 each
        /// update.
        /// </summary>
        float ThrustTimeMinForCollision = 1;
        protected override void InitializeConstants()
        {
            minInitialSpeed = 50;
            maxInitialSpeed = minInitialSpeed * 4;
            minAcceleration = 0;
            maxAcceleration = minAcceleration;
            minLifetime = 0.1824f; // in seconds
            maxLifetime = minLifetime;
            minScale = 0.52f;
            maxScale = 0.75f;
            minNumParticles = 25;
            maxNumParticles = minNumParticles;
            minRotationSpeed = -MathHelper.Pi / 32;
            maxRotationSpeed = MathHelper.Pi / 32;
            blendState = BlendState.AlphaBlend;
            DrawOrder = 100;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            ThrustTimeMinForCollision = 1;
            // DataTag1 marks a particle that has hit an edge at least once. The loop runs in array
            // order, so only collided particles earlier in the array lower the threshold used for
            // later ones.
            foreach (var p in GetParticles)
            {
                if (Ship.CollisionParticles(p) && !p.DataTag1)
                {
                    p.DataTag1 = true;
                }

                if (p.Active)
                {
                    float colorRatio = p.TimeSinceStart / p.Lifetime;
                    // Color follows the remaining-life ratio, clamped to [0,1] and blended across
                    // the color list.
                    p.color = Maximinus.Utils.LerpColors(colors, Maximinus.Utils.clampRatio(1 - colorRatio));

                    if(p.DataTag1)
                    {
                        ThrustTimeMinForCollision = Math.Min(ThrustTimeMinForCollision, colorRatio);
                    }
                    else
                    {
                        // A particle that never collided is hidden once it is older than the
                        // youngest collided one: e.g. with a collided particle at 0.3, a later
                        // clean particle at 0.5 turns transparent.
                        if(colorRatio > ThrustTimeMinForCollision)
                            p.color = Color.Transparent;
                    }
                }
            }
        }

        protected override void InitializeParticle(Maximinus.Particle2D p, Vector2 where)
        {
            base.InitializeParticle(p, where);

            // Particles are reused, so the collision mark must be cleared on spawn.
            p.DataTag1 = false;
        }

        /// <summary>
        /// Same as the full constructor, with dontUseGameTime false.
        /// </summary>
        public ThrustParticles(Game game, SpriteBatch sb, string texFileName, int howManyEffects, float depthMin, float depthMax) : this(game, sb, texFileName, howManyEffects, depthMin, depthMax, false)
        {

        }

        public ThrustParticles(Game game, SpriteBatch sb, string texFileName, int howManyEffects, float depthMin, float depthMax, bool dontUseGameTime) : base (game, sb, texFileName, howManyEffects, dontUseGameTime)
        {
            this.depthMin = depthMin;
            this.depthMax = depthMax;

            Updates.RegisterParticleSystem(this);
        }
    }
}
