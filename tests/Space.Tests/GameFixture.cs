using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Space;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Space.Tests.ByName", "Space.Tests")]

namespace Space.Tests
{
    /// <summary>
    /// Starts the game once for all the tests that need it, as Program.Main does, on a thread of
    /// its own, and lets tests run code on the game thread between updates and type on the
    /// keyboard that stands in for the pad (through SDL's own event queue). Every fixture shares
    /// the one game; the last test quits it.
    /// </summary>
    public class GameFixture
    {
        static Game1 game;
        static Thread thread;
        static readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
        static Exception failure;
        static int draws;

        public Game1 Game { get { return game; } }
        public bool Ended { get { return !thread.IsAlive; } }

        class Driver : DrawableGameComponent
        {
            public Driver(Game game) : base(game) { }
            public override void Update(GameTime gameTime)
            {
                while (actions.TryDequeue(out Action a)) a();
            }
            public override void Draw(GameTime gameTime) { draws++; }
        }

        public GameFixture()
        {
            lock (actions)
            {
                if (thread != null) return;
                // The save file goes to a folder of the tests' own.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "space-tests-" + Guid.NewGuid()));
                thread = new Thread(() =>
                {
                    try
                    {
                        using (game = new Game1())
                        {
                            game.Components.Add(new Driver(game));
                            game.Run();
                        }
                    }
                    catch (Exception e) { failure = e; }
                }) { IsBackground = true };
                thread.Start();
                Wait(() => ContentLoad.Finished, 60, false);
            }
        }

        void Wait(Func<bool> done, double seconds, bool onGameThread)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!(onGameThread ? On(done) : done()))
            {
                if (failure != null) throw new Exception("the game failed", failure);
                if (DateTime.Now > end) throw new TimeoutException("the game never reached the expected state");
                Thread.Sleep(10);
            }
        }

        /// <summary>Runs f on the game thread between two updates and returns its result.</summary>
        public T On<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                actions.Enqueue(() => { try { result = f(); } catch (Exception e) { error = e; } done.Set(); });
                while (!done.Wait(10))
                    if (failure != null || !thread.IsAlive) throw new Exception("the game failed or ended", failure);
            }
            if (error != null) throw new Exception("failed on the game thread", error);
            return result;
        }
        public void On(Action a) { On(() => { a(); return true; }); }

        /// <summary>Waits until the condition, checked on the game thread, holds.</summary>
        public void Until(Func<bool> done, double seconds = 20) { Wait(done, seconds, true); }

        /// <summary>Lets the game run for that many updates.</summary>
        public void Frames(int count) { for (int i = 0; i < count; i++) On(() => { }); }

        // SDL's keyboard and window events, as SDL_PushEvent takes them in its 56-byte union.
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        struct SdlEvent
        {
            [FieldOffset(0)] public uint Type;
            [FieldOffset(8)] public uint WindowID;
            [FieldOffset(12)] public byte State;
            [FieldOffset(20)] public int Sym;
        }
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(ref SdlEvent e);
        [DllImport("libSDL2-2.0.so.0")]
        static extern uint SDL_GetWindowID(IntPtr window);

        static int Sym(Keys key)
        {
            switch (key)
            {
                case Keys.Up: return 0x40000052;
                case Keys.Down: return 0x40000051;
                case Keys.Left: return 0x40000050;
                case Keys.Right: return 0x4000004F;
                case Keys.Enter: return 13;
                case Keys.Escape: return 27;
                case Keys.Space: return 32;
                default: return char.ToLower((char)key);
            }
        }

        public void KeyDown(Keys key) { Push(0x300u, 1, Sym(key)); }
        public void KeyUp(Keys key) { Push(0x301u, 0, Sym(key)); }
        /// <summary>The window gaining or losing the focus, as the window system tells SDL.</summary>
        public void Focus(bool gained) { Push(0x200u, (byte)(gained ? 12 : 13), 0); }
        void Push(uint type, byte state, int sym)
        {
            SdlEvent e = new SdlEvent { Type = type, WindowID = SDL_GetWindowID(game.Window.Handle), State = state, Sym = sym };
            SDL_PushEvent(ref e);
            // Two drawn frames: SDL's queue has been read and the updates after it have run.
            int drawn = draws;
            Wait(() => draws >= drawn + 2, 10, false);
        }

        /// <summary>A press and release, as the game's release-triggered actions need.</summary>
        public void Press(Keys key) { KeyDown(key); KeyUp(key); }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    [CollectionDefinition("Last: quit")]
    public class QuitCollection : ICollectionFixture<GameFixture> { }
}
