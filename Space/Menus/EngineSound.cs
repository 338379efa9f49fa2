using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Space.Menus
{
    /// <summary>
    /// The engine loop: its volume follows the thrust ratio while the engine is engaged and fades
    /// to silence otherwise, in the same 1/30 steps as the songs.
    /// </summary>
    class EngineSound
    {
        SoundEffectInstance instance;
        float volumeMax;

        public EngineSound(SoundEffectInstance instance, float volumeMax)
        {
            this.instance = instance;
            this.volumeMax = volumeMax;
            instance.IsLooped = true;
            instance.Volume = 0f;
            instance.Play();
        }

        public void Update(GameTime gameTime, bool engaged, float ratio)
        {
            float target = engaged ? ratio : 0f;
            float current = instance.Volume / volumeMax;
            if (current < target)
                current = MathHelper.Min(Utils.incrementRatio(current, 30), target);
            else
                current = MathHelper.Max(Utils.decrementRatio(current, 30), target);
            instance.Volume = current * volumeMax;
        }
    }
}
