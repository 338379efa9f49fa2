/*
 * Runs the per-frame update that routes control to loading, menus or live gameplay, and holds the
 * shared GameTime that other static members read. Update saves progress when trial mode ends and
 * advances the trial-end prompt. It auto-pauses when focus or the pad is lost, drives the fade
 * transition, and then either updates the menus or updates every object, the ship and the camera.
 * The menu selection uses a 0.25 s timer: the setter starts it, and LevelChooseShipPos eases the
 * ship between level positions and commits the new selection once the timer ends. The file also
 * defines the Obj base for updated objects and two UIBox variants that draw a background after the
 * base box.
 */
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Space
{
    /// <summary>
    /// Base for the entries in Statics.objects; Updates.Update calls Update on each one during live
    /// gameplay, and subclasses override the empty methods.
    /// </summary>
    public class Obj
    {
        protected int id;
        protected float depth;

        public Obj(int id, float depth)
        {
            this.id = id;
            this.depth = depth;
        }

        public virtual void Update(GameTime gameTime)
        {

        }

        public virtual void Draw(GameTime gameTime)
        {

        }
    }


    public class Updates
    {
        public static List<ParticleSystem2D> ParticleSystems
        {
            get
            {
                return particleSystems;
            }
        }

        private static List<ParticleSystem2D> particleSystems = new List<ParticleSystem2D>();

        private static bool wasTrial = false;

        /// <summary>
        /// Initialize runs once, on registration; from then on the system is updated on every frame
        /// that is not frozen.
        /// </summary>
        public static void RegisterParticleSystem(ParticleSystem2D s)
        {
            particleSystems.Add(s);
            s.Initialize();
        }

        /// <summary>
        /// Resets each system but keeps it registered.
        /// </summary>
        public static void DiscardAllParticles()
        {
            foreach(ParticleSystem2D p in particleSystems)
            {
                p.Reset();
            }
        }

        /// <summary>
        /// Thrust state is cleared at the start of each frame, so it stays off unless something
        /// later in the frame turns it on.
        /// </summary>
        public static void Update(GameTime gameTimeValue, bool gameIsActive)
        {
            Statics.ship.IsThrustEngaged = false;
            Statics.ship.ThrustRatio = 0.0f;
            // not locked in trial anymore, save progress
            if (!Trial.IsTrial && wasTrial)
            {
                Progression.Save();
            }
            wasTrial = Trial.IsTrial;
            // update gameTime
            gameTime = gameTimeValue;
            // gameTime is assigned before this early return, so timers reading it stay current
            // even while content loads.
            if (!ContentLoad.Finished)
            {
                return;
            }
            if (GameState.EndLevel)
            {
                if (GameState.EndLevelTimer.Started)
                {
                    if (GameState.EndLevelTimer.IsFinished(gameTime))
                    {
                        // Stopping the timer first makes ButtonB run only once rather than on
                        // every later frame.
                        GameState.EndLevelTimer.Stop();
                        Callbacks.ButtonB();
                    }
                }
            }

            // start game after prompt
            if (Game1.EndTrial && Statics.input.PadIndexFound && !Statics.input.XboxButtonIsPushed(Microsoft.Xna.Framework.Input.Buttons.A))
            {
                // Advances one stage per frame while the condition holds: outside the menu it
                // calls ButtonBack; in the menu it opens the info-screen submenu with default
                // selection 5; after that it sends select when the selection is 0 and back
                // otherwise, until the selection reaches 5.
                if (GameState.InMenu || !Levels.Loading)
                {
                    if (!GameState.InMenu)
                    {
                        Callbacks.ButtonBack();
                    } else
                    // start game after timeout while not loading --->
                    {
                        if (!GameState.InSubMenu)
                        {
                            Draws.infoScreen.DefaultSelection = 5;
                            GameState.InSubMenu = true;
                        }
                        else
                        if (Draws.infoScreen.Selection != 5)
                        {
                            Draws.infoScreen.HandleInput((Draws.infoScreen.Selection == 0) ? Input.ActionMenu.MENU_SELECT : Input.ActionMenu.MENU_BACK);
                        }
                    }
                } 
            }
            // start game during the prompt (applies full version)
            if (Game1.EndTrialAndEndPromptPurchase && GameState.InSubMenu && !Callbacks.DeferredExit)
            {
                // Cancels the info-screen submenu while no deferred exit is pending.
                Draws.InfoScreenHandleInput(Input.ActionMenu.MENU_CANCEL);
            }
 
            if (GameState.CanPause && !GameState.Frozen)
            {
                // pause/ unpause the game - Callbacks.ButtonPause() will unpause the game
                // always pause the game if the game is no longer active
                if (!gameIsActive || Utils.IsXboxGuideActive || Statics.input.SinglePadDisconnected)
                {
                    Callbacks.ButtonPause();
                }
                
            }
            Statics.input.Update(gameTime);
            // update the particle systems
            if (!GameState.Frozen)
            {
                foreach (ParticleSystem2D ps in particleSystems)
                {
                    ps.Update(gameTime);
                }
            }
            // check the state of the transition animation
            if (Draws.FadeToBlackTimer.Started)
            {
                float ratio = (float)Draws.FadeToBlackTimer.ElapsedRatio(gameTime);
                // The menu is entered at the halfway point of the fade, and only while InMenu is
                // still false.
                if (ratio >= 0.5f && !GameState.InMenu)
                {
                    Callbacks.GotoMenusPart2();
                }
                if (ratio >= 1.0f)
                {
                    Draws.FadeToBlackTimer.Stop();
                }
            }
            // if the game is paused, control is passed to a different in-game routine
            if (GameState.InMenu)
            {
                UpdateMenus();
                Audio.Update();
                return;
            }
            // SlowMo -1 turns slow motion off; otherwise objects update only on frames divisible
            // by SlowMo, e.g. with 3 only frames 0, 3, 6 run, and audio still updates on the
            // skipped frames.
            if (GameState.Frozen || ((Game1.SlowMo != -1) && (MaximinusGame.CurrentFrame % Game1.SlowMo != 0)))
            {
                Audio.Update();
                return;
            }
            // update all game objects - if we get here, then the level is still playing            
            // update all game objects
            foreach (Obj o in Statics.objects)
            {
                o.Update(gameTime);
            }
            Statics.ship.Update(gameTime);
            Audio.Update();

            // The camera focus follows the ship after the ship's update in the same frame.
            Camera.UpdateFocus(Statics.ship.Position);
            Camera.Update(gameTime);
        }

        /// <summary>
        /// Set at the start of every Update call; the MenuSelection setter and LevelChooseShipPos
        /// read it.
        /// </summary>
        public static GameTime gameTime;

        /// <summary>
        /// menuSelection is the committed choice; newMenuSel is the target while menuSelTimer runs.
        /// </summary>
        private static int menuSelection = 0;
        private static int newMenuSel = -1;
        private static Timer menuSelTimer = new Timer();
        public static double MenuSelectionChangeTime = 0.0;

        public static bool MenuSelectionIsChanging
        {
            get
            {
                return menuSelTimer.Started;
            }
        }
        public static int MenuSelection
        {
            get
            {
                // During a change the target is returned, so callers see the new selection at
                // once.
                if (menuSelTimer.Started)
                {
                    return newMenuSel;
                }
                return menuSelection;
            }
            set
            {
                // MenuSelectionChangeTime is when the 0.25 s timer started here will end.
                MenuSelectionChangeTime = gameTime.TotalGameTime.TotalSeconds + 0.25;
                menuSelTimer.Reset(gameTime.TotalGameTime.TotalSeconds, 0.25f);
                newMenuSel = value;
            }
        }

        /// <summary>
        /// Reading this property commits a finished change: it stops the timer, stores newMenuSel,
        /// and recurses once, which returns the committed position because the timer is now
        /// stopped.
        /// </summary>
        public static Vector2 LevelChooseShipPos
        {
            get
            {
                if (menuSelTimer.Started)
                {
                    if (menuSelTimer.IsFinished(gameTime))
                    {
                        menuSelTimer.Stop();
                        menuSelection = newMenuSel;
                        return LevelChooseShipPos;
                    }
                    // Applying SmoothStep twice sharpens the easing: a ratio of 0.25 gives 0.156,
                    // then about 0.066, while 0.5 stays 0.5.
                    return Utils.LerpVector2(Draws.levelChoosePositions[menuSelection], Draws.levelChoosePositions[newMenuSel], MathHelper.SmoothStep(0.0f, 1.0f, MathHelper.SmoothStep(0.0f, 1.0f, (float)menuSelTimer.ElapsedRatio(gameTime))));
                }
                return Draws.levelChoosePositions[MenuSelection];
            }
        }

        /// <summary>
        /// Runs in place of the object updates while InMenu is set.
        /// </summary>
        private static void UpdateMenus()
        {
            Audio.MuteMusicTemp = Draws.OtherGamesScreenHasToBeDrawn;
            
            // fade out when going to exit the game
            // final exit
            if (Callbacks.DeferredExit && Draws.FadeToBlackTimer.RemainingRatio(gameTime) == 0.0f)
            {
                Callbacks.ExitEnd();
            }

            // intercept and disable ent animation when that is playing
            if (Pawns.StartTimer.Started)
            {
                Pawns.StartTimer.Stop();
            }
            // A locked selection falls back to 0, which goes through the setter and starts a new
            // 0.25 s change.
            if (!Progression.IsLevelUnlocked(MenuSelection))
            {
                MenuSelection = 0;
            }
            // The camera focus drifts by (1, 2) units on every menu frame.
            Camera.UpdateFocus(Camera.Focus + Vector2.UnitX * 1.0f +  Vector2.UnitY * 2.0f);
            // transitioning from the menu to level - only used for the 'modes' menu
            if (GameState.TransitionMenuOff && GameState.TransitionMenuTimer.IsFinished(gameTime))
            {
                GameState.TransitionMenuOff = false;
                GameState.InMenu = false;
                // Levels are numbered from 1, so selection 0 loads level 1.
                Callbacks.ChangeLevel(MenuSelection + 1);
            }
        }
    }

    public class UIBoxColorBG: UIBox
    {
        private Color bgCol;

        public UIBoxColorBG(Rectangle rect, float depth, int border, Color borderCol, Color bgCol):
                     base(rect, depth, border, borderCol)
        {
            this.bgCol = bgCol;
        }

        public override void Draw()
        {
            base.Draw();
            // The background fill is drawn at depth + 0.01 over the inner rectangle, and it fades
            // in with transitionRatio.
            UIBox.sb.Draw(UIBox.blankTex, insideRect, null, Utils.ColorWithAlpha(bgCol, transitionRatio), 0.0f, Vector2.Zero, SpriteEffects.None, this.depth + 0.01f);
        }
    }

    // a UIBox that is initialized with some bg texture
    public class UIBoxCustomTexBG : UIBox
    {
        private Texture2D BGTex;

        public SpriteEffects effects;
        public float Rotation;

        // will be drawn at the center
        private Vector2 offset;

        /// <summary>
        /// The box is the texture size plus the border plus 2 pixels; the offset is the texture's
        /// center and serves as the draw origin.
        /// </summary>
        public UIBoxCustomTexBG(Point startPos, float depth, int border, Color borderCol, Texture2D BGTex): base(new Rectangle(startPos.X, startPos.Y, BGTex.Width + border +2, BGTex.Height + border +2), depth, border, borderCol)
        {
            this.BGTex = BGTex;
            this.effects = SpriteEffects.None;
            this.Rotation = 0.0f;
            offset = new Vector2(BGTex.Width / 2, BGTex.Height / 2);
        }

        public void Draw(SpriteEffects effects)
        {
            // The effects value stays stored and applies to later plain Draw calls.
            this.effects = effects;
            this.Draw();
        }

        public override void Draw()
        {
            base.Draw();
            // center the box in the middle of the texture
            // so truncate the source rectangle
            Rectangle sourceRect = new Rectangle(0, 0, insideRect.Width, insideRect.Height);
            // The destination is the inner rectangle's center, and with the origin at the
            // texture's center this centers the texture; the source is cut to the inner size.
            Rectangle destRect = new Rectangle(insideRect.Center.X, insideRect.Center.Y, sourceRect.Width, insideRect.Height);
            UIBox.sb.Draw(BGTex, destRect, sourceRect, Color.White * transitionRatio, Rotation, offset, effects, this.depth + 0.01f);            
        }
    }
}
