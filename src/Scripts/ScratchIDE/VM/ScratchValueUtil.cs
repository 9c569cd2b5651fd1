using System.Collections.Generic;
using LitJson;

namespace Scripts.ScratchIDE.VM
{
    /// <summary>Conversions between the block VM's values and JSON.</summary>
    public static class ScratchValueUtil
    {
        /// <summary>
        /// A JSON array of the items in their order (an empty array for none or null).
        /// </summary>
        public static JsonData CastListToJsonData<T>(IEnumerable<T> list)
        {
            JsonData array = new JsonData();
            array.SetJsonType(JsonType.Array);
            if (list != null)
            {
                foreach (T item in list)
                {
                    array.Add(item);
                }
            }
            return array;
        }
    }
}
