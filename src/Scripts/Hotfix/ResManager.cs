using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Reads the config tables that come with the resources ("config/{name}.json").</summary>
    public static class ResManager
    {
        /// <summary>
        /// Reads the table <paramref name="configName"/> as <typeparamref name="T"/>. With a
        /// <paramref name="key"/>, a table that is a list gives its row whose "id" is the key
        /// (null if none); without, the whole table. A table that is missing gives null.
        /// </summary>
        /// <param name="owner">The name of the asking proxy (for the log).</param>
        public static FSTask<object> LoadConfig<T>(string owner, string configName, int? key = null)
        {
            string fullPath;
            if (ResourceModule.GetResourceFullPath("config/" + configName + ".json", false, out fullPath) == ResourceModule.ResourceLocation.None)
            {
                UnityEngine.Debug.LogWarning($"[{owner}] config {configName} is not there");
                return FSTask.FromResult<object>(null);
            }
            object table = JsonConvert.DeserializeObject<T>(File.ReadAllText(fullPath));
            if (key == null || !(table is IEnumerable rows))
            {
                return FSTask.FromResult(table);
            }
            foreach (object row in rows)
            {
                if (row != null && Equals(ReadId(row), key.Value))
                {
                    return FSTask.FromResult(row);
                }
            }
            return FSTask.FromResult<object>(null);
        }

        private static object ReadId(object row)
        {
            Type type = row.GetType();
            FieldInfo field = type.GetField("id") ?? type.GetField("Id");
            if (field != null)
            {
                return field.GetValue(row);
            }
            PropertyInfo property = type.GetProperty("id") ?? type.GetProperty("Id");
            return property?.GetValue(row);
        }
    }
}
