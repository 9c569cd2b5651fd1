using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>One row of the challenge-level table: one level of a challenge map.</summary>
    public class LevelItemConfigData
    {
        public static List<LevelItemConfigData> LevelItemConfigList { get; private set; } = new List<LevelItemConfigData>();

        public int ID;
        public string Name;
        /// <summary>Page of the map the level is on, from 1.</summary>
        public int PageId;
        /// <summary>Position of the level's marker on its page.</summary>
        public float PosX;
        public float PosY;
        /// <summary>0: icon at the top left, 1: at the top right.</summary>
        public int ViewType;

        internal static void Load(JsonData rows)
        {
            var list = new List<LevelItemConfigData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                list.Add(new LevelItemConfigData
                {
                    ID = TableDataFactory.Int(row, "ID"),
                    Name = TableDataFactory.Str(row, "Name"),
                    PageId = TableDataFactory.Int(row, "PageId"),
                    PosX = TableDataFactory.Float(row, "PosX"),
                    PosY = TableDataFactory.Float(row, "PosY"),
                    ViewType = TableDataFactory.Int(row, "ViewType"),
                });
            }
            LevelItemConfigList = list;
        }
    }
}
