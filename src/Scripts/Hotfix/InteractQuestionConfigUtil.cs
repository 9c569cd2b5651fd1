using System.Collections.Generic;
using Dravilix.Morton3D.Player.Config;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The official question bank of a course: the ETS config of each question, by question id,
    /// read from the "questions" list of the course's question bank settings.
    /// </summary>
    public static class InteractQuestionConfigUtil
    {
        private static readonly Dictionary<int, string> OfficialConfigs = new Dictionary<int, string>();
        private static int _loadedCourseId = -1;

        /// <summary>
        /// Reads the course's question configs into the bank; with <paramref name="force"/> also
        /// when that course is loaded already.
        /// </summary>
        public static void LoadOfficialQuestionBankFromInteractTable(Course course, bool force)
        {
            if (course == null || (!force && _loadedCourseId == course.id))
            {
                return;
            }
            OfficialConfigs.Clear();
            _loadedCourseId = course.id;
            var bank = course.questionBankConfig;
            if (bank == null || !bank.Has("questions"))
            {
                return;
            }
            foreach (var item in bank.ReadArray("questions"))
            {
                OfficialConfigs[item.ReadInt("id", 0)] = item.ToString();
            }
        }

        /// <summary>
        /// The ETS configs of <paramref name="questionIds"/> in their order; ids the bank lacks
        /// are skipped.
        /// </summary>
        public static List<string> MergeAiConfigListArray(Course course, List<int> questionIds)
        {
            var list = new List<string>();
            if (questionIds == null)
            {
                return list;
            }
            foreach (var id in questionIds)
            {
                if (OfficialConfigs.TryGetValue(id, out var config))
                {
                    list.Add(config);
                }
            }
            return list;
        }
    }
}
