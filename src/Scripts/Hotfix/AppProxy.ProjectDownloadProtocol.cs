using System;

namespace Scripts.Hotfix
{
    public partial class AppProxy
    {
        /// <summary>
        /// Whether project data is fetched over the web-socket address (ws://) instead of plain
        /// HTTP; off unless set.
        /// </summary>
        public bool UseWsProject { get; set; }
    }
}
