// Replacement of the maker's library (Maximinus): general helpers (random, ratios, colours,
// visibility, angles, graphics setup, guide and marketplace).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Maximinus
{
    public static partial class Utils
    {
        public const string newLine = "\n";
        public const char newLineChar = '\n';

        // Shared and safe to use from the loader threads as well as the game thread.
        public static System.Random Random { get { return System.Random.Shared; } }

        public static float RandomRatio { get { return (float)System.Random.Shared.NextDouble(); } }

        // Steps through count indices, one every framesPerStep updates.
        public static int IndexOnTime_Increasing(int framesPerStep, int count)
        {
            return MaximinusGame.CurrentFrame / framesPerStep % count;
        }

        public static int IndexOnTime_Decreasing(int framesPerStep, int count)
        {
            return count - 1 - IndexOnTime_Increasing(framesPerStep, count);
        }

        public static float incrementRatio(this float value, int steps)
        {
            return Math.Min(1f, value + 1f / steps);
        }

        public static float decrementRatio(this float value, int steps)
        {
            return Math.Max(0f, value - 1f / steps);
        }

        public static float clampRatio(float value)
        {
            return MathHelper.Clamp(value, 0f, 1f);
        }

        public static Color ColorWithAlpha(this Color c, float alpha)
        {
            return new Color(c.R, c.G, c.B, (byte)Math.Round(clampRatio(alpha) * 255));
        }

        public static Color ColorWithAlpha(this Color c, int alpha)
        {
            return new Color(c.R, c.G, c.B, (byte)MathHelper.Clamp(alpha, 0, 255));
        }

        public static Vector2 LerpVector2(Vector2 a, Vector2 b, float ratio)
        {
            return Vector2.Lerp(a, b, ratio);
        }

        public static Color LerpColor(Color a, Color b, float ratio)
        {
            return Color.Lerp(a, b, ratio);
        }

        // Runs through the colours in order: 0 gives the first, 1 the last.
        public static Color LerpColors(IList<Color> colors, float ratio)
        {
            float pos = clampRatio(ratio) * (colors.Count - 1);
            int i = Math.Min((int)pos, colors.Count - 2);
            return Color.Lerp(colors[i], colors[i + 1], pos - i);
        }

        public static Color Lerp3Color(Color a, Color b, Color c, float ratio)
        {
            return LerpColors(new[] { a, b, c }, ratio);
        }

        // Whether a sprite drawn centred at this screen position shows on the screen. A sprite
        // that may rotate reaches as far as half its diagonal in every direction.
        public static bool IsVisible(Vector2 pos, float scaleX, float scaleY, float width, float height, bool mayRotate, Point screenSize)
        {
            float halfW = width * scaleX / 2, halfH = height * scaleY / 2;
            if (mayRotate)
                halfW = halfH = (float)Math.Sqrt(halfW * halfW + halfH * halfH);
            return pos.X + halfW >= 0 && pos.X - halfW <= screenSize.X && pos.Y + halfH >= 0 && pos.Y - halfH <= screenSize.Y;
        }

        public static float PointDistance(Point a, Point b)
        {
            return Vector2.Distance(a.ToVector2(), b.ToVector2());
        }

        // The same angle brought into -pi..pi.
        public static double AngleRadInPiRange(double angle)
        {
            return Math.IEEERemainder(angle, MathHelper.TwoPi);
        }

        public static bool IsXboxGuideActive { get { return Guide.IsVisible; } }

        public static void ShowMarketPlace_DontRaiseException(PlayerIndex player)
        {
            try
            {
                Guide.ShowMarketplace(player);
            }
            catch (Exception)
            {
            }
        }

        public static class InitializeGraphics
        {
            // A width by width / aspect back buffer; the title's line breaks become spaces. The
            // game runs at its own 1280x720 layout, so the 1080 option is not used.
            public static void InitializeDevice(MultiMonitorGraphicsDeviceManager graphics, int width, string title, float aspect, bool fullscreen, bool support1080)
            {
                graphics.PreferredBackBufferWidth = width;
                graphics.PreferredBackBufferHeight = (int)Math.Round(width / aspect);
                graphics.IsFullScreen = fullscreen;
                graphics.Game.Window.Title = title.Replace(newLine, " ").Trim();
            }
        }
    }

    public static class MyMath
    {
        // The vector turned a quarter turn.
        public static Vector2 Vector2Orthogonal(Vector2 v)
        {
            return new Vector2(-v.Y, v.X);
        }

        // Signed angle in degrees (-180..180) turning a onto b; positive is clockwise on screen.
        public static double AngleDegBetweenVectors(Vector2 a, Vector2 b)
        {
            return MathHelper.ToDegrees((float)Math.Atan2(a.X * b.Y - a.Y * b.X, Vector2.Dot(a, b)));
        }

        public static double AngleRadFromVectorNorm(Vector2 v)
        {
            return Math.Atan2(v.Y, v.X);
        }

        public static Vector2 VectorNormFromAngleRad(double angle)
        {
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }
}
