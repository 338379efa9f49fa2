/*
 * Renders the game and its menus from static state. Draw first refreshes the background render
 * target and draws it once plainly, then once more through the twist shader per vortex. It then
 * either calls DrawMenus or draws the in-game layer: pause box, fade to black, retry and end-level
 * prompts, ship, level and objects, all in one back-to-front sprite batch. DrawMenus builds the
 * menu screens and level grid through InitializeMenus on its first call, then draws the level map,
 * cursor, prompts and the info screen tree. Ratio fields keep the fade animations going from one
 * frame to the next.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Maximinus;
using Maximinus.Menus;
using GameTime = Microsoft.Xna.Framework.GameTime;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Space
{
	public class Draws
	{
	    /// <summary>
	    /// Draw reads and sets this shader's parameters once ContentLoad.Finished is true, so it
	    /// has to be assigned before then.
	    /// </summary>
	    public static Effect effectTwist;

		/// <summary>
		/// The level-choose grid has this many cells. Cell number 23 (array index 22) is the info
		/// cell labelled "?!" instead of a level number.
		/// </summary>
		public const int InfoItemIndex = 23;

	    /// <summary>
	    /// Shared with the menu path: the in-game branch fades out during the first half of its
	    /// ratio, and DrawMenus fades back in during the second half.
	    /// </summary>
	    public static Timer FadeToBlackTimer = new Timer();
		// Global
		private static double splashEndTime;
		/// <summary>
		/// Slide-out progress of the splash image in the menu. Once it passes 1 it is no longer
		/// recomputed.
		/// </summary>
		private static float  splashRatio = 0.0f;
		// Pause
		private static  UIBox pauseBox;
		/// <summary>
		/// Its alpha byte is the pause box fade state. Each in-game frame moves it toward opaque
		/// white while frozen and toward transparent otherwise.
		/// </summary>
		private static Color  pauseColor;
		private readonly static string pauseText = "PAUSED";
		private readonly static string pauseText1 = "RESUME";
		private readonly static string pauseText2 = "MAIN MENU";

		// ScreenRetry1
		private static UIBoxColorBG promptRetry;
		/// <summary>
		/// Built with the same position as promptRetry but 35 pixels wider, to fit the end-level
		/// label.
		/// </summary>
		private static UIBoxColorBG promptEndLevel;
		/// <summary>
		/// Fade-in ratios of the two prompts. A value of 0 or less means hidden, and it also tells
		/// the code to restart the prompt's clock and spinner on the next show.
		/// </summary>
		private static float promptRetryRatio = 0.0f;
		private static float promptEndLevelRatio = 0.0f;
		/// <summary>
		/// Game-time seconds when the prompt last started showing. The spinner timing is measured
		/// from this.
		/// </summary>
		private static double promptRetryStart = 0.0f;
		private static double promptEndLevelStart = 0.0f;
		/// <summary>
		/// Accumulated spinner angles in radians. They are reset to 0 each time a prompt starts
		/// showing.
		/// </summary>
		private static float promptRetryRot = 0.0f;
		private static float promptEndLevelRot = 0.0f;

        // ScreenPurchase & buttonPurchase
        private static UIBoxCustomTexBG buttonPurchase;

        // infoScreen
		public static MenuScreen infoScreen;
		/// <summary>
		/// The leading newline pushes the first info entry down by one text line.
		/// </summary>
		readonly private static string infoText0 = "\nCredits";
		private readonly static string infoText1 = "My Games";
		private readonly static string infoText2 = "Quit";
		private readonly static string infoTextMusic = "Music";

		// otherGamesScreen
		private readonly static string descGC = "Test your geographical skills" + Utils.newLine +
                                         "with Globe Clicker, a full 3D" + Utils.newLine +
                                         "experience of Planet Earth!" + Utils.newLine +
                                         "Rotate and zoom to point at the" + Utils.newLine +
                                         "given location. Try the" + Utils.newLine +
                                         "challenge mode to be the first" + Utils.newLine +
                                         "in the scoreboards, or play" + Utils.newLine +
                                         "only with a restricted list :" + Utils.newLine +
                                         "World Capitals, USA, Europe," + Utils.newLine +
                                         "World Heritage Sites, ...";
        /// <summary>
        /// The four descriptions are shown under the other-games selector. Which one is picked
        /// depends on the selector's choice value (0 to 3) in DrawInfoScreen.
        /// </summary>
        private readonly static string descMissile = "Missile Escape is simple : go" + Utils.newLine +
                                      "flying, evade many missiles and" + Utils.newLine +
                                      "unlock new fighters along the" + Utils.newLine +
                                      "way ! Warning : Fighter pilot" + Utils.newLine +
                                      "spirit required.";
        private  readonly static string descSlamDunk = "Slam Dunk fun for your avatars!" + Utils.newLine +
                                       "Featuring slam dunks and free" + Utils.newLine +
                                       "throw contests with local" + Utils.newLine +
                                       "multiplayer support";
        private readonly static string descPool = "Classic 8 Ball pool, with 4" + Utils.newLine +
                                   "player party mode, and" + Utils.newLine +
                                   "cooperative play against the" + Utils.newLine +
                                   "computer. Featuring multi" + Utils.newLine +
                                   "rebound Cheat-O-Laser for" + Utils.newLine +
                                   "insane trickshots!";

		/// <summary>
		/// infoBG is the wide panel to the right of the info menu, and menuBG sits behind the menu
		/// list itself. Both fade with the info screen's transition position.
		/// </summary>
		private static UIBoxColorBG infoBG;
		private static UIBoxColorBG menuBG;

	    /// <summary>
	    /// These four sub-screens are null until InitializeMenus runs.
	    /// </summary>
	    private static MenuScreen otherGamesScreen;
		private static MenuScreen quitScreen;
        private static MenuScreen creditScreen;
		private static MenuScreen musicScreen;

        /// <summary>
        /// Dereferences quitScreen, so it can only be read after DrawMenus has run InitializeMenus.
        /// </summary>
        public static bool ShouldDrawPurchaseOnQuit => quitScreen.HasToBeDrawn;

		// Videos
	    private static VideoPlayer vPlayer = new VideoPlayer();
	    /// <summary>
	    /// Choice value of the video now playing, or -1 when none is. Keeping it lets
	    /// DrawInfoScreen start playback only when the selected choice changes.
	    /// </summary>
	    private static int currentVideo = -1;
		private static Texture2D vTexture
		{
			get
			{
				try
				{
					// If GetTexture throws, the blank texture is returned instead, so the draw
					// call in DrawInfoScreen still gets a texture.
					return vPlayer.GetTexture();
				}
				catch (Exception e)
				{
					return Statics.draw2D.BlankTex;
				}
			}
		}

		// LevelChoose
		public static  Vector2[] levelChoosePositions = null;
		/// <summary>
		/// levelChoosePositions, levelNameSizes and levelNames are parallel arrays indexed by cell
		/// number minus one. Name sizes are measured once so the labels can be centered each frame
		/// without measuring again.
		/// </summary>
		public static  Vector2[] levelNameSizes = null;
		private static string[] levelNames = null;
		private static RoundLine levelLink;
        //  Level Prompt
        private static float ModeRatio = 0.0f;
        /// <summary>
        /// Fade ratio of the unlocked-mode prompt. It rises while PromptUnlockedModeEnabled is set
        /// and no fade to black is running, and falls once the flag is cleared.
        /// </summary>
        private static float PromptUnlockedModeRatio = 0.0f;
        public static bool PromptUnlockedModeEnabled = false;
        private static UIBoxCustomTexBG promptUnlockedMode;

        // All entries in lists have their bg colored with the same color
        private readonly static Color UIBGColor = Color.White * 0.66f;

		// Draw callbacks
		public static void Draw(GameTime gameTime)
		{
			// Draw particles first
			if (Levels.Loaded)
			{
				// Particles are drawn only during gameplay, before the background pass and menus.
				if (!GameState.InMenu)
				{
					foreach (ParticleSystem2D p in Updates.ParticleSystems)
					{
						p.Draw(gameTime);
					}
				}
			}

			// Draw the level / menu background
			// for a twist effect we need to be before drawing the game
			if (ContentLoad.Finished)
			{
				// The background is rendered into its own texture first, so it can be drawn
				// plainly and also fed to the twist shader for each vortex.
				Background.RenderToTexture();
				
			}
			
			// if we don't do that
			Statics.draw2D.Device.SetRenderTarget(null);

			// From here on, drawing goes to the back buffer.
			if (ContentLoad.Finished)
			{
			    // can't use immediate mode + shaders
				effectTwist.Parameters["CurrentTime"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
				// The opaque pass puts down the whole background as the base layer. The shader
				// passes below then blend over it.
				Statics.draw2D.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
				Statics.draw2D.SpriteBatch.Draw(Background.Render, Vector2.Zero, Color.White);
				Statics.draw2D.SpriteBatch.End();

				// now the vortices
				if (!GameState.InMenu && Levels.Loaded)
				{
					// so the vortices are drawn on top of the background, but under the target
					float depth = 0.001f;
					// Each vortex sets its screen-space position and the frozen flag on the
					// shader, then draws the full background again in its own batch. With two
					// vortices this makes two extra full-screen passes, at depths 0.001 and 0.002.
					foreach (Vector2 d in Pawns.VortexPositions)
					{
						// Camera.WorldPosToScreenPos_Ratio converts the vortex's world position
						// for the shader's Position parameter.
						effectTwist.Parameters["Position"].SetValue(Levels.Loaded ? Camera.WorldPosToScreenPos_Ratio(d) : 
							new Vector2(-1.0f, -1.0f));
						effectTwist.Parameters["frozen"].SetValue(GameState.Frozen);

						Statics.draw2D.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, effectTwist);
						Statics.draw2D.SpriteBatch.Draw(Background.Render, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, depth);
						Statics.draw2D.SpriteBatch.End();
						// prevent ZFighting
						// note that all Draw() done in the shader won't have the depth of effect applied
						// normally, that's ok, as these are particles that should always appear in front of the level
						// hope it won't mess up visuals
						depth += 0.001f;
					}
				}
			}

			// In the menu the retry prompt is reset to hidden, so it never fades out over the menu
			// or carries its state back into a level.
			if (GameState.InMenu)
			{
				DrawMenus();
				if (promptRetryRatio != 0.0f)
					promptRetryRatio = 0.0f;
				// splashEndTime is set to 0.2 seconds after the last frame that showed the splash
				// while loading. Timer.Ratio takes it and a 1.5 duration to animate the splash
				// slide in DrawMenus.
				if (splashRatio <= 1.0f)
					splashRatio = Timer.Ratio(gameTime, splashEndTime, 1.5);
			}
			else
			{
				// can't use immediate mode here either
				Statics.draw2D.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);

				// pause screen
				if (GameState.Frozen && pauseColor != Color.White)
				{
                    // pauseColor.A / 255 turns the alpha byte into a 0–1 ratio to step, and
                    // ColorWithAlpha turns the result back into white with that alpha.
                    pauseColor = Utils.ColorWithAlpha(Color.White, Utils.incrementRatio(pauseColor.A / 255.0f, 20));
				}
				else
					if (!GameState.Frozen && pauseColor != Color.Transparent)
					{
                        pauseColor = Utils.ColorWithAlpha(Color.White, Utils.decrementRatio(pauseColor.A / 255.0f, 20));
				    }


				// The pause box is drawn for as long as any alpha is left, so it keeps fading out
				// after the game is unfrozen.
				if (pauseColor.A != 0)
				{
					pauseBox.borderCol = pauseColor;
					pauseBox.Draw();
					// write text
					Rectangle workSpace = pauseBox.InsideRect;
					// The inside of the box is filled at half the current alpha, at depth 0.01,
					// behind the text and icon.
					Statics.draw2D.SpriteBatch.Draw(Statics.draw2D.BlankTex, workSpace, null, pauseColor * 0.5f, 0.0f, Vector2.Zero, SpriteEffects.None, 0.01f);

					Vector2 stringSize = Statics.FontMedium.MeasureString(pauseText);
				    // The title is centered on the box's inner rectangle and raised 30 pixels. The
				    // resume and menu labels below use fixed offsets from the box's top-left
				    // corner.
				    Vector2 textPos = new Vector2(workSpace.Center.X - stringSize.X / 2, workSpace.Center.Y - stringSize.Y / 2 - 30);
					Statics.draw2D.SpriteBatch.DrawString(Statics.FontMedium, pauseText, textPos, Color.Red.ColorWithAlpha((int)pauseColor.A));
                    Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ScreenPause, new Vector2(workSpace.X + 12, workSpace.Y + 55), null, pauseColor, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.005f);
				    Statics.draw2D.SpriteBatch.DrawString(Statics.draw2D.Font, pauseText1, new Vector2(workSpace.X + 70, workSpace.Y + 60), pauseColor);
				    Statics.draw2D.SpriteBatch.DrawString(Statics.draw2D.Font, pauseText2, new Vector2(workSpace.X + 70, workSpace.Y + 105), pauseColor);
				}

				// fadeToBlack
				if (FadeToBlackTimer.Started)
				{
					// ElapsedRatio is doubled over the first half, so the fade covers the screen
					// by ratio 0.5. For example, ratio 0.25 passes 0.5 to FadeRectangle. Past 0.5,
					// the screen is filled with solid black.
					float ratio = (float)FadeToBlackTimer.ElapsedRatio(gameTime);
					if (ratio <= 0.5f)
					{
						// fade black everything
						FadeToBlack.FadeRectangle(Statics.draw2D, Statics.draw2D.ScreenSize / 2.0f, ratio * 2, 0);
					}
					else
					{
						// A full-screen black quad covers everything once the fade is past its
						// midpoint.
						Statics.draw2D.SpriteBatch.Draw(Statics.draw2D.BlankTex, new Rectangle(0,
						0, Statics.draw2D.ScreenSizePoint.X, Statics.draw2D.ScreenSizePoint.Y), Color.Black);
					}
				}
				
				// The retry prompt shows when gameplay is allowed, the ship is disabled and the
				// ship isn't in a transition.
				if (GameState.GameplayAllowed && !GameState.InMenu && !Statics.ship.transitionTimer.Started && !Statics.ship.Enabled)
				{
					// The first frame of a new showing stores the start time and resets the
					// spinner.
					if (promptRetryRatio <= 0.0f)
					{
						promptRetryStart = gameTime.TotalGameTime.TotalSeconds;
						promptRetryRot = 0.0f;
					}
                    if (promptRetryRatio < 1.0f)
					{
                        // For the first second after promptRetryStart, incrementRatio gets a much
                        // larger argument than the 30 it gets afterwards.
                        promptRetryRatio = Updates.gameTime.TotalGameTime.TotalSeconds < promptRetryStart + 1 ?
                            Utils.incrementRatio(promptRetryRatio, 3000000) :
                            Utils.incrementRatio(promptRetryRatio, 30);
					}
				}
				else
					if (promptRetryRatio > 0.0f)
						promptRetryRatio = Utils.decrementRatio(promptRetryRatio, 30);

				if (promptRetryRatio > 0.0f)
				{
					// promptRetry.Draw takes the fade ratio, and the label and spinner are tinted
					// with the same ratio as alpha.
					promptRetry.Draw(promptRetryRatio);
					// the label
					Color c = Color.White.ColorWithAlpha(promptRetryRatio);
					Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ScreenRetry, new Vector2(promptRetry.InsideRect.X + 10, promptRetry.InsideRect.Y + 7), null, c, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, Statics.Depths.UI);
					// the spinny
					double diff = 2*(gameTime.TotalGameTime.TotalSeconds - promptRetryStart);
					// diff counts half-seconds since the start. The spinner turns only while the
					// truncated count is odd. For example, at 0.6 s the count is 1.2, truncated to
					// 1, and it spins; at 1.1 s it is 2.2, truncated to 2, and it stays still.
					double seconds = Math.Truncate(diff);
					if (seconds % 2 == 1) // 1, 3, 5, ..
					{
						// Turning at 2π radians per second over each half-second window makes half
						// a turn, then a half-second pause.
						promptRetryRot -=  2 * (float)(Math.PI * gameTime.ElapsedGameTime.TotalSeconds);
					}
					// The origin is the texture's center, so the spinner rotates in place. Its
					// position is offset by half the texture height to match.
					Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ScreenRetry2, new Vector2(promptRetry.InsideRect.X + 110,promptRetry.InsideRect.Y + 15 + Statics.Textures.ScreenRetry2.Height / 2), null, c, promptRetryRot, new Vector2(Statics.Textures.ScreenRetry2.Width / 2, Statics.Textures.ScreenRetry2.Height / 2), 1, SpriteEffects.None, Statics.Depths.UI);
				}

				// Same for endLevelPrompt
				if (GameState.EndLevel && Statics.ship.Enabled && !FadeToBlackTimer.Started)
				{
					// Same restart logic as the retry prompt. This one shows at level end while
					// the ship is enabled and no fade to black is running.
					if (promptEndLevelRatio <= 0.0f)
					{
						promptEndLevelStart = gameTime.TotalGameTime.TotalSeconds;
						promptEndLevelRatio = 0.0f;
						promptEndLevelRot = 0.0f;
					}
					if (promptEndLevelRatio < 1.0f)
					{
					    // Same ramp as the retry prompt: the large increment argument applies for
					    // the first second after promptEndLevelStart, then 30.
					    promptEndLevelRatio = Updates.gameTime.TotalGameTime.TotalSeconds < promptEndLevelStart + 1 ?
					        Utils.incrementRatio(promptEndLevelRatio, 3000000) :
					        Utils.incrementRatio(promptEndLevelRatio, 30);
					}
				}
				else
					if (promptEndLevelRatio > 0.0f)
						promptEndLevelRatio = Utils.decrementRatio(promptEndLevelRatio, 30);

				// Drawn like the retry prompt, but with the end-level label and the spinner moved
				// to the right to fit the wider box.
				if (promptEndLevelRatio > 0.0f)
				{
					promptEndLevel.Draw(promptEndLevelRatio);
					// the label
					Color c = Color.White.ColorWithAlpha(promptEndLevelRatio);
					Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ScreenEndLevel, new Vector2(promptEndLevel.InsideRect.X + 30, promptEndLevel.InsideRect.Y + 7), null, c, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, Statics.Depths.UI);
					// the spinny
					double diff = 2 * (gameTime.TotalGameTime.TotalSeconds - promptEndLevelStart);
					// Same half-second on/off spin timing as the retry spinner, measured from
					// promptEndLevelStart.
					double seconds = Math.Truncate(diff);
					if (seconds % 2 == 1) // 1, 3, 5, ..
					{
						promptEndLevelRot -= 2 * (float)(Math.PI * gameTime.ElapsedGameTime.TotalSeconds);
					}
					Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ScreenRetry2, new Vector2(promptEndLevel.InsideRect.X + 130, promptEndLevel.InsideRect.Y + 15 + Statics.Textures.ScreenRetry2.Height / 2), null, c, promptEndLevelRot, new Vector2(Statics.Textures.ScreenRetry2.Width / 2, Statics.Textures.ScreenRetry2.Height / 2), 1, SpriteEffects.None, Statics.Depths.UI);
				}

				// Draw FPS
				if (Game1.fps != null)
				{
					// fps is only non-null when the frame counter exists. Otherwise this draw is
					// skipped.
					Game1.fps.render(gameTime);
				}

				// Draw the 'splash' if content is not finished
				if (!ContentLoad.Finished)
				{
					// The splash replaces the level while content loads. Each such frame pushes
					// splashEndTime forward, so the menu slide starts from the last loading frame.
					Statics.draw2D.SpriteBatch.Draw(Game1.splash, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0);
					// The splash ends 0.2 seconds after the current game time.
					splashEndTime = gameTime.TotalGameTime.TotalSeconds + 0.2;
				}
				else
				{
					Statics.ship.Draw(gameTime);
					Statics.levelDrawer.Draw(gameTime);
					// Draw objects
					foreach (Obj o in Statics.objects)
						o.Draw(gameTime);
					LoadScreen.Draw();
				}
				Statics.draw2D.SpriteBatch.End();
			}
		}

		/// <summary>
		/// Runs inside the sprite batch opened by DrawMenus. GameState.InSubMenu decides whether
		/// the info screen opens or closes. While it is visible, the info screen's selection
		/// decides which sub-screen opens.
		/// </summary>
		private static void DrawInfoScreen()
		{
			if (GameState.InSubMenu)
			{
				// The info screen is re-enabled only from the closing or disabled states, so a
				// screen that is already opening isn't restarted.
				if (infoScreen.state == Screen.State.GOING_DOWN ||
				    infoScreen.state == Screen.State.DISABLED)
				    infoScreen.Enable();
			}
			else
				infoScreen.DisableIfNecessary();
			// Everything below runs while the info screen is visible or still animating out.
			if (infoScreen.state != Screen.State.DISABLED)
			{
				infoScreen.Update(Updates.gameTime);
				infoScreen.render(Statics.draw2D, Updates.gameTime);

				// Both background panels follow the info screen's transition position, so they
				// fade with it.
				infoBG.Draw(infoScreen.TransitionPosition);
				menuBG.Draw(infoScreen.TransitionPosition);
				// We need to enable the subscreen when we go to the sub screen
				switch (infoScreen.Selection)
				{
					// Selection 0 opens credits, 1 the other-games screen, 2 music and 5 quit. A
					// sub-screen is enabled only if it isn't already opening or open.
					case 0:
						if (creditScreen.state != Screen.State.GOING_UP && creditScreen.state != Screen.State.ENABLED)
							creditScreen.Enable();
						break;
					case 1:
						if (otherGamesScreen.state != Screen.State.GOING_UP && otherGamesScreen.state != Screen.State.ENABLED)
							otherGamesScreen.Enable();
						break;
					case 2:
						if (musicScreen.state != Screen.State.GOING_UP && musicScreen.state != Screen.State.ENABLED)
							musicScreen.Enable();
						break;
                    case 5:
                        if (quitScreen.state != Screen.State.GOING_UP && quitScreen.state != Screen.State.ENABLED)
                            quitScreen.Enable();
                        break;
				}
				// and disable it when we don't
				if (infoScreen.Selection != 0 || 
				    infoScreen.state == Screen.State.GOING_DOWN || 
				    infoScreen.state == Screen.State.DISABLED)
					creditScreen.DisableIfNecessary();
				// Leaving the other-games entry, or closing the info screen, also stops the video.
				// Setting currentVideo to -1 makes the next visit start playback again.
				if (infoScreen.Selection != 1 || 
				    infoScreen.state == Screen.State.GOING_DOWN || 
				    infoScreen.state == Screen.State.DISABLED)
				{
					otherGamesScreen.DisableIfNecessary();
					if (vPlayer.State != MediaState.Stopped)
					{
						// Looping is turned off before Stop.
						vPlayer.IsLooped = false;
						vPlayer.Stop();
						currentVideo = -1;
					}
				}
				// The music screen closes when its entry isn't selected or the info screen is
				// closing.
				if (infoScreen.Selection != 2 || 
				    infoScreen.state == Screen.State.GOING_DOWN || 
				    infoScreen.state == Screen.State.DISABLED)
					musicScreen.DisableIfNecessary();
				// The quit screen closes under the same rule for selection 5.
				if (infoScreen.Selection != 5 ||
				    infoScreen.state == Screen.State.GOING_DOWN ||
				    infoScreen.state == Screen.State.DISABLED)
					quitScreen.DisableIfNecessary();
				// Each sub-screen is updated and rendered for as long as HasToBeDrawn holds, so it
				// can finish its closing animation.
				if (creditScreen.HasToBeDrawn)
				{
					creditScreen.Update(Updates.gameTime);
					creditScreen.render(Statics.draw2D, Updates.gameTime);
				}
				if (musicScreen.HasToBeDrawn)
				{
					musicScreen.Update(Updates.gameTime);
					musicScreen.render(Statics.draw2D, Updates.gameTime);
				}
				if (quitScreen.HasToBeDrawn)
				{				    
                    // While an exit is deferred, the selected-entry color becomes black and the
                    // quit screen still updates but is not rendered.
                    if (Callbacks.DeferredExit)
					    MenuScreen.colorStringSelected = Color.Black;
					quitScreen.Update(Updates.gameTime);
					if (!Callbacks.DeferredExit)
						quitScreen.render(Statics.draw2D, Updates.gameTime);
					// to finish, we draw the purchase button separately on top of everything
				    if (Trial.IsTrial && quitScreen.state != Screen.State.GOING_DOWN)
				    {
						Color c = Color.White;
                        // The purchase overlay fades with the quit screen. A transition position
                        // of 0.5 gives alpha (byte)(0.5 × 255) = 127.
                        c.A = (byte)(quitScreen.TransitionPosition * 0xff);
						Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ScreenPurchase, new Vector2(357, 160), 
					                                null, c, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.001f);
						// The purchase button is added only when this player index can purchase.
						// The end-trial button is added only when the trial has ended.
						if (Trial.UserCanPurchase(Statics.input.PlayerIndex))
						{
							Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ButtonPurchase, new Vector2(597, 154), 
						                                null, c, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.001f);
						}
				        if (Game1.EndTrial)
				        {
							Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ButtonEndTrial, new Vector2(701, 259), 
						                                null, c, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.000001f);
				        }
				    }
				}
				// The other-games screen draws its description, price text and video below and
				// beside the selector.
				if (otherGamesScreen.HasToBeDrawn)
				{
					otherGamesScreen.Update(Updates.gameTime);
					otherGamesScreen.render(Statics.draw2D, Updates.gameTime);
					// Draw current video
					string text;
					// Choice values 0 to 3 come from the four entries built in InitializeMenus.
					// Any other value throws.
					switch (otherGamesScreen.entries[0].choiceValue)
					{
                        case 0: text = descPool; break;
                        case 1: text = descMissile; break;
                        case 2: text = descGC; break;
                        case 3: text = descSlamDunk; break;
						default: throw new NotImplementedException();
					}
					Statics.draw2D.SpriteBatch.DrawString(Statics.FontSmall, text, new Vector2(otherGamesScreen.Overlay.X - 65,
						otherGamesScreen.Overlay.Y + 350), Color.Black.ColorWithAlpha(otherGamesScreen.TransitionPosition));
					// The price number is picked by the choice: one value for choice 2 and another
					// for the rest. The text is drawn at 0.9 scale and fades with the screen.
					Statics.draw2D.SpriteBatch.DrawString(Statics.draw2D.Font, (otherGamesScreen.entries[0].choiceValue == 2 ? "240" : "80") + 
						"  Microsoft  Points", new Vector2(otherGamesScreen.Overlay.X - 65,
						otherGamesScreen.Overlay.Y + 580), Color.Red.ColorWithAlpha(otherGamesScreen.TransitionPosition), 0.0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0.0f);
					// Playback starts only while the other-games entry is selected on an open info
					// screen, and only when the choice differs from currentVideo. Switching
					// choices switches the looped video, indexed into Statics.Videos by choice
					// value.
					if (infoScreen.Selection == 1 && infoScreen.state != Screen.State.GOING_DOWN && infoScreen.state != Screen.State.DISABLED &&
					    currentVideo != otherGamesScreen.entries[0].choiceValue)
					{
						vPlayer.IsLooped = true;
						vPlayer.Play(Statics.Videos[otherGamesScreen.entries[0].choiceValue]);
						currentVideo = otherGamesScreen.entries[0].choiceValue;
					}
					if (vTexture != null)
					{
						// The video is drawn into a fixed 500×281 rectangle, fading with the
						// screen.
						Statics.draw2D.SpriteBatch.Draw(vTexture, new Rectangle(720, 360, 500, 281), 
						                                Color.White.ColorWithAlpha(otherGamesScreen.TransitionPosition));
					}
				}
			}
		}

		/// <summary>
		/// Returns false before InitializeMenus has created the screen.
		/// </summary>
		public static bool OtherGamesScreenHasToBeDrawn => otherGamesScreen != null && otherGamesScreen.HasToBeDrawn;

        /// <summary>
        /// After the trial has ended, only Start is handled. Every other action is ignored.
        /// </summary>
        public static void InfoScreenHandleInput(Utils.Input.ActionMenu a)
		{
            if (Game1.EndTrial && a != Utils.Input.ActionMenu.Start) return;
			switch (a)
			{
				// Up and Down move through the info entries with the menu sound.
				case Utils.Input.ActionMenu.Up:
				case Utils.Input.ActionMenu.Down:
					Audio.PlaySFX(Audio.SFXID.Menu);
					infoScreen.HandleInput(a);
					break;
				// B only clears InSubMenu. DrawInfoScreen sees the cleared flag on its next call
				// and closes the info screen.
				case Utils.Input.ActionMenu.B:
					Audio.PlaySFX(Audio.SFXID.Menu);
					GameState.InSubMenu = false;
					break;
                // Left and Right go to the sub-screen of the current selection. For music, the new
                // choice value is applied at once through Callbacks.ChangeMusic, with choice 1
                // passed as true.
                case Utils.Input.ActionMenu.Left:
                case Utils.Input.ActionMenu.Right:
                    switch (infoScreen.Selection)
                    {
                        case 1:
                            otherGamesScreen.HandleInput(a);
                            Audio.PlaySFX(Audio.SFXID.Menu);
                            break;
                        case 2:
                            musicScreen.HandleInput(a);
                            Callbacks.ChangeMusic(musicScreen.entries[0].choiceValue == 1, false);
                            break;
                        case 5:
                            quitScreen.HandleInput(a);
                            break;
                    }
                    break;
				// With selection 5 (the quit entry), Start calls Callbacks.Exit.
				case Utils.Input.ActionMenu.Start:
					// They're handled directly in the class
					if (infoScreen.Selection == 5)
						Callbacks.Exit(Updates.gameTime);
					break;
			}
		}

		/// <summary>
		/// Draws the whole menu frame in one back-to-front batch. DrawInfoScreen and DrawMenuLink
		/// draw into it before it ends.
		/// </summary>
		private static void DrawMenus()
		{
			// Nothing is drawn until Updates.gameTime exists, since most of the timing below reads
			// it.
			if (Updates.gameTime == null)
				return;
			// levelChoosePositions doubles as the initialized flag. InitializeMenus fills it and
			// creates every screen, so the first menu frame sets everything up.
			if (levelChoosePositions == null)
				InitializeMenus();

			// FaceCam is updated before the batch opens and drawn near the end of it.
			FaceCam.Instance.Update(Updates.gameTime);
			
			Statics.draw2D.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);

            // The purchase button fades out as the info screen comes in. It is drawn with 1 −
            // TransitionPosition and skipped once that position reaches 1.
            if (Statics.input.PadIndexFound && Trial.IsTrialAndCanPurchase(Statics.input.PlayerIndex) && infoScreen.TransitionPosition != 1.0f)
			{
				buttonPurchase.Draw(1.0f - infoScreen.TransitionPosition);
			}

            // Prompt for unlocked chaos
		    if (PromptUnlockedModeEnabled && !FadeToBlackTimer.Started)
		    {
		        // On a prompt's first frame, if everything is finished, the box is rebuilt with
		        // the final-screen texture in place of the unlocked-mode one.
		        if (PromptUnlockedModeRatio == 0.0f && Progression.IsEverythingFinished)
		        {
		            promptUnlockedMode = new UIBoxCustomTexBG(new Point(371, 160), 0.001f, 2, 
		                Color.White, Statics.Textures.ScreenFinal);
		        }
		        // The ratio keeps rising while enabled. It falls only after
		        // PromptUnlockedModeEnabled is cleared.
		        PromptUnlockedModeRatio = Utils.incrementRatio(PromptUnlockedModeRatio, 30);
		    }
            // decrementRatio also runs while the ratio is already 0.
            if (!PromptUnlockedModeEnabled)
                PromptUnlockedModeRatio = Utils.decrementRatio(PromptUnlockedModeRatio, 30);

            // promptUnlockedMode is drawn only while the ratio is above 0.
            if (PromptUnlockedModeRatio > 0.0f)
		    {
                // The prompt box fades with PromptUnlockedModeRatio.
                promptUnlockedMode.Draw(PromptUnlockedModeRatio);
		        // if everything is finished, draw centered piece of texture
                if (!Progression.IsEverythingFinished)
                {
                    // While modes remain, the name at index MaxModeUnlocked − 1 is drawn at y 444,
                    // and the one at index MaxModeUnlocked − 2 at y 300, each in the color of the
                    // following mode. When everything is finished, only index MaxModeUnlocked − 1
                    // is drawn, at y 315. Each name gets a black shadow 2 pixels left and down.
                    // The −2 index needs MaxModeUnlocked to be at least 2.
                    GameState.ModeNames[(int)Progression.MaxModeUnlocked - 1].DrawCentered(
		                    new Point(648, 444), GameState.ModeColorFromParameter(Progression.MaxModeUnlocked) * PromptUnlockedModeRatio);
                    // also shadow
                    GameState.ModeNames[(int)Progression.MaxModeUnlocked - 1].DrawCentered(
                                new Point(646, 446), Color.Black * PromptUnlockedModeRatio, 0.0001f);
                }
                // draw unlocked        
                GameState.ModeNames[(int)Progression.MaxModeUnlocked - (Progression.IsEverythingFinished ? 1 : 2)].DrawCentered(
                            new Point(648, 300 + (Progression.IsEverythingFinished ? 15 : 0)), GameState.ModeColorFromParameter(
                                (GameState.ModeType)((int)Progression.MaxModeUnlocked - (Progression.IsEverythingFinished ? 0 : 1)))
                            * PromptUnlockedModeRatio);
                // also shadow
                GameState.ModeNames[(int)Progression.MaxModeUnlocked - (Progression.IsEverythingFinished ? 1 : 2)].DrawCentered(
                            new Point(646, 302 + (Progression.IsEverythingFinished ? 15 : 0)), Color.Black * PromptUnlockedModeRatio, 0.0001f);
		    }

            // Prompt that appeared at finishing world mode
            if (Statics.input.PadIndexFound && GameState.ModeIsPrompted && ModeRatio < 1.0f)
                ModeRatio = Utils.incrementRatio(ModeRatio, 30);
            else
                if (!GameState.ModeIsPrompted && ModeRatio > 0.0f)
                    ModeRatio = Utils.decrementRatio(ModeRatio, 10);
            // The mode chooser appears only when a mode beyond Normal is unlocked. It rises with
            // step 30 while prompted and falls with the slower step 10 afterwards.
            if (ModeRatio > 0.0f)
            {
                switch (Progression.MaxModeUnlocked)
                {
                    // When MaxModeUnlocked is Normal, nothing is drawn.
                    case GameState.ModeType.Normal: break;
                    default:
                        // The mode chooser panel is anchored at (66, 275).
                        Point p = new Point(66, 275);
                        Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ModeChooser, new Vector2(p.X, p.Y), null, Color.White * ModeRatio, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.1f);
                        // The current mode name is centered 130 pixels right of and 95 pixels
                        // below the panel's corner.
                        GameState.ModeName.DrawCentered(new Point(p.X + 130, p.Y + 95), GameState.ModeColor * ModeRatio, 0.05f);
                        break;
                }
            }

			// Draw title (after video, as it can overlap with the video)
			Statics.draw2D.SpriteBatch.Draw(Statics.Textures.GameName, new Vector2(66, 100), null, Color.White * (1.0f - infoScreen.TransitionPosition),
				0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.01f);

			// Draw splash
			Statics.draw2D.SpriteBatch.Draw(Game1.splash, 
				Vector2.UnitX * 1280 * MathHelper.SmoothStep(0.0f, 1.0f, splashRatio), 
				null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0);

			// The info screen and its sub-screens draw here, inside this batch.
			DrawInfoScreen();
			      
			// fadeToBlack
			// must be drawn before, so it always stays up
    		// draw even if not enabled, so items could fade out even in menus
            if (FadeToBlackTimer.Started)
            {
                // This ratio comes from the same FadeToBlackTimer that the in-game branch of Draw
                // uses.
                float ratio = (float)FadeToBlackTimer.ElapsedRatio(Updates.gameTime);
                // A deferred exit fades around the screen center using the raw ratio.
                if (Callbacks.DeferredExit)
                {
                    // Here FadeToBlack.FadeRectangle is called with the raw ratio, centered on the
                    // screen.
                    FadeToBlack.FadeRectangle(Statics.draw2D, Statics.draw2D.ScreenSize / 2.0f, ratio, 0);
                }
                else
                    if (ratio >= 0.5f)
                {
                    // Otherwise, only the second half of the timer is used, mapped back down:
                    // ratio 0.5 gives 1, 0.75 gives 0.5, and 1 gives 0.
                    float newRatio = 1.0f - (ratio - 0.5f) * 2;
                    // The fade is centered on the selected level cell.
                    FadeToBlack.FadeRectangle(Statics.draw2D, levelChoosePositions[Updates.MenuSelection], newRatio, 0);
                }
                
            }

            // The level map fades out as the info screen comes in. a is 1 when the info screen is
            // fully hidden.
            float a;
		    a = 1.0f - infoScreen.TransitionPosition;
            // The same alpha tints the cell sprites and the ship cursor below.
            Color c = Color.White.ColorWithAlpha(a);

			// Draw choose menu
			// Because entries need to be drawn on a different timer (transitionTimer)
			// that should has an effect *even in menu disabled mode*
			// some tests are made both here and updated (after in this frame)
			// so it always shows the good state
			// this. is the only reason i can't use Screen Draw callback directly
			for (int i = 0; i < levelChoosePositions.Length; i++)
			{
				// Every cell sprite is drawn, but only unlocked cells get their number label.
				Statics.draw2D.SpriteBatch.Draw(Statics.Textures.LevelChoose.Tex, levelChoosePositions[i], null, c, 
					0.0f, Statics.Textures.LevelChoose.Origin, 1.0f, SpriteEffects.None, .03f);
				// Subtracting half the measured size centers the label on the cell. The extra unit
				// of Y moves it down 1 pixel.
				if (Progression.IsLevelUnlocked(i))
				{
					// center on origins
                    Statics.draw2D.SpriteBatch.DrawString(Statics.draw2D.Font, levelNames[i], 
						             levelChoosePositions[i] - levelNameSizes[i] / 2.0f + Vector2.UnitY * 1 ,
                        Color.Red.ColorWithAlpha(a), 0, Vector2.Zero, 1, 0, 0.02f);
				}
				// Each cell draws links to its down-neighbours only, so each edge is drawn once,
				// from its upper end.
				Point worlds = LinkedLevels(i, true);
				DrawMenuLink(i, worlds.X, a);
				// Each of the two linked indices is passed to DrawMenuLink separately.
				DrawMenuLink(i, worlds.Y, a);
			}
			// The cursor and selection overlay are drawn only once a controller is found.
			if (Statics.input.PadIndexFound)
			{
				// Draw cursor
				Vector2 offset = -Vector2.UnitX * 50;
				// By default the ship sits 50 pixels left of its position, rotated a quarter turn,
				// at full size.
				float angle = MathHelper.PiOver2;
				float scale = 1.0f;
				// During the menu-off transition, the offset moves from (−50, 0) to (10, 0) on the
				// squared ratio. For example, half the elapsed time gives 0.25.
				if (GameState.TransitionMenuOff)
				{
					// we use x^2 as a ratio
					// so our animation speeds up towards the end
					float ratio = (float)Math.Pow(GameState.TransitionMenuTimer.ElapsedRatio(Updates.gameTime), 2);
					// Utils.LerpVector2 moves the offset from (−50, 0) toward (10, 0).
					offset = Utils.LerpVector2(offset, -offset / 5, ratio);
					// total is ratio − 0.25 clamped with clampRatio, so spin and shrink begin only
					// after a quarter of the squared ratio. The angle goes from π/2 to 7π/2, a
					// turn and a half, and the scale goes to 0.2.
					float total = Utils.clampRatio(ratio - 0.25f);
					angle = MathHelper.Lerp(angle, 7 * MathHelper.PiOver2, total);
					scale = MathHelper.Lerp(scale, 0.2f, total);
				}
				// The ship is rotated about its texture's center.
				Statics.draw2D.SpriteBatch.Draw(Statics.Textures.ship, 
					Updates.LevelChooseShipPos + offset, null, c,
					angle, new Vector2(Statics.Textures.ship.Width/2, Statics.Textures.ship.Height/2), 
					scale, SpriteEffects.None, 0.01f);
				
				// The pulsing overlay on the selected cell is drawn only while the selection is
				// still and the info screen is fully hidden.
				if (!Updates.MenuSelectionIsChanging && a == 1.0f)
				{
					// SmoothStep of PulsingRatio, measured from Updates.MenuSelectionChangeTime,
					// blends the overlay between white and red.
					Statics.draw2D.SpriteBatch.Draw(Statics.Textures.LevelChooseOverlay.Tex, 
						levelChoosePositions[Updates.MenuSelection], null, Utils.Lerp3Color(
						Color.White, Color.White, Color.Red, MathHelper.SmoothStep(0.0f, 1.0f, MaximinusGame.PulsingRatio(Updates.gameTime, 0.99f, Updates.MenuSelectionChangeTime))), 0.0f, Statics.Textures.LevelChooseOverlay.Origin, 1.0f, SpriteEffects.None, 0.02f);
				}
			}

			// FaceCam and LoadScreen draw last, inside the same batch.
			FaceCam.Instance.Draw(Updates.gameTime);

			LoadScreen.Draw();

			// This closes the batch opened above, after everything in it, including
			// DrawInfoScreen, has been drawn.
			Statics.draw2D.SpriteBatch.End();
		}

		// must be called after sb.Begin()
		private static void DrawMenuLink(int current, int son, float alpha)
		{
			// A son of −1 means no linked level. A link is drawn only if the son is unlocked or
			// half-unlocked by current. The single levelLink RoundLine is reset to the two cell
			// centers and drawn 2 wide in the mode color times alpha.
			if (son != -1)
			{
				if (Progression.IsLevelUnlocked(son) ||
				    Progression.IsLevelHalfUnlockedBy(son, current))
				{
					levelLink.Reset(levelChoosePositions[current], levelChoosePositions[son]);
					// if we want a glow mode we just apply an Add & decreasing alpha white color

					Statics.draw2D.Draw(levelLink, 2.0f, GameState.ModeColor * alpha, Updates.gameTime, "Glow");
				}
			}
		}

		/// <summary>
		/// Takes a 1-based cell number and writes slot cellNum − 1 in all three parallel arrays.
		/// Labels are two-digit numbers, such as 5 giving "05", except cell 23, which gets "?!".
		/// </summary>
		private static void BuildCell(int cellNum, Vector2 pos)
		{
			levelChoosePositions[cellNum - 1] = pos;
		    levelNames[cellNum - 1] = cellNum == InfoItemIndex ? "?!" : cellNum.ToString("00");
			levelNameSizes[cellNum - 1] = Statics.draw2D.Font.MeasureString(levelNames[cellNum - 1]);
		}

		// This will be called in level play => launch screens, so content shouldn't be already loaded
		private static void InitializeMenus()
		{
            // Construct prompt promptUnlockedMode
            promptUnlockedMode = new UIBoxCustomTexBG(new Point(371, 160), 0.001f, 2,
		                Color.White, Statics.Textures.ScreenUnlockedMode);

            // Construct buttonPurchase
            if (Trial.IsTrial)
            {
                // The purchase button exists only in trial mode. DrawMenus touches it only when
                // Trial.IsTrialAndCanPurchase also holds.
                buttonPurchase = new UIBoxCustomTexBG(new Point(70, 300), 0.1f, 2, 
                                                       Color.White, Statics.Textures.ButtonPurchaseItem);
            }

			// Construct infoScreen
			infoScreen = new MenuScreen(0, "", Statics.draw2D, AlignX.Left, false, 0, 30);
            // The info menu is pinned near the left edge. Its entries are numbered 0 to 3, with
            // separators after Music and Quit.
            infoScreen.RatioXOverride = 0.185f;
			infoScreen.AddEntry(infoText0, 0);
			infoScreen.AddEntry(infoText1, 1);
			infoScreen.AddEntry(infoTextMusic, 2);
			infoScreen.AddSeparator(2);
			infoScreen.AddEntry(infoText2, 3);
			infoScreen.AddSeparator(45);

			// Construct an info screen BG
			infoBG = new UIBoxColorBG(new Rectangle(infoScreen.Overlay.X + 195, infoScreen.Overlay.Y, 
			                                        infoScreen.Overlay.Width + 720, infoScreen.Overlay.Height),
			                          0.0001f, 2, Color.White, UIBGColor);
            // menuBG is the overlay's width plus 13 and its height minus 450, which makes a short
            // panel behind the menu list. infoBG starts 195 pixels right of the overlay and is 720
            // pixels wider.
            menuBG = new UIBoxColorBG(new Rectangle(infoScreen.Overlay.X, infoScreen.Overlay.Y, 
                                                    infoScreen.Overlay.Width + 13, infoScreen.Overlay.Height - 450),
                                       0.0001f, 2, Color.White, UIBGColor);

			// works a bit differently : displays the choices, and updates the game globals
			// Construct otherGamesScreen
            otherGamesScreen = new MenuScreen(0, "", Statics.draw2D, AlignX.Left, false);
            // The selector is placed by screen ratio. Its four choices are numbered 0 to 3, which
            // matches the description switch and the Statics.Videos index in DrawInfoScreen.
            otherGamesScreen.RatioXOverride = 0.64f;
            otherGamesScreen.RatioYOverride = 0.21f;
		    // The last argument, 0, is the default choice value.
		    otherGamesScreen.AddMultipleChoiceImageEntry("", 0,
		                                                 new List<MenuEntryValue<TextureWithName>>
		                                                     {
		                                                         new MenuEntryValue<TextureWithName>(0, new TextureWithName(Statics.Textures.PoolGame,
                                                                 "     8 BALL\nCHAMPION"),
                                                              Statics.draw2D.Font, 0, 0.8f, 1.0f),
                                                              new MenuEntryValue<TextureWithName>(1, new TextureWithName(Statics.Textures.MissileE, 
                                                                  "MISSILE\n ESCAPE"),
                                                              Statics.draw2D.Font, 1, 0.8f, 1.0f),
                                                              new MenuEntryValue<TextureWithName>(2, new TextureWithName(Statics.Textures.GlobeC, 
                                                                  "   GLOBE\nCLICKER"),
                                                              Statics.draw2D.Font, 2, 0.8f, 1.0f),
                                                              new MenuEntryValue<TextureWithName>(3, new TextureWithName(Statics.Textures.SlamD,
                                                                  "   AVATAR\nSLAM DUNK"),
                                                              Statics.draw2D.Font, 3, 0.8f, 1.0f)
                                                         }, 0);
            // Video volume is set once here, at 0.57, and applies to all four videos.
            vPlayer.Volume = 0.57f;
            // Construct quitmenu
            quitScreen = new MenuScreen(0, "", Statics.draw2D, AlignX.Left, false);
            // The quit, music and credits screens each hold a single entry and are placed to the
            // right by screen ratio.
            quitScreen.RatioYOverride = 0.18f;
			quitScreen.RatioXOverride = 0.6f;
			// The quit screen's one entry is the ScreenQuit texture.
			quitScreen.AddEntryValue(new MenuEntryValue<Texture2D>(0, Statics.Textures.ScreenQuit, Statics.draw2D.Font, 0));

			// Construct musicScreen
            musicScreen = new MenuScreen(0, "", Statics.draw2D, AlignX.Left, false);
            musicScreen.RatioYOverride = 0.18f;
            musicScreen.RatioXOverride = 0.6f;
            // The music toggle starts from Audio.SongStatus. InfoScreenHandleInput reads its
            // choice value back, where 1 means on.
            musicScreen.AddBooleanEntry("Music", 0, Audio.SongStatus);

		    // Construct credits menu
			creditScreen = new MenuScreen(0, "", Statics.draw2D, AlignX.Left, false);
            creditScreen.RatioXOverride = 0.6175f;
            creditScreen.RatioYOverride = 0.5f;
            // The credits entry is the ScreenCredits texture, with a null font.
            creditScreen.AddEntryValue(new MenuEntryValue<Texture2D>(0, Statics.Textures.ScreenCredits, null, 0));

			// Construct pauseBox
            Rectangle borderRect = new Rectangle(102, (Statics.draw2D.ScreenSizePoint.Y * 2) / 5, (Statics.draw2D.ScreenSizePoint.X * 2) / 10, (Statics.draw2D.ScreenSizePoint.Y * 2) / 10);
            // The pause box is computed from screen size: x at 102, y at 2/5 of the height, width
            // 2/10 of the width, height 2/10 of the height. On 1280×720 that is (102, 288, 256,
            // 144).
            pauseBox = new UIBox(borderRect, 0.01f, 2, Color.White);

			// Construct retryPrompt
            promptRetry = new UIBoxColorBG(new Rectangle(557, 330, 165, 160), Statics.Depths.UI, 2, Color.White, UIBGColor);

			// Construct endLevelPrompt
            promptEndLevel = new UIBoxColorBG(new Rectangle(557, 330, 200, 160), Statics.Depths.UI, 2, Color.White, UIBGColor);

			// Construct levelChooseMenu
			int totalBoxes = InfoItemIndex;
			// One slot per cell, InfoItemIndex (23) in total. Filling levelChoosePositions is also
			// what stops InitializeMenus from running a second time.
			levelChoosePositions = new Vector2[totalBoxes];
			levelNameSizes = new Vector2[totalBoxes];
			levelNames = new string[totalBoxes];
			Vector2 screenSize = Statics.draw2D.ScreenSize;
			// One RoundLine is created here and reused for every link through Reset.
			levelLink = new RoundLine(Vector2.Zero, Vector2.Zero);

			// Def : levelId[n] = 2^n + (level - 2^n + 1) * (2^n) => first at (0, posy), 2nd at (posx, posy)
			// so for example, level 5 => levelId[0] = 2^0 + (5 - 2^0 + 1) * (2^0)
			// This is the mess => it's hardcoded as f*** 
			for (int i = 0; i < 4; i++)
			{
				// Cells 1, 2, 4 and 8 form the top row, at 20% of the height, stepping 11% of the
				// width from 45%.
				BuildCell((int)Math.Pow(2, i), new Vector2(screenSize.X * (0.45f + i * 0.11f), screenSize.Y * 0.2f));
			}
			// counter gets 4, 2, 1 and then (int)2^−1 = 0 added, so the bottom row at 80% height
			// holds cells 15, 19, 21 and 22.
			int counter = 15;
			for (int i = 0; i < 4; i++)
			{
				BuildCell(counter, new Vector2(screenSize.X * (0.55f + i * 0.11f), screenSize.Y * 0.8f));
				counter += (int)Math.Pow(2, 2 - i);
			}
			for (int i = 0; i < 2; i++)
			{
				// Cells 3 and 7 sit at thirds of the way from cell 1 to cell 15. Cells 16 and 20
				// sit at thirds from cell 8 to cell 22.
				BuildCell(3+i*4, Utils.LerpVector2(levelChoosePositions[0], levelChoosePositions[14], (i+1) * 1.0f / 3));
				BuildCell(16+i*4, Utils.LerpVector2(levelChoosePositions[7], levelChoosePositions[21], (i + 1) * 1.0f / 3));
			}
			for (int i = 0; i < 2; i++)
			{
				// Cells 5 and 6 sit between cells 4 and 7, so this loop must run after the one
				// that places cell 7. Cells 17 and 18 sit between cells 16 and 19.
				BuildCell(5 + i, Utils.LerpVector2(levelChoosePositions[3], levelChoosePositions[6], (i + 1) * 1.0f / 3));
				BuildCell(17 + i, Utils.LerpVector2(levelChoosePositions[15], levelChoosePositions[18], (i + 1) * 1.0f / 3));
			}
			for (int i = 0; i < 6; i++)
			{
				// Cells 9 to 14 sit at sevenths of the way from cell 8 to cell 15, which gives all
				// 23 cells a position.
				BuildCell(9 + i, Utils.LerpVector2(levelChoosePositions[7], levelChoosePositions[14], (i+1) * 1.0f / 7));
			}
            // Rescue planet
            BuildCell(InfoItemIndex, levelChoosePositions[0] + Vector2.UnitX * -1 * 1280 * 0.11f);
		}

		/// <summary>
		/// Returns a cell's two linked array indices, with −1 for none. sensDown gives the cells
		/// below, otherwise the cells above. Index 0 and the info cell (index 22) link to each
		/// other, and index 21 has nothing below it. Indices outside 0 to 22 throw.
		/// </summary>
		public static Point LinkedLevels(int index, bool sensDown)
		{
			switch (index)
			{
				// Index 0 leads down to 1 and 2. Going up from it reaches the info cell,
				// InfoItemIndex − 1.
				case 0:
					return sensDown ? new Point(1, 2) : new Point(InfoItemIndex - 1, -1);
				case 1:
					return sensDown ? new Point(3, 4) : new Point(0, -1);
				case 2:
					return sensDown ? new Point(5, 6) : new Point(0, -1);
				case 3:
					return sensDown ? new Point(7, 8) : new Point(1, -1);
				case 4:
					return sensDown ? new Point(9, 10) : new Point(1, -1);
				case 5:
					return sensDown ? new Point(11, 12) : new Point(2, -1);
				case 6:
					return sensDown ? new Point(13, 14) : new Point(2, -1);
				case 7:
					// Pairs such as 7 and 8 share a single down-link, here 15, so the branches
					// merge toward index 21.
					return sensDown ? new Point(15, -1) : new Point(3, -1);
				case 8:
					return sensDown ? new Point(15, -1) : new Point(3, -1);
				case 9:
					return sensDown ? new Point(16, -1) : new Point(4, -1);
				case 10:
					return sensDown ? new Point(16, -1) : new Point(4, -1);
				case 11:
					return sensDown ? new Point(17, -1) : new Point(5, -1);
				case 12:
					return sensDown ? new Point(17, -1) : new Point(5, -1);
				case 13:
					return sensDown ? new Point(18, -1) : new Point(6, -1);
				case 14:
					return sensDown ? new Point(18, -1) : new Point(6, -1);
				case 15:
					// Going up, merged cells return both parents. For example, 15 goes up to 7 and
					// 8.
					return sensDown ? new Point(19, -1) : new Point(7, 8);
				case 16:
					return sensDown ? new Point(19, -1) : new Point(9, 10);
				case 17:
					return sensDown ? new Point(20, -1) : new Point(11, 12);
				case 18:
					return sensDown ? new Point(20, -1) : new Point(13, 14);
				case 19:
					return sensDown ? new Point(21, -1) : new Point(15, 16);
				case 20:
					return sensDown ? new Point(21, -1) : new Point(17, 18);
				case 21:
					// Index 21 is the last cell and has nothing below it.
					return sensDown ? new Point(-1, -1) : new Point(19, 20);
				case 22:
					// The info cell's only down-link is index 0. It has nothing above it.
					return sensDown ? new Point(0, -1) : new Point(-1, -1);
			}
			throw new NotImplementedException();
		}
	}
}
