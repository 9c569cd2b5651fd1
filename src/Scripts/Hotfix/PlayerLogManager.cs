using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>What the log upload needs: where to report, the screenshot source, the writes still running.</summary>
    public class PlayerLogManager
    {
        /// <summary>The callback address the server gave for the last upload.</summary>
        public string OssUploadUrl;

        /// <summary>The name of the game log's entry in the upload archive.</summary>
        public string GameLogFile = "game.log";

        /// <summary>Saves the screen for the upload.</summary>
        public readonly PlayerLogScreenShot brushModel = new PlayerLogScreenShot();

        /// <summary>Log writes that the archive must wait for.</summary>
        public readonly List<FSTask> fsTasks = new List<FSTask>();
    }
}
