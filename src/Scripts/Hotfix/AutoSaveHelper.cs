using System.IO;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Local auto-saves of the code IDEs' projects, in the app's data directory.</summary>
    public static class AutoSaveHelper
    {
        private static string SaveDirectory => Path.Combine(UnityEngine.Application.persistentDataPath, "autosave");

        private static string FreeCreationFile(PythonSoftIdeType ideType)
        {
            return Path.Combine(SaveDirectory, "freecreation_" + ideType + ".json");
        }

        /// <summary>Whether the code of a signed-in user's project should be auto-saved.</summary>
        public static bool NeedSaveCode(long userId, string projectUrl, PythonSoftIdeType ideType)
        {
            return userId > 0;
        }

        /// <summary>Deletes the local save of the free-creation project of <paramref name="ideType"/>.</summary>
        public static void FreeCreationDelLocalSaveCacheFile(PythonSoftIdeType ideType)
        {
            string file = FreeCreationFile(ideType);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>Saves the lesson's project URLs locally with the time of the save.</summary>
        public static FSTask SaveCode(long operateTime, CodeCommonInfo info)
        {
            if (info != null)
            {
                Directory.CreateDirectory(SaveDirectory);
                LitJson.JsonData data = new LitJson.JsonData();
                data["time"] = operateTime;
                data["courseId"] = info.courseId;
                data["projectUrl"] = info.projectUrl ?? string.Empty;
                data["draftUrl"] = info.draftUrl ?? string.Empty;
                File.WriteAllText(Path.Combine(SaveDirectory, "code_" + info.ideType + "_" + info.courseId + ".json"), data.ToJson());
            }
            return FSTask.Empty;
        }
    }
}
