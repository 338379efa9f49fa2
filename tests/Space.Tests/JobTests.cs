using System;
using System.Linq;
using System.Reflection;
using Maximinus.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Space.Menus;
using SpaceDataTypes;
using Xunit;

namespace Space.Tests
{
    /// <summary>
    /// One test a job, played on the one running game with the keyboard that stands in for the
    /// pad, in the order of their names.
    /// </summary>
    [Collection("Game")]
    [TestCaseOrderer("Space.Tests.ByName", "Space.Tests")]
    public class JobTests
    {
        readonly GameFixture f;
        public JobTests(GameFixture f) { this.f = f; }

        static T Field<T>(Type type, string name)
        {
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
        static MenuScreen Menu(string name) { return Field<MenuScreen>(typeof(Draws), name); }
        Ship ship { get { return Statics.ship; } }

        /// <summary>Back to the level map with the pad found and level 01 selected.</summary>
        void ToMap()
        {
            f.Until(() => GameState.AllowAnyInput && !Draws.FadeToBlackTimer.Started && !GameState.EndLevel, 30);
            if (!f.On(() => Statics.input.PadIndexFound))
                f.Press(Keys.Enter);
            if (!f.On(() => GameState.InMenu))
                f.Press(Keys.Escape);
            f.Until(() => GameState.InMenu && !Draws.FadeToBlackTimer.Started);
            if (f.On(() => GameState.InSubMenu))
                f.Press(Keys.Escape);
            f.On(() => { Updates.MenuSelection = 0; });
            f.Until(() => !GameState.InSubMenu && !Updates.MenuSelectionIsChanging && Updates.MenuSelection == 0);
        }

        /// <summary>From the map, A on the selected cell, until the level can be played.</summary>
        void StartLevel(int number)
        {
            ToMap();
            f.On(() => { Updates.MenuSelection = number - 1; });
            f.Until(() => !Updates.MenuSelectionIsChanging);
            f.Press(Keys.Space);
            f.Until(() => Levels.Current == number && Levels.Loaded && GameState.GameplayAllowed, 30);
        }

        /// <summary>Thrusts once so the level starts moving.</summary>
        void StartMoving()
        {
            f.Press(Keys.Space);
            f.Until(() => GameState.MovementStarted);
        }

        [Fact]
        public void Job01_StartLoadsAllContentBehindTheSplashThenShowsTheMapWithMusic()
        {
            Assert.True(ContentLoad.Finished);
            Assert.Equal("", ContentLoad.Status);
            f.Until(() => GameState.InMenu && Draws.levelChoosePositions != null);
            Assert.Equal(new Point(1280, 720), f.On(() => Statics.draw2D.ScreenSizePoint));
            Assert.NotNull(Game1.splash);
            Assert.True(Audio.SongStatus);
            Assert.True(f.On(() => Field<SoundEffectInstance>(typeof(Audio), "song1").State == SoundState.Playing || Field<SoundEffectInstance>(typeof(Audio), "song2").State == SoundState.Playing));
        }

        [Fact]
        public void Job02_MapMovesOnlyToLinkedUnlockedCellsAndTheInfoCellOpensTheMenu()
        {
            ToMap();
            // Levels 02 and 03, down the map, are locked until 01 is finished.
            f.Press(Keys.Down);
            f.Frames(20);
            Assert.Equal(0, f.On(() => Updates.MenuSelection));
            f.Press(Keys.Left);
            f.Until(() => !Updates.MenuSelectionIsChanging);
            Assert.Equal(Levels.LevelCount - 1, f.On(() => Updates.MenuSelection));
            Assert.Equal(Draws.levelChoosePositions[Levels.LevelCount - 1], f.On(() => Updates.LevelChooseShipPos));
            f.Press(Keys.Space);
            Assert.True(f.On(() => GameState.InSubMenu));
            f.Until(() => Draws.infoScreen.state == Screen.State.ENABLED);
            Assert.Equal(0, f.On(() => Draws.infoScreen.Selection));
        }

        [Fact]
        public void Job03_ALevelLoadsOnAWorkerBehindTheLoadScreenThenTheStartPadOpensAndTheFaceCamQuotes()
        {
            ToMap();
            f.Press(Keys.Space);
            Assert.True(f.On(() => GameState.TransitionMenuOff));
            f.Until(() => !GameState.InMenu && Levels.Current == 1);
            f.Until(() => Levels.Loaded, 30);
            Assert.Equal(LevelReader.LoadStatusMax, LevelReader.LoadStatus);
            Assert.Equal(new Vector2(Levels.CurrentLevel.start.X, Levels.CurrentLevel.start.Y) * Levels.CurrentLevel.Scale, f.On(() => ship.Position));
            f.Until(() => Pawns.StartAnimPlaying);
            f.Until(() => FaceCam.BulleMaxOccurences == 1);
            f.Until(() => GameState.GameplayAllowed);
        }

        [Fact]
        public void Job04_ThrustRotationAndGravityMoveTheShipAndWallsCostLivesUntilItExplodesAndRestarts()
        {
            StartLevel(1);
            f.KeyDown(Keys.Space);
            f.Frames(20);
            Assert.True(f.On(() => GameState.MovementStarted && ship.Velocity.Y < 0));
            f.KeyUp(Keys.Space);
            // Gravity turns the climb into a fall.
            f.Until(() => ship.Velocity.Y > 0, 10);
            f.KeyDown(Keys.Left);
            f.KeyUp(Keys.Left);
            Assert.NotEqual(0f, f.On(() => ship.Rotation));

            // Full thrust into the walls until the last life is gone.
            f.KeyDown(Keys.Space);
            f.Until(() => ship.LifeCurrent < Ship.LifeMax, 30);
            f.Until(() => !ship.Enabled, 60);
            f.KeyUp(Keys.Space);
            Assert.Equal(0, f.On(() => ship.LifeCurrent));
            // Restarts by itself after 5 s, flying back to the start pad.
            f.Until(() => ship.transitionTimer.Started, 10);
            f.Until(() => ship.Enabled && ship.LifeCurrent == Ship.LifeMax, 10);
        }
    }
}
