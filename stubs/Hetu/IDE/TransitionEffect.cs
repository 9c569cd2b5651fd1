// Stand-in for the block IDE's Hetu.IDE.TransitionEffect (the block IDE is not here): the screen
// fade between scenes. Nothing is drawn; each step is counted.
using System.Threading.Tasks;

namespace Hetu.IDE
{
    /// <summary>The screen fade between scenes: Next steps it (fade out, then in). Nothing is drawn.</summary>
    public class TransitionEffect
    {
        private static TransitionEffect sInstance;

        public static TransitionEffect Instance => sInstance ?? (sInstance = new TransitionEffect());

        public static TransitionEffect GetInstance()
        {
            return Instance;
        }

        /// <summary>How many steps ran; odd while the screen is faded out.</summary>
        public int TransitionCount { get; private set; }

        /// <summary>Whether the screen is black now.</summary>
        public bool IsBlack { get; private set; }

        /// <summary>Runs the next step of the fade.</summary>
        public Task Next()
        {
            TransitionCount++;
            IsBlack = TransitionCount % 2 == 1;
            return Task.CompletedTask;
        }

        /// <summary>Turns the screen black at once (no step is counted).</summary>
        public void InsertBlack()
        {
            IsBlack = true;
        }
    }
}
