// Replacement of the maker's library (Maximinus): the game base class, its ID and its graphics manager.
using System;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public enum ID
    {
        CosmicCavern
    }

    public class MaximinusGame : Game
    {
        // Number of updates run so far.
        public static int CurrentFrame;

        internal static ID GameId;

        public MaximinusGame(ID id)
        {
            GameId = id;
        }

        protected override void Update(GameTime gameTime)
        {
            CurrentFrame++;
            base.Update(gameTime);
        }

        // Goes 0 -> 1 -> 0 once per period, starting at 0 at time start.
        public static float PulsingRatio(GameTime gameTime, float period, double start)
        {
            double t = (gameTime.TotalGameTime.TotalSeconds - start) / period;
            return (float)(1 - Math.Cos(t * MathHelper.TwoPi)) / 2;
        }
    }

    // MonoGame DesktopGL opens the window on the primary display and has no way to pick
    // another, so the monitor number changes nothing here.
    public class MultiMonitorGraphicsDeviceManager : GraphicsDeviceManager
    {
        internal readonly Game Game;

        public MultiMonitorGraphicsDeviceManager(Game game, int monitor)
            : base(game)
        {
            Game = game;
        }
    }
}
