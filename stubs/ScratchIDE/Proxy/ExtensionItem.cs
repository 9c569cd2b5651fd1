// Stand-in for the block IDE's ScratchIDE.Proxy.ExtensionItem (the block IDE is not here): one
// hardware block module (a board, sensor, actuator, device or common module).
namespace ScratchIDE.Proxy
{
    /// <summary>A hardware block module.</summary>
    public class ExtensionItem
    {
        /// <summary>The module's id.</summary>
        public string name;

        public string displayName;
        public string description;

        /// <summary>The file name of the module's picture (under images/).</summary>
        public string image;

        /// <summary>The board (or module) this one needs first, or null.</summary>
        public string preExtension;

        /// <summary>Whether the learner may add it.</summary>
        public bool available = true;

        /// <summary>Whether it is added to the project.</summary>
        public bool added;
    }
}
