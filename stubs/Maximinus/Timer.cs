// Replacement of the maker's library (Maximinus): a game-time timer that can be paused.
using System;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public class Timer
    {
        double start;
        double duration;
        double pausedAt;
        bool started;
        bool paused;

        public Timer()
        {
        }

        public Timer(double now, double duration)
        {
            Reset(now, duration);
        }

        public bool Started { get { return started; } }
        public bool Paused { get { return paused; } }

        // A start in the future is allowed: the ratios stay at their start values until then.
        public void Reset(double now, double duration)
        {
            start = now;
            this.duration = duration;
            started = true;
            paused = false;
        }

        public void Stop()
        {
            started = false;
            paused = false;
        }

        public void Pause(GameTime gameTime)
        {
            if (paused) return;
            paused = true;
            pausedAt = gameTime.TotalGameTime.TotalSeconds;
        }

        // The paused span is added to the start, so it does not count as elapsed.
        public void UnPause(GameTime gameTime)
        {
            if (!paused) return;
            start += gameTime.TotalGameTime.TotalSeconds - pausedAt;
            paused = false;
        }

        // A timer that is not running counts as finished.
        public bool IsFinished(GameTime gameTime)
        {
            return ElapsedRatio(gameTime) >= 1f;
        }

        public float ElapsedRatio(GameTime gameTime)
        {
            if (!started) return 1f;
            double now = paused ? pausedAt : gameTime.TotalGameTime.TotalSeconds;
            return Ratio(now, start, duration);
        }

        public float RemainingRatio(GameTime gameTime)
        {
            return 1f - ElapsedRatio(gameTime);
        }

        public static float Ratio(GameTime gameTime, double start, double duration)
        {
            return Ratio(gameTime.TotalGameTime.TotalSeconds, start, duration);
        }

        static float Ratio(double now, double start, double duration)
        {
            return (float)Math.Clamp((now - start) / duration, 0, 1);
        }
    }
}
