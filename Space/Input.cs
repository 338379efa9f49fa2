/*
 * Turns gamepad buttons, sticks and triggers into game actions and passes them to Callbacks, Draws
 * and GameState. Update runs only after loading has finished and UpdatePre has accepted the frame.
 * It fires the pad-found event once, then stops early unless input is allowed. When it continues,
 * it reads the current state, handles input, and finally stores that state as the previous one.
 * ButtonEventTriggered picks the test per action. For ACTIVATE, it checks whether the mapped
 * button is held in the current state. For every other action, it checks whether the button was
 * released since the stored previous state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Maximinus;

namespace Space
{
    public class Input : InputV2
    {
        /// <summary>
        /// TURN_LEFT_DIGITAL and TURN_RIGHT_DIGITAL have no case in Mapping, so checking either of
        /// them throws.
        /// </summary>
        public enum Action
        {
            EXIT,
            ACTIVATE,
            BUTTON_X,
            BUTTON_Y,
            TURN_LEFT_DIGITAL,
            TURN_RIGHT_DIGITAL,
            PAUSE,
            BUTTON_B,
            MODE_INCR,
            MODE_DECR
        }

        /// <summary>
        /// Stays false until the first Update that gets past the load and UpdatePre checks. It
        /// makes EventPadFound fire only once per Input instance.
        /// </summary>
        private bool started;

        public Input()
        {
            // The result is discarded. Because ACTIVATE is press-based, this call only reads the
            // player's current pad state.
            ButtonEventTriggered(PlayerIndex.One, Action.ACTIVATE);
        }

        private static Buttons Mapping(Action action)
        {
            switch (action)
            {
                case Action.EXIT: return Buttons.Back;
                case Action.ACTIVATE: return Buttons.A;
                case Action.BUTTON_X: return Buttons.X;
                case Action.BUTTON_Y: return Buttons.Y;
                case Action.PAUSE: return Buttons.Start;
                case Action.BUTTON_B: return Buttons.B;
                case Action.MODE_INCR: return Buttons.RightShoulder;
                case Action.MODE_DECR: return Buttons.LeftShoulder;
            }
            // Any action without a button case ends up here, including the two digital turn
            // actions.
            throw new System.Exception("action not supported "+action);
        }

        /// <summary>
        /// Only ACTIVATE is level-triggered. Holding A for 10 frames reports true 10 times. Holding
        /// B for 10 frames reports true once, on the frame it is let go.
        /// </summary>
        public static Utils.Input.PressOrRelease IsActionOnPressOrRelease(Action action)
        {
            switch (action)
            {
                case Action.ACTIVATE: return Utils.Input.PressOrRelease.Press;
            }
            return Utils.Input.PressOrRelease.Release;
        }
        /// <summary>
        /// digital button fires derived event
        /// </summary>
        /// <param name="pIndex"></param>
        private bool ButtonEventTriggered(PlayerIndex pIndex, Action action)
        {
            if (IsActionOnPressOrRelease(action) == Utils.Input.PressOrRelease.Press)
            {
                return isPressed(Multiplayer.CurrentState(pIndex), Mapping(action));
            }
            else
            {
                return justReleased(Multiplayer.CurrentState(pIndex), Multiplayer.PreviousState(pIndex), Mapping(action));
            }
        }

        public void Update(GameTime gameTime)
        {
            if (!ContentLoad.Finished) { return; }

            // If UpdatePre returns false, nothing below runs, including the storing of previous
            // states.
            if (!UpdatePre(gameTime)) { return; }

            if (!started)
            {
                Callbacks.EventPadFound(gameTime);
                started = true;
            }

            // When input is disallowed, the method returns before UpdatePreviousStates, so the
            // previous states are not updated for that frame.
            if (!GameState.AllowAnyInput) { return; }

            GetCurrentState();

            HandleInput(gameTime);

            // This must run after HandleInput, so that release checks in this frame compare
            // against last frame's state and not against the current one.
            UpdatePreviousStates();
        }

        private void HandleInput(GameTime gameTime)
        {
            // A pending deferred exit ignores all input for the frame.
            if (Callbacks.DeferredExit) { return; }
            //we have to track input from the player who created
            //the game - pIndex will be set in the callbacks
            PlayerIndex pIndex = PlayerIndex;

            //if we are in "new mode" prompt, disable it
            if (GameState.InMenu && Draws.PromptUnlockedModeEnabled)
            {                
                //posssibility to change mode to new
                if (ButtonEventTriggered(pIndex, Action.BUTTON_B))
                {
                    // While the unlocked-mode prompt is shown, the return below skips every other
                    // action, whether or not B was pressed.
                    Draws.PromptUnlockedModeEnabled = false;
                    GameState.Mode = Progression.MaxModeUnlocked;
                }
                return;
            }

            if (!Game1.EndTrial)
            {
                if (ButtonEventTriggered(pIndex, Action.EXIT))
                {
                    Callbacks.ButtonBack();
                }
            }
            //thrust
            //digital takes precedence if applicable
            Callbacks.HandleThrust_Analog(
                ButtonEventTriggered(pIndex, Action.ACTIVATE) ? 1 : 0);
            // Thrust is reported twice every frame. First comes 1 or 0 from A, then the sum of
            // both triggers capped at 1. For example, triggers at 0.7 and 0.6 give 1.0. The
            // triggers come from padState, not from the per-player state used elsewhere.
            Callbacks.HandleThrust_Analog(System.Math.Min(1.0f, padState.Triggers.Right + padState.Triggers.Left));

            if (GameState.InSubMenu)
            {
                foreach (Utils.Input.ActionMenu b in Utils.Input.ActionMenuArray)
                {
                    // Inside a sub-menu, each menu action goes through the base class overload and
                    // is passed to the info screen. Stick and D-pad directions are not sent.
                    if (base.ButtonEventTriggered(b))
                    {
                        Draws.InfoScreenHandleInput(b);
                    }
                }
            }
            else
            {
                //handle direction here
                Callbacks.HandleDirection(Multiplayer.CurrentState(pIndex).ThumbSticks.Left);
                // Both thumbsticks and the D-pad each call HandleDirection, so it is called three
                // times per frame.
                Callbacks.HandleDirection(Multiplayer.CurrentState(pIndex).ThumbSticks.Right);
                Callbacks.HandleDirection(DPadVectorStatic(Multiplayer.CurrentState(pIndex)));
            }
            //pause button
            if (ButtonEventTriggered(pIndex, Action.PAUSE))
            {
                Callbacks.ButtonPause();
                
            }


            //Both X button and B button handle gamestates before
            //discerning on whether the screen is opened or not -> causes
            //dissociate screen closing/opening and module activated
            //although A, BACK and START buttons and left/right use callbacks already
            if (ButtonEventTriggered(pIndex, Action.BUTTON_B))
            {
                Callbacks.ButtonB();
            }

            //Y button
            if (ButtonEventTriggered(pIndex, Action.BUTTON_Y))
            {
                Callbacks.ButtonY();
            }

            if (GameState.ModeIsPrompted)
            {
                // Both shoulder flags go together, and each one is true only on the frame its
                // button is released.
                Callbacks.ChangeMode(ButtonEventTriggered(pIndex, Action.MODE_INCR), ButtonEventTriggered(pIndex, Action.MODE_DECR));
            }

            if ((Draws.ShouldDrawPurchaseOnQuit) || (GameState.InMenu && !GameState.InSubMenu))
            {
                // The trial and marketplace calls use playerIndex, not pIndex. On this path, a
                // single Y release fires both ButtonY above and the marketplace call.
                if (Trial.IsTrialAndCanPurchase(playerIndex))
                {
                    if (ButtonEventTriggered(pIndex, Action.BUTTON_Y))
                    {
                        Utils.ShowMarketPlace_DontRaiseException(playerIndex);
                    }
                }
            }
        }
    }
}
