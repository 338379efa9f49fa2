// Tests of the menu rules the info menu rests on (replacement of the maker's library, Maximinus.Menus).
using System;
using System.Collections.Generic;
using System.Reflection;
using Maximinus.Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Action = Maximinus.Utils.Input.ActionMenu;

namespace Space.Tests
{
    /// <summary>
    /// Tests MenuScreen on its own, without the game: time moves only through Update, and input
    /// arrives only through HandleInput.
    /// </summary>
    public class MenuTests
    {
        // Built as Draws.InitializeMenus builds the info menu: rows 0, 1, 2, two empty, 5, 45 empty.
        static MenuScreen InfoMenu()
        {
            // Quit sits on row 5 because the separator before it takes two rows, whatever number
            // is passed to AddEntry.
            var menu = new MenuScreen(0, "", null, AlignX.Left, false, 0, 30);
            menu.AddEntry("\nCredits", 0);
            menu.AddEntry("My Games", 1);
            menu.AddEntry("Music", 2);
            menu.AddSeparator(2);
            menu.AddEntry("Quit", 3);
            menu.AddSeparator(45);
            return menu;
        }

        static void Update(Screen screen, double seconds)
        {
            // Only the elapsed time matters to the transition, so the total time is left at zero.
            screen.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)));
        }

        static void Enabled(Screen screen)
        {
            screen.Enable();
            // Running one full TransitionTime leaves the screen ENABLED and accepting moves.
            Update(screen, Screen.TransitionTime);
        }

        [Fact]
        public void RowsAreCountedWithSeparatorsAndEmptyRowsAreSkipped()
        {
            MenuScreen menu = InfoMenu();
            // Enable opens the menu on DefaultSelection, here Quit.
            menu.DefaultSelection = 5;
            menu.Enable();
            Assert.Equal(5, menu.Selection);
            // Still fading in: the press that opened it moves nothing.
            menu.HandleInput(Action.Up);
            Assert.Equal(5, menu.Selection);
            Update(menu, Screen.TransitionTime);
            // Nothing but empty rows lies below Quit, so Down leaves it on 5.
            menu.HandleInput(Action.Down);
            Assert.Equal(5, menu.Selection);
            var seen = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                menu.HandleInput(Action.Up);
                seen.Add(menu.Selection);
            }
            // Up skips the empty rows 4 and 3, and at row 0 it stays there without wrapping.
            Assert.Equal(new[] { 2, 1, 0, 0 }, seen);
        }

        [Fact]
        public void AHeldPressMovesOneRowAndTheTrialEndStillReachesQuit()
        {
            MenuScreen menu = InfoMenu();
            Enabled(menu);
            var input = new TimerInputThreadStorageTests.TestInput();
            // Hold replaces Keyboard's private _keys, so the original value is kept here and put
            // back in finally.
            FieldInfo keysField = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
            object sdlKeys = keysField.GetValue(null);
            try
            {
                // While A is down, Callbacks.HandleThrust_Analog hands a Press on at every update.
                TimerInputThreadStorageTests.Hold(Keys.Space);
                for (int i = 0; i < 3; i++)
                {
                    input.GetCurrentState();
                    menu.HandleInput(Action.Press);
                    input.UpdatePreviousStates();
                }
                // Three updates with A held hand on three Presses, but only the first moves a row.
                Assert.Equal(1, menu.Selection);
                // Releasing A and running one more update clears the previous state, so no held
                // key leaks into later tests.
                TimerInputThreadStorageTests.Hold();
                input.GetCurrentState();
                input.UpdatePreviousStates();
            }
            finally
            {
                keysField.SetValue(null, sdlKeys);
            }

            // The trial end in Updates.Update, with A up, reaches Quit from the first row.
            menu.HandleInput(Action.Up);
            for (int i = 0; i < 3 && menu.Selection != 5; i++)
                menu.HandleInput(menu.Selection == 0 ? Action.MENU_SELECT : Action.MENU_BACK);
            Assert.Equal(5, menu.Selection);
        }

        [Fact]
        public void LeftAndRightCycleTheChoicesOfTheSelectedRow()
        {
            var music = new MenuScreen(0, "", null, AlignX.Left, false);
            music.AddBooleanEntry("Music", 0, true);
            Enabled(music);
            // The boolean entry starts true. Left toggles it to 0, Left again to 1, and Right back
            // to 0.
            music.HandleInput(Action.Left);
            Assert.Equal(0, music.entries[0].choiceValue);
            music.HandleInput(Action.Left);
            Assert.Equal(1, music.entries[0].choiceValue);
            music.HandleInput(Action.Right);
            Assert.Equal(0, music.entries[0].choiceValue);

            var games = new MenuScreen(0, "", null, AlignX.Left, false);
            var titles = new List<MenuEntryValue<TextureWithName>>();
            for (int i = 0; i < 4; i++)
                titles.Add(new MenuEntryValue<TextureWithName>(i, new TextureWithName(null, "T" + i), null, i, 0.8f, 1.0f));
            games.AddMultipleChoiceImageEntry("", 0, titles, 0);
            Enabled(games);
            // With four titles, Left from 0 wraps to 3, and two Rights go 3 to 0 to 1.
            games.HandleInput(Action.Left);
            Assert.Equal(3, games.entries[0].choiceValue);
            games.HandleInput(Action.Right);
            games.HandleInput(Action.Right);
            Assert.Equal(1, games.entries[0].choiceValue);

            var quit = new MenuScreen(0, "", null, AlignX.Left, false);
            quit.AddEntryValue(new MenuEntryValue<Texture2D>(0, null, null, 0));
            Enabled(quit);
            // With one choice only, Right stays on 0.
            quit.HandleInput(Action.Right);
            Assert.Equal(0, quit.entries[0].choiceValue);
        }

        [Fact]
        public void ScreensGoUpAndDownOverTheTransition()
        {
            MenuScreen menu = InfoMenu();
            // Disabling a menu that was never enabled keeps it DISABLED and not drawn.
            menu.DisableIfNecessary();
            Assert.Equal(Screen.State.DISABLED, menu.state);
            Assert.False(menu.HasToBeDrawn);

            menu.Enable();
            Assert.Equal(Screen.State.GOING_UP, menu.state);
            Update(menu, Screen.TransitionTime / 2);
            Assert.Equal(0.5f, menu.TransitionPosition, 3);
            Update(menu, Screen.TransitionTime);
            Assert.Equal(Screen.State.ENABLED, menu.state);
            Assert.Equal(1.0f, menu.TransitionPosition);

            menu.DisableIfNecessary();
            Assert.Equal(Screen.State.GOING_DOWN, menu.state);
            // A quarter of the way down, the position is 0.75. Enable then resumes going up from
            // 0.75 instead of starting again from 0.
            Update(menu, Screen.TransitionTime / 4);
            menu.Enable();
            Update(menu, 0);
            Assert.Equal(Screen.State.GOING_UP, menu.state);
            Assert.Equal(0.75f, menu.TransitionPosition, 3);

            menu.DisableIfNecessary();
            // A full TransitionTime going down brings the position to 0 and the state to DISABLED.
            Update(menu, Screen.TransitionTime);
            Assert.Equal(Screen.State.DISABLED, menu.state);
            Assert.Equal(0.0f, menu.TransitionPosition);
        }
    }
}
