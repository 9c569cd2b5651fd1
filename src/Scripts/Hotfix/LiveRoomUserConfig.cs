/*
 * Keeps per-user configuration as raw JSON values keyed by a string, with no parsing of its own.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class LiveRoomUserConfig
    {
        public Dictionary<string, JsonData> UserConfig = new Dictionary<string, JsonData>();
    }
}
