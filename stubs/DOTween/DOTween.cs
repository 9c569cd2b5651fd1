// Stand-in for DOTween's DG.Tweening.DOTween (the library is not here): creates tweens and
// sequences and moves them on, once a frame from the stand-in engine's frame loop (or by hand with
// ManualUpdate).
using System;
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>The tween engine's entry point.</summary>
    public static class DOTween
    {
        /// <summary>Speed factor of every tween (1 is normal).</summary>
        public static float timeScale = 1f;

        /// <summary>
        /// Moves every running tween on by <paramref name="deltaTime"/> seconds (scaled by
        /// <see cref="timeScale"/>): values change and callbacks fire inside this call. The engine's
        /// frame loop calls it once a frame with Time.deltaTime.
        /// </summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            TweenManager.Update(deltaTime * timeScale);
        }

        /// <summary>Tweens a value through a getter and a setter to <paramref name="endValue"/>.</summary>
        public static TweenerCore<T> To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
        {
            TweenerCore<T> t = new TweenerCore<T>(getter, setter, endValue, duration);
            TweenManager.Add(t);
            return t;
        }

        /// <summary>Tweens a float from <paramref name="startValue"/> to <paramref name="endValue"/>, handing each value to the setter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float v = startValue;
            TweenerCore<float> t = new TweenerCore<float>(() => v, x =>
            {
                v = x;
                setter(x);
            }, endValue, duration);
            t.SetFrom(startValue, false);
            TweenManager.Add(t);
            return t;
        }

        /// <summary>Tweens a value through several end values, each in its own time.</summary>
        public static Tweener ToArray<T>(DOGetter<T> getter, DOSetter<T> setter, T[] endValues, float[] durations)
        {
            TweenerArrayCore<T> t = new TweenerArrayCore<T>(getter, setter, endValues, durations);
            TweenManager.Add(t);
            return t;
        }

        /// <summary>Makes an empty sequence (it plays as soon as it has content).</summary>
        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        /// <summary>Kills every tween whose id or target is <paramref name="targetOrId"/>; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null)
            {
                return 0;
            }
            int n = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (t.active && (Equals(t.id, targetOrId) || Equals(t.target, targetOrId)))
                {
                    t.KillNow(complete);
                    n++;
                }
            }
            return n;
        }

        /// <summary>Kills every tween at once, without firing any callback.</summary>
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in TweenManager.Snapshot())
            {
                t.Drop();
            }
        }
    }
}
