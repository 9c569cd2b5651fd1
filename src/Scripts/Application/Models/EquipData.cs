using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>One row of the equipment table: a piece of clothing or body part for the avatar.</summary>
    public class EquipData
    {
        public static List<EquipData> EquipList { get; private set; } = new List<EquipData>();
        public static Dictionary<int, EquipData> EquipDict { get; private set; } = new Dictionary<int, EquipData>();

        public int ID;
        public string Name;
        public ModelType Type;
        /// <summary>Quality grade, as the number of an <see cref="EquipQuality"/>.</summary>
        public int Quality;
        /// <summary>The suit this piece belongs to, 0 if none.</summary>
        public int ParentId;
        /// <summary>True for a suit, whose pieces name it as their ParentId.</summary>
        public bool IsSuitUnit;
        /// <summary>Model resource name.</summary>
        public string Res;
        /// <summary>Bone the piece is attached to.</summary>
        public string HoldPartName;
        public string Icon;

        /// <summary>
        /// The row with the given id; null if there is none. With log set, a missing id is
        /// reported on the console.
        /// </summary>
        public static EquipData GetData(int id, bool log = true)
        {
            if (EquipDict.TryGetValue(id, out var data))
            {
                return data;
            }
            if (log)
            {
                UnityEngine.Debug.LogWarning("EquipData: no equipment with id " + id);
            }
            return null;
        }

        internal static void Load(JsonData rows)
        {
            var list = new List<EquipData>();
            var dict = new Dictionary<int, EquipData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var data = new EquipData
                {
                    ID = TableDataFactory.Int(row, "ID"),
                    Name = TableDataFactory.Str(row, "Name"),
                    Type = (ModelType)TableDataFactory.Int(row, "Type"),
                    Quality = TableDataFactory.Int(row, "Quality"),
                    ParentId = TableDataFactory.Int(row, "ParentId"),
                    IsSuitUnit = TableDataFactory.Bool(row, "IsSuitUnit"),
                    Res = TableDataFactory.Str(row, "Res"),
                    HoldPartName = TableDataFactory.Str(row, "HoldPartName"),
                    Icon = TableDataFactory.Str(row, "Icon"),
                };
                list.Add(data);
                dict[data.ID] = data;
            }
            EquipList = list;
            EquipDict = dict;
        }
    }
}
