/*
 * Holds a scanned Wi-Fi network's data and defines a board class that hands Wi-Fi scanning,
 * connection and MAC lookup to the HardwareManager singleton. GetWifiCount refreshes the manager's
 * count and caches it in CurrentWifiCount. GetWifiInfo asks the manager for one network by index
 * and waits for its byte callback, a false request result, or a 10-second timeout, and returns
 * null unless a non-empty SSID arrived.
 */
using System.Linq;
using System.Text;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    public class HardwareWifiInfo
    {
        public string ssid;
        public int rssi;
        public bool hasPassword;

        public int rssiLevel
        {
            get
            {
                // Cases are checked top-down, so lower levels mean a stronger signal. For example
                // -65 gives 0, -75 gives 1, -100 gives 2, and anything below -120 gives 3.
                switch (rssi)
                {
                    case >= -70:
                        return 0;
                    case >= -80:
                        return 1;
                    case >= -120:
                        return 2;
                    default:
                        return 3;
                }
            }
        }

        public override string ToString()
        {
            return ssid + ":" + rssi;
        }
    }

    /// <summary>
    /// 控制板使用wifi连接到集控，核桃wifi板，核桃人工智能控制器
    /// </summary>
    public class ControlBoardWifi : ControlBoardBin
    {
        public int TokenMinVersion = 0;
        public int CurrentWifiCount { get; private set; }
        public string MacAddress => Singleton<HardwareManager>.Instance.MacAddress;

        public virtual async FSTask<int> GetWifiCount()
        {
            await Singleton<HardwareManager>.Instance.GetWifiCount();
            CurrentWifiCount = Singleton<HardwareManager>.Instance.WifiCount;
            return CurrentWifiCount;
        }

        public virtual async FSTask<HardwareWifiInfo> GetWifiInfo(int index)
        {
            HardwareWifiInfo wifiInfo = new HardwareWifiInfo();
            var hasInfo = false;
            // res is the manager's immediate result. If it is false, the wait below ends at once
            // and null is returned.
            var res = await Singleton<HardwareManager>.Instance.GetWifiInfo(index, (wifiInfoByte) =>
            {
                // The payload layout is byte 0 as the password flag, byte 1 as the signal
                // strength, and the rest as the UTF-8 SSID. Data shorter than 3 bytes sets an
                // empty SSID, so the method returns null.
                if (wifiInfoByte == null || wifiInfoByte.Length < 3)
                {
                    Debug.LogFormat("wifidbg--- wifi {0} info callback but data is null or too short", index);
                    wifiInfo.ssid = "";
                    hasInfo = true;
                    return;
                }

                Debug.LogFormat("wifidbg--- wifi {0} info callback", index);
                wifiInfo.hasPassword = wifiInfoByte[0] > 0;
                // Read as signed, so 0xB5 becomes -75 rather than 181.
                wifiInfo.rssi = (sbyte)wifiInfoByte[1];
                wifiInfo.ssid = Encoding.UTF8.GetString(wifiInfoByte.Skip(2).ToArray());
                hasInfo = true;
                return;
            });

            // Both hasInfo and wifiInfo are written by the callback through captured variables.
            // The poll stops at the first of: request failed, callback fired, or 10 seconds of
            // real time passed.
            var timeoutAt = Time.realtimeSinceStartup + 10;
            await FSTask.When(() => (!res || hasInfo || Time.realtimeSinceStartup >= timeoutAt));

            if (hasInfo)
            {
                // A reply with an empty SSID is treated the same as no network.
                if (string.IsNullOrEmpty(wifiInfo.ssid))
                {
                    Debug.LogFormat("wifidbg--- wifi {0} has info but ssid is empty", index);
                    return null;
                }

                Debug.LogFormat("wifidbg--- wifi {0} has info", index);
                return wifiInfo;
            }
            else
            {
                Debug.LogFormat("wifidbg--- wifi {0} not has info but {1}, {2}", index, res, hasInfo);
            }

            return null;
        }

        /// <summary>
        /// 给wifi连接上网络，然后等他连接上云端
        /// </summary>
        /// <param name="ssid">网络名</param>
        /// <param name="password">网络密码，没有就传空</param>
        /// <returns></returns>
        public virtual async FSTask<int> ConnectWifiBoard(string ssid, string password)
        {
            // The manager's result code is returned unchanged.
            var result = await Singleton<HardwareManager>.Instance.ConnectWifi(ssid, password);
            return result;
        }

        /// <summary>
        /// 获取控制板上wifi的mac地址，仅wifi控制板需要实现
        /// </summary>
        public virtual async FSTask<string> GetMacAddress()
        {
            // Both branches return the manager's cached MacAddress; the board is not queried here.
            if (string.IsNullOrEmpty(MacAddress))
                return MacAddress;
            return MacAddress;
        }
    }

}
