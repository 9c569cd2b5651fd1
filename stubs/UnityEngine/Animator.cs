// Stand-in for Unity's UnityEngine.Animator (the engine is not here): plays named states on no
// animation data; a played state's normalized time runs from 0 and reaches 1 after one second of
// game time (clip lengths are not here), and parameters are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Drives animation states (without animation data).</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private string stateName = string.Empty;
        private float stateStart;

        public float speed { get; set; } = 1f;

        public void Play(string stateName, int layer, float normalizedTime)
        {
            this.stateName = stateName ?? string.Empty;
            stateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            Play(stateName, -1, 0f);
        }

        /// <summary>Fades into <paramref name="stateName"/> on <paramref name="layer"/>, starting at <paramref name="normalizedTimeOffset"/> of it.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateName, (Time.time - stateStart) * speed);
        }
        public void SetTrigger(string name) { bools[name] = true; }

        public void Update(float deltaTime)
        {
        }
    }
}
