/*
 * Sets up the window and graphics device and builds the shared 2D drawing helper. It then loads
 * the rest of the content on a background thread after a splash texture. Update does nothing until
 * ContentLoad reports completion, then kills the loader thread once and forwards each frame to the
 * base components and Updates.Update. Draw always forwards to Draws.Draw. Timing marks wrap each
 * phase when DebugInfo.Loaded is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Maximinus;
using Maximinus.Threading;
using Maximinus.DebugTools;

namespace Space
{
    public class Game1 : MaximinusGame
    {
        public static bool NoMusic = false;

        public const bool freeTimeStep = false;

        public static int SlowMo = -1;
        public static FrameRate fps = null;

        MultiMonitorGraphicsDeviceManager graphics;
        public static Texture2D splash;

        ManagedThread threadLoadPre;

        public static Game1 Instance;

        public static bool EndTrial
        {
            // Trial play ends after 7 minutes of total game time.
            get { return (Trial.IsTrial && Updates.gameTime.TotalGameTime.TotalMinutes > 7d); }
        }
        public static bool EndTrialAndEndPromptPurchase
        {
            // Becomes true 55 seconds after the trial ends, at 7 minutes 55 seconds in total.
            get { return (EndTrial && Updates.gameTime.TotalGameTime.TotalMinutes > 7d + 55d / 60d); }
        }

        public Game1()
            : base(ID.CosmicCavern)
        {
            Instance = this;

            Components.Add(new GamerServicesComponent(this));

            bool support1080when1666 = false;

            this.IsFixedTimeStep = true;
            graphics = new MultiMonitorGraphicsDeviceManager(this, 1);

            Maximinus.Utils.InitializeGraphics.InitializeDevice(graphics, 1280, Statics.GameName, 16 / 9f, false, support1080when1666);

            Content.RootDirectory = "Content";

            this.IsFixedTimeStep = true;
        }

        protected override void Initialize()
        {
            // The helper is created before base.Initialize, which in XNA calls LoadContent, so
            // draw2D already exists while content loads.
            Statics.draw2D = new Drawing2D(graphics.GraphicsDevice, Content, new SpriteBatch(GraphicsDevice), Content.Load<SpriteFont>("fonts/font1"), null, Content.Load<SpriteFont>("fonts/font2"), null);
            
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Only the splash is loaded synchronously. Everything else goes through ContentLoad on
            // the worker thread.
            splash = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "maximinus");

            threadLoadPre = new ManagedThread();
            threadLoadPre.AddTask(new ThreadTask(LoadContentCB));

            base.LoadContent();
        }
        void LoadContentCB()
        {
            ContentLoad.Start(this, Content);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            if (DebugInfo.Loaded) DebugSystem.Instance.TimeRuler.StartFrame();

            // Until loading finishes, base components and game updates are skipped entirely.
            if (!ContentLoad.Finished)
                return;

            if (threadLoadPre != null && ContentLoad.Finished)
            {
                // The loader thread is killed once and the field is nulled, so this runs only on
                // the first frame after loading.
                threadLoadPre.Kill();
                threadLoadPre = null;
            }
            
            if (DebugInfo.Loaded) DebugSystem.Instance.TimeRuler.BeginMark(1, "UPDATE base", Color.Pink);
			base.Update(gameTime);
            if (DebugInfo.Loaded) DebugSystem.Instance.TimeRuler.EndMark(1, "UPDATE base");

            Updates.Update(gameTime, this.IsActive);
        }

        protected override void Draw(GameTime gameTime)
        {
            if (DebugInfo.Loaded) DebugSystem.Instance.TimeRuler.BeginMark(1, "DRAW", Color.Blue);

            Draws.Draw(gameTime);

            if (DebugInfo.Loaded) DebugSystem.Instance.TimeRuler.EndMark(1, "DRAW");

            if (DebugInfo.Loaded) DebugSystem.Instance.TimeRuler.BeginMark(1, "DRAW base", Color.LightBlue);

            base.Draw(gameTime);

            if (DebugInfo.Loaded) DebugSystem.Instance.TimeRuler.EndMark(1, "DRAW base");
        }

        public class DebugInfo : Obj
        {
            public static bool Loaded;

            /// <summary>
            /// The game argument is not used. The class only exposes the static Loaded flag that
            /// gates the timing marks.
            /// </summary>
            public DebugInfo(Game game, int id, float depth)
                : base(id, depth)
            {

            }
        }
    }
}
