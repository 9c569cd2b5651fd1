using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Reads the question service's filter masks, objects that map a name (a content or show
    /// type) to a flag or to a nested mask, the way Python's dict.items() walks them.
    /// </summary>
    public static class JsonDataPythonKeyExtension
    {
        /// <summary>
        /// Yields (flag, key) for every key of the object (or of its child <paramref name="key"/>
        /// when given): flag is true when the value is boolean true or a non-zero number. A
        /// missing child, null or a non-object yields nothing.
        /// </summary>
        public static IEnumerable<(bool, string)> GetPythonKey(this JsonData data, string key = null)
        {
            JsonData target = data;
            if (key != null)
            {
                target = data != null && data.IsObject && data.ContainsKey(key) ? data[key] : null;
            }

            if (target == null || !target.IsObject)
            {
                yield break;
            }

            foreach (string name in target.Keys)
            {
                yield return (IsSet(target[name]), name);
            }
        }

        private static bool IsSet(JsonData value)
        {
            if (value == null)
            {
                return false;
            }
            if (value.IsBoolean)
            {
                return (bool)value;
            }
            if (value.IsInt)
            {
                return (int)value != 0;
            }
            if (value.IsLong)
            {
                return (long)value != 0;
            }
            return false;
        }
    }
}
