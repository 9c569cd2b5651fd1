using System;
using LitJson;
using VeryFS.Framework.App;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// A question as the mistakes book lists it: one item of the question service's mistakes
    /// list, with its kind (metaType), whether it is fixed (isCorrect) and where it belongs.
    /// It carries no config, so it has no attributes or template.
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
        /// the item is null or a value has the wrong type.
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
                name = item.ReadString("name", item.ReadString("questionName", ""));
                metaType = item.ReadInt("metaType", 0);
                isCorrect = item.ReadInt("isCorrect", 0);
                subjectId = item.ReadInt("subjectId", 0);
                unitUUID = item.ReadString("unitUUID", null);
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
