using System;
using System.IO;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>Keeps downloaded course unit data on this device.</summary>
    public class CourseManager : MonoBehaviour
    {
        /// <summary>
        /// Saves <paramref name="courseInfo"/> as unit.json of unit <paramref name="unitId"/>,
        /// version <paramref name="version"/>, in the local course store
        /// <paramref name="courseName"/> (under the app's data folder, "unitId-version");
        /// <paramref name="sourceUrl"/> is where the data came from (logged). Then calls
        /// <paramref name="onSaved"/>, if given, with whether the file was written.
        /// </summary>
        public void SaveCourse(JsonData courseInfo, string sourceUrl, string courseName, int unitId, string version, Action<bool> onSaved)
        {
            bool saved = false;
            try
            {
                if (courseInfo != null)
                {
                    string folder = Path.Combine(UnityEngine.Application.persistentDataPath, courseName, unitId + "-" + version);
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "unit.json"), courseInfo.ToJson());
                    saved = true;
                    Debug.Log("[CourseManager] Saved unit " + unitId + "-" + version + " from " + sourceUrl);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[CourseManager] Save unit " + unitId + " failed: " + e.Message);
            }

            if (onSaved != null)
            {
                onSaved(saved);
            }
        }
    }
}
