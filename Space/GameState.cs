/*
 * Holds the global static game state: the chosen mode, with its flags, display name and color
 * derived from it, plus the menu, transition, freeze and end-of-level flags that decide when
 * input, gameplay and pausing are allowed. Mode values start at 1, so ModeInteger - 1 indexes
 * ModeNames, and the enum order and the list order must stay aligned. EndLevelCB sets EndLevel and
 * starts EndLevelTimer. Updates.Update polls that timer each frame and leaves the level once five
 * seconds have passed.
 */
using static Space.FaceCam;
using Maximinus;
using System;
using System.Collections.Generic;

namespace Space
{
    public class GameState
    {
        // the ids of lists match the gametype
        public enum ModeType
        {
            /// <summary>
            /// Numbering starts at 1; ModeName subtracts one, so Fragile (3) reads ModeNames[2],
            /// "Fragile".
            /// </summary>
            Normal = 1,
            FullThrottle,
            Fragile,
            /// <summary>
            /// Both combines the two modifiers, so IsFullThrottle and IsFragile each return true
            /// for it.
            /// </summary>
            Both
        };
        public static ModeType Mode = ModeType.Normal;

        public static bool IsFullThrottle
        {
            get
            {
                return (Mode == ModeType.FullThrottle || Mode == ModeType.Both);
            }
        }
        public static bool IsFragile
        {
            get
            {
                return (Mode == ModeType.Fragile || Mode == ModeType.Both);
            }
        }

        public static int ModeInteger
        {
            get
            {
                return (int)Mode;
            }
        }
        public static byte ModeByte
        {
            get
            {
                return (byte)Mode;
            }
        }

        public static List<Quote> ModeNames = new List<Quote>
        {
            new Quote("Normal"),
            new Quote("Full Throttle"),
            new Quote("Fragile"),
            new Quote("Full Throttle &\nFragile")
        };

        public static Quote ModeName
        {
            get
            {
                // A Mode outside 1..4 makes the index fall outside the four-entry list and throws.
                return ModeNames[ModeInteger - 1];
            }
        }
        public static Microsoft.Xna.Framework.Color ModeColor
        {
            get
            {
                return ModeColorFromParameter(Mode);
            }
        }

        public static Microsoft.Xna.Framework.Color ModeColorFromParameter(ModeType localMode)
        {
            switch (localMode)
            {
                case ModeType.Normal: return Microsoft.Xna.Framework.Color.White;
                case ModeType.FullThrottle: return Microsoft.Xna.Framework.Color.Red;
                case ModeType.Fragile: return new Microsoft.Xna.Framework.Color(58, 160, 255, 255);
                case ModeType.Both: return Microsoft.Xna.Framework.Color.Gold;
                // Reachable only for a value cast into ModeType that is none of the four members.
                default: throw new ArgumentOutOfRangeException("localMode");
            }
        }

        public static bool ModeIsPrompted
        {
            get
            {
                // True only on the top-level menu; once the info-screen submenu opens, the mode is
                // no longer prompted.
                return InMenu && !InSubMenu;
            }
        }

        public static bool MovementStarted = false;
        public static bool EndLevel = false;

        public static bool InMenu = false;
        public static bool InSubMenu = false;

        public static bool TransitionMenuOff = false;
        public static Timer TransitionMenuTimer = new Timer();

        public static bool Frozen = false;

        /// <summary>
        /// Input is blocked during level loading unless a menu is showing, during the menu-to-level
        /// transition, and while the load screen's disable timer runs.
        /// </summary>
        public static bool AllowAnyInput
        {
            get
            {
                // only allow input when the level has loaded and the timer has expired
                return (((!Levels.Loading || GameState.InMenu) && (!TransitionMenuOff)) && (!LoadScreen.DisableTimer.Started));
            }
        }

        public static bool GameplayAllowed
        {
            get
            {
                return AllowAnyInput && !Pawns.StartAnimPlaying;
            }
        }

        public static bool CanPause
        {
            get
            {
                // Pausing needs gameplay in progress: not in a menu, the ship moved and enabled,
                // no fade to black running, and the level not finished.
                return !InMenu && GameplayAllowed && MovementStarted && Statics.ship.Enabled && !Draws.FadeToBlackTimer.Started && !EndLevel;
            }
        }

        public static Timer EndLevelTimer = new Timer();

        public static void EndLevelCB()
        {
            // do level end animation
            Audio.PlaySFX(Audio.SFXID.ExitReached);
            EndLevel = true;
            // Sets the ship to full opacity and a white end color for the exit sequence.
            Statics.ship.alpha = 1.0f;
            Statics.ship.colorEnd = Microsoft.Xna.Framework.Color.White;
            Progression.FinishedLevel(Levels.Current);
            // Uses the game time stored by the last Updates.Update call, so it must run after that
            // has been set; the timer lasts 5 seconds.
            EndLevelTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, 5.0f);
        }
    }
}
