/*
 * Keeps the level list, loads the chosen level on a background thread, converts between world
 * positions, level pixels and tiles, and draws the visible tiles plus a minimap. ChangeTo clears
 * the loaded flag, records the previous level and starts a ManagedThread that runs loadCB. loadCB
 * waits on LoadScreen.InTransition, loads the level into a fresh ContentManager, computes the
 * shared minimap rectangles and calls Callbacks.LevelLoadingFinished. Drawer reads those static
 * rectangles and CurrentLevel, and it skips drawing while loading or while no level is chosen.
 * Level numbers start at 1.
 */
using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceDataTypes;
using Maximinus.Threading;

namespace Space
{
    public class Levels
    {
        #region Drawing
        public class Drawer : Obj
        {
            public const int MapSize = 250;
            Point[] screenLimits = new Point[4];
            Point worldPos = Point.Zero;
            Point tileIndex = Point.Zero;
            Point startPos = Point.Zero;

            public Drawer(int id)
                : base(id, Statics.Depths.LevelGeometry)
            {
            }
            public override void Draw(GameTime gameTime)
            {
                if (Levels.Loading || Levels.current == -1)
                    return;
                // These are the four screen corners around the camera. One tile is looked up under
                // each corner, so at most four tiles are drawn, and a tile shared by several
                // corners is drawn again.
                screenLimits[0] = new Point(Statics.draw2D.ScreenSizePoint.X / 2, Statics.draw2D.ScreenSizePoint.Y / 2);
                screenLimits[1] = new Point(Statics.draw2D.ScreenSizePoint.X / 2, -Statics.draw2D.ScreenSizePoint.Y / 2);
                screenLimits[2] = new Point(-Statics.draw2D.ScreenSizePoint.X / 2, Statics.draw2D.ScreenSizePoint.Y / 2);
                screenLimits[3] = new Point(-Statics.draw2D.ScreenSizePoint.X / 2, -Statics.draw2D.ScreenSizePoint.Y / 2);
                foreach (Point pos in screenLimits)
                {
                    worldPos.X = (int)Camera.Focus.X + pos.X;
                    worldPos.Y = (int)Camera.Focus.Y + pos.Y;
                    tileIndex.X = worldPos.X / CurrentLevel.TileSize;
                    tileIndex.Y = worldPos.Y / CurrentLevel.TileSize;
                    // Corners that fall outside the tile grid are skipped.
                    if (tileIndex.X >= 0 && tileIndex.Y >= 0 && tileIndex.X < CurrentLevel.TileArraySize.X && tileIndex.Y < CurrentLevel.TileArraySize.Y)
                    {
                        startPos.X = tileIndex.X * CurrentLevel.TileSize;
                        startPos.Y = tileIndex.Y * CurrentLevel.TileSize;
                        // Screen position is the tile origin minus the camera focus plus half the
                        // screen, shifted by Scale/2 to match the offset TileIndexForPos uses.
                        Vector2 drawPos = new Vector2(Statics.draw2D.ScreenSize.X / 2 - Camera.Focus.X + startPos.X - CurrentLevel.Scale / 2, Statics.draw2D.ScreenSize.Y / 2 - Camera.Focus.Y + startPos.Y - CurrentLevel.Scale / 2);
                        Statics.draw2D.SpriteBatch.Draw(CurrentLevel.Tiles[tileIndex.X, tileIndex.Y], drawPos, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, Statics.Depths.LevelGeometry);
                    }
                }
                // The noise overlay covers the cropped map area and steps through noiseTileNumber
                // rows of the noise texture over time.
                if (FaceCam.Instance.NoiseEnabled)
                    if (FaceCam.noise != null)
                        Statics.draw2D.SpriteBatch.Draw(FaceCam.noise, Levels.croppedDestRect, new Rectangle?(new Rectangle(0, Utils.IndexOnTime_Increasing(15, FaceCam.noiseTileNumber) * Levels.croppedDestRect.Height, Levels.croppedDestRect.Width, Levels.croppedDestRect.Height)), FaceCam.Instance.NoiseColor, 0f, Vector2.Zero, SpriteEffects.None, Statics.Depths.UI);
                // Ship position as a fraction of the level size in world units. Example:
                // LevelSize.X 100, Scale 16 and ship X 800 give 0.5.
                Vector2 relativePos = new Vector2(Statics.ship.Position.X / (Levels.CurrentLevel.LevelSize.X * Levels.CurrentLevel.Scale), Statics.ship.Position.Y / (Levels.CurrentLevel.LevelSize.Y * Levels.CurrentLevel.Scale));
                Rectangle rectangle = Levels.Drawer.DotInMapWithRatio(relativePos);
                Levels.mapCroppedBox.Draw();
                Statics.draw2D.SpriteBatch.Draw(CurrentLevel.Map, new Vector2(Levels.mapDestRect.Center.X, Levels.mapDestRect.Center.Y), new Rectangle?(Levels.croppedSrc), new Color(Vector3.One * 0.5f), 0f, Levels.croppedOrigin, 1f, SpriteEffects.None, Statics.Depths.UI + 0.01f);
                // The gold ship dot is drawn only while the ship is strictly inside the level and
                // the level has not ended.
                if (Statics.ship.Enabled && !GameState.EndLevel && relativePos.X > 0f && relativePos.Y > 0f && relativePos.X < 1f && relativePos.Y < 1f)
                    Statics.draw2D.SpriteBatch.Draw(Statics.draw2D.BlankTex, rectangle, null, Color.Gold, 0f, Vector2.Zero, SpriteEffects.None, Statics.Depths.UI);
                // The exit marker appears only once every key has been activated.
                if (Statics.ship.Enabled)
                    if (Pawns.Key.AllKeysActivated)
                        Statics.draw2D.SpriteBatch.Draw(Statics.draw2D.BlankTex, Levels.endPosRect, null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, Statics.Depths.UI);

            }
            /// <summary>
            /// Places a 4x4 dot on the map texture as it is drawn centred on mapDestRect, and the
            /// -2 centres the dot. Example: map width 200, centre X 1000 and ratio 0.5 give X =
            /// 1000 - 100 + 100 - 2 = 998.
            /// </summary>
            public static Rectangle DotInMapWithRatio(Vector2 posRatio)
            {
                return new Rectangle((int)(Levels.mapDestRect.Center.X - Levels.CurrentLevel.Map.Width / 2 + Levels.CurrentLevel.Map.Width * posRatio.X) - 2, (int)(Levels.mapDestRect.Center.Y - Levels.CurrentLevel.Map.Height / 2 + Levels.CurrentLevel.Map.Height * posRatio.Y) - 2, 4, 4);
            }
        }
        #endregion
        #region Level
        public class Level
        {
            int num;
            public LevelData data;

            public void Load(ContentManager Content)
            {
                // The asset name is the level directory plus L and a two-digit number, for example
                // L05 for level 5.
                data = Content.Load<LevelData>(Statics.ContentDirs.Levels + "L" + num.ToString("00"));
            }
            public Level(int num)
            {
                this.num = num;
            }
        }
        #endregion
        #region Members
        /// <summary>
        /// -1 means no level has been chosen yet. Drawer checks it before touching CurrentLevel.
        /// </summary>
        static int current = -1;
        static int previous = -1;
        public const int nbLevels = 22;
        // Map cells: the levels and the "?!" info cell.
        public const int LevelCount = nbLevels + 1;
        static List<Level> levels = new List<Level>(); 
        static bool loaded = false;
        public static int Current { get { return current; } }
        private static int CurrentIndex { get { return current - 1; } }
        /// <summary>
        /// CurrentIndex maps level 1 to list slot 0. With current at -1 the list indexer throws,
        /// and data stays null until loadCB has loaded it.
        /// </summary>
        public static LevelData CurrentLevel {get { return levels[CurrentIndex].data; }}
        public static Point TileIndexForPos(Vector2 pos)
        {
            // Tiles start Scale/2 before their multiple of TileSize, as Collision draws them.
            Point center = new Point((int)pos.X + CurrentLevel.Scale / 2, (int)pos.Y + CurrentLevel.Scale / 2);
            // Example: Scale 16 and TileSize 512 shift pos.X 504 to 512, which is tile 1.
            return new Point(center.X / CurrentLevel.TileSize, center.Y / CurrentLevel.TileSize);
        }
        public static PixelPoint DataWithWorldPos(Vector2 pos)
        {
            return DataWithIndex(WorldPosToLevelPixel(pos));
        }

        public static PixelPoint DataWithIndex(Point index)
        {
            // Out-of-range indices yield PixelPoint.Blank, including the (-1, -1) returned by
            // WorldPosToLevelPixel.
            if (index.X >= 0 && index.X < CurrentLevel.LevelSize.X && index.Y >= 0 && index.Y < CurrentLevel.LevelSize.Y)
                return CurrentLevel.PixelPointData[index.X, index.Y];
            return PixelPoint.Blank;
        }
        static Maximinus.Threading.ManagedThread thread;
        static ContentManager Content;
        static ContentManager levelContent = null;
        /// <summary>
        /// One task is reused. Each ChangeTo adds it to a fresh ManagedThread, and loadCB kills
        /// that thread at its end.
        /// </summary>
        static ThreadTask task = new ThreadTask(loadCB);
        public static bool Loading {get { return !loaded; }}
        public static bool Loaded { get { return loaded; }  set { loaded = value; } }

        static UIBox mapBox = new UIBox(Rectangle.Empty, Space.Statics.Depths.UI + 0.02f, 3, Color.White);
        static UIBox mapCroppedBox = new UIBox(Rectangle.Empty, Space.Statics.Depths.UI + 0.02f, 3, Color.White);
        public static Rectangle mapDestRect;
        public static Rectangle croppedDestRect;
        static Rectangle endPosRect;
        static Rectangle croppedSrc;
        static Vector2 croppedOrigin;

        public static Point WorldPosToLevelPixel(Vector2 worldPos)
        {
            // Needed because the int cast truncates toward zero. With Scale 16, an X of -5 would
            // otherwise map to pixel 0 instead of off the level.
            if (worldPos.X < 0 || worldPos.Y < 0)
                return new Point(-1, -1);
            return new Point((int)(worldPos.X / CurrentLevel.Scale), (int)(worldPos.Y / CurrentLevel.Scale));
        }
        public static Vector2 LevelPixelToWorldPos(Point levelPos)
        {
            return new Vector2(levelPos.X * CurrentLevel.Scale, levelPos.Y * CurrentLevel.Scale);
        }
        public static Vector3 LevelPixelToWorldPos3D(Point levelPos)
        {
            return new Vector3(LevelPixelToWorldPos(levelPos).X, LevelPixelToWorldPos(levelPos).Y, 0f);
        }
        #endregion
        #region Methods

        public static void Initialize(ContentManager GameContent)
        {
            Content = GameContent;

            // Creates levels numbered 1 to nbLevels, in list order.
            for (int i = 1; i < nbLevels + 1; i++)
                levels.Add(new Level(i));
        }

        public static void ChangeTo(int newLevel)
        {
            // Clearing loaded makes Drawer skip drawing and lets LoadScreen show. It is set again
            // only through the Loaded setter.
            loaded = false;
            if (levelContent != null)
                Callbacks.UnloadCurrentLevel();
            previous = current;
            current = newLevel;
            thread = new ManagedThread();
            thread.AddTask(task);
        }

        static void loadCB()
        {

            // Spins on the loader thread for as long as LoadScreen.InTransition is true.
            // LoadScreen.Draw recomputes that flag on each frame.
            do
            {
            }
            while (LoadScreen.InTransition);
            if (levelContent != null)
            levelContent.Unload();
            // A separate ContentManager on the game's service provider and root lets one level's
            // assets be unloaded at the next change without touching game content.
            levelContent = new ContentManager(Content.ServiceProvider, Content.RootDirectory);
            LevelReader.dev = Statics.draw2D.Device;
            levels[CurrentIndex].Load(levelContent);

            // start is in level pixels, so it is scaled to world units.
            Vector2 startpos = CurrentLevel.start * CurrentLevel.Scale;
            //start map for drawing initialisation
            Point size = new Point(CurrentLevel.MapBorderX.Y - CurrentLevel.MapBorderX.X, CurrentLevel.MapBorderY.Y - CurrentLevel.MapBorderY.X);
            // size spans MapBorderX.X to MapBorderX.Y and MapBorderY.X to MapBorderY.Y, and ratio
            // is its width over its height.
            float ratio = (float)size.X / size.Y;
            // Fits the map border into a MapSize (250) box while keeping its aspect. Example: a
            // 400x200 border gives ratio 2 and a size of 250x125.
            Point rectSize = new Point((ratio > 1) ? Drawer.MapSize : (int)(Drawer.MapSize * ratio), (ratio < 1) ? Drawer.MapSize : (int)(Drawer.MapSize / ratio));
            // The map's bottom-right corner sits at 95% of screen width and 94% of screen height.
            // Example: a 1280x720 screen and a 250x125 map give X 966 and Y 551.
            mapDestRect = new Rectangle((int)(Statics.draw2D.ScreenSizePoint.X * 0.95f - rectSize.X), (int)(Statics.draw2D.ScreenSizePoint.Y * 0.94f - rectSize.Y), rectSize.X, rectSize.Y);
            mapBox.Rect = mapDestRect;

            // referencePoint is a margin cut from each side of the map texture. Example:
            // LevelSize.X 300 and Map.Width 300 give 0.25, a 75-pixel margin and a croppedSrc 150
            // pixels wide.
            Vector2 ratioPerPixel = new Vector2(75f / CurrentLevel.LevelSize.X, 41.25f/ CurrentLevel.LevelSize.Y); //75, 41.25
            Point referencePoint = new Point((int)(CurrentLevel.Map.Width * ratioPerPixel.X), (int)(CurrentLevel.Map.Height * ratioPerPixel.Y));
            endPosRect = Drawer.DotInMapWithRatio(new Vector2(CurrentLevel.EndPos1.X / ((float)CurrentLevel.LevelSize.X * CurrentLevel.Scale), CurrentLevel.EndPos1.Y / ((float)CurrentLevel.LevelSize.Y * CurrentLevel.Scale)));
            croppedSrc = new Rectangle(referencePoint.X, referencePoint.Y, CurrentLevel.Map.Width - referencePoint.X * 2, CurrentLevel.Map.Height - referencePoint.Y * 2);
            // An origin at the crop's centre lets Drawer draw it at mapDestRect's centre.
            // croppedDestRect is the same area in screen space, used by the box and the noise
            // overlay.
            croppedOrigin = new Vector2(croppedSrc.Width / 2, croppedSrc.Height / 2);
            croppedDestRect = new Rectangle(mapDestRect.Center.X - croppedSrc.Width / 2, mapDestRect.Center.Y - croppedSrc.Height / 2, croppedSrc.Width, croppedSrc.Height);
            mapCroppedBox.Rect = croppedDestRect;
            // The thread is killed last, after the finish callback and the FaceCam setting have
            // run.
            Callbacks.LevelLoadingFinished(startpos, true);
            FaceCam.BulleMaxOccurences = 2;
            thread.Kill();
        }
        #endregion
    }
}
