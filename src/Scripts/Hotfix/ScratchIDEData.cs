using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The IDE data saved after a code file's cache tag: the AI plugins the work was made with
    /// and the address of its icon.
    /// </summary>
    public class ScratchIDEData
    {
        public string iconUrl;
        public List<string> pluginIds = new List<string>();
    }
}
