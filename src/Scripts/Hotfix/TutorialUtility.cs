using System;
using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>Helpers of the lessons' code drafts.</summary>
    public static class TutorialUtility
    {
        /// <summary>The folder the drafts are written to.</summary>
        public static string DraftDirectory =>
            Path.Combine(UnityEngine.Application.persistentDataPath, "CodeDrafts");

        /// <summary>
        /// Saves the learner's code as the draft under <paramref name="key"/>. No draft service
        /// is reachable here, so the draft is kept in the app's data folder, one file a key.
        /// </summary>
        public static void SaveCodeToServer(string key, string code)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(DraftDirectory);
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    key = key.Replace(c, '_');
                }

                File.WriteAllText(Path.Combine(DraftDirectory, key + ".txt"), code ?? "");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("SaveCodeToServer failed: " + e.Message);
            }
        }
    }
}
