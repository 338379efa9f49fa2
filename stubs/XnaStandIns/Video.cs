// Stand-in for XNA's Video and VideoPlayer, which MonoGame DesktopGL does not implement (their
// constructors throw NotImplementedException). A Video holds only its size and duration, as the
// content builder writes them; the player keeps time and gives a blank frame of the video's size.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace XnaStandIns.Media
{
    public class Video
    {
        public readonly GraphicsDevice GraphicsDevice;
        public readonly int Width, Height;
        public readonly TimeSpan Duration;

        public Video(GraphicsDevice device, int width, int height, TimeSpan duration)
        {
            GraphicsDevice = device;
            Width = width;
            Height = height;
            Duration = duration;
        }
    }

    /// <summary>
    /// Reads the width, height and duration in seconds that the content builder writes.
    /// </summary>
    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            IGraphicsDeviceService service = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            return new Video(service.GraphicsDevice, input.ReadInt32(), input.ReadInt32(), TimeSpan.FromSeconds(input.ReadSingle()));
        }
    }

    public class VideoPlayer
    {
        Video video;
        Texture2D frame;
        readonly Stopwatch clock = new Stopwatch();

        public bool IsLooped;
        public float Volume = 1f;

        public MediaState State
        {
            get
            {
                if (video == null || !clock.IsRunning) return MediaState.Stopped;
                if (!IsLooped && clock.Elapsed >= video.Duration) { clock.Reset(); return MediaState.Stopped; }
                return MediaState.Playing;
            }
        }

        public void Play(Video video)
        {
            if (this.video != video && frame != null) { frame.Dispose(); frame = null; }
            this.video = video;
            clock.Restart();
        }

        public void Stop()
        {
            clock.Reset();
        }

        /// <summary>
        /// The current frame: blank, of the video's size.
        /// </summary>
        public Texture2D GetTexture()
        {
            if (video == null) throw new InvalidOperationException("No video is playing.");
            if (frame == null)
            {
                frame = new Texture2D(video.GraphicsDevice, video.Width, video.Height);
                Microsoft.Xna.Framework.Color[] pixels = new Microsoft.Xna.Framework.Color[video.Width * video.Height];
                for (int i = 0; i < pixels.Length; i++) pixels[i] = Microsoft.Xna.Framework.Color.Black;
                frame.SetData(pixels);
            }
            return frame;
        }
    }
}
