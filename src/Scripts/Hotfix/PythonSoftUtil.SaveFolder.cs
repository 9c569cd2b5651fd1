using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public static partial class PythonSoftUtil
    {
        /// <summary>The folder (under the IDE's project path) that saved code goes to.</summary>
        public static string SaveZipName = "user_save";

        /// <summary>The name of the folder that the code being saved goes to (<see cref="SaveZipName"/>).</summary>
        public static FSTask<string> SaveToZip()
        {
            return FSTask.FromResult(SaveZipName);
        }
    }
}
