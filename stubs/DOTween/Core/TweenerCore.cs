// Stand-in for DOTween's DG.Tweening.Core.TweenerCore (the library is not here): the tweener of a
// value of type T, read and written through a getter and a setter and interpolated by TweenLerp.
using DG.Tweening.Core.Easing;

namespace DG.Tweening.Core
{
    /// <summary>A tweener of a value of type <typeparamref name="T"/>.</summary>
    public class TweenerCore<T> : Tweener
    {
        internal readonly DOGetter<T> getter;
        internal readonly DOSetter<T> setter;
        internal T startValue;
        internal T endValue;
        internal bool hasStartValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
        }

        /// <summary>Starts the tween from <paramref name="fromValue"/> instead of the current value.</summary>
        internal void SetFrom(T fromValue, bool setImmediately)
        {
            startValue = fromValue;
            hasStartValue = true;
            if (setImmediately && setter != null)
            {
                setter(fromValue);
            }
        }

        internal override void MakeFrom(bool setImmediately)
        {
            T current = getter != null ? getter() : default(T);
            T from = endValue;
            endValue = current;
            SetFrom(from, setImmediately);
        }

        internal override void Startup()
        {
            if (!hasStartValue)
            {
                startValue = getter != null ? getter() : default(T);
                hasStartValue = true;
            }
        }

        internal override void Render(float loopTime, bool forward)
        {
            float p = EaseManager.Evaluate(easeType, loopTime, duration, easeOvershootOrAmplitude, easePeriod);
            if (setter != null)
            {
                setter(TweenLerp<T>.Lerp(startValue, endValue, p));
            }
        }
    }
}
