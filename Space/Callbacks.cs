/*
 * Input and game-flow callbacks that read and write static state shared with GameState, Updates,
 * Draws, Statics, Pawns and Progression. Most handlers branch on GameState.InMenu: in the menu
 * they move the level selection or open the sub-menu, and in play they drive the ship.
 * LevelLoadingFinished rebuilds all pawns from Levels.CurrentLevel, and ButtonY calls it again to
 * restart a level. Exit and GotoMenus start Draws.FadeToBlackTimer, while ExitEnd and
 * GotoMenusPart2 carry out the actual switch.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Utils = Maximinus.Utils;
using Maximinus;
using Maximinus.Threading;

namespace Space
{
	public class Callbacks
	{
		/// <summary>
		/// Scratch buffer for the four neighbour level indices. It is reused on every stick move,
		/// so no array is allocated per call, and an entry of -1 means no neighbour.
		/// </summary>
		static int[] MenuChooseLevelData = new int[4];

		/// <summary>
		/// Acts only on a real change. When initChange is true, the setting is applied without
		/// writing the save.
		/// </summary>
		public static void ChangeMusic(bool value, bool initChange)
		{
			if(Audio.SongStatus != value)
			{
				Audio.SongStatus = value;
				if(!initChange) Progression.Save();
			}
		}

		// called when Y_thrust (and others) change: callback from Space.Input
		public static void HandleThrust_Analog(float v)
		{
			// In the menu only v == 1 counts as confirm, and other values are ignored. In the
			// sub-menu the press is forwarded to the info screen.
			if(GameState.InMenu)
			{
				if(v == 1)
				{
					if(GameState.InSubMenu) {Draws.infoScreen.HandleInput(Maximinus.Utils.Input.ActionMenu.Press); return;}
					Audio.PlaySFX(Audio.SFXID.Menu);
					// The last level index is the info entry, not a playable level, so choosing it
					// opens the sub-menu at selection 0. Any other entry starts a one-second
					// transition off the menu.
					if(Updates.MenuSelection == Levels.LevelCount - 1) { GameState.InSubMenu = true; Draws.infoScreen.DefaultSelection = 0;}
					else {GameState.TransitionMenuOff = true; GameState.TransitionMenuTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, 1.00f); }
				}
			}
			else
			{
				if(GameState.GameplayAllowed == false) return;

				// Before movement starts, zero thrust is dropped, and so is any thrust while the
				// ship's transition timer runs. The first non-zero value starts the level and then
				// applies that same thrust.
				if(GameState.MovementStarted == false)
				{
					if(v != 0 && Statics.ship.transitionTimer.Started == false) MovementStarted();
					else return;
				}

				Ship ship = Statics.ship;
				if(ship.Enabled) ship.SetThrust(v);
			}
		}

		/// <summary>
		/// In the menu the stick picks a neighbouring level. In play, once movement has started,
		/// stick X scaled by 0.125 rotates the ship.
		/// </summary>
		public static void HandleDirection(Vector2 stick)
		{
			if(GameState.InMenu) // change selected level
			{
				// Input is ignored while a fade runs or while a selection change is still
				// animating.
				if(stick != Vector2.Zero && Draws.FadeToBlackTimer.Started == false && Updates.MenuSelectionIsChanging == false)
				{
					// Both link pairs (true and false) are gathered, giving up to four candidate
					// neighbours.
					MenuChooseLevelData[0] = Draws.LinkedLevels(Updates.MenuSelection, true).X;
					MenuChooseLevelData[1] = Draws.LinkedLevels(Updates.MenuSelection, true).Y;
					MenuChooseLevelData[2] = Draws.LinkedLevels(Updates.MenuSelection, false).X;
					MenuChooseLevelData[3] = Draws.LinkedLevels(Updates.MenuSelection, false).Y;

					// Y is flipped because the pad stick reports up as positive, while screen
					// positions grow downward.
					Vector2 stick2 = Vector2.Normalize(stick); stick2.Y *= -1;
					int newSelectionLevel = -1;
					// The threshold starts at sqrt(2), the distance between two unit vectors 90°
					// apart, and the closest direction wins. For example, with the stick right
					// (1,0), a neighbour straight up (0,-1) is exactly sqrt(2) away and is
					// rejected. A neighbour at 45° is about 0.765 away and is accepted.
					float angle = (float)System.Math.Sqrt(2);
					Vector2 vect1 = Draws.levelChoosePositions[Updates.MenuSelection];
					foreach (int levelData in MenuChooseLevelData)
					{
						if(levelData == -1) continue;
						Vector2 vect2 = Vector2.Normalize(Draws.levelChoosePositions[levelData] - vect1);
						float distance = Vector2.Distance(stick2, vect2);
						if(distance < angle) {angle = distance; newSelectionLevel = levelData;}
					}

					// If the best neighbour is locked, the selection stays put, even when another
					// unlocked neighbour matched.
					if(newSelectionLevel != -1 && Progression.IsLevelUnlocked(newSelectionLevel))
					{
						if(newSelectionLevel != Updates.MenuSelection) Audio.PlaySFX(Audio.SFXID.Menu);
						Updates.MenuSelection = newSelectionLevel;
					}
				}
			}
			else if(GameState.GameplayAllowed && GameState.MovementStarted && stick != Vector2.Zero) Statics.ship.ChangeRotation(stick.X * 0.125f);
		}

		/// <summary>
		/// Exit sets this together with the fade. ExitEnd is the step that actually closes the
		/// game.
		/// </summary>
		public static bool DeferredExit = false;

		public static void Exit(GameTime gameTime) { Space.Callbacks.DeferredExit = true; Draws.FadeToBlackTimer.Reset(gameTime.TotalGameTime.TotalSeconds, 1.00f); }
		public static void ExitEnd() { Statics.game.Exit(); }

		/// <summary>
		/// Resets the reader status and clears particles before switching level, then disables the
		/// ship.
		/// </summary>
		public static void ChangeLevel(int newLevel)
		{
			SpaceDataTypes.LevelReader.LoadStatus = 0;
			Updates.DiscardAllParticles();
			Levels.ChangeTo(newLevel);
			Statics.ship.Disable();
		}

		public static void ButtonPause()
		{
			// Pressing pause again always unfreezes. Freezing is allowed only when
			// GameState.CanPause is set.
			if(GameState.Frozen) GameState.Frozen = false;
			else
			{
				if(GameState.CanPause)
				{
					GameState.Frozen = true;
					// despite being frozen, still update assets
					foreach (Obj spaceO in Statics.objects) spaceO.Update(Updates.gameTime);
				}
			}
		}

		public static void ButtonB()
		{
			if(GameState.Frozen || GameState.InMenu || Draws.FadeToBlackTimer.Started) return;
			// B acts as Back only after the level has ended while the ship is still enabled.
			if(GameState.EndLevel && Statics.ship.Enabled) ButtonBack();
		}

		public static void ButtonY()
		{
			if(GameState.Frozen || GameState.InMenu || Draws.FadeToBlackTimer.Started) return;
			// Restart is ignored during the ship's transition and before movement has started.
			if(Statics.ship.transitionTimer.Started == false)
			{
				if(GameState.MovementStarted == false) return;
				Audio.PlaySFX(Audio.SFXID.Menu);
				Updates.DiscardAllParticles();
				if(Statics.ship.Enabled) Statics.ship.Disable();
				// Uses hasLoadScreen false, so the ship resets with a transition instead of a load
				// screen, and every pawn is rebuilt. The level start point is multiplied by Scale
				// to turn level coordinates into world coordinates.
				LevelLoadingFinished(Levels.CurrentLevel.start * Levels.CurrentLevel.Scale, false);
			}
		}

		public static void ButtonBack()
		{
			// In play, returns to the menus unless a fade is already running. In the menu, toggles
			// the sub-menu, opening it at selection 5.
			if(GameState.InMenu == false)
			{
				if(Draws.FadeToBlackTimer.Started) return;
				Audio.PlaySFX(Audio.SFXID.Menu);
				GotoMenus();
				FaceCam.BulleDismissTime = Updates.gameTime.TotalGameTime.TotalSeconds; // dismiss bulle
				if(GameState.Frozen) GameState.Frozen = false;
			}
			else
			{
				Audio.PlaySFX(Audio.SFXID.Menu);
				if(GameState.InSubMenu) GameState.InSubMenu = false;
				else {Draws.infoScreen.DefaultSelection = 5; GameState.InSubMenu = true;}
			}
		}

		/// <summary>
		/// Cycles through the four modes, whose values are 1 to 4 and are shifted to 0..3 for the
		/// wrap. For example, ModeInteger 1 with changeDown gives (0 - 1) % 4 = -1, then 3, then
		/// mode 4.
		/// </summary>
		public static void ChangeMode(bool changeUp, bool changeDown)
		{
			int value = changeUp ? 1 : changeDown ? -1 : 0;
			int mod = (GameState.ModeInteger - 1 + value) % 4;
			if(mod < 0) mod += 4; // account for c# behaviour of % with a negative left operand
			GameState.ModeType mode = (Space.GameState.ModeType)(mod + 1);
			// When the target mode is not unlocked, stepping up wraps to Normal and stepping down
			// clamps to the highest unlocked mode.
			if(mode <= Progression.MaxModeUnlocked) GameState.Mode = mode;
			else GameState.Mode = (changeUp ? Space.GameState.ModeType.Normal : changeDown ? Progression.MaxModeUnlocked : Space.GameState.Mode);
		}

		public static void ButtonX(){}

		public static void LevelLoadingFinished(Vector2 startPos, bool hasLoadScreen)
		{
			// Old pawns and collision data are cleared before new ones are spawned.
			Pawns.list.Clear(); Collision.Reset(); GameState.MovementStarted = false;
			// reset ship: dont do that if we came from a level
			if(hasLoadScreen)
			{
				Statics.ship.Reset(startPos);
				Pawns.StartAnim_StartPos();
			}
			else Statics.ship.ResetWithTransition(startPos);

			Pawns.texEnd = Levels.CurrentLevel.EndPosSprite;
			Pawns.EndRect = Levels.CurrentLevel.EndPosRect;
			// Copies the end sprite's pixels into a Color array of width × height entries.
			Pawns.EndPosCollData = new Microsoft.Xna.Framework.Color[Pawns.texEnd.Width * Pawns.texEnd.Height];
			Pawns.texEnd.GetData<Microsoft.Xna.Framework.Color>(Pawns.EndPosCollData);
			Pawns.endAnimOffset = Vector2.Zero; Pawns.VortexPositions.Clear();

			GameState.EndLevel = false;

			Pawns.Key.Reset(Levels.CurrentLevel.keys.Count);
			// Keys pair by index with keyOrientations, so both lists must have the same length.
			for(int i = 0; i < Levels.CurrentLevel.keys.Count; ++ i) new Pawns.Key(Levels.CurrentLevel.keys[i], Levels.CurrentLevel.keyOrientations[i]);

			foreach(Point p in Levels.CurrentLevel.pawns.mines) new Pawns.Mine(new Vector2(p.X, p.Y), true);
			foreach(Point p in Levels.CurrentLevel.pawns.minesTimer) new Pawns.MineTimer(new Vector2(p.X, p.Y), true);
			foreach(Point p in Levels.CurrentLevel.pawns.vortexes) new Pawns.Vortex(new Vector2(p.X, p.Y), true);

			foreach(Point p in Levels.CurrentLevel.pawns.turretsMachineGun) new Pawns.TurretMachineGun(new Vector2(p.X, p.Y));
			foreach(Point p in Levels.CurrentLevel.pawns.turretsMissile) new Pawns.TurretMissile(new Vector2(p.X, p.Y));
			foreach(Point p in Levels.CurrentLevel.pawns.turretsLaser) new Pawns.TurretLaser(new Vector2(p.X, p.Y));
			Pawns.Pawn.TotalCount = 0; Pawns.Pawn.Started = false;

			for(int i = 0; i < Levels.CurrentLevel.pawns.robotsDumb.Count(); ++ i)
				new Pawns.RobotDumb(Levels.CurrentLevel.pawns.robotsDumb[i].ToList<Point>(), true);

			foreach(Microsoft.Xna.Framework.Vector4[] things in Levels.CurrentLevel.pawns.rotating) foreach(Microsoft.Xna.Framework.Vector4 thing in things)
				new Pawns.Custom(thing);

			// The load-screen timer and Levels.Loaded are set only after all pawns exist.
			GC.Collect();
			if(hasLoadScreen) LoadScreen.DisableTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, 1.00f);
			Levels.Loaded = true;
		}

		public static void MovementStarted() { Pawns.Pawn.Started = true; GameState.MovementStarted = true; FaceCam.BulleDismissTime = Updates.gameTime.TotalGameTime.TotalSeconds; }
		public static void UnloadCurrentLevel() { Levels.CurrentLevel.Dispose(); }

		public static void EventPadFound(GameTime gameTime)
		{
			Statics.ship.ResetLife();
		}

		/// <summary>
		/// With a pad index found, the ship's life is reset and a two-second fade starts. Otherwise
		/// the menu state is switched at once.
		/// </summary>
		public static void GotoMenus()
		{
			if(Statics.input.PadIndexFound)
			{
				Statics.ship.ResetLife();
				Draws.FadeToBlackTimer.Reset(Updates.gameTime.TotalGameTime.TotalSeconds, 2.00f);
			}
			else GotoMenusPart2();
		}

		public static void GotoMenusPart2()
		{
			// Clears the sub-menu, transition and end-level flags so the menu opens in its base
			// state.
			GameState.InMenu = true;
			GameState.InSubMenu = false;
			GameState.TransitionMenuOff = false;
			GameState.EndLevel = false;
		}


	}
}
