using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>One row of the challenge-page table: one page of levels of a challenge map.</summary>
    public class LevelPageConfigData
    {
        public static List<LevelPageConfigData> LevelPageConfigList { get; private set; } = new List<LevelPageConfigData>();

        public int ID;
        public string Name;
        /// <summary>Component of the page in the challenge package.</summary>
        public string ViewName;

        internal static void Load(JsonData rows)
        {
            var list = new List<LevelPageConfigData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                list.Add(new LevelPageConfigData
                {
                    ID = TableDataFactory.Int(row, "ID"),
                    Name = TableDataFactory.Str(row, "Name"),
                    ViewName = TableDataFactory.Str(row, "ViewName"),
                });
            }
            LevelPageConfigList = list;
        }
    }
}
