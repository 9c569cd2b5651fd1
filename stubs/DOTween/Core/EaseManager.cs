// Stand-in for DOTween's DG.Tweening.Core.Easing.EaseManager (the library is not here): evaluates
// the easing curves (the usual Penner equations).
using System;

namespace DG.Tweening.Core.Easing
{
    /// <summary>Turns elapsed time into eased progress.</summary>
    public static class EaseManager
    {
        private const float HalfPi = (float)(Math.PI / 2);

        /// <summary>
        /// The eased progress (0 at the start, 1 at the end, may overshoot for Back and Elastic)
        /// after <paramref name="time"/> of <paramref name="duration"/> seconds.
        /// </summary>
        public static float Evaluate(Ease easeType, float time, float duration, float overshootOrAmplitude = 1.70158f, float period = 0f)
        {
            if (duration <= 0f)
            {
                return 1f;
            }
            float t = time / duration;
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            float s = overshootOrAmplitude;
            switch (easeType)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine:
                    return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad:
                    return t * t;
                case Ease.Unset:
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    t -= 1f;
                    return t * t * t + 1f;
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.OutQuart:
                    t -= 1f;
                    return 1f - t * t * t * t;
                case Ease.InOutQuart:
                    if (t < 0.5f)
                    {
                        return 8f * t * t * t * t;
                    }
                    t -= 1f;
                    return 1f - 8f * t * t * t * t;
                case Ease.InQuint:
                    return t * t * t * t * t;
                case Ease.OutQuint:
                    t -= 1f;
                    return 1f + t * t * t * t * t;
                case Ease.InOutQuint:
                    if (t < 0.5f)
                    {
                        return 16f * t * t * t * t * t;
                    }
                    t -= 1f;
                    return 1f + 16f * t * t * t * t * t;
                case Ease.InExpo:
                    return (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo:
                    return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    return t < 0.5f
                        ? 0.5f * (float)Math.Pow(2, 20 * t - 10)
                        : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc:
                    return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc:
                    t -= 1f;
                    return (float)Math.Sqrt(1f - t * t);
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t))
                        : 0.5f * ((float)Math.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                // Elastic curves here ignore overshootOrAmplitude and always swing with amplitude
                // 1, whereas DOTween scales the swing by that value when it is 1 or more.
                case Ease.InElastic:
                    return 1f - OutElasticValue(1f - t, period);
                case Ease.OutElastic:
                    return OutElasticValue(t, period);
                case Ease.InOutElastic:
                    return t < 0.5f
                        ? 0.5f * (1f - OutElasticValue(1f - 2f * t, period))
                        : 0.5f * OutElasticValue(2f * t - 1f, period) + 0.5f;
                case Ease.InBack:
                    return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    s *= 1.525f;
                    if (t < 0.5f)
                    {
                        float u = 2f * t;
                        return 0.5f * (u * u * ((s + 1f) * u - s));
                    }
                    float v = 2f * t - 2f;
                    return 0.5f * (v * v * ((s + 1f) * v + s) + 2f);
                case Ease.InBounce:
                    return 1f - OutBounce(1f - t);
                case Ease.OutBounce:
                    return OutBounce(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * t)) : 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                // An ease with no case here comes out linear, whereas DOTween gives its flash
                // eases and custom curves their own shapes.
                default:
                    return t;
            }
        }

        private static float OutElasticValue(float t, float period)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            float p = period > 0f ? period : 0.3f;
            float s = p / 4f;
            return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - s) * (2 * Math.PI) / p)) + 1f;
        }

        private static float OutBounce(float t)
        {
            if (t < 1f / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
