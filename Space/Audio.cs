/*
 * Loads every sound effect, the engine loop and two songs into shared static state, then on each
 * frame fades the current song, swaps to the other song once one stops, and passes the ship's
 * thrust to the engine sound. LoaderAndUpdater is an Obj whose constructor runs LoadContent and
 * whose Update runs Audio.Update. That object must exist before PlaySFX or Audio.Update is used,
 * or the SFX slots and song instances are still null.
 */
using Space.Menus;
using System.Threading;

using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Space
{
    class Audio
    {
        #region LoaderAndUpdater
        public class LoaderAndUpdater : Obj
        {
            public LoaderAndUpdater(int id, ContentManager Content)
                : base(id, 0f)
            {
                Audio.LoadContent(Content);
            }
            public override void Update(GameTime gameTime)
            {
                Audio.Update();
            }
        }
        #endregion
        #region Members
        /// <summary>
        /// Also passed to EngineSound. Update works on song volume as a fraction of this value and
        /// scales it back, so this is the top of the song fade.
        /// </summary>
        const float songVolMax = 0.65f;
        const float SFXvol = 0.65f;
        public enum SFXID { Menu, Key, Death, CollWall, CollPawn, ExitReached, MineExplode, ProjExplode, MissileLaunch, Lock, LaserFire, COUNT }
        /// <summary>
        /// Indexed by (int)SFXID, and COUNT sets the array size. A new id therefore needs its own
        /// load line in LoadContent, or its slot stays null.
        /// </summary>
        static SoundEffect[] SFX = new SoundEffect[(int)SFXID.COUNT];
        static EngineSound engine;
        static SoundEffectInstance song1;
        static SoundEffectInstance song2;
        static bool currentSong = true;//true = song1, false = song2
        static SoundEffectInstance CurrentSong { get { return (currentSong)? song1 : song2; } }
        static public bool MuteMusicTemp = false;
        static public bool SongStatus = !Game1.NoMusic;
        #endregion
        #region Methods

        public static void LoadContent(ContentManager Content) 
        {
            SFX[(int)SFXID.Menu] = Content.Load<SoundEffect>("sound/menu4");
            SFX[(int)SFXID.Key] = Content.Load<SoundEffect>("sound/key12");
            SFX[(int)SFXID.Death] = Content.Load<SoundEffect>("sound/death4");
            SFX[(int)SFXID.CollWall] = Content.Load<SoundEffect>("sound/coll-wall1");
            // Pawn collisions reuse the wall collision sound object instead of loading a second
            // asset.
            SFX[(int)SFXID.CollPawn] = SFX[(int)SFXID.CollWall];
            SFX[(int)SFXID.ExitReached] = Content.Load<SoundEffect>("sound/exit-reached3");
            SFX[(int)SFXID.MineExplode] = Content.Load<SoundEffect>("sound/mine-explode4");
            SFX[(int)SFXID.ProjExplode] = Content.Load<SoundEffect>("sound/proj-explode2");
            SFX[(int)SFXID.MissileLaunch] = Content.Load<SoundEffect>("sound/missile-launch1");
            SFX[(int)SFXID.Lock] = Content.Load<SoundEffect>("sound/lock4");
            SFX[(int)SFXID.LaserFire] = Content.Load<SoundEffect>("sound/laser-fire4");
            engine = new EngineSound(Content.Load<SoundEffect>("sound/engine").CreateInstance(), songVolMax);
            song1 = Content.Load<SoundEffect>("sound/song1").CreateInstance();
            song2 = Content.Load<SoundEffect>("sound/song2").CreateInstance();
            // Songs do not loop, so State leaves Playing when a track ends. Update relies on that
            // to switch songs.
            song1.IsLooped = false;
            song1.Volume = 0f;
            song2.IsLooped = false;
            song2.Volume = 0f;
            CurrentSong.Play();
        }

        public static void Update()
        {
            // Example: a volume of 0.325 is a ratio of 0.5. The Utils step with 30 moves that
            // ratio up or down, and multiplying by songVolMax turns it back into a volume.
            if (SongStatus && !MuteMusicTemp)
                CurrentSong.Volume = Utils.incrementRatio(CurrentSong.Volume / songVolMax, 30) * songVolMax;
            else
                CurrentSong.Volume = Utils.decrementRatio(CurrentSong.Volume / songVolMax, 30) * songVolMax;

            // Only SongStatus is checked here, so the tracks still alternate during a temporary
            // mute. The next song starts at volume 0 and fades in on later frames.
            if (SongStatus && CurrentSong.State != SoundState.Playing)
            {
                currentSong = !currentSong;
                CurrentSong.Volume = 0f;
                CurrentSong.Play();
            }

            engine.Update(Updates.gameTime, !GameState.Frozen && Statics.ship.IsThrustEngaged, Statics.ship.ThrustRatio);
        }

        public static void PlaySFX(SFXID id)
        {
            // Key plays at full volume 1, and every other id plays at SFXvol.
            if (id == SFXID.Key)
                PlaySFX(id, 1f); //no vol reduction for key
            else
                PlaySFX(id, SFXvol);
        }

        public static void PlaySFX(SFXID id, float volume)
        {
            SoundEffect sfx = SFX[(int)id];
            sfx.Play(volume, 0, 0);
        }
        #endregion
    }
}
