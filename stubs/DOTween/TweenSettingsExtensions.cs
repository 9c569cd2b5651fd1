// Stand-in for DOTween's DG.Tweening.TweenSettingsExtensions (the library is not here): the chained
// settings of a tween (ease, loops, delay, target, callbacks, From).
using DG.Tweening.Core;

namespace DG.Tweening
{
    /// <summary>Settings that return the tween itself, for chaining.</summary>
    public static class TweenSettingsExtensions
    {
        /// <summary>Sets the easing curve.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.easeType = ease;
            }
            return t;
        }

        /// <summary>Sets how many times the tween plays (-1: for ever) and how it repeats.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null)
            {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        /// <summary>Waits <paramref name="delay"/> seconds before the tween starts.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null)
            {
                t.delay = delay < 0f ? 0f : delay;
            }
            return t;
        }

        /// <summary>Sets the target that DOTween.Kill(target) and DOKill find the tween by.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null)
            {
                t.target = target;
            }
            return t;
        }

        /// <summary>Sets the callback fired when the tween starts.</summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onStart = action;
            }
            return t;
        }

        /// <summary>Sets the callback fired on completion.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onComplete = action;
            }
            return t;
        }

        /// <summary>Runs the tween from <paramref name="fromValue"/> to its end value.</summary>
        public static TweenerCore<T> From<T>(this TweenerCore<T> t, T fromValue, bool setImmediately = true)
        {
            if (t != null)
            {
                t.SetFrom(fromValue, setImmediately);
            }
            return t;
        }
    }
}
