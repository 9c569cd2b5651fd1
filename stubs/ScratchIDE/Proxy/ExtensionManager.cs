// Stand-in for the block IDE's ScratchIDE.Proxy.ExtensionManager (the block IDE is not here): the
// hardware block modules the IDE offers, which are added, and the server-fed drop-down entries.
using System.Collections.Generic;
using LitJson;

namespace ScratchIDE.Proxy
{
    /// <summary>
    /// The hardware block modules in five fixed categories (0 boards, 1 sensors, 2 actuators,
    /// 3 devices, 4 common), which of them are added, and the drop-down entries fed per board.
    /// The catalog starts empty: the IDE page (absent here) or the app fills it.
    /// </summary>
    public static class ExtensionManager
    {
        public enum ExtensionLoadStatus
        {
            UNINITIALISED,
            LOADING,
            SUCCESS,
            FAILED,
        }

        private static readonly HashSet<string> sAdded = new HashSet<string>();
        private static readonly Dictionary<string, int> sBoardModes = new Dictionary<string, int>();

        /// <summary>How loading the catalog went.</summary>
        public static ExtensionLoadStatus ExtensionStatus = ExtensionLoadStatus.UNINITIALISED;

        /// <summary>The five categories.</summary>
        public static readonly List<HardwareExtension> ExtensionList = new List<HardwareExtension>
        {
            new HardwareExtension("boards"),
            new HardwareExtension("sensors"),
            new HardwareExtension("actuators"),
            new HardwareExtension("devices"),
            new HardwareExtension("common"),
        };

        /// <summary>Whether the module named <paramref name="name"/> is added.</summary>
        public static bool IsModuleAdded(string name)
        {
            return name != null && sAdded.Contains(name);
        }

        /// <summary>Makes every module available (or none).</summary>
        public static void SetAllExtensionAvailable(bool available)
        {
            foreach (var category in ExtensionList)
            {
                foreach (var item in category.items)
                {
                    item.available = available;
                }
            }
        }

        /// <summary>Makes <paramref name="names"/> the added modules and marks the items.</summary>
        public static void RefreshModulesAndCheck(List<string> names, bool hasBoard)
        {
            sAdded.Clear();
            if (names != null)
            {
                foreach (var n in names)
                {
                    sAdded.Add(n);
                }
            }
            foreach (var category in ExtensionList)
            {
                foreach (var item in category.items)
                {
                    item.added = sAdded.Contains(item.name);
                }
            }
        }

        /// <summary>How <paramref name="boardName"/>'s modules connect (see ExtensionConnectMode).</summary>
        public static int GetExtensionMode(string boardName)
        {
            return sBoardModes.TryGetValue(boardName ?? string.Empty, out var mode) ? mode : ExtensionConnectMode.None;
        }

        /// <summary>
        /// Reads a board's drop-down entries from the server's JSON:
        /// {"PARAM": [{"text": "…", "value": "…"}, …], …} (also accepted under "options").
        /// </summary>
        public static void ParseOnlineDropdownOptionsFromJson(string json, string boardName)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            var data = JsonMapper.ToObject(json);
            if (data.IsObject && data.ContainsKey("options") && data["options"] != null && data["options"].IsObject)
            {
                data = data["options"];
            }
            if (!data.IsObject)
            {
                return;
            }
            foreach (var key in data.Keys)
            {
                var arr = data[key];
                if (arr == null || !arr.IsArray)
                {
                    continue;
                }
                var list = new List<OnlineDropdownOption>();
                for (int i = 0; i < arr.Count; i++)
                {
                    var o = arr[i];
                    if (o != null && o.IsObject)
                    {
                        var text = o.ContainsKey("text") && o["text"] != null ? o["text"].ToString() : string.Empty;
                        var value = o.ContainsKey("value") && o["value"] != null ? o["value"].ToString() : text;
                        list.Add(new OnlineDropdownOption(text, value));
                    }
                }
                IDEProxy.OnlineDropdownOptions[key] = list;
            }
        }

        /// <summary>The board whose built-in drop-down entries are in use (after a failed fetch).</summary>
        public static string BuiltInOptionsBoard { get; private set; }

        /// <summary>
        /// Falls back to the IDE's built-in drop-down entries for <paramref name="boardName"/>
        /// (used when the server's cannot be had). The stand-in IDE has no built-in entries, so
        /// the lists already read stay as they are.
        /// </summary>
        public static void FetchOnlineDropdownOptions(string boardName)
        {
            BuiltInOptionsBoard = boardName;
        }
    }
}
