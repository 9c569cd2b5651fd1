/*
 * Holds the achievement table as a static list of rows. Load, called by TableDataFactory, reads
 * each JSON row by field name through that class's helpers. It then replaces AchievementList with
 * the new list in one assignment, so a reader sees either the old rows or all of the new ones.
 */
using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>
    /// One row of the achievement table: an achievement, the group (PID) it belongs to, and the
    /// condition that unlocks it (the testing builds read ConditionValueTest).
    /// </summary>
    public class AchievementData
    {
        /// <summary>
        /// Starts empty, so reading it before the table loads gives no rows instead of null.
        /// </summary>
        public static List<AchievementData> AchievementList { get; private set; } = new List<AchievementData>();

        public int ID;
        public int PID;
        public string Name;
        public string GroupName;
        public string Desc;
        public string ConditionType;
        public string ConditionValue;
        public string ConditionValueTest;
        public string ConditionText;
        public int RewardPoint;

        /// <summary>
        /// A missing or null cell gives 0 for int fields and "" for strings, and a number in a
        /// string field comes back as its JSON text.
        /// </summary>
        internal static void Load(JsonData rows)
        {
            var list = new List<AchievementData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                list.Add(new AchievementData
                {
                    ID = TableDataFactory.Int(row, "ID"),
                    PID = TableDataFactory.Int(row, "PID"),
                    Name = TableDataFactory.Str(row, "Name"),
                    GroupName = TableDataFactory.Str(row, "GroupName"),
                    Desc = TableDataFactory.Str(row, "Desc"),
                    ConditionType = TableDataFactory.Str(row, "ConditionType"),
                    ConditionValue = TableDataFactory.Str(row, "ConditionValue"),
                    ConditionValueTest = TableDataFactory.Str(row, "ConditionValueTest"),
                    ConditionText = TableDataFactory.Str(row, "ConditionText"),
                    RewardPoint = TableDataFactory.Int(row, "RewardPoint"),
                });
            }
            AchievementList = list;
        }
    }
}
