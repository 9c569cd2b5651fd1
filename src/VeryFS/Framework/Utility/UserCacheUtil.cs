using System.Collections.Generic;
using System.IO;
using LitJson;
using VeryFS.Framework.Runtime;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// One user's saved data in one area: files under
    /// "&lt;persistent data&gt;/UserCache/&lt;userId&gt;/&lt;area&gt;/", and small values (ints, bools,
    /// texts, JSON) kept in that folder's "values.json", written at each change.
    /// </summary>
    public class UserCacheUtil
    {
        private const string ValuesFile = "values.json";

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public UserCacheUtil(string userId, string area)
        {
            UserId = userId ?? string.Empty;
            Folder = Path.Combine(ResourceModule.PersistentDataPath + "UserCache", UserId, (area ?? string.Empty).Trim('/', '\\'));
            LoadValues();
        }

        public string UserId { get; }

        /// <summary>The folder the user's data of this area is kept in.</summary>
        public string Folder { get; }

        // ----- files -----

        /// <summary>Writes <paramref name="text"/> to the file <paramref name="fileName"/> of this area.</summary>
        public void Save(string fileName, string text)
        {
            string path = Path.Combine(Folder, fileName);
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(path, text ?? string.Empty);
        }

        /// <summary>The text of the file <paramref name="fileName"/> of this area (null if there is none).</summary>
        public string Read(string fileName)
        {
            string path = Path.Combine(Folder, fileName);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        // ----- values -----

        public int GetInt(string key, int defaultValue = 0)
        {
            string text;
            int value;
            return _values.TryGetValue(key, out text) && int.TryParse(text, out value) ? value : defaultValue;
        }

        public void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            string text;
            return _values.TryGetValue(key, out text) ? text == "1" : defaultValue;
        }

        public void SetBool(string key, bool value)
        {
            SetString(key, value ? "1" : "0");
        }

        public string GetString(string key, string defaultValue = null)
        {
            string text;
            return _values.TryGetValue(key, out text) ? text : defaultValue;
        }

        public void SetString(string key, string value)
        {
            _values[key] = value;
            SaveValues();
        }

        /// <summary>The JSON value kept under <paramref name="key"/> (null if none).</summary>
        public JsonData GetJson(string key)
        {
            string text = GetString(key);
            return string.IsNullOrEmpty(text) ? null : JsonMapper.ToObject(text);
        }

        /// <summary>Keeps a JSON value under <paramref name="key"/>.</summary>
        public void SetJson(string key, JsonData json)
        {
            SetString(key, json != null ? json.ToJson() : null);
        }

        private void LoadValues()
        {
            string text = Read(ValuesFile);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            JsonData data = JsonMapper.ToObject(text);
            foreach (string key in data.Keys)
            {
                JsonData value = data[key];
                _values[key] = value != null ? value.ToString() : null;
            }
        }

        private void SaveValues()
        {
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            foreach (KeyValuePair<string, string> pair in _values)
            {
                data[pair.Key] = pair.Value;
            }
            Save(ValuesFile, data.ToJson());
        }
    }
}
