// Stand-in for the block IDE's block runner (the block IDE is not here): with no blocks to run it
// only keeps its frozen state.
namespace IDEGUI
{
    /// <summary>Runs the project's block scripts.</summary>
    public class IDEBlockRunner
    {
        /// <summary>Whether the runner is frozen (scripts hold still).</summary>
        public bool isFrozen { get; private set; }

        /// <summary>Lets frozen scripts go on.</summary>
        public void Unfreeze()
        {
            isFrozen = false;
        }

        /// <summary>Stops every running script except those of <paramref name="except"/> (null: all).</summary>
        public void StopAll(object except)
        {
        }
    }
}
