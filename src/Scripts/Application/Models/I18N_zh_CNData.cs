using System.Collections.Generic;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>
    /// One row of the table I18N_zh_CN: the app's Chinese strings, a text key and its translation. The start-up hands
    /// the rows to the translator (I18NEx.InitLanguage); with no table loaded the list is empty
    /// and the keys stand for themselves.
    /// </summary>
    public class I18N_zh_CNData
    {
        public static List<I18N_zh_CNData> I18N_zh_CNList { get; private set; } = new List<I18N_zh_CNData>();

        /// <summary>The text key.</summary>
        public string Key;
        /// <summary>The translation.</summary>
        public string Name;

        /// <summary>Replaces the rows with those of the table (an array of { Key, Name }).</summary>
        internal static void Load(JsonData rows)
        {
            var list = new List<I18N_zh_CNData>();
            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                list.Add(new I18N_zh_CNData
                {
                    Key = TableDataFactory.Str(row, "Key"),
                    Name = TableDataFactory.Str(row, "Name"),
                });
            }
            I18N_zh_CNList = list;
        }
    }
}
