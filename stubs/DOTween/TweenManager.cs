// Stand-in for DOTween's internal tween manager (the library is not here): the list of running
// top-level tweens that each frame moves on.
using System.Collections.Generic;

namespace DG.Tweening
{
    /// <summary>Keeps the live top-level tweens.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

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
