// Tests of the rules the game rests on in the replacement of the maker's library (Maximinus):
// timer, pad input with the keyboard standing in, worker thread, save file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Maximinus;
using Maximinus.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Timer = Maximinus.Timer;

namespace Space.Tests
{
    /// <summary>
    /// Each test checks one piece against fixed inputs. The keyboard test swaps MonoGame's static
    /// key list and the save test swaps an environment variable, and both put the old value back in
    /// a finally block.
    /// </summary>
    public class TimerInputThreadStorageTests
    {
        /// <summary>
        /// Each call stands for one moment on the game clock: total time is the given seconds and
        /// elapsed time is zero.
        /// </summary>
        static GameTime At(double seconds)
        {
            return new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.Zero);
        }

        [Fact]
        public void TimerRatiosAreClampedAndPausedTimeDoesNotCount()
        {
            var timer = new Timer();
            // A timer that is not running counts as finished.
            Assert.True(timer.IsFinished(At(0)));

            // The timer starts at 10 seconds and runs for 4, so it ends at 14 unless it is paused.
            timer.Reset(10, 4);
            // Before the start, the ratio is clamped to 0 rather than going negative.
            Assert.Equal(0f, timer.ElapsedRatio(At(5)));
            // At 11, one of four seconds has passed, giving 1/4 = 0.25, and the remaining ratio is
            // 1 - 0.25.
            Assert.Equal(0.25f, timer.ElapsedRatio(At(11)));
            Assert.Equal(0.75f, timer.RemainingRatio(At(11)));
            Assert.False(timer.IsFinished(At(13)));

            // The timer is paused at 12, after 2 seconds have run. The second Pause at 50 must not
            // move the pause point, since the ratio at 100 is still 2/4 = 0.5.
            timer.Pause(At(12));
            timer.Pause(At(50));
            Assert.Equal(0.5f, timer.ElapsedRatio(At(100)));
            timer.UnPause(At(100));
            Assert.False(timer.Paused);
            // After unpausing at 100, the 88 paused seconds do not count. At 101 three seconds
            // have run, giving 0.75, and at 102 all four have run, so the timer is finished.
            Assert.Equal(0.75f, timer.ElapsedRatio(At(101)));
            Assert.True(timer.IsFinished(At(102)));
            Assert.Equal(1f, timer.ElapsedRatio(At(500)));

            timer.Stop();
            Assert.Equal(0f, timer.RemainingRatio(At(0)));
            // The static form takes the current time, the start and the length: (3 - 1) / 4 = 0.5.
            // At 30 the result would be 7.25, and it is clamped to 1.
            Assert.Equal(0.5f, Timer.Ratio(At(3), 1, 4));
            Assert.Equal(1f, Timer.Ratio(At(30), 1, 4));
        }

        /// <summary>
        /// An empty subclass; the test uses only members inherited from InputV2.
        /// </summary>
        internal class TestInput : InputV2
        {
        }

        // Sets the keys MonoGame's keyboard reports, as SDL's key events do.
        internal static void Hold(params Keys[] keys)
        {
            // SetKeys is not public, so it is reached through reflection.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }

        [Fact]
        public void KeyboardPadIsFoundByAOrStartAndButtonsFireOnPressOrRelease()
        {
            // The key list is static and shared by every test in the process, so its current value
            // is kept here and restored in the finally block.
            FieldInfo keysField = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
            object sdlKeys = keysField.GetValue(null);
            try
            {
                var input = new TestInput();
                // With only Down held, no pad is picked.
                Hold(Keys.Down);
                Assert.False(input.UpdatePre(null));
                Hold(Keys.Enter);
                Assert.True(input.UpdatePre(null));
                Assert.Equal(PlayerIndex.One, input.PlayerIndex);
                Assert.False(input.SinglePadDisconnected);
                input.GetCurrentState();
                input.UpdatePreviousStates();

                // Space reads as the A button and Up as d-pad up, which gives the d-pad vector (0,
                // 1). The left thumbstick stays at zero.
                Hold(Keys.Space, Keys.Up);
                input.GetCurrentState();
                GamePadState pad = Multiplayer.CurrentState(PlayerIndex.One);
                Assert.True(InputV2.isPressed(pad, Buttons.A));
                Assert.True(input.XboxButtonIsPushed(Buttons.A));
                Assert.Equal(Vector2.UnitY, InputV2.DPadVectorStatic(pad));
                Assert.Equal(Vector2.Zero, pad.ThumbSticks.Left);
                Assert.True(input.ButtonEventTriggered(Utils.Input.ActionMenu.Up));
                Assert.True(input.ButtonEventTriggered(Utils.Input.ActionMenu.MENU_SELECT));
                input.UpdatePreviousStates();

                // Held: a menu action fires only on the update it goes down.
                input.GetCurrentState();
                Assert.False(input.ButtonEventTriggered(Utils.Input.ActionMenu.Up));
                // A is still held, so no release is reported.
                Assert.False(InputV2.justReleased(Multiplayer.CurrentState(PlayerIndex.One), Multiplayer.PreviousState(PlayerIndex.One), Buttons.A));
                input.UpdatePreviousStates();

                // With every key released, A goes from down in the previous state to up in the
                // current one.
                Hold();
                input.GetCurrentState();
                Assert.True(InputV2.justReleased(Multiplayer.CurrentState(PlayerIndex.One), Multiplayer.PreviousState(PlayerIndex.One), Buttons.A));
                Assert.False(input.ButtonEventTriggered(Utils.Input.ActionMenu.Up));
                input.UpdatePreviousStates();
            }
            finally
            {
                keysField.SetValue(null, sdlKeys);
            }

            // Keys map straight to pad buttons: Escape to Back, Q and E to the shoulders, Left to
            // d-pad left. None of these keys gives A or Start.
            GamePadState all = PadKeyboard.FromKeys(new KeyboardState(Keys.Escape, Keys.B, Keys.X, Keys.Y, Keys.Q, Keys.E, Keys.Left));
            Assert.True(all.IsButtonDown(Buttons.Back | Buttons.B | Buttons.X | Buttons.Y | Buttons.LeftShoulder | Buttons.RightShoulder | Buttons.DPadLeft));
            Assert.False(all.IsButtonDown(Buttons.A) || all.IsButtonDown(Buttons.Start));
        }

        [Fact]
        public void ManagedThreadRunsTasksInOrderInTheBackgroundAndATaskMayKillIt()
        {
            var thread = new ManagedThread();
            var order = new List<int>();
            Thread worker = null;
            bool background = false;
            var done = new ManualResetEventSlim();
            thread.AddTask(() => order.Add(1));
            // The second task records its own thread and kills it from inside. The wait below
            // succeeds only if Kill returns when called from the worker.
            thread.AddTask(() => { order.Add(2); worker = Thread.CurrentThread; background = worker.IsBackground; thread.Kill(); done.Set(); });
            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { 1, 2 }, order);
            Assert.True(background);
            // Join returning true within five seconds shows that the worker ended after the kill.
            Assert.True(worker.Join(5000));

            // Killed from outside while idle, it ends too.
            var idle = new ManagedThread();
            done.Reset();
            idle.AddTask(() => { worker = Thread.CurrentThread; done.Set(); });
            Assert.True(done.Wait(5000));
            // The thread is killed while no task is queued, and the Join below shows that the idle
            // worker still ends.
            idle.Kill();
            Assert.True(worker.Join(5000));
        }

        [Fact]
        public void SaveFileRoundTripsInTheApplicationDataFolder()
        {
            // A fresh folder for each run, named with a new Guid, keeps this test apart from real
            // saves and from other runs.
            string dir = Path.Combine(Path.GetTempPath(), "p1-storage-" + Guid.NewGuid());
            // On Unix, .NET resolves the application data folder from XDG_CONFIG_HOME, so setting
            // it sends the save into the temp folder.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            try
            {
                Storage.Initialize("save-test");
                int read;
                // Nothing has been saved yet, so loading fails with an IO exception.
                Assert.ThrowsAny<IOException>(() => Storage.Load(3, out read));
                Storage.Save(new byte[] { 1, 2, 3, 4 });
                // Exactly one file, carrying the name given to Initialize, ends up somewhere under
                // the folder.
                Assert.Single(Directory.GetFiles(dir, "save-test", SearchOption.AllDirectories));
                // Load asks for three bytes and gets the first three of the four saved, while read
                // holds the file's full length.
                Assert.Equal(new byte[] { 1, 2, 3 }, Storage.Load(3, out read));
                // A file of another length is reported, so the caller can discard it.
                Assert.Equal(4, read);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
                Directory.Delete(dir, true);
            }
        }
    }
}
