/*
 * Holds the map table as a static list, replaced whole each time TableDataFactory calls Load.
 */
using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>One row of the challenge-map table.</summary>
    public class MapConfigData
    {
        public static List<MapConfigData> MapConfigList { get; private set; } = new List<MapConfigData>();

        public int ID;
        public string Name;
        /// <summary>Picture name in the challenge package.</summary>
        public string Avatar;
        /// <summary>Whether the map can be entered.</summary>
        public bool Open;

        /// <summary>
        /// Open is true for JSON true, for the string "true" in any case, for "1", or for any
        /// non-zero number; a missing cell gives false.
        /// </summary>
        internal static void Load(JsonData rows)
        {
            var list = new List<MapConfigData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                list.Add(new MapConfigData
                {
                    ID = TableDataFactory.Int(row, "ID"),
                    Name = TableDataFactory.Str(row, "Name"),
                    Avatar = TableDataFactory.Str(row, "Avatar"),
                    Open = TableDataFactory.Bool(row, "Open"),
                });
            }
            MapConfigList = list;
        }
    }
}
