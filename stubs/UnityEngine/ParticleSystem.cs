// Stand-in for Unity's UnityEngine.ParticleSystem (the engine is not here): a particle effect that
// can be played and stopped (no particles are simulated).
namespace UnityEngine
{
    /// <summary>A particle effect (not simulated).</summary>
    public class ParticleSystem : Component
    {
        private bool playing;

        public bool isPlaying
        {
            get { return playing && gameObject.activeInHierarchy; }
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Pause()
        {
            playing = false;
        }

        public void Clear()
        {
        }
    }
}
