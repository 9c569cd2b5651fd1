// Stand-in for the block IDE's ScratchIDE.Proxy.HardwareExtension (the block IDE is not here): one
// category of hardware block modules.
using System.Collections.Generic;

namespace ScratchIDE.Proxy
{
    /// <summary>A category of hardware block modules.</summary>
    public class HardwareExtension
    {
        public string name;
        public List<ExtensionItem> items = new List<ExtensionItem>();

        public HardwareExtension(string name)
        {
            this.name = name;
        }

        /// <summary>A category holding the same item objects, less those not available.</summary>
        public HardwareExtension AvailableCopy()
        {
            var copy = new HardwareExtension(name);
            copy.items.AddRange(items.FindAll(i => i.available));
            return copy;
        }
    }
}
