// Replacement of the maker's library (Maximinus): a frame counter that writes the frames of the
// last second in the corner of the screen.
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public class FrameRate
    {
        Drawing2D draw2D;
        int frames, framesPerSecond;
        double secondStart;

        public FrameRate(Drawing2D draw2D)
        {
            this.draw2D = draw2D;
        }

        // Called once per drawn frame, inside the open sprite batch.
        public void render(GameTime gameTime)
        {
            frames++;
            double now = gameTime.TotalGameTime.TotalSeconds;
            if (now - secondStart >= 1)
            {
                framesPerSecond = frames;
                frames = 0;
                secondStart = now;
            }
            draw2D.SpriteBatch.DrawString(draw2D.Font, "FPS " + framesPerSecond, new Vector2(10, 10), Color.Yellow);
        }
    }
}
