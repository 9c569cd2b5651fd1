// Stand-in for the 3D creation engine's model animator (the engine is not here): which animation a
// model plays and how fast. Nothing moves; the state is kept.
namespace VeryFS.Creation.Runtime
{
    /// <summary>The animation a model plays and its speed.</summary>
    public class PartAnimator
    {
        /// <summary>The animation playing, or null.</summary>
        public string CurrentState { get; private set; }

        /// <summary>The speed ratio (1 = normal).</summary>
        public float Speed { get; private set; } = 1f;

        public void Stop()
        {
            CurrentState = null;
        }

        public void SetSpeed(float speed)
        {
            Speed = speed;
        }
    }
}
