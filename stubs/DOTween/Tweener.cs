// Stand-in for DOTween's DG.Tweening.Tweener (the library is not here): a tween that animates one
// value from a start to an end.
namespace DG.Tweening
{
    /// <summary>A tween of a single value (see <see cref="Core.TweenerCore{T}"/>).</summary>
    public abstract class Tweener : Tween
    {
        internal float duration;

        internal override float LoopDuration
        {
            get { return duration; }
        }

        /// <summary>Makes the tween run from its end value to the current value instead.</summary>
        internal abstract void MakeFrom(bool setImmediately);
    }
}
