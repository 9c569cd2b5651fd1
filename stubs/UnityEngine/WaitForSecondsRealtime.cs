// Stand-in for Unity's UnityEngine.WaitForSecondsRealtime (the engine is not here): waits the given
// unscaled seconds (Time.realtimeSinceStartup).
namespace UnityEngine
{
    /// <summary>Suspends a coroutine for the given seconds of real time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntilTime < 0f)
                {
                    waitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < waitUntilTime;
                if (!wait)
                {
                    waitUntilTime = -1f;
                }
                return wait;
            }
        }

        public override void Reset()
        {
            waitUntilTime = -1f;
        }
    }
}
