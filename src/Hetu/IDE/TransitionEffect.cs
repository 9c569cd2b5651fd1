// Stand-in for the block IDE's Hetu.IDE.TransitionEffect (the block IDE is not here): the screen
// fade between scenes. It lives in src/, not stubs/, because it is one of the app's MonoSingleton
// objects. Nothing is drawn; each step is counted.
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Hetu.IDE
{
    /// <summary>The screen fade between scenes: Next steps it (fade out, then in). Nothing is drawn.</summary>
    public class TransitionEffect : MonoSingleton<TransitionEffect>
    {
        public static TransitionEffect GetInstance()
        {
            return Instance;
        }

        /// <summary>How many steps ran; odd while the screen is faded out.</summary>
        public int TransitionCount { get; private set; }

        /// <summary>Whether the screen is black now.</summary>
        public bool IsBlack { get; private set; }

        /// <summary>The effect of the fade out and of the fade in set by the last <see cref="Play"/> (e.g. "circle").</summary>
        public string OutEffect { get; private set; }

        public string InEffect { get; private set; }

        /// <summary>
        /// Sets up a fade: out with <paramref name="outEffect"/> over <paramref name="outDuration"/>
        /// seconds, then in with <paramref name="inEffect"/>; the following <see cref="Next"/> calls
        /// run its steps.
        /// </summary>
        public void Play(string outEffect, string inEffect, float outDuration, float inDuration)
        {
            OutEffect = outEffect;
            InEffect = inEffect;
            TransitionCount = 0;
            IsBlack = false;
        }

        /// <summary>Runs the next step of the fade.</summary>
        public FSTask Next()
        {
            TransitionCount++;
            IsBlack = TransitionCount % 2 == 1;
            return FSTask.CompletedTask;
        }

        /// <summary>Turns the screen black at once (no step is counted).</summary>
        public void InsertBlack()
        {
            IsBlack = true;
        }

        /// <summary>Whether a fade is under way (the screen is black).</summary>
        public bool ExistTransition()
        {
            return IsBlack;
        }

        /// <summary>Ends any fade: the screen shows again and the count starts over.</summary>
        public void Clear()
        {
            IsBlack = false;
            TransitionCount = 0;
        }
    }
}
