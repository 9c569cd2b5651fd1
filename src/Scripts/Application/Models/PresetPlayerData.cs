using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>One row of the preset-figure table: a ready-made figure for empty seats.</summary>
    public class PresetPlayerData
    {
        public static List<PresetPlayerData> PresetPlayerList { get; private set; } = new List<PresetPlayerData>();

        public int ID;
        public string Name;
        /// <summary>Prefab name under model/handup/prefab/.</summary>
        public string Icon;
        /// <summary>Equipment ids the figure wears.</summary>
        public int[] Model;
        /// <summary>Colour indexes of hair, head, top, bottom and shoes, in that order.</summary>
        public int[] ModelColor;

        internal static void Load(JsonData rows)
        {
            var list = new List<PresetPlayerData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                list.Add(new PresetPlayerData
                {
                    ID = TableDataFactory.Int(row, "ID"),
                    Name = TableDataFactory.Str(row, "Name"),
                    Icon = TableDataFactory.Str(row, "Icon"),
                    Model = TableDataFactory.IntArray(row, "Model"),
                    ModelColor = TableDataFactory.IntArray(row, "ModelColor"),
                });
            }
            PresetPlayerList = list;
        }
    }
}
