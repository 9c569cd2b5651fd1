using System;
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The server variables of the running weekly quest, by name: filled from the unit's learning
    /// metadata and the launch argument, read back by the quest.
    /// </summary>
    public static class PopVariables
    {
        private static readonly Dictionary<string, JsonData> _variables = new Dictionary<string, JsonData>();

        /// <summary>Sets every member of the JSON object <paramref name="json"/> as a variable; other JSON is ignored.</summary>
        public static void CreateOrUpdateServerVariables(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            JsonData data = JsonMapper.ToObject(json);
            if (data == null || !data.IsObject)
            {
                return;
            }
            foreach (string key in data.Keys)
            {
                _variables[key] = data[key];
            }
        }

        /// <summary>Sets <paramref name="variable"/> to <paramref name="value"/>.</summary>
        public static void CreateOrUpdateServerVariable(QuestVariable variable, int value)
        {
            _variables[variable.Name] = new JsonData(value);
        }

        /// <summary>The value of <paramref name="variable"/> as a whole number, or null when it is unset or not a number.</summary>
        public static int? GetInt(QuestVariable variable)
        {
            JsonData value;
            if (!_variables.TryGetValue(variable.Name, out value) || value == null)
            {
                return null;
            }
            if (value.IsInt)
            {
                return (int)value;
            }
            if (value.IsLong)
            {
                return (int)(long)value;
            }
            int parsed;
            if (value.IsString && int.TryParse((string)value, out parsed))
            {
                return parsed;
            }
            return null;
        }
    }
}
