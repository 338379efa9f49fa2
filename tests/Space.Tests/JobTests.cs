/*
 * Drives the one shared game through the fixture: each test presses keys, waits on game-state
 * conditions with Until, and reads or sets game state inside On. ToMap, StartLevel and StartMoving
 * first bring the game to a known point, because tests share one game and run in name order, so
 * each inherits whatever the previous one left. Private members are read by reflection through
 * Field, AnyActive and Pos. Tests that change trial mode, game mode or music restore them in
 * finally blocks. QuitTests builds a separate fixture and ends the program.
 */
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
        /// <summary>
        /// The collection fixture that xUnit hands to every class in the "Game" collection, so all
        /// these tests act on the same running game.
        /// </summary>
        readonly GameFixture f;
        public JobTests(GameFixture f) { this.f = f; }

        /// <summary>
        /// Reads a private static field by name. GetField returns null for a wrong name, which
        /// fails here with a NullReferenceException, and the cast must match the field's type
        /// exactly, for example bool for "saving".
        /// </summary>
        static T Field<T>(Type type, string name)
        {
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
        /// <summary>
        /// Fetches one of the private static menu screens of Draws by field name, such as
        /// "musicScreen" or "otherGamesScreen".
        /// </summary>
        static MenuScreen Menu(string name) { return Field<MenuScreen>(typeof(Draws), name); }
        Ship ship { get { return Statics.ship; } }

        /// <summary>Back to the level map with the pad found and level 01 selected.</summary>
        void ToMap()
        {
            // Presses sent during a fade or while a level is ending would be lost, so it waits for
            // input to be allowed and the game to be idle.
            f.Until(() => GameState.AllowAnyInput && !Draws.FadeToBlackTimer.Started && !GameState.EndLevel, 30);
            // Until the pad index is found, Enter is pressed first so the game picks up the pad.
            if (!f.On(() => Statics.input.PadIndexFound))
                f.Press(Keys.Enter);
            // Inside a level, Escape goes back to the map. The next wait lets that fade finish
            // before the menu is used.
            if (!f.On(() => GameState.InMenu))
                f.Press(Keys.Escape);
            f.Until(() => GameState.InMenu && !Draws.FadeToBlackTimer.Started);
            // An open sub menu, such as the info menu, is closed with Escape.
            if (f.On(() => GameState.InSubMenu))
                f.Press(Keys.Escape);
            // Setting the selection directly on the game thread jumps to level 01 without walking
            // the map. The following wait lets the ship finish moving to that cell.
            f.On(() => { Updates.MenuSelection = 0; });
            f.Until(() => !GameState.InSubMenu && !Updates.MenuSelectionIsChanging && Updates.MenuSelection == 0);
        }

        /// <summary>From the map, A on the selected cell, until the level can be played.</summary>
        void StartLevel(int number)
        {
            ToMap();
            // The selection is zero-based, so level 1 is index 0 and level 2 is index 1.
            f.On(() => { Updates.MenuSelection = number - 1; });
            f.Until(() => !Updates.MenuSelectionIsChanging);
            f.Press(Keys.Space);
            // Waits until this level is loaded and can be played, which covers the load screen and
            // the start animation.
            f.Until(() => Levels.Current == number && Levels.Loaded && GameState.GameplayAllowed, 30);
        }

        /// <summary>Thrusts once so the level starts moving.</summary>
        void StartMoving()
        {
            // Space is the thrust, and one press is enough to set MovementStarted.
            f.Press(Keys.Space);
            f.Until(() => GameState.MovementStarted);
        }

        [Fact]
        public void Job01_StartLoadsAllContentBehindTheSplashThenShowsTheMapWithMusic()
        {
            // Content has loaded before any test runs, and the status text is then empty.
            Assert.True(ContentLoad.Finished);
            Assert.Equal("", ContentLoad.Status);
            f.Until(() => GameState.InMenu && Draws.levelChoosePositions != null);
            Assert.Equal(new Point(1280, 720), f.On(() => Statics.draw2D.ScreenSizePoint));
            Assert.NotNull(Game1.splash);
            Assert.True(Audio.SongStatus);
            // Either song may be the one chosen to play, so the wait accepts either of them.
            f.Until(() => Field<SoundEffectInstance>(typeof(Audio), "song1").State == SoundState.Playing || Field<SoundEffectInstance>(typeof(Audio), "song2").State == SoundState.Playing, 1);
        }

        [Fact]
        public void Job02_MapMovesOnlyToLinkedUnlockedCellsAndTheInfoCellOpensTheMenu()
        {
            ToMap();
            // Levels 02 and 03, down the map, are locked until 01 is finished.
            f.Press(Keys.Down);
            // Twenty frames give a refused move time to show. A selection still at 0 means Down
            // was refused.
            f.Frames(20);
            Assert.Equal(0, f.On(() => Updates.MenuSelection));
            // Left from 01 goes to the last index, LevelCount - 1, which is the info cell. Once
            // the move settles, the ship sits on that cell's position.
            f.Press(Keys.Left);
            f.Until(() => !Updates.MenuSelectionIsChanging);
            Assert.Equal(Levels.LevelCount - 1, f.On(() => Updates.MenuSelection));
            Assert.Equal(Draws.levelChoosePositions[Levels.LevelCount - 1], f.On(() => Updates.LevelChooseShipPos));
            // The sub menu flag is set on the press itself, and the info screen reaches ENABLED
            // only after its transition, on row 0.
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
            // The menu starts leaving on the same press, before the level number changes.
            Assert.True(f.On(() => GameState.TransitionMenuOff));
            f.Until(() => !GameState.InMenu && Levels.Current == 1);
            f.Until(() => Levels.Loaded, 30);
            Assert.Equal(LevelReader.LoadStatusMax, LevelReader.LoadStatus);
            // The ship is placed on the start pad, whose level-pixel coordinates times Scale give
            // world units. For example, start (10, 20) at scale 4 puts the ship at (40, 80).
            Assert.Equal(new Vector2(Levels.CurrentLevel.start.X, Levels.CurrentLevel.start.Y) * Levels.CurrentLevel.Scale, f.On(() => ship.Position));
            // These waits follow the order of the level start: start animation, one face-cam
            // bubble, then gameplay.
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
            // After twenty frames of thrust the Y velocity is negative, so the ship is climbing.
            Assert.True(f.On(() => GameState.MovementStarted && ship.Velocity.Y < 0));
            f.KeyUp(Keys.Space);
            // Gravity turns the climb into a fall.
            f.Until(() => ship.Velocity.Y > 0, 10);
            // A single down-and-up of Left is enough to change the rotation.
            f.KeyDown(Keys.Left);
            f.KeyUp(Keys.Left);
            Assert.NotEqual(0f, f.On(() => ship.Rotation));

            // Full thrust into the walls until the last life is gone.
            f.KeyDown(Keys.Space);
            // Held full thrust must reach a wall and cost a life, and the hit throws sparks.
            f.Until(() => ship.LifeCurrent < Ship.LifeMax, 30);
            Assert.True(f.On(() => AnyActive(Ship.sparks)));
            // The ship is disabled only once every life is gone, so LifeCurrent must then be 0.
            f.Until(() => !ship.Enabled, 60);
            f.KeyUp(Keys.Space);
            Assert.Equal(0, f.On(() => ship.LifeCurrent));
            // Restarts by itself after 5 s, flying back to the start pad.
            f.Until(() => ship.transitionTimer.Started, 10);
            f.Until(() => ship.Enabled && ship.LifeCurrent == Ship.LifeMax, 10);
        }

        static bool AnyActive(Maximinus.ParticleSystem2D system)
        {
            // GetParticles is a non-public instance property. The result is true as soon as any
            // particle in it is active, and is used here for the wall sparks and the exit
            // particles.
            return ((Maximinus.Particle2D[])typeof(Maximinus.ParticleSystem2D).GetProperty("GetParticles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).Any(p => p.Active);
        }

        static Vector2 Pos(Pawns.Pawn pawn)
        {
            // A pawn's Position is a non-public field, unlike Rotation, which the tests read
            // directly.
            return (Vector2)typeof(Pawns.Pawn).GetField("Position", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pawn);
        }

        [Fact]
        public void Job05_TheTrailActivatesTheKeyTheExitOpensAndTouchingItRecordsProgressAndReturnsToTheMap()
        {
            StartLevel(1);
            StartMoving();
            Assert.False(Pawns.Key.AllKeysActivated);
            // Hover above the key, button up, and blow the thrust on it.
            f.On(() => ship.Reset(Levels.CurrentLevel.keys[0] - Vector2.UnitY * 80));
            f.KeyDown(Keys.Space);
            f.Until(() => Pawns.Key.AllKeysActivated, 5);
            f.KeyUp(Keys.Space);
            f.Frames(10);
            // Active exit particles show that the exit has opened.
            Assert.True(f.On(() => AnyActive(Pawns.endParticles)));
            // Opening the exit alone records no progress.
            Assert.False(Progression.IsLevelUnlocked(1));

            // Reset puts the ship on the centre of the exit rectangle, which ends the level and
            // records the unlocks checked next.
            f.On(() => ship.Reset(new Vector2(Pawns.EndRect.Center.X, Pawns.EndRect.Center.Y)));
            f.Until(() => GameState.EndLevel);
            Assert.True(Progression.IsLevelUnlocked(1) && Progression.IsLevelUnlocked(2));
            f.Until(() => GameState.InMenu, 15);
        }

        [Fact]
        public void Job06_PawnsOfEveryKindStandInTheLevelAndActOnceMovementStarts()
        {
            StartLevel(2);
            // The distinct type names are read on the game thread, where the pawn list lives.
            string[] kinds = f.On(() => Pawns.list.Select(p => p.GetType().Name).Distinct().ToArray());
            foreach (string kind in new[] { "Mine", "MineTimer", "Vortex", "TurretMachineGun", "TurretMissile", "TurretLaser", "RobotDumb", "Custom" })
                Assert.Contains(kind, kinds);
            Pawns.Pawn robot = f.On(() => Pawns.list.First(p => p is Pawns.RobotDumb));
            Pawns.Pawn custom = f.On(() => Pawns.list.First(p => p is Pawns.Custom));
            // The start position and rotation are taken before movement starts. Both must change
            // within 30 frames after it, which shows that pawns act only once the ship moves.
            Vector2 robotStart = f.On(() => Pos(robot));
            float customStart = f.On(() => custom.Rotation);
            StartMoving();
            f.Frames(30);
            Assert.NotEqual(robotStart, f.On(() => Pos(robot)));
            Assert.NotEqual(customStart, f.On(() => custom.Rotation));

            // A mine explodes on contact and throws the ship.
            Pawns.Pawn mine = f.On(() => Pawns.list.First(p => p.GetType() == typeof(Pawns.Mine)));
            // Dropping the ship onto the mine must kill the mine and leave the ship with a nonzero
            // velocity.
            f.On(() => ship.Reset(Pos(mine)));
            f.Until(() => !mine.Alive, 5);
            Assert.True(f.On(() => ship.Velocity != Vector2.Zero));

            // A missile hits the ship within both radii, its own counted in world units.
            object missile = f.On(() => ((Array)typeof(Pawns.TurretMachineGun).GetField("Projectiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Pawns.list.First(p => p is Pawns.TurretMissile))).GetValue(0));
            // Everything runs in one On call, so no frame passes between the steps. The missile
            // starts ship.Radius + 4 to the right of the ship and flies away from it. It can only
            // hit through the sum of both radii, and the hit pushes the ship left, to a negative X
            // velocity.
            Assert.True(f.On(() =>
            {
                Vector2 start = Levels.CurrentLevel.start * Levels.CurrentLevel.Scale;
                ship.Reset(start);
                missile.GetType().GetMethod("Shoot").Invoke(missile, new object[] { start + new Vector2(ship.Radius + 4, 0), Vector2.UnitX });
                missile.GetType().GetMethod("Update").Invoke(missile, null);
                return ship.Velocity.X < 0;
            }));
        }

        [Fact]
        public void Job07_RetryFliesTheShipBackToTheStartPad()
        {
            StartLevel(1);
            f.KeyDown(Keys.Space);
            f.Frames(20);
            f.KeyUp(Keys.Space);
            // The start pad in world units, the same product used in Job03.
            Vector2 start = f.On(() => Levels.CurrentLevel.start * Levels.CurrentLevel.Scale);
            Assert.NotEqual(start, f.On(() => ship.Position));
            // Y retries, which starts the ship's transition timer on the same update.
            f.Press(Keys.Y);
            Assert.True(f.On(() => ship.transitionTimer.Started));
            f.Until(() => !ship.transitionTimer.Started && ship.Enabled, 10);
            // After the transition, the ship is back exactly on the start pad.
            Assert.Equal(start, f.On(() => ship.Position));
        }

        [Fact]
        public void Job08_StartPausesAndResumesAndTheGamePausesByItselfWhenTheWindowLosesFocus()
        {
            StartLevel(1);
            StartMoving();
            // Enter is Start, and while the game is frozen the ship does not move for ten frames.
            f.Press(Keys.Enter);
            Assert.True(f.On(() => GameState.Frozen));
            Vector2 frozenAt = f.On(() => ship.Position);
            f.Frames(10);
            Assert.Equal(frozenAt, f.On(() => ship.Position));
            f.Press(Keys.Enter);
            Assert.False(f.On(() => GameState.Frozen));

            // Losing focus freezes the game. Regaining focus does not resume it, and only another
            // Start does.
            f.Focus(false);
            Assert.True(f.On(() => GameState.Frozen));
            f.Focus(true);
            f.Press(Keys.Enter);
            Assert.False(f.On(() => GameState.Frozen));
        }

        [Fact]
        public void Job09_BackFadesFromALevelToTheMapAndOnTheMapOpensAndClosesTheInfoMenuAtQuit()
        {
            StartLevel(1);
            StartMoving();
            f.Press(Keys.Escape);
            // Back starts the fade while the game is still in the level. The menu appears during
            // the fade, and the fade ends afterwards.
            Assert.True(f.On(() => Draws.FadeToBlackTimer.Started && !GameState.InMenu));
            f.Until(() => GameState.InMenu, 5);
            f.Until(() => !Draws.FadeToBlackTimer.Started, 5);
            // On the map, Back opens the info menu already on row 5, Quit.
            f.Press(Keys.Escape);
            f.Until(() => GameState.InSubMenu && Draws.infoScreen.state == Screen.State.ENABLED);
            Assert.Equal(5, f.On(() => Draws.infoScreen.Selection));
            f.Press(Keys.Escape);
            Assert.False(f.On(() => GameState.InSubMenu));
        }

        [Fact]
        public void Job10_InfoMenuRowsTheirScreensMusicToggleAndTheFourGamesWithTheirVideo()
        {
            ToMap();
            // Opened from the map in the trial, the info menu shows the purchase offer on Quit.
            f.Press(Keys.Escape);
            f.Until(() => Draws.infoScreen.state == Screen.State.ENABLED);
            Assert.True(f.On(() => Draws.ShouldDrawPurchaseOnQuit));
            // Up from Quit goes 5 to 2, skipping the two empty rows, and opens the music screen.
            f.Press(Keys.Up);
            Assert.Equal(2, f.On(() => Draws.infoScreen.Selection));
            f.Until(() => Menu("musicScreen").state == Screen.State.ENABLED);
            f.Press(Keys.Right);
            // Right switches the music off and Left switches it back on.
            Assert.False(Audio.SongStatus);
            f.Press(Keys.Left);
            Assert.True(Audio.SongStatus);

            f.Press(Keys.Up);
            f.Until(() => Menu("otherGamesScreen").state == Screen.State.ENABLED);
            // While the other-games screen is open, the music is muted for its video.
            Assert.True(Audio.MuteMusicTemp);
            XnaStandIns.Media.VideoPlayer player = Field<XnaStandIns.Media.VideoPlayer>(typeof(Draws), "vPlayer");
            // Right steps through titles 1, 2, 3 and wraps to 0. Each title must be playing a
            // video whose texture width matches that title's video, and -1 when nothing plays
            // makes the assert fail.
            foreach (int title in new[] { 1, 2, 3, 0 })
            {
                f.Press(Keys.Right);
                Assert.Equal(title, f.On(() => Menu("otherGamesScreen").entries[0].choiceValue));
                f.Frames(2);
                Assert.Equal(Statics.Videos[title].Width, f.On(() => player.State == Microsoft.Xna.Framework.Media.MediaState.Playing ? player.GetTexture().Width : -1));
            }
            f.Press(Keys.Up);
            Assert.Equal(0, f.On(() => Draws.infoScreen.Selection));
            f.Until(() => Menu("creditScreen").state == Screen.State.ENABLED);
            // A tap of A, handed on at each update it is down, moves one row.
            f.Press(Keys.Space);
            Assert.Equal(1, f.On(() => Draws.infoScreen.Selection));
            f.Press(Keys.Escape);
        }

        [Fact]
        public void Job11_FinishingTheLastLevelUnlocksTheNextModeWhichTheShouldersThenCycleAndModesChangeTheFlight()
        {
            ToMap();
            // Trial mode is switched off because the trial keeps Normal mode, as Job13 checks. The
            // finally block switches it back on.
            f.On(() => { Guide.SimulateTrialMode = false; });
            try
            {
                Assert.Equal(GameState.ModeType.Normal, f.On(() => Progression.MaxModeUnlocked));
                // With only Normal unlocked, the shoulder E leaves the mode unchanged.
                f.Press(Keys.E);
                Assert.Equal(GameState.ModeType.Normal, f.On(() => GameState.Mode));

                // Finishing the last level, index LevelCount - 1, unlocks FullThrottle and shows
                // the prompt. B dismisses the prompt, and the mode is then FullThrottle.
                f.On(() => Progression.FinishedLevel(Levels.LevelCount - 1));
                Assert.True(f.On(() => Draws.PromptUnlockedModeEnabled));
                Assert.Equal(GameState.ModeType.FullThrottle, f.On(() => Progression.MaxModeUnlocked));
                f.Press(Keys.B);
                Assert.False(f.On(() => Draws.PromptUnlockedModeEnabled));
                Assert.Equal(GameState.ModeType.FullThrottle, f.On(() => GameState.Mode));
                // With two modes unlocked, E and Q each switch between them.
                f.Press(Keys.E);
                Assert.Equal(GameState.ModeType.Normal, f.On(() => GameState.Mode));
                f.Press(Keys.Q);
                Assert.Equal(GameState.ModeType.FullThrottle, f.On(() => GameState.Mode));

                // Full Throttle thrusts with no key held.
                StartLevel(1);
                StartMoving();
                f.Frames(10);
                // In Full Throttle, thrust is engaged at ratio 1 ten frames after movement starts,
                // with no key held.
                Assert.True(f.On(() => ship.IsThrustEngaged && ship.ThrustRatio == 1));

                // Fragile dies at the first hit.
                ToMap();
                // Fragile is set directly, because progression has not unlocked it.
                f.On(() => { GameState.Mode = GameState.ModeType.Fragile; });
                StartLevel(1);
                f.KeyDown(Keys.Space);
                f.Until(() => !ship.Enabled, 30);
                f.KeyUp(Keys.Space);
                // The first wall hit disables the ship after losing a single life.
                Assert.Equal(Ship.LifeMax - 1, f.On(() => ship.LifeCurrent));
            }
            finally
            {
                // Restores Normal mode and the trial, so later tests start from the default state.
                f.On(() => { GameState.Mode = GameState.ModeType.Normal; Guide.SimulateTrialMode = true; });
            }
        }

        [Fact]
        public void Job12_ProgressIsSavedOnChangeOutsideTheTrialAndLoadedBack()
        {
            ToMap();
            // The save file is looked for under the folder named by XDG_CONFIG_HOME.
            string folder = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // A file seen while it is being written counts as none.
            Func<byte[]> saved = () => !System.IO.Directory.Exists(folder) ? null : System.IO.Directory.GetFiles(folder, "save-data", System.IO.SearchOption.AllDirectories).Select(System.IO.File.ReadAllBytes).SingleOrDefault(b => b.Length == 23);
            // In the trial the change stays in memory only.
            byte[] before = saved();
            // In the trial, 120 frames after a change the file is unchanged. Assert.Equal compares
            // the byte contents, and null equals null.
            f.On(() => Progression.FinishedLevel(3));
            f.Frames(120);
            Assert.Equal(before, saved());
            // Out of the trial, what was kept is saved.
            f.On(() => { Guide.SimulateTrialMode = false; });
            try
            {
                // Waits for the kept change to reach the file and for the private saving flag to
                // clear.
                f.Until(() => saved()?[2] == 1 && !Field<bool>(typeof(Progression), "saving"), 10);
                // A write that fails ends its save; the next change is saved again.
                string file = System.IO.Directory.GetFiles(folder, "save-data", System.IO.SearchOption.AllDirectories).Single();
                System.IO.File.Delete(file);
                System.IO.Directory.CreateDirectory(file);
                f.On(() => Progression.Save());
                f.Until(() => !Field<bool>(typeof(Progression), "saving"), 10);
                System.IO.Directory.Delete(file);
                // Turning the music off is itself a change, so it is saved without an explicit
                // Save call.
                f.On(() => Callbacks.ChangeMusic(false, false));
                f.Until(() => saved()?[22] == 0, 10);
                // SongStatus is set to true just before Load so that the false read back can only
                // have come from the file.
                f.On(() => { Audio.SongStatus = true; Progression.Load(); });
                Assert.False(Audio.SongStatus);
                // Loading starts in the highest mode unlocked; level 03's children open in Normal.
                f.On(() => { GameState.Mode = GameState.ModeType.Normal; });
                Assert.True(f.On(() => Progression.IsLevelUnlocked(5) && Progression.IsLevelUnlocked(6)));
            }
            finally
            {
                // Music on and the trial back, the state other tests expect.
                f.On(() => { Callbacks.ChangeMusic(true, false); Guide.SimulateTrialMode = true; });
            }
        }

        [Fact]
        public void Job13_TheTrialKeepsNormalModeOffersThePurchaseAndAfterSevenMinutesStopsPlayAtQuit()
        {
            ToMap();
            // The fixture runs the game in the trial, where only Normal is unlocked.
            Assert.True(Maximinus.Trial.IsTrialAndCanPurchase(PlayerIndex.One));
            Assert.Equal(GameState.ModeType.Normal, f.On(() => Progression.MaxModeUnlocked));
            System.IO.StringWriter console = new System.IO.StringWriter();
            System.IO.TextWriter old = Console.Out;
            // Console output is captured to see the offer, and Console.Out is restored even if the
            // press throws.
            Console.SetOut(console);
            try { f.Press(Keys.Y); }
            finally { Console.SetOut(old); }
            Assert.Contains("Marketplace", console.ToString());
            Assert.True(Maximinus.Trial.IsTrial);

            // Game time past 7 minutes: the quit screen with the offer opens on Quit.
            Func<double, GameTime> at = minutes => new GameTime(TimeSpan.FromMinutes(minutes), TimeSpan.FromSeconds(1 / 60.0));
            // Calling Update directly at 7.1 minutes passes the 7-minute limit without waiting for
            // it.
            f.On(() => Updates.Update(at(7.1), true));
            f.Until(() => GameState.InSubMenu && Draws.infoScreen.state == Screen.State.ENABLED);
            Assert.Equal(5, f.On(() => Draws.infoScreen.Selection));
            Assert.True(f.On(() => Draws.ShouldDrawPurchaseOnQuit));
            // 55 s later the game fades out to exit.
            f.On(() => Updates.Update(at(7.95), true));
            Assert.True(f.On(() => Callbacks.DeferredExit && Draws.FadeToBlackTimer.Started));
            // Cancels the exit, the fade and the sub menu so that the game keeps running for the
            // other tests.
            f.On(() => { Callbacks.DeferredExit = false; Draws.FadeToBlackTimer.Stop(); GameState.InSubMenu = false; });
        }

        [Fact]
        public void Job14_EngineFollowsThrustAndSongsAlternate()
        {
            f.On(() =>
            {
                // 8820 bytes of 16-bit mono PCM at 44100 Hz make 0.1 s of silence, enough for an
                // instance to loop.
                SoundEffectInstance sound = new SoundEffect(new byte[8820], 44100, AudioChannels.Mono).CreateInstance();
                EngineSound engine = new EngineSound(sound, 0.65f);
                Assert.True(sound.IsLooped && sound.State == SoundState.Playing);
                // Forty updates are enough for the volume to settle. At ratio 1 it reaches the
                // engine's 0.65, and at ratio 0.5 it reaches 0.65 × 0.5 = 0.325.
                for (int i = 0; i < 40; i++) engine.Update(Updates.gameTime, true, 1f);
                Assert.Equal(0.65f, sound.Volume, 3);
                for (int i = 0; i < 40; i++) engine.Update(Updates.gameTime, true, 0.5f);
                Assert.Equal(0.325f, sound.Volume, 3);
                // Without thrust, the volume drops from the first update and reaches 0 after forty
                // updates.
                engine.Update(Updates.gameTime, false, 0.5f);
                Assert.True(sound.Volume < 0.325f);
                for (int i = 0; i < 40; i++) engine.Update(Updates.gameTime, false, 0.5f);
                Assert.Equal(0f, sound.Volume);
            });
            // When a song ends the other fades in.
            bool first = f.On(() => Field<bool>(typeof(Audio), "currentSong"));
            f.On(() => Field<SoundEffectInstance>(typeof(Audio), first ? "song1" : "song2").Stop());
            f.Until(() => Field<bool>(typeof(Audio), "currentSong") != first);
            Assert.Equal(SoundState.Playing, f.On(() => Field<SoundEffectInstance>(typeof(Audio), first ? "song2" : "song1").State));
        }
    }

    [Collection("Last: quit")]
    public class QuitTests
    {
        [Fact]
        public void StartOnQuitFadesOutAndEndsTheProgram()
        {
            // A separate fixture rather than the collection's shared one, since this test ends the
            // program.
            GameFixture f = new GameFixture();
            f.Until(() => GameState.InMenu && !GameState.TransitionMenuOff && !Draws.FadeToBlackTimer.Started, 30);
            if (!f.On(() => GameState.InSubMenu))
                f.Press(Keys.Escape);
            // Quit is row 5 of the info menu.
            f.Until(() => Draws.infoScreen.state == Screen.State.ENABLED && Draws.infoScreen.Selection == 5);
            f.Press(Keys.Enter);
            Assert.True(Callbacks.DeferredExit);
            // Waits up to 10 s for the fixture to report that the program has ended.
            System.Threading.SpinWait.SpinUntil(() => f.Ended, 10000);
            Assert.True(f.Ended);
        }
    }
}
