using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// Typed reads of LitJson objects: each ReadX(key, default) gives the field's value as X, or
    /// the default when the key is missing, the value is JSON null, or it cannot be read as X.
    /// Numbers written as strings ("12") are parsed; a read on a null JsonData throws, as any
    /// other member access on it would.
    /// </summary>
    public static class JsonDataExtension
    {
        /// <summary>The value under the key, or null when it is missing or the data is not an
        /// object.</summary>
        public static JsonData Read(this JsonData json, string key)
        {
            if (json == null)
            {
                throw new NullReferenceException("JsonData is null");
            }
            if (!json.IsObject || key == null || !json.ContainsKey(key))
            {
                return null;
            }
            return json[key];
        }

        /// <summary>The value under the key read as <typeparamref name="T"/> (string, bool, int,
        /// long, float, double or JsonData), or the default.</summary>
        public static T Read<T>(this JsonData json, string key, T defaultValue)
        {
            object value;
            Type type = typeof(T);
            if (type == typeof(int))
            {
                value = ReadInt(json, key, (int)(object)defaultValue);
            }
            else if (type == typeof(long))
            {
                value = ReadLong(json, key, (long)(object)defaultValue);
            }
            else if (type == typeof(bool))
            {
                value = ReadBool(json, key, (bool)(object)defaultValue);
            }
            else if (type == typeof(float))
            {
                value = ReadFloat(json, key, (float)(object)defaultValue);
            }
            else if (type == typeof(double))
            {
                value = ReadDouble(json, key, (double)(object)defaultValue);
            }
            else if (type == typeof(string))
            {
                value = ReadString(json, key, (string)(object)defaultValue);
            }
            else
            {
                JsonData data = Read(json, key);
                if (data == null)
                {
                    return defaultValue;
                }
                if (data is T same)
                {
                    return same;
                }
                try
                {
                    return JsonMapper.ToObject<T>(data.ToJson());
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
            return (T)value;
        }

        /// <summary>Another name of <see cref="Read(JsonData, string)"/>.</summary>
        public static JsonData ReadJson(this JsonData json, string key)
        {
            return Read(json, key);
        }

        /// <summary>
        /// The value at the key mapped into a new <paramref name="listType"/> (a list type, as
        /// JsonMapper maps it); an empty list of that type when the key holds no array or the
        /// value cannot be mapped.
        /// </summary>
        public static System.Collections.IList ReadMapper(this JsonData json, Type listType, string key)
        {
            JsonData value = Read(json, key);
            if (value != null && value.IsArray)
            {
                try
                {
                    if (JsonMapper.ToObject(value.ToJson(), listType) is System.Collections.IList list)
                    {
                        return list;
                    }
                }
                catch (JsonException)
                {
                }
            }
            return (System.Collections.IList)Activator.CreateInstance(listType);
        }

        /// <summary>Whether the key holds a value (not JSON null); gives it out.</summary>
        public static bool TryGetValue(this JsonData json, string key, out JsonData value)
        {
            value = Read(json, key);
            return value != null;
        }

        /// <summary>Whether the key holds a whole number (or a string that is one).</summary>
        public static bool HasInt(this JsonData json, string key)
        {
            JsonData value = Read(json, key);
            long number;
            return value != null && TryLong(value, out number);
        }

        public static string ReadString(this JsonData json, string key, string defaultValue = null)
        {
            JsonData value = Read(json, key);
            if (value == null)
            {
                return defaultValue;
            }
            switch (value.GetJsonType())
            {
                case JsonType.String:
                    return (string)value;
                case JsonType.Int:
                    return ((int)value).ToString(CultureInfo.InvariantCulture);
                case JsonType.Long:
                    return ((long)value).ToString(CultureInfo.InvariantCulture);
                case JsonType.Double:
                    return ((double)value).ToString("R", CultureInfo.InvariantCulture);
                case JsonType.Boolean:
                    return (bool)value ? "true" : "false";
                case JsonType.Object:
                case JsonType.Array:
                    return value.ToJson();
                default:
                    return defaultValue;
            }
        }

        public static int ReadInt(this JsonData json, string key, int defaultValue = 0)
        {
            JsonData value = Read(json, key);
            long number;
            if (value == null || !TryLong(value, out number) || number < int.MinValue || number > int.MaxValue)
            {
                return defaultValue;
            }
            return (int)number;
        }

        public static long ReadLong(this JsonData json, string key, long defaultValue = 0L)
        {
            JsonData value = Read(json, key);
            long number;
            if (value == null || !TryLong(value, out number))
            {
                return defaultValue;
            }
            return number;
        }

        /// <summary>Another name of <see cref="ReadLong"/>.</summary>
        public static long ReadALong(this JsonData json, string key, long defaultValue = 0L)
        {
            return ReadLong(json, key, defaultValue);
        }

        public static double ReadDouble(this JsonData json, string key, double defaultValue = 0d)
        {
            JsonData value = Read(json, key);
            double number;
            if (value == null || !TryDouble(value, out number))
            {
                return defaultValue;
            }
            return number;
        }

        public static float ReadFloat(this JsonData json, string key, float defaultValue = 0f)
        {
            JsonData value = Read(json, key);
            double number;
            if (value == null || !TryDouble(value, out number))
            {
                return defaultValue;
            }
            return (float)number;
        }

        /// <summary>A boolean, a number (non-zero is true) or a string ("true"/"false", "1"/"0").</summary>
        public static bool ReadBool(this JsonData json, string key, bool defaultValue = false)
        {
            JsonData value = Read(json, key);
            if (value == null)
            {
                return defaultValue;
            }
            switch (value.GetJsonType())
            {
                case JsonType.Boolean:
                    return (bool)value;
                case JsonType.Int:
                    return (int)value != 0;
                case JsonType.Long:
                    return (long)value != 0L;
                case JsonType.Double:
                    return (double)value != 0d;
                case JsonType.String:
                    string text = ((string)value).Trim();
                    bool boolValue;
                    if (bool.TryParse(text, out boolValue))
                    {
                        return boolValue;
                    }
                    long number;
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        return number != 0L;
                    }
                    return defaultValue;
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Sets the field <paramref name="key"/> to <paramref name="value"/> (so that
        /// <c>new JsonData { { "key", value } }</c> builds an object).
        /// </summary>
        public static void Add(this JsonData json, string key, JsonData value)
        {
            json[key] = value;
        }

        /// <summary>Sets the field only when the value says something: a string that is not null,
        /// empty or blank (stored trimmed), or a number that is not 0. Makes the data an object.</summary>
        public static void AddTrim(this JsonData json, string key, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }
            json.SetJsonType(JsonType.Object);
            json[key] = value.Trim();
        }

        public static void AddTrim(this JsonData json, string key, int value)
        {
            if (value == 0)
            {
                return;
            }
            json.SetJsonType(JsonType.Object);
            json[key] = value;
        }

        /// <summary>
        /// The members as <typeparamref name="T"/>: an object's fields as
        /// <c>KeyValuePair&lt;string, JsonData&gt;</c> (or its values as JsonData), an array's
        /// items as JsonData; anything else gives nothing.
        /// </summary>
        public static IEnumerable<T> ToIEnumerable<T>(this JsonData json)
        {
            if (json == null)
            {
                yield break;
            }
            if (json.IsObject)
            {
                var keys = new List<string>(json.Keys);
                foreach (string key in keys)
                {
                    object item;
                    if (typeof(T) == typeof(KeyValuePair<string, JsonData>))
                    {
                        item = new KeyValuePair<string, JsonData>(key, json[key]);
                    }
                    else
                    {
                        item = json[key];
                    }
                    yield return (T)item;
                }
            }
            else if (json.IsArray)
            {
                for (int i = 0; i < json.Count; i++)
                {
                    object item = json[i];
                    yield return (T)item;
                }
            }
        }

        /// <summary>The data as JSON text.</summary>
        public static string ToJsonString(this JsonData json)
        {
            return json.ToJson();
        }

        /// <summary>The map as a JSON object text.</summary>
        public static string ToJsonString(this IDictionary<string, string> map)
        {
            return JsonMapper.ToJson(map);
        }

        /// <summary>
        /// The value itself as <typeparamref name="T"/>: a number, bool or string converted to it
        /// (enums from their number), anything else mapped from its JSON; default for null.
        /// </summary>
        public static T As<T>(this JsonData json)
        {
            if (json == null)
            {
                return default(T);
            }
            if (json is T same)
            {
                return same;
            }
            object raw = null;
            if (json.IsInt)
            {
                raw = (int)json;
            }
            else if (json.IsLong)
            {
                raw = (long)json;
            }
            else if (json.IsDouble)
            {
                raw = (double)json;
            }
            else if (json.IsBoolean)
            {
                raw = (bool)json;
            }
            else if (json.IsString)
            {
                raw = (string)json;
            }
            if (raw == null)
            {
                return JsonMapper.ToObject<T>(json.ToJson());
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                return (T)Enum.ToObject(target, Convert.ToInt64(raw, System.Globalization.CultureInfo.InvariantCulture));
            }
            return (T)Convert.ChangeType(raw, target, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The value as text (numbers and booleans written out), or null when the value
        /// is missing or JSON null.</summary>
        public static string NullOrString(this JsonData json)
        {
            if (json == null)
            {
                return null;
            }
            switch (json.GetJsonType())
            {
                case JsonType.None:
                    return null;
                case JsonType.String:
                    return (string)json;
                case JsonType.Object:
                case JsonType.Array:
                    return json.ToJson();
                default:
                    return json.ToString();
            }
        }

        /// <summary>The value as an int, or 0 when it is missing, JSON null or not a whole number
        /// in int's range (numbers written as strings are parsed).</summary>
        public static int IntOrZero(this JsonData json)
        {
            long number;
            if (json == null || !TryLong(json, out number) || number < int.MinValue || number > int.MaxValue)
            {
                return 0;
            }
            return (int)number;
        }

        /// <summary>The items of a JSON array, each read as <typeparamref name="T"/> (see
        /// <see cref="As{T}"/>); empty for null or a value that is not an array.</summary>
        public static T[] ToArray<T>(this JsonData json)
        {
            if (json == null || !json.IsArray)
            {
                return new T[0];
            }
            var items = new T[json.Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = json[i].As<T>();
            }
            return items;
        }

        /// <summary>The data as JSON text.</summary>
        public static string GetJsonString(this JsonData json)
        {
            return json.ToJson();
        }

        /// <summary>Copies every field of <paramref name="other"/> into this object, replacing
        /// fields of the same name.</summary>
        public static JsonData Merge(this JsonData json, JsonData other)
        {
            if (other == null || !other.IsObject)
            {
                return json;
            }
            json.SetJsonType(JsonType.Object);
            foreach (string key in new List<string>(other.Keys))
            {
                json[key] = other[key];
            }
            return json;
        }

        private static bool TryLong(JsonData value, out long number)
        {
            switch (value.GetJsonType())
            {
                case JsonType.Int:
                    number = (int)value;
                    return true;
                case JsonType.Long:
                    number = (long)value;
                    return true;
                case JsonType.Double:
                    double d = (double)value;
                    if (double.IsNaN(d) || d < long.MinValue || d > long.MaxValue)
                    {
                        number = 0L;
                        return false;
                    }
                    number = (long)d;
                    return true;
                case JsonType.String:
                    string text = ((string)value).Trim();
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        return true;
                    }
                    double parsed;
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed)
                        && parsed >= long.MinValue && parsed <= long.MaxValue)
                    {
                        number = (long)parsed;
                        return true;
                    }
                    number = 0L;
                    return false;
                default:
                    number = 0L;
                    return false;
            }
        }

        private static bool TryDouble(JsonData value, out double number)
        {
            switch (value.GetJsonType())
            {
                case JsonType.Int:
                    number = (int)value;
                    return true;
                case JsonType.Long:
                    number = (long)value;
                    return true;
                case JsonType.Double:
                    number = (double)value;
                    return true;
                case JsonType.String:
                    return double.TryParse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                default:
                    number = 0d;
                    return false;
            }
        }
    }
}
