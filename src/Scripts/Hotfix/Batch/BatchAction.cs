using System;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One request of a batch: the API path (under the API host), its JSON body (null: a GET), a
    /// key that names it in the answers, and a handler that gets the "data" of a successful answer.
    /// </summary>
    public class BatchAction
    {
        public string Path;
        public JsonData Body;
        public string Key;
        public Action<JsonData> Handler;

        /// <summary>True for an action that asks the older form of the data.</summary>
        public bool IsOld;
    }
}
