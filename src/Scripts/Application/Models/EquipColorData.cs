/*
 * Holds the colour table as a static list, replaced whole each time TableDataFactory calls Load.
 */
using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>One row of the colour table: the colours ("#RRGGBB") offered for a body part.</summary>
    public class EquipColorData
    {
        public static List<EquipColorData> EquipColorList { get; private set; } = new List<EquipColorData>();

        public int ID;
        public ModelType Type;
        public string[] ColorList;

        /// <summary>
        /// Type is the int cell cast to ModelType, so a number with no named member is kept as it
        /// is. ColorList accepts either a JSON array or a comma-separated string.
        /// </summary>
        internal static void Load(JsonData rows)
        {
            var list = new List<EquipColorData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                list.Add(new EquipColorData
                {
                    ID = TableDataFactory.Int(row, "ID"),
                    Type = (ModelType)TableDataFactory.Int(row, "Type"),
                    ColorList = TableDataFactory.StrArray(row, "ColorList"),
                });
            }
            EquipColorList = list;
        }
    }
}
