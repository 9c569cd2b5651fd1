using System;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using VeryFS.Framework.App;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// A question as the mistakes book lists it: one item of the question service's mistakes
    /// list, with its kind (metaType), whether it is fixed (isCorrect) and where it belongs, and
    /// the question itself (questionDetail.questionData, as the other mistakes lists carry it),
    /// which gives it its attributes and template.
    /// </summary>
    public class Question2 : Question
    {
        /// <summary>The server's number for the question's kind.</summary>
        public int metaType;
        /// <summary>The server's fix state; 2 marks a question that is still unfixed.</summary>
        public int isCorrect;
        /// <summary>True for mistakes from the newest class (set by the caller).</summary>
        public bool isNewest;

        public Question2()
        {
        }

        /// <summary>
        /// Fills the question from one list item; false (and the fields read so far kept) when
        /// the item is null or a value has the wrong type. The question's config gets the item's
        /// subject and id and no difficulty, as the other mistakes lists give them.
        /// </summary>
        public bool TryParse(JsonData item)
        {
            if (item == null || !item.IsObject)
            {
                return false;
            }
            try
            {
                id = item.ReadInt("questionId", item.ReadInt("id", 0));
                metaType = item.ReadInt("metaType", 0);
                isCorrect = item.ReadInt("isCorrect", 0);
                subjectId = item.ReadInt("subjectId", 0);
                unitUUID = item.ReadString("unitUUID", null);
                if (item.ContainsKey("questionDetail") && item["questionDetail"] != null && item["questionDetail"].ContainsKey("questionData"))
                {
                    JsonData questionData = item["questionDetail"]["questionData"];
                    questionData["difficulty"] = 0;
                    questionData["subjectId"] = subjectId;
                    questionData["questionId"] = id;
                    FromConfig(new JsonConfig(questionData));
                }
                name = item.ReadString("name", item.ReadString("questionName", name ?? ""));
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("Question2 parse error: {0}", e);
                return false;
            }
        }
    }
}
