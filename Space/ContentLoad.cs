/*
 * Loads every asset the game needs in a single blocking pass and builds the shared objects the
 * game runs on. Before each step, Start writes a short label into Status, so whatever reads it can
 * see which step is running. The loads fill Statics.Textures, Statics.Videos and the fonts, and
 * create the face cam, background, ship, pawns, level drawer and UI boxes. After that it sets the
 * twist shader's parameters and loads progression and audio. Only after all of that does it mark
 * the state Finished and call Callbacks.GotoMenus. Input.Update polls Finished and does nothing
 * until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Maximinus;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using SpaceDataTypes;

namespace Space
{
    public class ContentLoad
    {
        /// <summary>
        /// Start moves the state from NotStarted to Started before its first load and to Finished
        /// after its last. If any load throws, Start leaves before the end, so the state stays
        /// Started and Finished stays false.
        /// </summary>
        public enum State { NotStarted, Started, Finished };
        private static State state = State.NotStarted;
        /// <summary>
        /// Input.Update checks this on every call and returns at once while it is false, so no pad
        /// input is handled while loading.
        /// </summary>
        public static bool Finished
        {
            get { return state == State.Finished; }
        }
        /// <summary>
        /// Holds the label of the load step in progress. Each group of loads overwrites it, so
        /// after a throw it still names the group that failed. Start sets it back to empty just
        /// before finishing.
        /// </summary>
        public static string Status = "";

        /// <summary>
        /// Content is passed on to Levels.Initialize and the Pawns instance, so they load from the
        /// same content manager as the assets here.
        /// </summary>
        public static void Start(Game1 game, ContentManager Content)
        {

            state = State.Started;

            Status = "GAME";
            Statics.game = game;

            Status = "INPUT";
            // The Input constructor already queries button state, but its Update stays inert until
            // state becomes Finished at the end of this method.
            Statics.input = new Input();
            Status = "SHIP INIT";
            Ship.Initialize();

            Status = "LEVEL INIT";
            Levels.Initialize(Content);

            Status = "TEX MINE";
            Statics.Textures.Mine = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "mine");
            Status = "TEX MINE TIMER";
            Statics.Textures.MineTimer = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "mine-timer");
            Status = "TEX MINE RANGE";
            Statics.Textures.MineTimerRange = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "mine-timer-range");
            Status = "TEX ROBOT";
            Statics.Textures.RobotDumb = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "robot-dumb");
            Status = "TURRET BASE";
            Statics.Textures.TurretBase = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "turret-base");
            Status = "TURRET MISSILE";
            Statics.Textures.TurretMissile = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "turret-missile");
            Status = "TURRET LASER";
            Statics.Textures.TurretLaser = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "turret-laser");
            Status = "LASER RETICULE";
            Statics.Textures.LaserReticuleInside = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "laser-reticule-inside");
            Status = "LASER CANNON";
            Statics.Textures.LaserCannon = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "laser-cannon");
            Status = "MISSILE";
            // Missile sprites go in by index: 0 is the normal missile and 1 is the alternate one.
            // The array must already have at least two slots.
            Statics.Textures.Missiles[0] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "missile");
            Statics.Textures.Missiles[1] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "missile-alt");

            Status = "UI";
            Statics.Textures.LevelChoose = Content.Load<Sprite>(Statics.ContentDirs.Sprites + "level-choose-items");
            Statics.Textures.LevelChooseOverlay = Content.Load<Sprite>(Statics.ContentDirs.Sprites + "level-choose-items-overlay");

            Status = "KEY";
            // All three key arrays use the same index order: 0 up, 1 down, 2 left, 3 right. Each
            // array needs four slots.
            Statics.Textures.KeyOriented[0] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-up");
            Statics.Textures.KeyOriented[1] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-down");
            Statics.Textures.KeyOriented[2] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-left");
            Statics.Textures.KeyOriented[3] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-right");
            Statics.Textures.KeyOrientedRed[0] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-up-red");
            Statics.Textures.KeyOrientedRed[1] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-down-red");
            Statics.Textures.KeyOrientedRed[2] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-left-red");
            Statics.Textures.KeyOrientedRed[3] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-right-red");
            Statics.Textures.KeyOrientedArrow[0] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-up-arrow");
            Statics.Textures.KeyOrientedArrow[1] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-down-arrow");
            Statics.Textures.KeyOrientedArrow[2] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-left-arrow");
            Statics.Textures.KeyOrientedArrow[3] = Content.Load<Sprite>(Statics.ContentDirs.Pawns + "key-right-arrow");

            Status = "TEX CUSTOM 0";
            // Creating a new list here means the custom sprites end up at indexes 0 to 3, in the
            // order custom00 to custom03.
            Statics.Textures.CustomSprites = new List<Sprite>();
            Statics.Textures.CustomSprites.Add(Content.Load<Sprite>(Statics.ContentDirs.Pawns + "custom00"));
            Status = "TEX CUSTOM 1";
            Statics.Textures.CustomSprites.Add(Content.Load<Sprite>(Statics.ContentDirs.Pawns + "custom01"));
            Status = "TEX CUSTOM 2";
            Statics.Textures.CustomSprites.Add(Content.Load<Sprite>(Statics.ContentDirs.Pawns + "custom02"));
            Status = "TEX CUSTOM 3";
            Statics.Textures.CustomSprites.Add(Content.Load<Sprite>(Statics.ContentDirs.Pawns + "custom03"));

            Status = "TEX SHIP";
            Statics.Textures.ship = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "ship16");
            Status = "TEX THRUST";
            Statics.Textures.thrust = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "thrust");
            Status = "TEX SPED";
            Statics.Textures.speedRatio = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "speedRatio");

            Status = "TEX STARTS";
            // Only one texture is loaded for the background, but it is added three times. The list
            // passed to Background.Initialize therefore has three entries that all point to the
            // same texture.
            Statics.Textures.bg = new List<Texture2D>();
            Texture2D img;
            Statics.Textures.bg.Add(img = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "bg12"));
            Statics.Textures.bg.Add(img);
            Statics.Textures.bg.Add(img);

            Status = "TEX FACE B0";
            Statics.Textures.FaceBroken = new List<Texture2D>();
            Statics.Textures.FaceBroken.Add(Content.Load<Texture2D>(Statics.ContentDirs.Faces + "broken80"));
            Status = "TEX FACE B1";
            Statics.Textures.FaceBroken.Add(Content.Load<Texture2D>(Statics.ContentDirs.Faces + "broken81"));
            Status = "TEX FACE B2";
            Statics.Textures.FaceBroken.Add(Content.Load<Texture2D>(Statics.ContentDirs.Faces + "broken82"));

            Status = "TEX FACE BACKGROUND";
            Statics.Textures.FaceBG = Content.Load<Texture2D>(Statics.ContentDirs.Faces + "faceBG");
            Status = "TEX FACE BACKGROUND 2";
            Statics.Textures.FaceBG2 = Content.Load<Texture2D>(Statics.ContentDirs.Faces + "faceBG2");
            Status = "TEX FACE BACKGROUND 3";
            Statics.Textures.FaceBG3 = Content.Load<Texture2D>(Statics.ContentDirs.Faces + "faceBG3");
            Status = "TEX FACE NECK";
            Statics.Textures.FaceNeck = Content.Load<Texture2D>(Statics.ContentDirs.Faces + "faceNECK");

            Statics.Textures.faces = new List<Texture2D>();

            Status = "TEX FACE 0";
            // still-1 is loaded once and added twice. The face list ends up as still-0, still-1,
            // still-2, still-1, so indexes 1 and 3 share one texture.
            Microsoft.Xna.Framework.Graphics.Texture2D sprfaceStill1 = Content.Load<Texture2D>(Statics.ContentDirs.Faces + "still-1");

            Status = "TEX FACE 1";
            Statics.Textures.faces.Add(Content.Load<Texture2D>(Statics.ContentDirs.Faces + "still-0"));
            Statics.Textures.faces.Add(sprfaceStill1);
            Status = "TEX FACE 2";
            Statics.Textures.faces.Add(Content.Load<Texture2D>(Statics.ContentDirs.Faces + "still-2"));
            Statics.Textures.faces.Add(sprfaceStill1);

            Statics.Textures.Bulle1 = Content.Load<Texture2D>(Statics.ContentDirs.Faces + "bulle1");

            Status = "FACECAM INIT";
            // Statics.objects.Count is read before the Add, so the face cam's id equals its index
            // in the list. For example, with 2 objects already present, it gets id 2 and sits at
            // index 2. Every face texture it takes must already be loaded above.
            Statics.objects.Add(new FaceCam(Statics.objects.Count, Statics.Depths.UI,
                Statics.Textures.faces, Statics.Textures.FaceBG,
                Statics.Textures.FaceBG2, Statics.Textures.FaceBG3,
                Statics.Textures.FaceNeck, Statics.Textures.FaceBroken, Statics.Textures.Bulle1));

            Status = "BACKGROUND INIT";
            Background.Initialize(Statics.Textures.bg);
            Status = "SHIP NEW";
            // The ship gets id -1 and is kept in Statics.ship instead of Statics.objects. The
            // level drawer below is handled the same way.
            Statics.ship = new Ship(-1, Statics.Textures.ship, Statics.Textures.speedRatio, Statics.Textures.thrust);

            Status = "PAWNS INIT";
            // Pawns.Instance gets its id the same way as the face cam: the objects count before
            // its own Add.
            Statics.objects.Add(new Pawns.Instance(Statics.objects.Count, game,
                Statics.Depths.LevelThings, Content));

            Status = "LEVEL NEW";
            Statics.levelDrawer = new Levels.Drawer(-1);

            Status = "UI";
            // Start never assigns Statics.draw2D, so it must already exist before Start is called.
            // The shader setup below also reads its Device.
            UIBox.Initialize(Statics.draw2D);

            Statics.Textures.Load1 = Content.Load<Sprite>(Statics.ContentDirs.Sprites + "load1");
            Statics.Textures.Load2 = Content.Load<Sprite>(Statics.ContentDirs.Sprites + "load2");
            Statics.Textures.Dot = Content.Load<Sprite>(Statics.ContentDirs.Sprites + "dot");

            Statics.FontMedium = Content.Load<SpriteFont>("fonts/fontmedium");
            Statics.FontSmall = Content.Load<SpriteFont>("fonts/fontsmall");

            Statics.Textures.ScreenPause = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-pause");

            Statics.Textures.ScreenRetry = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-retry");

            Statics.Textures.ScreenRetry2 = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-retry2");

            Statics.Textures.ScreenQuit = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-quit");

            Statics.Textures.ScreenCredits = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-credits");

            Statics.Textures.ScreenEndLevel = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-endlevel");

            Statics.Textures.ScreenUnlockedMode = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-unlockedmode");

            Statics.Textures.ScreenFinal = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-final");

            Statics.Textures.ScreenHowto = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-howto");

            // The purchase screens and buttons are loaded only in trial mode. Outside trial mode
            // these four fields are not assigned here.
            if (Maximinus.Trial.IsTrial)
            {
                Statics.Textures.ScreenPurchase = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "screen-purchaseonquit");
                Statics.Textures.ButtonPurchase = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "button-purchase");
                Statics.Textures.ButtonPurchaseItem = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "button-purchase-item");
                Statics.Textures.ButtonEndTrial = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "button-endtrial");
            }

            Statics.Textures.ModeChooser = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "mode-chooser");

            Statics.Textures.Maximinus = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "maximinus");

            Statics.Textures.GameName = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "game-name");

            Statics.Textures.GlobeC = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "boxart-gc");

            Statics.Textures.PoolGame = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "boxart-pool");

            Statics.Textures.MissileE = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "boxart-missile");

            Statics.Textures.SlamD = Content.Load<Texture2D>(Statics.ContentDirs.Textures + "boxart-slamdunk");

            // The video paths start from the textures directory and go up one level with "../"
            // into a videos folder. The slots are filled at indexes 0 to 3.
            Statics.Videos[0] = Content.Load<Video>(Statics.ContentDirs.Textures + "../videos/video-pool");

            Statics.Videos[1] = Content.Load<Video>(Statics.ContentDirs.Textures + "../videos/videoME");

            Statics.Videos[2] = Content.Load<Video>(Statics.ContentDirs.Textures + "../videos/videoGC");

            Statics.Videos[3] = Content.Load<Video>(Statics.ContentDirs.Textures + "../videos/videoASD");

            Status = "SHADERS";
            Draws.effectTwist = Content.Load<Effect>(Statics.ContentDirs.Shaders + "twist");
            // RatioOutput gets the current viewport's aspect ratio, read once at load time.
            // RatioRadius gets the level vortex size constant.
            Draws.effectTwist.Parameters["RatioOutput"].SetValue
                (Statics.draw2D.Device.Viewport.AspectRatio);
            Draws.effectTwist.Parameters["RatioRadius"].SetValue(SpaceDataTypes.LevelData.VortexSize);
            Draws.effectTwist.Parameters["MaxColor"].SetValue(10.0f);

            // Progression.Load has no Status label of its own, so "SHADERS" stays displayed while
            // it runs.
            Progression.Load();

            Status = "AUDIO";
            Audio.LoadContent(Content);

            // Finished is set before GotoMenus, so the menus are entered with input already
            // enabled.
            Status = "";
            state = State.Finished;
            Callbacks.GotoMenus();
        }

    }
}
