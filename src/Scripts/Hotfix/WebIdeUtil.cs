using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The web IDE's state: the status of each JS file of its sub web views.</summary>
    public class WebIdeUtil
    {
        public static readonly WebIdeUtil Instance = new WebIdeUtil();

        public Dictionary<string, string> JsStates { get; } = new Dictionary<string, string>();

        public void SetJSStateSubWebOxygen(string jsFileId, string status)
        {
            JsStates[jsFileId] = status;
        }
    }
}
