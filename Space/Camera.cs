/*
 * Static camera that keeps a world-space focus plus a short random shake, and converts between
 * world, screen and level coordinates. The screen is centred on Focus, so every conversion adds or
 * subtracts half the screen size. Update must run each frame so that a shake ends 0.5 s after
 * StartShaking.
 */
using System;
using Microsoft.Xna.Framework;

namespace Space
{
	// A global class to handle the game's display
	public class Camera
	{
		private static Vector2 focus = Vector2.Zero;
		/// <summary>
		/// A value of -1 means no shake is active.
		/// </summary>
		private static double shakeStart = -1;
		private static Vector2 shakingOffset = Vector2.Zero;

		public static Vector2 Focus { get { return focus + shakingOffset; } }

		public static void UpdateFocus(Vector2 newFocus)
		{
			// The focus stays frozen once the level has ended.
			if(GameState.EndLevel) return;
			focus = newFocus;
			Maximinus.ParticleSystem2D.UpdateOffset_Center(focus);
		}

		public static void Update(GameTime gameTime)
		{
			// update screen shake
			if(gameTime.TotalGameTime.TotalSeconds - shakeStart > 0.5)
			{
				shakeStart = -1;
				shakingOffset = Vector2.Zero;
			}
			// Each frame during a shake picks a new integer offset on each axis.
			if(shakeStart != -1) shakingOffset = Vector2.UnitX * Maximinus.Utils.Random.Next(-3, 3)
													+ Vector2.UnitY * Maximinus.Utils.Random.Next(-3, 3);
		}

		public static Point WorldPosToScreenPos(Point worldPos) {return WorldPosToScreenPos(new Vector2(worldPos.X, worldPos.Y)); }

		public static Vector2 ScreenPosToWorldPos(Point screenPos)
		{
			// For example, with a 800×480 screen and focus (1000,500), screen point (0,0) maps to
			// world (600,260).
			return new Vector2(Focus.X - (Statics.draw2D.ScreenSizePoint.X / 2) + screenPos.X,
				Focus.Y - (Statics.draw2D.ScreenSizePoint.Y / 2) + screenPos.Y);
		}

		public static Vector2 WorldPosToScreenPos_Float(Vector2 worldPos)
		{
			return new Vector2((Statics.draw2D.ScreenSizePoint.X / 2) - Focus.X + worldPos.X, (Statics.draw2D.ScreenSizePoint.Y / 2) - Focus.Y + worldPos.Y);
		}

		public static Point WorldPosToScreenPos(Vector2 worldPos)
		{
			Vector2 screenPos = WorldPosToScreenPos_Float(worldPos);
			// The cast truncates toward zero.
			return new Point((int)screenPos.X, (int)screenPos.Y);
		}

		// returns a vector2 which gives normalized sceen position (ie between 0.0f and 1.0f)
		public static Vector2 WorldPosToScreenPos_Ratio(Vector2 worldPos)
		{
			Point pos = WorldPosToScreenPos(worldPos);
			return new Vector2(pos.X / Statics.draw2D.ScreenSize.X, pos.Y / Statics.draw2D.ScreenSize.Y);
		}

		// gets the point at which worldPos is on the level
		public static Point LevelPos(Vector2 worldPos)
		{
			// Divides by the level Scale, the inverse of the multiplication ButtonY applies to
			// start points.
			return new Point((int)(worldPos.X / Levels.CurrentLevel.Scale), (int)(worldPos.Y / Levels.CurrentLevel.Scale));
		}

		public static Vector2 ShakingOffset { get { return shakingOffset; } }
		public static void StartShaking(GameTime gameTime) { shakeStart = gameTime.TotalGameTime.TotalSeconds; }
	}
}
