// Stand-in for the block IDE's usage tracker (the block IDE is not here): counts the events it is
// told of; nothing is sent.
namespace IDEGUI
{
    /// <summary>Tracks the IDE's usage events.</summary>
    public class IDETracker
    {
        /// <summary>How many times the project was reloaded.</summary>
        public int reloadProjectCount { get; private set; }

        /// <summary>Tracks a reload of the project.</summary>
        public void Track_ReloadProject()
        {
            reloadProjectCount++;
        }
    }
}
