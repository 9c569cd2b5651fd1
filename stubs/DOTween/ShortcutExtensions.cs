// Stand-in for DOTween's DG.Tweening.ShortcutExtensions (the library is not here): tween shortcuts
// on engine objects.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Tween shortcuts on Transform, and DOKill on any component.</summary>
    public static class ShortcutExtensions
    {
        /// <summary>Kills every tween whose target is <paramref name="target"/>; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        /// <summary>Tweens the transform's local X position to <paramref name="endValue"/>.</summary>
        public static TweenerCore<float> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            TweenerCore<float> t = DOTween.To(() => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = snapping ? Mathf.Round(x) : x;
                target.localPosition = p;
            }, endValue, duration);
            t.target = target;
            return t;
        }
    }
}
