using LitJson;
using UnityEngine;

namespace VeryFS.Utilities
{
    /// <summary>
    /// Vectors in JSON as the creation engine saves them: an array of their numbers, [x, y] or
    /// [x, y, z].
    /// </summary>
    public static class VectorJsonExtensions
    {
        /// <summary>The vector as [x, y].</summary>
        public static JsonData ToJsonData(this Vector2 value)
        {
            JsonData array = new JsonData();
            array.SetJsonType(JsonType.Array);
            array.Add((double)value.x);
            array.Add((double)value.y);
            return array;
        }

        /// <summary>The vector as [x, y, z].</summary>
        public static JsonData ToJsonData(this Vector3 value)
        {
            JsonData array = ToJsonData(new Vector2(value.x, value.y));
            array.Add((double)value.z);
            return array;
        }

        /// <summary>
        /// The vector under <paramref name="key"/> of <paramref name="json"/>, an array of two or
        /// three numbers (z 0 when there are two); <paramref name="defaultValue"/> when it is
        /// missing or not such an array.
        /// </summary>
        public static Vector3 GetVec3Value(this JsonData json, string key, Vector3 defaultValue)
        {
            if (json == null || !json.IsObject || !json.ContainsKey(key))
            {
                return defaultValue;
            }
            JsonData array = json[key];
            if (array == null || !array.IsArray || array.Count < 2)
            {
                return defaultValue;
            }
            float[] numbers = new float[3];
            for (int i = 0; i < array.Count && i < 3; i++)
            {
                JsonData item = array[i];
                if (item.IsInt)
                {
                    numbers[i] = (int)item;
                }
                else if (item.IsLong)
                {
                    numbers[i] = (long)item;
                }
                else if (item.IsDouble)
                {
                    numbers[i] = (float)(double)item;
                }
                else
                {
                    return defaultValue;
                }
            }
            return new Vector3(numbers[0], numbers[1], numbers[2]);
        }
    }
}
