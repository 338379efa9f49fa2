/*
 * Global holder for content paths, loaded textures and sprites, draw depths, and single shared
 * instances such as the game, ship and input. Other classes fill and read these fields directly.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Maximinus;

namespace Space
{
	// a Class which holds all globals
	public class Statics
	{
		/// <summary>
		/// Folder and asset names used when loading content.
		/// </summary>
		public class ContentDirs
		{
			public static readonly String Textures = "textures/";

			public static readonly String Levels = "levels/";
			public static readonly String Faces = "faces/";
			public static readonly String Sprites = "sprites/";

			public static readonly String Pawns = "pawns/";

			public static readonly String PixelTex = "pixel/pixelTexNoGradient";

			public static readonly String Shaders = "shaders/";
		}

		public class Textures
		{
			public static Texture2D ship = null;
			public static Texture2D thrust = null, speedRatio = null;

			public static Texture2D FaceBG = null, FaceBG2 = null, FaceBG3 = null, FaceNeck = null;
			public static Texture2D Direction = null;

			public static Texture2D ScreenPause = null;
			public static Texture2D ScreenRetry = null, ScreenRetry2 = null, ScreenQuit = null, ScreenCredits = null, ScreenEndLevel = null;
			public static Texture2D GameName = null, Maximinus = null;

			public static Texture2D ScreenHowto = null;
			public static Texture2D Bulle1 = null;

			public static Texture2D ModeChooser = null;
			public static Texture2D ScreenUnlockedMode = null;
			public static Texture2D ScreenFinal = null;

			public static Texture2D ScreenPurchase = null, ButtonPurchase = null, ButtonPurchaseItem = null, ButtonEndTrial = null;

			public static Texture2D PoolGame = null;

			public static Texture2D MissileE = null, GlobeC = null, SlamD = null;
			public static List<Texture2D> bg, faces, FaceBroken;

			public static SpaceDataTypes.Sprite[] Missiles = new SpaceDataTypes.Sprite[2];
			/// <summary>
			/// While the game is frozen, frame 0 is pinned. Otherwise the frame index comes from
			/// Utils.IndexOnTime_Increasing.
			/// </summary>
			public static SpaceDataTypes.Sprite Missile { get { return Missiles[GameState.Frozen ? 0 : Utils.IndexOnTime_Increasing(10, 2)]; } }

			public static SpaceDataTypes.Sprite Mine, MineTimer, MineTimerRange, RobotDumb;
			public static SpaceDataTypes.Sprite TurretBase, TurretMissile, TurretLaser;
			public static SpaceDataTypes.Sprite LaserReticuleInside, LaserCannon;
			public static SpaceDataTypes.Sprite LevelChoose, LevelChooseOverlay;
			public static SpaceDataTypes.Sprite Load1, Load2;
			public static SpaceDataTypes.Sprite Dot;
			public static List<SpaceDataTypes.Sprite> CustomSprites;

			/// <summary>
			/// Each array holds four sprites indexed by orientation.
			/// </summary>
			public static SpaceDataTypes.Sprite[] KeyOriented = new SpaceDataTypes.Sprite[4];
			public static SpaceDataTypes.Sprite[] KeyOrientedRed = new SpaceDataTypes.Sprite[4];
			public static SpaceDataTypes.Sprite[] KeyOrientedArrow = new SpaceDataTypes.Sprite[4];
		}

		/// <summary>
		/// Layer depths stay in ascending, non-overlapping ranges from UI through the background.
		/// Pawns share their lower bound with LevelThings.
		/// </summary>
		public class Depths
		{
			public static readonly float UI = 0.2f;
			public static readonly float Ship = 0.4f;
			public static readonly float LevelThings = 0.5f;
			public static readonly float PawnsMin = LevelThings, PawnsMax = 0.55f;
			public static readonly float LevelGeometry = 0.6f;
			public static readonly float ThrustParticlesMin = 0.7f, ThrustParticlesMax = 0.8f;
			public static readonly float BackgroundMin = 0.805f, BackgroundMax = 0.95f;
		}

		public static Game1 game = null;
		public static SpriteFont FontMedium = null, FontSmall = null;
		public static Drawing2D draw2D = null;
		public static Levels.Drawer levelDrawer = null;
		public static Ship ship = null;
		public static Input input = null;

		/// <summary>
		/// The title splits over two lines.
		/// </summary>
		public static readonly String GameName = "  Cosmic" + Utils.newLine + "Caverns";

		public static Video[] Videos = new Video[4];

		/// <summary>
		/// Objects that ButtonPause updates once at the moment of freezing.
		/// </summary>
		public static List<Obj> objects = new List<Obj>();
	}
}
