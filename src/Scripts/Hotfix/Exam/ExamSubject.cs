using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A subject as the question service describes it in a learner's exam records.
    /// </summary>
    public class ExamSubject
    {
        public int subjectId;
        public string name;

        /// <summary>Reads the subject; false (and logged) when it is not an object.</summary>
        public bool TryParse(JsonData data)
        {
            try
            {
                if (data == null || !data.IsObject)
                {
                    return false;
                }
                subjectId = data.ReadInt("id");
                name = data.ReadString("name", "");
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("ExamSubject parse error: " + e.Message);
                return false;
            }
        }
    }
}
