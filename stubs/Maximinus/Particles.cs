// Replacement of the maker's library (Maximinus): 2D particle systems (a pool of particles moved,
// aged and drawn each frame, in world positions drawn through the camera offset).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
    public class Particle2D
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public bool Active;
        public Color color;
        public float Lifetime;
        public float TimeSinceStart;
        public bool DataTag1;
        internal Vector2 Acceleration;
        internal float Scale, Rotation, RotationSpeed, Depth;
    }

    public class ParticleSystem2D : DrawableGameComponent
    {
        private protected static readonly Random random = new Random();
        private static Vector2 screenCenter, offset, focus;

        protected float minInitialSpeed, maxInitialSpeed, minAcceleration, maxAcceleration;
        protected float minLifetime, maxLifetime, minScale, maxScale, minRotationSpeed, maxRotationSpeed;
        protected int minNumParticles, maxNumParticles;
        protected BlendState blendState = BlendState.AlphaBlend;
        protected float depthMin, depthMax;
        // When false, Draw does nothing and the game draws the particles with DrawManual.
        protected bool UseBaseDraw = true;
        // Tail systems draw each particle stretched along its motion.
        private protected bool drawAsTail;

        private readonly SpriteBatch spriteBatch;
        private readonly string textureFilename;
        private readonly int howManyEffects;
        private readonly bool dontUseGameTime;
        private Texture2D texture;
        private Particle2D[] particles;

        // dontUseGameTime: each Update is one 1/60 s step. Every system is drawn in world positions,
        // through the camera offset.
        public ParticleSystem2D(Game game, SpriteBatch spriteBatch, string textureFilename, int howManyEffects,
                                bool dontUseGameTime, bool worldPositions) : base(game)
        {
            this.spriteBatch = spriteBatch;
            this.textureFilename = textureFilename;
            this.howManyEffects = howManyEffects;
            this.dontUseGameTime = dontUseGameTime;
        }

        // World to screen: the focus sits at the screen centre, plus offset.
        public static void SetOffsetPositions(Vector2 screenSize, Vector2 offset)
        {
            screenCenter = screenSize / 2;
            ParticleSystem2D.offset = offset;
        }

        public static void UpdateOffset_Center(Vector2 focus)
        {
            ParticleSystem2D.focus = focus;
        }

        protected Particle2D[] GetParticles
        {
            get { return particles; }
        }

        private protected static float RandomBetween(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        protected virtual void InitializeConstants()
        {
            minInitialSpeed = 20;
            maxInitialSpeed = 100;
            minLifetime = 0.5f;
            maxLifetime = 1;
            minScale = 1;
            maxScale = 1;
            minNumParticles = 1;
            maxNumParticles = 1;
            blendState = BlendState.AlphaBlend;
        }

        public override void Initialize()
        {
            InitializeConstants();
            particles = new Particle2D[howManyEffects * maxNumParticles];
            for (int i = 0; i < particles.Length; i++)
                particles[i] = new Particle2D();
            texture = Game.Content.Load<Texture2D>(textureFilename);
            base.Initialize();
        }

        public void Reset()
        {
            foreach (var p in particles)
                p.Active = false;
        }

        public void AddParticles(Vector2 where)
        {
            AddParticles(where, random.Next(minNumParticles, maxNumParticles + 1));
        }

        public void AddParticles(Vector2 where, int count)
        {
            for (int i = 0; i < count; i++)
            {
                var p = FreeParticle();
                if (p == null)
                    return;
                InitializeParticle(p, where);
            }
        }

        private protected Particle2D FreeParticle()
        {
            foreach (var p in particles)
                if (!p.Active)
                    return p;
            return null;
        }

        // A random direction, speed, acceleration along it, lifetime, scale, spin and depth.
        protected virtual void InitializeParticle(Particle2D p, Vector2 where)
        {
            float angle = RandomBetween(0, MathHelper.TwoPi);
            var direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            p.Position = where;
            p.Velocity = direction * RandomBetween(minInitialSpeed, maxInitialSpeed);
            p.Acceleration = direction * RandomBetween(minAcceleration, maxAcceleration);
            p.Lifetime = RandomBetween(minLifetime, maxLifetime);
            p.TimeSinceStart = 0;
            p.Scale = RandomBetween(minScale, maxScale);
            p.Rotation = RandomBetween(0, MathHelper.TwoPi);
            p.RotationSpeed = RandomBetween(minRotationSpeed, maxRotationSpeed);
            p.Depth = RandomBetween(depthMin, depthMax);
            p.color = Color.White;
            p.Active = true;
        }

        public override void Update(GameTime gameTime)
        {
            float dt = dontUseGameTime ? 1 / 60f : (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (var p in particles)
            {
                if (!p.Active)
                    continue;
                p.Velocity += p.Acceleration * dt;
                p.Position += p.Velocity * dt;
                p.Rotation += p.RotationSpeed * dt;
                p.TimeSinceStart += dt;
                if (p.TimeSinceStart >= p.Lifetime)
                    p.Active = false;
            }
        }

        // Draws in a sprite batch of its own; the game mostly draws inside its batch with DrawManual.
        public override void Draw(GameTime gameTime)
        {
            if (!UseBaseDraw)
                return;
            spriteBatch.Begin(SpriteSortMode.BackToFront, blendState);
            DrawManual(gameTime);
            spriteBatch.End();
        }

        // Draws the live particles inside a sprite batch already begun: they fade out and shrink to
        // half size over their life. The game's batch is non-premultiplied, so only alpha fades.
        public void DrawManual(GameTime gameTime)
        {
            var shift = screenCenter + offset - focus;
            var origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            foreach (var p in particles)
            {
                if (!p.Active)
                    continue;
                float life = p.TimeSinceStart / p.Lifetime;
                var c = p.color;
                c.A = (byte)(c.A * (1 - life));
                float size = p.Scale * (1 - life / 2);
                var scale = new Vector2(size);
                float rotation = p.Rotation;
                if (drawAsTail)
                {
                    // As long as the distance moved in one 1/60 s step, at least as long as wide.
                    scale.X = Math.Max(size, p.Velocity.Length() / 60 / texture.Width);
                    rotation = (float)Math.Atan2(p.Velocity.Y, p.Velocity.X);
                }
                spriteBatch.Draw(texture, p.Position + shift, null, c, rotation, origin, scale, SpriteEffects.None, p.Depth);
            }
        }
    }

    // A burst in all directions; each particle slows down to a stop at the end of its life.
    public class ExplosionParticleSystem2D : ParticleSystem2D
    {
        public ExplosionParticleSystem2D(Game game, SpriteBatch spriteBatch, string textureFilename, int howManyEffects,
                                         bool dontUseGameTime)
            : base(game, spriteBatch, textureFilename, howManyEffects, dontUseGameTime, true)
        {
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 100;
            maxInitialSpeed = 300;
            minLifetime = 0.5f;
            maxLifetime = 1;
            minScale = 0.5f;
            maxScale = 1;
            minNumParticles = 20;
            maxNumParticles = 25;
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            blendState = BlendState.Additive;
        }

        protected override void InitializeParticle(Particle2D p, Vector2 where)
        {
            base.InitializeParticle(p, where);
            p.Acceleration = -p.Velocity / p.Lifetime;
        }
    }

    // Particles drawn as streaks along their motion, and a trail laid along a moving emitter.
    public class TailTextureParticleSystem2D : ParticleSystem2D
    {
        public TailTextureParticleSystem2D(Game game, SpriteBatch spriteBatch, string textureFilename, int howManyEffects,
                                           bool dontUseGameTime)
            : base(game, spriteBatch, textureFilename, howManyEffects, dontUseGameTime, true)
        {
            drawAsTail = true;
        }

        // positions are the emitter's last four points, oldest first: ratio times the usual count of
        // particles is spread along the curve between the middle two, each given velocity on top of
        // its own random speed.
        public void AddParticles_WithVelocity(float ratio, Vector3[] positions, Vector2 velocity)
        {
            int count = (int)Math.Round(ratio * random.Next(minNumParticles, maxNumParticles + 1));
            for (int i = 0; i < count; i++)
            {
                var p = FreeParticle();
                if (p == null)
                    return;
                var where = Vector3.CatmullRom(positions[0], positions[1], positions[2], positions[3], (i + 0.5f) / count);
                InitializeParticle(p, new Vector2(where.X, where.Y));
                p.Velocity += velocity;
            }
        }
    }
}
