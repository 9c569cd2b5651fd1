// Stand-in for DOTween's DG.Tweening.LoopType (the library is not here): how loops repeat.
namespace DG.Tweening
{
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
