// Stand-in for FairyGUI's GTween (the UI library is not here): starts tweens and delayed calls and
// keeps the running ones, which Stage.inst.Tick moves on each frame.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Makes and finds tweens.</summary>
    public static class GTween
    {
        private static readonly List<GTweener> _active = new List<GTweener>();

        /// <summary>
        /// FairyGUI leaves this false by default. Here callback exceptions are caught by default,
        /// and a caught exception ends its tween, while FairyGUI logs the warning and lets the
        /// tween go on.
        /// </summary>
        public static bool catchCallbackExceptions = true;

        public static GTweener To(float startValue, float endValue, float duration)
        {
            GTweener t = Make(1, duration);
            t.startValue.x = startValue;
            t.endValue.x = endValue;
            t.value.x = startValue;
            return t;
        }

        public static GTweener To(Vector2 startValue, Vector2 endValue, float duration)
        {
            GTweener t = Make(2, duration);
            t.startValue.vec2 = startValue;
            t.endValue.vec2 = endValue;
            t.value.vec2 = startValue;
            return t;
        }

        public static GTweener To(Vector3 startValue, Vector3 endValue, float duration)
        {
            GTweener t = Make(3, duration);
            t.startValue.vec3 = startValue;
            t.endValue.vec3 = endValue;
            t.value.vec3 = startValue;
            return t;
        }

        public static GTweener ToDouble(double startValue, double endValue, float duration)
        {
            GTweener t = Make(1, duration);
            t.startValue.d = startValue;
            t.endValue.d = endValue;
            t.value.d = startValue;
            return t;
        }

        /// <summary>A tween that does nothing but call back after the delay.</summary>
        public static GTweener DelayedCall(float delay)
        {
            GTweener t = Make(0, 0);
            t.SetDelay(delay);
            return t;
        }

        public static bool IsTweening(object target)
        {
            return IsTweening(target, TweenPropType.None);
        }

        public static bool IsTweening(object target, TweenPropType propType)
        {
            return GetTween(target, propType) != null;
        }

        public static void Kill(object target)
        {
            Kill(target, TweenPropType.None, false);
        }

        public static void Kill(object target, TweenPropType propType, bool complete)
        {
            if (target == null)
            {
                return;
            }

            foreach (GTweener t in _active.ToArray())
            {
                if (t.target == target && !t.killed && (propType == TweenPropType.None || t.propType == propType))
                {
                    t.Kill(complete);
                }
            }
        }

        public static GTweener GetTween(object target, TweenPropType propType)
        {
            if (target == null)
            {
                return null;
            }

            foreach (GTweener t in _active)
            {
                if (t.target == target && !t.killed && (propType == TweenPropType.None || t.propType == propType))
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>Moves every running tween on by dt seconds (called by Stage.inst.Tick).</summary>
        internal static void Update(float dt)
        {
            foreach (GTweener t in _active.ToArray())
            {
                bool going;
                try
                {
                    going = t.Advance(dt);
                }
                catch (System.Exception e)
                {
                    if (!catchCallbackExceptions)
                    {
                        throw;
                    }

                    Debug.LogWarning("FairyGUI: error in tween callback > " + e);
                    going = false;
                }

                if (!going)
                {
                    _active.Remove(t);
                }
            }
        }

        private static GTweener Make(int valueSize, float duration)
        {
            Stage.Instantiate();
            GTweener t = new GTweener();
            t.Init(valueSize);
            t.SetDuration(duration);
            _active.Add(t);
            return t;
        }
    }
}
