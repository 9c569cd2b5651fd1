// Stand-in for DOTween's DG.Tweening.TweenExtensions (the library is not here): play, pause,
// complete and kill a tween, and ask whether it plays.
namespace DG.Tweening
{
    /// <summary>Controls of a single tween.</summary>
    public static class TweenExtensions
    {
        /// <summary>Plays (or resumes) the tween.</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active)
            {
                t.isPlaying = true;
            }
            return t;
        }

        /// <summary>Kills the tween; with <paramref name="complete"/> it first jumps to its end.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null)
            {
                t.KillNow(complete);
            }
        }

        /// <summary>True while the tween is alive, not paused and not complete.</summary>
        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying && !t.isComplete;
        }
    }
}
