// Stand-in for FairyGUI's EaseManager (the UI library is not here): the easing formulas of tweens.
using System;

namespace FairyGUI
{
    /// <summary>Maps a linear progress 0..1 to an eased one.</summary>
    public static class EaseManager
    {
        public static float Evaluate(EaseType ease, float t)
        {
            switch (ease)
            {
                case EaseType.SineIn: return 1 - (float)Math.Cos(t * Math.PI / 2);
                case EaseType.SineOut: return (float)Math.Sin(t * Math.PI / 2);
                case EaseType.SineInOut: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1);
                case EaseType.QuadIn: return t * t;
                case EaseType.QuadOut: return -t * (t - 2);
                case EaseType.QuadInOut: return InOut(t, 2);
                case EaseType.CubicIn: return t * t * t;
                case EaseType.CubicOut: return 1 - Pow(1 - t, 3);
                case EaseType.CubicInOut: return InOut(t, 3);
                case EaseType.QuartIn: return Pow(t, 4);
                case EaseType.QuartOut: return 1 - Pow(1 - t, 4);
                case EaseType.QuartInOut: return InOut(t, 4);
                case EaseType.QuintIn: return Pow(t, 5);
                case EaseType.QuintOut: return 1 - Pow(1 - t, 5);
                case EaseType.QuintInOut: return InOut(t, 5);
                case EaseType.ExpoIn: return t == 0 ? 0 : Pow(2, 10 * (t - 1));
                case EaseType.ExpoOut: return t == 1 ? 1 : 1 - Pow(2, -10 * t);
                case EaseType.CircIn: return 1 - (float)Math.Sqrt(1 - t * t);
                case EaseType.CircOut: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                // The overshoot is fixed at 1.70158 here, while FairyGUI's EaseManager takes it
                // from the tween as an argument.
                case EaseType.BackIn: return t * t * (2.70158f * t - 1.70158f);
                case EaseType.BackOut: t -= 1; return t * t * (2.70158f * t + 1.70158f) + 1;
                // Every other ease, such as the elastic, bounce and InOut forms of Expo, Circ and
                // Back, is linear in this stub, unlike FairyGUI, which gives each its own curve.
                default: return t;
            }
        }

        /// <summary>The eased progress at time of a tween lasting duration (seconds).</summary>
        public static float Evaluate(EaseType ease, float time, float duration)
        {
            return Evaluate(ease, duration > 0 ? Math.Min(time / duration, 1f) : 1f);
        }

        private static float Pow(float x, float n)
        {
            return (float)Math.Pow(x, n);
        }

        private static float InOut(float t, int n)
        {
            return t < 0.5f ? Pow(2 * t, n) / 2 : 1 - Pow(2 * (1 - t), n) / 2;
        }
    }
}
