// Stand-in for DOTween's DG.Tweening.ShortcutExtensions (the library is not here): tween shortcuts
// on engine objects.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Tween shortcuts on Transform.</summary>
    public static class ShortcutExtensions
    {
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
