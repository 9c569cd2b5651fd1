// Stand-in for DOTween's DG.Tweening.Ease and LoopType (the library is not here): the easing curves
// that tweens and sequences can take, and how loops repeat.
namespace DG.Tweening
{
    /// <summary>An easing curve; <see cref="Core.Easing.EaseManager"/> evaluates it.</summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce
    }

    /// <summary>How a looping tween starts each new loop.</summary>
    public enum LoopType
    {
        /// <summary>Each loop starts again from the beginning.</summary>
        Restart,
        /// <summary>Every other loop runs backwards.</summary>
        Yoyo,
        /// <summary>Each loop goes on from where the last one ended (treated as Restart here).</summary>
        Incremental
    }
}
