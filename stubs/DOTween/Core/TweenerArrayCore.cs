// Stand-in for DOTween's array tweener behind DOTween.ToArray (the library is not here): moves a
// value through a row of end values, each reached in its own time.
using System;
using DG.Tweening.Core.Easing;

namespace DG.Tweening.Core
{
    /// <summary>A tweener that goes through several end values one after the other.</summary>
    public class TweenerArrayCore<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly T[] endValues;
        private readonly float[] durations;
        private T startValue;

        internal TweenerArrayCore(DOGetter<T> getter, DOSetter<T> setter, T[] endValues, float[] durations)
        {
            this.getter = getter;
            this.setter = setter;
            int n = Math.Min(endValues == null ? 0 : endValues.Length, durations == null ? 0 : durations.Length);
            this.endValues = new T[n];
            this.durations = new float[n];
            for (int i = 0; i < n; i++)
            {
                this.endValues[i] = endValues[i];
                this.durations[i] = Math.Max(0f, durations[i]);
                duration += this.durations[i];
            }
        }

        internal override void MakeFrom(bool setImmediately)
        {
        }

        internal override void Startup()
        {
            startValue = getter != null ? getter() : default(T);
        }

        internal override void Render(float loopTime, bool forward)
        {
            if (setter == null || endValues.Length == 0)
            {
                return;
            }
            float t = EaseManager.Evaluate(easeType, loopTime, duration, easeOvershootOrAmplitude, easePeriod) * duration;
            T from = startValue;
            for (int i = 0; i < endValues.Length; i++)
            {
                float d = durations[i];
                if (t <= d || i == endValues.Length - 1)
                {
                    float p = d <= 0f ? 1f : Math.Min(1f, Math.Max(0f, t / d));
                    setter(TweenLerp<T>.Lerp(from, endValues[i], p));
                    return;
                }
                t -= d;
                from = endValues[i];
            }
        }
    }
}
