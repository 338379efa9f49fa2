/*
 * Holds progress in one byte array: early entries store the best mode finished per level, the byte
 * before last stores the highest mode reached, and the last byte stores the music flag. Load must
 * run before anything reads the array. Save writes a copy on a worker thread.
 */
using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Threading = Maximinus.Threading;

namespace Space
{
	public class Progression
	{
		private const int size = 23;
		private static byte[] data = null;
		private static bool saving = false;
		private static Threading.ManagedThread thread;

		public static void Load()
		{
			Storage.Initialize("save-data");
			int sizeMatch = 0;
			bool validData = false;
			try { data = Storage.Load(Progression.size, out sizeMatch); validData = true; }
			catch(Exception) { }
			// If loading throws, data may be null, and the short-circuit skips the length check.
			// Both a failure and a size mismatch give a fresh zeroed array with music on.
			if(!validData || sizeMatch != data.Length)
			{
				data = new byte[Progression.size];
				for(int i = 0; i < Progression.size - 1; ++ i) data[i] = 0;
				MusicStatusItem = true;
			}

			Audio.SongStatus = MusicStatusItem;
			GameState.Mode = MaxModeUnlocked_CheckTrial(false);
		}

		static private bool MusicStatusItem
		{
			get { return data[Progression.size - 1] == 1; }
			set { data[Progression.size - 1] = (byte)(value ? 1 : 0); }
		}

		public static bool IsLevelHalfUnlockedBy(int levelNumber, int fatherNum)
		{
			Point LinkedLevel = Draws.LinkedLevels(levelNumber, false);
			// True when fatherNum is one of the level's two parents and that parent was finished
			// in at least the current mode.
			return (LinkedLevel.X == fatherNum && data[LinkedLevel.X] >= GameState.ModeInteger)
					|| (LinkedLevel.Y == fatherNum && data[LinkedLevel.Y] >= GameState.ModeInteger);
		}

		public static bool IsEverythingFinished { get { return data[Progression.size - 2] == 4; } }

		public static bool IsLevelUnlocked(int levelNumber)
		{
			// The first and last entries are always open. Otherwise parent X must be finished in
			// the current mode, and parent Y too unless it is -1.
			if(levelNumber == 0 || levelNumber == (Levels.LevelCount - 1)) return true;
			Point LinkedLevel = Draws.LinkedLevels(levelNumber, false);
			if(data[LinkedLevel.X] >= GameState.ModeInteger)
			{
				int level2 = LinkedLevel.Y;
				if(level2 != -1)
				{
					return data[level2] >= GameState.ModeInteger;
				}
				else return true;
			}
			else return false;
		}

		public static void FinishedLevel(int levelNumber)
		{
			// Entries are stored at levelNumber - 1. A write and save happen only when the mode
			// improves, and finishing the last level raises the unlocked-mode prompt.
			int level = (levelNumber - 1);
			if(data[level] < GameState.ModeByte)
			{
				data[level] = GameState.ModeByte;
				Progression.Save();
				if(levelNumber == (Levels.LevelCount - 1)) Draws.PromptUnlockedModeEnabled = true;
			}
		}

		public static GameState.ModeType MaxModeUnlocked { get { return MaxModeUnlocked_CheckTrial(true); } }

		private static GameState.ModeType MaxModeUnlocked_CheckTrial(bool checkTrial) // 0, 1, 2, 3 (no mode)
		{
			// A trial session caps the result at Normal, but Load passes false, so the stored mode
			// is still selected.
			if(checkTrial && Maximinus.Trial.IsTrial) return GameState.ModeType.Normal;
			if(IsEverythingFinished) return GameState.ModeType.Both;
			switch(data[Progression.size - 2])
			{
				case 0: return GameState.ModeType.Normal;
				case 1: return GameState.ModeType.FullThrottle;
				case 2: return GameState.ModeType.Fragile;
				case 3: return GameState.ModeType.Both;
				default: throw new NotImplementedException();
			}
		}

		public static void Save()
		{
			// A save already running or a trial session skips the save; the flag is set before the
			// thread starts, so two calls in quick succession start one thread.
			if(saving == true || Trial.IsTrial) return;
			saving = true;
			thread = new Threading.ManagedThread();
			thread.AddTask(new Threading.ThreadTask(Progression.SaveCallback));
		}
		
		private static void SaveCallback()
		{
			try
			{
				MusicStatusItem = Audio.SongStatus;
				double seconds = Updates.gameTime.TotalGameTime.TotalSeconds;
				while(Updates.gameTime.TotalGameTime.TotalSeconds < (seconds + 1.00)) ;
				Maximinus.Storage.Save(data);
			}
			catch(Exception) { }
			// A failed write still ends the thread and lets the next change save again.
			finally
			{
				thread.Kill();
				saving = false;
			}
		}
	}
}
