// Stand-in for FairyGUI's display gear (the UI library is not here): a child is visible only on
// some pages of one of its parent's controllers, as a layout file says.
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>Shows its owner only on the listed pages (by index or name) of a controller.</summary>
    internal class DisplayGear
    {
        public Controller controller;
        public List<string> pages = new List<string>();

        public bool Matches(Controller c)
        {
            return pages.Contains(c.selectedIndex.ToString()) || (c.selectedPage != null && pages.Contains(c.selectedPage));
        }
    }
}
