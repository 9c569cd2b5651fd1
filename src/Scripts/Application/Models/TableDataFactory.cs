/*
 * Maps each table name to the Load method of its row class. Load strips any folder and extension
 * from the name, looks up that method, decodes the bytes as UTF-8 JSON and passes the rows on. The
 * row class then builds its list and swaps it in. The internal helpers each read one cell and
 * coerce whatever JSON type it holds to the field's type. When the key is missing or null they
 * give 0, false, "" or an empty array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;

namespace Scripts.Application.Models
{
    /// <summary>
    /// Loads the config tables. Each table is a file named after it whose bytes are UTF-8 JSON:
    /// an array with one object per row, keyed by the row class's field names. Entry.LoadTable
    /// hands every loaded file here, and the row class of that name replaces its rows.
    /// </summary>
    public static class TableDataFactory
    {
        /// <summary>
        /// Adding a row class means adding its name and its Load here. The key must equal the
        /// file's name before its first dot.
        /// </summary>
        private static readonly Dictionary<string, Action<JsonData>> Loaders = new Dictionary<string, Action<JsonData>>
        {
            { "EquipData", EquipData.Load },
            { "EquipColorData", EquipColorData.Load },
            { "PresetPlayerData", PresetPlayerData.Load },
            { "MapConfigData", MapConfigData.Load },
            { "LevelItemConfigData", LevelItemConfigData.Load },
            { "LevelPageConfigData", LevelPageConfigData.Load },
            { "I18N_zh_CNData", I18N_zh_CNData.Load },
            { "I18N_zh_CN_CreationData", I18N_zh_CN_CreationData.Load },
            { "AchievementData", AchievementData.Load },
        };

        /// <summary>Names of all tables, in load order.</summary>
        public static string[] TableNames
        {
            // Returns a new array on each call, so callers may change it without touching the map.
            get
            {
                var names = new string[Loaders.Count];
                Loaders.Keys.CopyTo(names, 0);
                return names;
            }
        }

        /// <summary>
        /// Replaces the rows of the table named tableName (a path or an extension is ignored) with
        /// those in bytes. An unknown name is an error.
        /// </summary>
        public static void Load(string tableName, byte[] bytes)
        {
            string name = TableName(tableName);
            if (!Loaders.TryGetValue(name, out var loader))
            {
                throw new ArgumentException("Unknown table: " + tableName, nameof(tableName));
            }
            // Null or empty bytes give an empty JsonData, and SetJsonType then makes it an empty
            // array, so the loader gets zero rows and the table is emptied. A leading BOM is
            // trimmed so the parser starts at the JSON itself.
            JsonData rows = bytes == null || bytes.Length == 0
                ? new JsonData()
                : JsonMapper.ToObject(Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'));
            rows.SetJsonType(JsonType.Array);
            loader(rows);
        }

        /// <summary>
        /// Both kinds of slash are handled, so "Tables\EquipData.json" and "Tables/EquipData.json"
        /// both give "EquipData". The first dot ends the name, so "EquipData.bytes.txt" also gives
        /// "EquipData". A null name gives "", which no loader has.
        /// </summary>
        private static string TableName(string tableName)
        {
            string name = tableName ?? string.Empty;
            int slash = Math.Max(name.LastIndexOf('/'), name.LastIndexOf('\\'));
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }
            int dot = name.IndexOf('.');
            return dot >= 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>
        /// A double is truncated toward zero (2.9 gives 2, -2.9 gives -2), and a boolean gives 1 or
        /// 0. A string is parsed, so "12" gives 12 and "abc" gives 0.
        /// </summary>
        internal static int Int(JsonData row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return 0;
            }
            var v = row[key];
            if (v.IsInt) return (int)v;
            if (v.IsLong) return (int)(long)v;
            if (v.IsDouble) return (int)(double)v;
            if (v.IsBoolean) return (bool)v ? 1 : 0;
            return int.TryParse(v.ToString(), out var i) ? i : 0;
        }

        internal static float Float(JsonData row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return 0f;
            }
            var v = row[key];
            // A string is parsed with the invariant culture, so "1.5" reads as 1.5 whatever the
            // device's locale.
            if (v.IsDouble) return (float)(double)v;
            if (v.IsInt) return (int)v;
            if (v.IsLong) return (long)v;
            return float.TryParse(v.ToString(), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : 0f;
        }

        /// <summary>
        /// Built on StrArray: each item is trimmed and parsed, and an item that fails to parse
        /// stays 0, so "1, x,3" gives [1, 0, 3].
        /// </summary>
        internal static int[] IntArray(JsonData row, string key)
        {
            var items = StrArray(row, key);
            var list = new int[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                int.TryParse(items[i].Trim(), out list[i]);
            }
            return list;
        }

        /// <summary>
        /// A value that is not a string comes back as its JSON text, so 5 gives "5" and true gives
        /// "true".
        /// </summary>
        internal static string Str(JsonData row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return string.Empty;
            }
            var v = row[key];
            return v.IsString ? (string)v : v.ToJson();
        }

        internal static bool Bool(JsonData row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return false;
            }
            var v = row[key];
            if (v.IsBoolean) return (bool)v;
            if (v.IsString) return string.Equals((string)v, "true", StringComparison.OrdinalIgnoreCase) || (string)v == "1";
            // Strings other than "true" or "1" reach Int and are parsed there, so "2" is true and
            // "yes" is false.
            return Int(row, key) != 0;
        }

        internal static string[] StrArray(JsonData row, string key)
        {
            if (!row.ContainsKey(key) || row[key] == null)
            {
                return new string[0];
            }
            var v = row[key];
            // Array items that are null become "", and other non-strings become their JSON text.
            if (v.IsArray)
            {
                var list = new string[v.Count];
                for (int i = 0; i < v.Count; i++)
                {
                    list[i] = v[i] == null ? string.Empty : (v[i].IsString ? (string)v[i] : v[i].ToJson());
                }
                return list;
            }
            // Any other value is split on commas without trimming, so "a, b" gives "a" and " b".
            // An empty value gives no items at all, not one empty item.
            string s = Str(row, key);
            return s.Length == 0 ? new string[0] : s.Split(',');
        }
    }
}
