using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds the learner's edited code as the editor last saved it.
    /// </summary>
    public class PythonEditeProxy : VeryProxy
    {
        /// <summary>The raw bytes of the edited code (null before anything is saved).</summary>
        public byte[] EditeData;

        /// <summary>The edited code's raw bytes.</summary>
        public FSTask<byte[]> GetEditeDataBinary()
        {
            return FSTask.FromResult(EditeData);
        }
    }
}
