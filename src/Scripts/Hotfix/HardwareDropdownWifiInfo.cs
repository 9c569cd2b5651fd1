using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One board's WiFi devices from the registry reply, as dropdown options (device name, else
    /// MAC); reading a reply also caches them in <see cref="IHardwareIDECache"/>.
    /// </summary>
    public class HardwareDropdownWifiInfo : IServerData
    {
        public HardwareDropdownWifiInfo(string boardName)
        {
            BoardName = boardName;
        }

        /// <summary>The board these options belong to.</summary>
        public string BoardName { get; private set; }

        /// <summary>The options read.</summary>
        public readonly List<string> Options = new List<string>();

        /// <summary>The number of options.</summary>
        public int Count
        {
            get { return Options.Count; }
        }

        /// <summary>Reads a device list (or an object holding one) and caches the options.</summary>
        public void HandleRequestContent(JsonData data)
        {
            Options.Clear();
            JsonData list = FindList(data);
            if (list != null)
            {
                foreach (JsonData item in list)
                {
                    string option = ReadOption(item);
                    if (!string.IsNullOrEmpty(option))
                    {
                        Options.Add(option);
                    }
                }
            }
            IHardwareIDECache.SetDropdownOptions(BoardName, Options);
        }

        private static JsonData FindList(JsonData data)
        {
            if (data == null)
            {
                return null;
            }
            if (data.IsArray)
            {
                return data;
            }
            if (data.IsObject)
            {
                foreach (string key in data.Keys)
                {
                    JsonData value = data[key];
                    if (value != null && value.IsArray)
                    {
                        return value;
                    }
                }
            }
            return null;
        }

        private static string ReadOption(JsonData item)
        {
            if (item == null)
            {
                return null;
            }
            if (!item.IsObject)
            {
                return item.ToString();
            }
            foreach (string key in new[] { "hardwareName", "deviceName", "macAddress" })
            {
                if (item.ContainsKey(key) && item[key] != null && !string.IsNullOrEmpty(item[key].ToString()))
                {
                    return item[key].ToString();
                }
            }
            return null;
        }
    }
}
