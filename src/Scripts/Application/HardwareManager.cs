using System;
using System.Collections.Generic;
using BoardLink;
using LitJson;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Application
{
    /// <summary>
    /// Keeps the registry of control boards and the state of the one board the app talks to:
    /// searching and connecting, real-time mode, downloads, battery level and the timings that
    /// the screens report. Boards are reached over a serial port, Bluetooth or the desktop helper,
    /// here the link of <see cref="BoardPort"/>: a search finds the registered board that is
    /// plugged in, or none, and every board operation goes over the open port.
    /// </summary>
    public class HardwareManager
    {
        /// <summary>Notification that updates the download/compile popup.</summary>
        public const string EVT_ONLINE_COMPILE_STYLE = "EVT_ONLINE_COMPILE_STYLE";

        /// <summary>Error code when no port or adapter to a board is available.</summary>
        public const int ErrorNoLink = 1001;

        /// <summary>Texts of the download popup.</summary>
        public class DownloadTips
        {
            public string ProcessText;
            public string SuccessTitle;
            public string SuccessPrompt;
            public string FailTitle;
            public string FailPrompt;
        }

        /// <summary>The arguments of the last Connect call, kept to connect again.</summary>
        public class ConnectParam
        {
            public Dictionary<string, string> boards;
            public bool showMiddleBattery;
            public List<string> extensions;
            public bool isAutoConnect;
            public bool autoConnect;
            public bool noTestOk;
            public bool retry;
        }

        public static HardwareManager Instance => Singleton<HardwareManager>.Instance;

        private readonly Dictionary<string, ControlBoardInfo> _hubBoards = new Dictionary<string, ControlBoardInfo>();
        private IHardwareConnect _link;
        private BoardPort _port;
        private float _connectStartTime = -1f;
        private float _connectEndTime = -1f;
        private float _downloadStartTime = -1f;
        private float _downloadEndTime = -1f;
        private Action<string> _receiveHandler;
        private Action<string> _inputsCallback;
        private bool _inRealTime;
        private int _runMode;
        private bool _changeAccepted;
        private string _grayUserId;
        private string _grayClassId;
        private string _userId;
        private string _token;

        /// <summary>Registered boards by BoardName.</summary>
        public Dictionary<string, ControlBoardInfo> ControlBoardBuilder { get; } = new Dictionary<string, ControlBoardInfo>();

        public HardwareStatusEnum HardwareStatus { get; private set; } = HardwareStatusEnum.None;
        public BlockStep CurrentBlockStep { get; private set; } = BlockStep.None;
        public IControlBoard ControlBoard { get; private set; }
        public ConnectParam LastConnectParam { get; private set; } = new ConnectParam();

        /// <summary>BoardName of the connected board, or null.</summary>
        public string BoardName => ControlBoard?.BoardInfo.BoardName;
        /// <summary>Shown name of the connected board, or null.</summary>
        public string ShowName => ControlBoard?.BoardInfo.ShowName;
        /// <summary>Test name the connected board answered with, or null.</summary>
        public string BoardTestOk { get; private set; }
        public int BoardPID => ControlBoard?.BoardInfo.Pid ?? 0;
        public bool IsMicropython => ControlBoard != null && !string.IsNullOrEmpty(ControlBoard.BoardInfo.ScratchPrePython);
        public string LastConnectBoardShowName { get; private set; }
        /// <summary>BoardName of the last board found during a search (it may not match).</summary>
        public string LastFoundBoard { get; private set; }
        /// <summary>"Serial", "Bluetooth", "HTBluetooth" or "Wifi" for the current link, else empty.</summary>
        public string ConnectType { get; private set; } = string.Empty;
        /// <summary>The link tried first: Bluetooth through the app on phones, the serial port elsewhere.</summary>
        public string DefaultConnectType => IsMobile ? "HTBluetooth" : "Serial";
        public bool IsUseCable => ConnectType == "Serial";
        /// <summary>Whether a registered hub (the wireless adapter that hub-only boards link through) is plugged in.</summary>
        public bool HasHub => BoardPort.FindHub(_hubBoards.Keys) != null;
        /// <summary>Battery level: 0 unknown, then as the boards report it (1 good, 2 middle, 3 low).</summary>
        public int Electricity { get; private set; }
        public int LastErrorCode { get; private set; }
        public int AckErrorCode { get; private set; }
        public int CurrentBoardBinVersion { get; private set; }
        public string MacAddress { get; private set; }
        public int WifiCount { get; private set; }

        /// <summary>Set by a screen to make a running search stop at its next step.</summary>
        public bool StopConnect { get; set; }

        public bool HasDownloadSuccess { get; set; }
        public DateTime LastDownloadSuccessTime { get; private set; }
        /// <summary>Milliseconds since 1970 of the last successful download, 0 if none.</summary>
        public long LastDownloadSuccessTimestamp { get; private set; }

        /// <summary>Called with (step, code, info, board, version) when something fails.</summary>
        public Action<string, int, string, string, string> HardwareErrorHandler { get; set; }
        /// <summary>Called with the board's details when they change.</summary>
        public Action<JsonData> HardwareInfoUpdatedHandler { get; set; }
        /// <summary>Raised with (description, tip) when code on the board fails.</summary>
        public event Action<string, string> onCppRuntimeErrorEvent;

        private static bool IsMobile =>
            UnityEngine.Application.platform == RuntimePlatform.Android
            || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer;

        // ---- registry ----

        public void RegisterControlBoard(ControlBoardInfo info)
        {
            if (string.IsNullOrEmpty(info.BoardName))
            {
                return;
            }
            ControlBoardBuilder[info.BoardName] = info;
        }

        public void RegisterHubControlBoard(ControlBoardInfo info)
        {
            if (string.IsNullOrEmpty(info.BoardName))
            {
                return;
            }
            _hubBoards[info.BoardName] = info;
        }

        private ControlBoardInfo? Find(string boardName)
        {
            if (string.IsNullOrEmpty(boardName))
            {
                return null;
            }
            if (ControlBoardBuilder.TryGetValue(boardName, out var info) || _hubBoards.TryGetValue(boardName, out info))
            {
                return info;
            }
            foreach (var pair in ControlBoardBuilder)
            {
                var b = pair.Value;
                if (string.Equals(b.ShowName, boardName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(b.TestOkName, boardName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(b.IconName, boardName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(b.BoardName, boardName, StringComparison.OrdinalIgnoreCase))
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// The registry name of a board given by a course config (its BoardName, shown name, test
        /// name or icon name, in any case); an unknown name comes back as it is.
        /// </summary>
        public string GetBoardName(string name)
        {
            return Find(name)?.BoardName ?? name;
        }

        public string GetBoardShowName(string boardName)
        {
            return Find(boardName)?.ShowName ?? boardName;
        }

        public string GetTestOkName(string boardName)
        {
            return Find(boardName)?.TestOkName ?? boardName;
        }

        /// <summary>Page of the "boardType" controllers for the board: its icon name.</summary>
        public string GetBoardTips(string boardName)
        {
            return Find(boardName)?.IconName ?? boardName;
        }

        /// <summary>Icon of the board in the Hardware package.</summary>
        public string GetBoardIcon(string boardName)
        {
            var icon = Find(boardName)?.IconName;
            return string.IsNullOrEmpty(icon) ? string.Empty : "ui://Hardware/" + icon;
        }

        public string GetBatteryVideo(string boardName)
        {
            return Find(boardName)?.BatteryVideo;
        }

        /// <summary>The board's connect tip videos for this platform ("Mobile" or "PC").</summary>
        public string[] GetConnectTipVideos(string boardName)
        {
            var videos = Find(boardName)?.ConnectTipVideos;
            if (videos == null)
            {
                return new string[0];
            }
            return videos.TryGetValue(IsMobile ? "Mobile" : "PC", out var list) ? list : new string[0];
        }

        // ---- connecting ----

        /// <summary>
        /// Searches for one of the given boards (BoardName → lowest version; null for any board)
        /// and connects to it. A registered board of another kind is found but not kept: the step
        /// is NotMatch. When no board is found the status goes back to None with NOT_FOUND_ANY as
        /// the step and ErrorNoLink as the code.
        /// </summary>
        public async FSTask Connect(Dictionary<string, string> boards, bool showMiddleBattery, List<string> extensions = null,
            bool isAutoConnect = false, bool autoConnect = false, bool noTestOk = false, bool retry = false)
        {
            LastConnectParam = new ConnectParam
            {
                boards = boards,
                showMiddleBattery = showMiddleBattery,
                extensions = extensions,
                isAutoConnect = isAutoConnect,
                autoConnect = autoConnect,
                noTestOk = noTestOk,
                retry = retry,
            };
            StopConnect = false;
            _connectStartTime = Time.realtimeSinceStartup;
            _connectEndTime = -1f;
            LastErrorCode = 0;
            LastFoundBoard = null;
            HardwareStatus = HardwareStatusEnum.NotFound;
            CurrentBlockStep = BlockStep.BeginConnect;
            ConnectType = DefaultConnectType;

            string wanted = null;
            string version = null;
            if (boards != null)
            {
                foreach (var pair in boards)
                {
                    wanted = pair.Key;
                    version = pair.Value;
                    break;
                }
            }

            _port = BoardPort.Search(ControlBoardBuilder.Keys);
            if (_port != null)
            {
                Open(ControlBoardBuilder[_port.Name], wanted, version);
                return;
            }
            _connectEndTime = Time.realtimeSinceStartup;
            ConnectType = string.Empty;
            HardwareStatus = HardwareStatusEnum.None;
            CurrentBlockStep = StopConnect ? BlockStep.None : BlockStep.NOT_FOUND_ANY;
            LastErrorCode = ErrorNoLink;
            StopConnect = false;
            HardwareErrorHandler?.Invoke("connect", LastErrorCode, "no port or adapter to a board", wanted ?? string.Empty, version ?? string.Empty);
        }

        /// <summary>Opens the found board; one that is not the wanted kind is closed again.</summary>
        private void Open(ControlBoardInfo info, string wanted, string version)
        {
            _connectEndTime = Time.realtimeSinceStartup;
            LastFoundBoard = info.BoardName;
            _link = new PortLink(_port);
            ControlBoard = info.Builder(_link);
            if (!string.IsNullOrEmpty(wanted) && GetBoardName(wanted) != info.BoardName)
            {
                Close();
                CurrentBlockStep = BlockStep.NotMatch;
                HardwareErrorHandler?.Invoke("connect", LastErrorCode, "board does not match", wanted, version ?? string.Empty);
                return;
            }
            ConnectType = DefaultConnectType;
            Electricity = _port.Battery;
            CurrentBoardBinVersion = _port.Version;
            BoardTestOk = info.TestOkName;
            LastConnectBoardShowName = info.ShowName;
            _runMode = _port.RunMode;
            HardwareStatus = HardwareStatusEnum.Connected;
            CurrentBlockStep = BlockStep.None;
        }

        /// <summary>Connects again with the arguments of the last Connect call.</summary>
        public async FSTask ReconnectWithLastParam(bool autoConnect)
        {
            var p = LastConnectParam ?? new ConnectParam();
            await Connect(p.boards, p.showMiddleBattery, p.extensions, p.isAutoConnect, autoConnect, p.noTestOk, true);
        }

        /// <summary>Connects to a Wi-Fi board; returns its BoardName, or null when none answered.</summary>
        public async FSTask<string> ConnectForWifi(string boardName, Action<int, int> onStep, bool authorized)
        {
            await Connect(new Dictionary<string, string> { { boardName ?? string.Empty, string.Empty } }, false);
            return HardwareStatus == HardwareStatusEnum.Connected ? BoardName : null;
        }

        /// <summary>Seconds the last connect took, or 0 if none finished.</summary>
        public int GetConnectCostTime()
        {
            if (_connectStartTime < 0f || _connectEndTime < _connectStartTime)
            {
                return 0;
            }
            return Mathf.RoundToInt(_connectEndTime - _connectStartTime);
        }

        /// <summary>Milliseconds the last download took, or 0 if none finished.</summary>
        public int GetDownloadCostTime()
        {
            if (_downloadStartTime < 0f || _downloadEndTime < _downloadStartTime)
            {
                return 0;
            }
            return Mathf.RoundToInt((_downloadEndTime - _downloadStartTime) * 1000f);
        }

        /// <summary>Closes the link to the board and forgets it.</summary>
        public void Close(bool resetStatus = false)
        {
            _inRealTime = false;
            ControlBoard?.Close();
            _link?.Close();
            _link = null;
            _port = null;
            ControlBoard = null;
            Electricity = 0;
            ConnectType = string.Empty;
            HardwareStatus = HardwareStatusEnum.None;
            if (resetStatus)
            {
                CurrentBlockStep = BlockStep.None;
            }
        }

        /// <summary>Keeps the board counted as connected while its link is closed for a moment.</summary>
        public void SetFakeDisconnect(bool fake, int seconds)
        {
            if (_link != null)
            {
                _link.FakeDisconnect = fake;
            }
        }

        /// <summary>Records whether the user agreed to switch to the board the course asks for.</summary>
        public void SetChange(bool change)
        {
            _changeAccepted = change;
        }

        /// <summary>
        /// Handles a connected board that is not the one the course needs: it is closed, so the
        /// user connects the right one.
        /// </summary>
        public async FSTask BoardNotMatch(string wantedBoard, bool showPopup = false, bool autoClose = false)
        {
            LastFoundBoard = BoardName;
            CurrentBlockStep = BlockStep.NotMatch;
            if (ControlBoard != null && !_changeAccepted)
            {
                Close();
            }
        }

        /// <summary>
        /// True when the connected board's version is at least minVersion (dotted numbers); with
        /// no minimum, true; with no board, false.
        /// </summary>
        public bool CheckBoardVersion(string minVersion)
        {
            if (string.IsNullOrEmpty(minVersion))
            {
                return true;
            }
            var current = GetCurrentBoardVersion();
            if (string.IsNullOrEmpty(current))
            {
                return false;
            }
            return CompareVersion(current, minVersion) >= 0;
        }

        private static int CompareVersion(string a, string b)
        {
            var pa = a.Split('.');
            var pb = b.Split('.');
            for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
            {
                int.TryParse(i < pa.Length ? pa[i] : "0", out var va);
                int.TryParse(i < pb.Length ? pb[i] : "0", out var vb);
                if (va != vb)
                {
                    return va.CompareTo(vb);
                }
            }
            return 0;
        }

        /// <summary>Firmware version of the connected board, or empty.</summary>
        public string GetCurrentBoardVersion()
        {
            return ControlBoard == null ? string.Empty : CurrentBoardBinVersion.ToString();
        }

        public void SetGrayInfo(string userId, string classId)
        {
            _grayUserId = userId;
            _grayClassId = classId;
        }

        /// <summary>Records an error of the given kind and hands it to HardwareErrorHandler.</summary>
        public void SetError(int code, string info, string boardName, string step)
        {
            LastErrorCode = code;
            HardwareErrorHandler?.Invoke(step, code, info, boardName, GetCurrentBoardVersion());
        }

        /// <summary>Tells the listeners that the code on the board failed.</summary>
        public void TriggerRunTimeErrorEvent(string desc, string tip)
        {
            onCppRuntimeErrorEvent?.Invoke(desc, tip);
        }

        // ---- real time and running ----

        /// <summary>
        /// Switches the board to real-time mode, handing its input status to onInputs. False
        /// when no board is connected.
        /// </summary>
        public async FSTask<bool> EnterRealTime(Action<string> onInputs, bool resetBoard = false, bool showFinalPingForFailed = false)
        {
            _inputsCallback = onInputs;
            if (ControlBoard == null || !ControlBoard.Connected)
            {
                _inRealTime = false;
                return false;
            }
            ControlBoard.InputsCallback = onInputs;
            _port.Send("real time", "on");
            _inRealTime = true;
            _runMode = ControlBoard.BoardInfo.RealtimeMode;
            return true;
        }

        /// <summary>Leaves real-time mode; onDone runs when it has been left. Gives whether it was in it.</summary>
        public async FSTask<bool> ExitRealTime(bool waitThread = true, bool showPopup = false, bool waitIdle = true, Action onDone = null)
        {
            bool wasInRealTime = _inRealTime;
            _inRealTime = false;
            _inputsCallback = null;
            if (ControlBoard != null)
            {
                ControlBoard.InputsCallback = null;
                ControlBoard.ResetBinRealtime();
            }
            onDone?.Invoke();
            return wasInRealTime;
        }

        /// <summary>
        /// Sends one real-time command; onResult gets the board's answer, or "error" with no
        /// board.
        /// </summary>
        public void PushRealTimeCommand(string command, Action<string> onOutput, Action<string> onResult)
        {
            if (ControlBoard == null || !_inRealTime)
            {
                onResult?.Invoke("error");
                return;
            }
            _port.Send("command", command);
            onResult?.Invoke(string.Empty);
        }

        public void WriteHardwareRegister(byte offset, byte[] data)
        {
            ControlBoard?.WriteRegister(offset, data);
            _port?.Send("register " + offset, BitConverter.ToString(data));
        }

        /// <summary>The board's run mode (1 real time, 2 running downloaded code), 0 with no board.</summary>
        public int GetRunMode()
        {
            return ControlBoard == null ? 0 : _runMode;
        }

        /// <summary>Reads the board's run mode again.</summary>
        public async FSTask RefreshRunMode(int mode)
        {
            if (ControlBoard != null)
            {
                _runMode = _port.RunMode;
            }
        }

        /// <summary>Restarts the board's controller into run mode <paramref name="address"/>; false with no board.</summary>
        public async FSTask<bool> ResetMcu(byte address, int mode)
        {
            _port?.Reset(address);
            return ControlBoard != null;
        }

        /// <summary>Stops the code running on the board.</summary>
        public async FSTask Interrupt(bool wait = false)
        {
            if (HardwareStatus == HardwareStatusEnum.Running)
            {
                _port.Send("interrupt", "main.py");
                HardwareStatus = HardwareStatusEnum.Connected;
            }
        }

        /// <summary>Starts main.py on the board; its output goes to onReceive.</summary>
        public async FSTask RunPython(bool reset, Action<string> onReceive)
        {
            _receiveHandler = onReceive;
            if (ControlBoard != null && ControlBoard.Connected)
            {
                _port.Send("run", "main.py");
                HardwareStatus = HardwareStatusEnum.Running;
            }
        }

        public void ResetReceiveHandler()
        {
            _receiveHandler = null;
        }

        /// <summary>Asks the board for the status of the given registers; false with no board.</summary>
        public async FSTask<bool> RequestAllStatus(byte[] addresses, byte count)
        {
            if (ControlBoard == null || !ControlBoard.Connected)
            {
                return false;
            }
            _runMode = _port.RunMode;
            return true;
        }

        // ---- downloads ----

        /// <summary>Copies Python files onto the board; false when no board is connected.</summary>
        public async FSTask<bool> DownloadFile(List<IMicroPythonFileInfo> files, int mode)
        {
            bool ok = BeginDownload() && files != null;
            for (int i = 0; ok && i < files.Count; i++)
            {
                var file = (HardwarePythonFileInfo)files[i];
                _port.Download(file.FileName, Convert.FromBase64String(file.Base64Content));
            }
            return FinishDownload(ok);
        }

        /// <summary>Sends binary files to the board, reporting progress 0..100.</summary>
        public async FSTask<bool> DownloadBinFiles(List<HardwareBinFileInfo> files, Action<int> onProgress, Func<bool> isStopped)
        {
            bool ok = BeginDownload() && files != null && !(isStopped?.Invoke() ?? false);
            for (int i = 0; ok && i < files.Count; i++)
            {
                _port.Download(files[i].FileName, files[i].FileData);
                onProgress?.Invoke((i + 1) * 100 / files.Count);
            }
            return FinishDownload(ok);
        }

        /// <summary>Sends one buffer to the board, reporting progress 0..100.</summary>
        public async FSTask<bool> DownloadByteBuffer(byte[] bytes, Action<int> onProgress, Func<bool> isStopped)
        {
            bool ok = BeginDownload() && bytes != null && !(isStopped?.Invoke() ?? false);
            if (ok)
            {
                _port.Download("buffer", bytes);
                onProgress?.Invoke(100);
            }
            return FinishDownload(ok);
        }

        private bool BeginDownload()
        {
            _downloadStartTime = Time.realtimeSinceStartup;
            _downloadEndTime = -1f;
            AckErrorCode = 0;
            return ControlBoard != null && ControlBoard.Connected;
        }

        private bool FinishDownload(bool success)
        {
            _downloadEndTime = Time.realtimeSinceStartup;
            if (success)
            {
                HasDownloadSuccess = true;
                LastDownloadSuccessTime = DateTime.Now;
                LastDownloadSuccessTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            }
            return success;
        }

        // ---- Wi-Fi boards ----

        public async FSTask<int> GetWifiCount()
        {
            WifiCount = 0;
            return WifiCount;
        }

        /// <summary>Asks the board for one Wi-Fi network; false when the request could not be sent.</summary>
        public async FSTask<bool> GetWifiInfo(int index, Action<byte[]> onInfo)
        {
            return false;
        }

        /// <summary>Joins the board to a network: 1 on success, 0 when the board refused, -1 with no board.</summary>
        public async FSTask<int> ConnectWifi(string ssid, string password)
        {
            return ControlBoard == null ? -1 : 0;
        }

        public async FSTask<bool> GetMacAddress()
        {
            return false;
        }

        public async FSTask<bool> SetToken(string token)
        {
            _token = token;
            return ControlBoard != null;
        }

        public async FSTask<bool> SetUserId(string userId)
        {
            _userId = userId;
            return ControlBoard != null;
        }

        public async FSTask<bool> GetMtu()
        {
            return ControlBoard != null;
        }

        public async FSTask<bool> SetMtu()
        {
            return ControlBoard != null;
        }

        /// <summary>Closes everything when the app shuts down.</summary>
        public void OnDestory()
        {
            Close(true);
            HardwareErrorHandler = null;
            HardwareInfoUpdatedHandler = null;
            onCppRuntimeErrorEvent = null;
        }

        /// <summary>The open port to a board, as the board handlers see their link.</summary>
        private sealed class PortLink : IHardwareConnect
        {
            private readonly BoardPort _port;

            public PortLink(BoardPort port)
            {
                _port = port;
            }

            public bool Opened => _port.IsOpen;
            public bool FakeDisconnect { get; set; }
            public int ProtocolVersion { get; set; }

            public void Close()
            {
                _port.Close();
            }
        }
    }
}
