// Stand-in for Unity's UnityEngine.WaitForSeconds (the engine is not here): makes a coroutine wait
// the given scaled game time (Time.time).
namespace UnityEngine
{
    /// <summary>Suspends a coroutine for the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }
}
