// Stand-in for Unity's UnityEngine.PlayerPrefs (the engine is not here): key/value settings kept in
// a JSON file (playerprefs.json) under Application.persistentDataPath; Save writes the file, and
// every change is written too so nothing is lost if the program stops.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Stores and reads player settings between sessions.</summary>
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static Dictionary<string, Entry> values;

        private sealed class Entry
        {
            public string Type;
            public string Value;
        }

        private static string FilePath
        {
            get { return Application.persistentDataPath + "/playerprefs.json"; }
        }

        private static Dictionary<string, Entry> Values
        {
            get
            {
                if (values == null)
                {
                    values = Load();
                }
                return values;
            }
        }

        private static Dictionary<string, Entry> Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    Dictionary<string, Entry> read = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
                    if (read != null)
                    {
                        return read;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
            }
            return new Dictionary<string, Entry>();
        }

        private static void Set(string key, string type, string value)
        {
            lock (gate)
            {
                Values[key] = new Entry { Type = type, Value = value };
                // Every change, including those from DeleteKey and DeleteAll, is written to the
                // file right away here, whereas Unity keeps changes in memory and writes them to
                // disk only on Save or when the application quits.
                Write();
            }
        }

        private static bool TryGet(string key, string type, out string value)
        {
            lock (gate)
            {
                Entry e;
                if (key != null && Values.TryGetValue(key, out e) && e.Type == type)
                {
                    value = e.Value;
                    return true;
                }
                value = null;
                return false;
            }
        }

        private static void Write()
        {
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(Values, Formatting.Indented));
            File.Copy(tmp, FilePath, true);
            File.Delete(tmp);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string s;
            int v;
            return TryGet(key, "int", out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string s;
            float v;
            return TryGet(key, "float", out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value ?? string.Empty);
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            string s;
            return TryGet(key, "string", out s) ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            lock (gate)
            {
                return key != null && Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                if (key != null && Values.Remove(key))
                {
                    Write();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Values.Clear();
                Write();
            }
        }

        /// <summary>Writes all settings to the file.</summary>
        public static void Save()
        {
            lock (gate)
            {
                Write();
            }
        }
    }
}
