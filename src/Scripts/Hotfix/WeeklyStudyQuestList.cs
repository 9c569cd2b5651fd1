using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The weekly study quests of the learner's recommended course, as the quest service sends
    /// them (data.quests); <see cref="QuestManager.InitData"/> takes them in.
    /// </summary>
    public class WeeklyStudyQuestList
    {
        /// <summary>The quests in the service's order.</summary>
        public List<Quest> quests = new List<Quest>();

        /// <summary>
        /// Reads the quests of a data object ({ quests: [...] }) or of a bare array; a quest that
        /// fails to parse is logged and skipped.
        /// </summary>
        public static WeeklyStudyQuestList FromJson(JsonData data)
        {
            var list = new WeeklyStudyQuestList();
            JsonData items = null;
            if (data != null && data.IsArray)
            {
                items = data;
            }
            else if (data != null && data.IsObject && data.ContainsKey("quests"))
            {
                items = data["quests"];
            }

            if (items == null || !items.IsArray)
            {
                return list;
            }

            for (int i = 0; i < items.Count; i++)
            {
                try
                {
                    var quest = new Quest();
                    quest.FromJson(items[i]);
                    list.quests.Add(quest);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("WeeklyStudyQuestList quest {0} parse error: {1}", i, e);
                }
            }
            return list;
        }
    }
}
