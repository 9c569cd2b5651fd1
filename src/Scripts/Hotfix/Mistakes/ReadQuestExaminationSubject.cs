using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One entry of the question service's mistakes catalogue: the unit (by its UUID) of a
    /// subject that mistakes are grouped under, and where it stands in the catalogue.
    /// </summary>
    public class ReadQuestExaminationSubject
    {
        public int id;
        public string name;
        public int subjectId;
        public string unitUUID;
        /// <summary>The entry's place in the catalogue, ascending.</summary>
        public int catalogOrder;

        /// <summary>Reads the entry; false (and logged) when it is not an object or has no id.</summary>
        public bool TryParse(JsonData data)
        {
            try
            {
                if (data == null || !data.IsObject || !data.HasInt("id"))
                {
                    return false;
                }
                id = data.ReadInt("id");
                name = data.ReadString("name", "");
                subjectId = data.ReadInt("subjectId");
                unitUUID = data.ReadString("unitUUID", "");
                catalogOrder = data.ReadInt("catalogOrder");
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("ReadQuestExaminationSubject parse error: " + e.Message);
                return false;
            }
        }
    }
}
