using System.IO;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController
    {
        /// <summary>The unpacked question package: a fresh project's files.</summary>
        private string QuestionPackageDir
        {
            get { return ProjectPath; }
        }

        /// <summary>
        /// Downloads the learner's draft (the course start's draftUrl) and unpacks it into a
        /// folder beside the cache; that folder, or "" when there is no draft or it can't be had.
        /// </summary>
        private async FSTask<string> GetExtractPath()
        {
            if (_courseStartInfo == null || string.IsNullOrEmpty(_courseStartInfo.draftUrl))
            {
                return string.Empty;
            }
            byte[] bytes = await DownloadProject(_courseStartInfo.draftUrl);
            if (bytes == null)
            {
                return string.Empty;
            }
            string extractPath = UnityEngine.Application.persistentDataPath + "/python/draft";
            if (Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }
            return UnZipProject(bytes, extractPath) ? extractPath : string.Empty;
        }
    }
}
