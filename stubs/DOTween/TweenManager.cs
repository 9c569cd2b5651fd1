// Stand-in for DOTween's internal tween manager (the library is not here): the list of running
// top-level tweens that each frame moves on. It hooks itself to the stand-in engine's frame loop
// (UnityEngine.EngineLoop.FrameStarted), so tweens move once a frame by Time.deltaTime.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Keeps the live top-level tweens.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            EngineLoop.FrameStarted += () => DOTween.ManualUpdate(Time.deltaTime, Time.unscaledDeltaTime);
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static Tween[] Snapshot()
        {
            return tweens.ToArray();
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && !t.inSequence)
                {
                    t.Update(deltaTime);
                }
            }
        }
    }
}
