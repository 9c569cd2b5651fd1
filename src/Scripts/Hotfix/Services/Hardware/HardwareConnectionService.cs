/*
 * Turns the global hardware manager's polled state into change events and wraps its connect,
 * exit-realtime and disconnect calls for one configured board. Initialize stores the board and
 * options, Start hooks Tick to the app's per-frame update and emits the current state once, and
 * Tick compares six values against a cache and emits a fresh snapshot whenever any of them
 * differs. Stop unhooks the tick, and CurrentState returns the last emitted snapshot.
 */
using System;
using System.Collections.Generic;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using ScratchIDE.Proxy;

namespace Scripts.Hotfix.Services.Hardware
{
    /// <summary>
    /// 硬件连接服务 — 封装 HardwareManager
    /// 每帧检查 HardwareManager 状态变化，转发为 C# event
    /// </summary>
    public class HardwareConnectionService : IHardwareConnectionService
    {
        private string _matchBoard;
        private string _minVersion;
        private bool _hasExtension;
        private bool _downloadMode;
        private bool _started;

        // 缓存上次状态，用于检测变化
        private HardwareStatusEnum _lastStatus = HardwareStatusEnum.None;
        private bool _lastHasHub;
        private bool _lastHasDownload;
        private long _lastDownloadTs;
        /// <summary>
        /// The cache starts at None, false, 0 and -1, and Start does not update it, so the first
        /// Tick emits again unless the manager reports exactly those values; with a battery of 80,
        /// for example, a second event follows the one from Start on the first frame.
        /// </summary>
        private int _lastBattery = -1;
        private BlockStep _lastBlockStep = BlockStep.None;
        private HardwareConnectState _currentState = new HardwareConnectState
        {
            Status = HardwareStatusEnum.None,
            BlockStep = BlockStep.None,
            HasHub = false,
            HasDownloadSuccess = false,
            Electricity = 0,
            LastDownloadSuccessTimestamp = 0,
        };

        public event Action<HardwareConnectState> OnStateChanged;

        /// <summary>
        /// Only stores settings; it needs to run before ConnectAsync or the video lookups, which
        /// read the board and version set here.
        /// </summary>
        public void Initialize(string matchBoard, string minVersion = null, bool hasExtension = false, bool downloadMode = false, bool autoConnect = false)
        {
            _matchBoard = matchBoard;
            _minVersion = minVersion;
            _hasExtension = hasExtension;
            _downloadMode = downloadMode;
            _autoConnect = autoConnect;
        }

        public void Start()
        {
            // The flag keeps Tick from being added to onUpdate more than once and lets Stop remove
            // it only when it was added.
            if (_started)
                return;
            _started = true;
            AppModule.onUpdate += Tick;
            // Listeners get the current state right away instead of waiting for a change; the
            // cache is not updated here.
            EmitState();
        }

        public void Stop()
        {
            if (!_started)
                return;
            _started = false;
            AppModule.onUpdate -= Tick;
        }

        /// <summary>
        /// 每帧检查 HardwareManager 状态 — 有变化才发 event
        /// </summary>
        void Tick()
        {
            var mgr = HardwareManager.Instance;

            // 读取当前状态
            var status = mgr.HardwareStatus;
            var hasHub = mgr.HasHub;
            var hasDl = mgr.HasDownloadSuccess;
            var dlTs = mgr.LastDownloadSuccessTimestamp;
            var bat = mgr.Electricity;
            var step = mgr.CurrentBlockStep;

            // 有任何变化才发 event
            if (
                status != _lastStatus
                || hasHub != _lastHasHub
                || hasDl != _lastHasDownload
                || dlTs != _lastDownloadTs
                || bat != _lastBattery
                || step != _lastBlockStep
            )
            {
                // All six cached values are refreshed together so the next frame compares against
                // this one; EmitState then reads the manager again instead of reusing these
                // locals.
                _lastStatus = status;
                _lastHasHub = hasHub;
                _lastHasDownload = hasDl;
                _lastDownloadTs = dlTs;
                _lastBattery = bat;
                _lastBlockStep = step;
                EmitState();
            }
        }

        void EmitState()
        {
            var mgr = HardwareManager.Instance;
            // A new object per emit means a snapshot a listener kept is not changed by later
            // updates; it also becomes CurrentState.
            _currentState = new HardwareConnectState
            {
                Status = mgr.HardwareStatus,
                BlockStep = mgr.CurrentBlockStep,
                HasHub = mgr.HasHub,
                HasDownloadSuccess = mgr.HasDownloadSuccess,
                LastDownloadSuccessTimestamp = mgr.LastDownloadSuccessTimestamp,
                Electricity = mgr.Electricity,
            };
            OnStateChanged?.Invoke(_currentState);
        }

        /// <summary>
        /// 自动连接 — 调用 HardwareManager.Connect 扫描+连接
        /// </summary>
        public async FSTask ConnectAsync(bool permissionCheck = true)
        {
            var mgr = HardwareManager.Instance;

            // 权限预检
            if (permissionCheck)
            {
                // With permissionCheck the manager is called twice, the first call differing only
                // in its fifth argument, and the second call always runs afterwards. The board
                // maps to its minimum version; a null version is allowed, but a null board throws
                // when the dictionary is built. An empty list instead of null is passed when the
                // extension option is set.
                await mgr.Connect(
                    new Dictionary<string, string>() { { _matchBoard, _minVersion } },
                    false,
                    _hasExtension ? new List<string>() : null,
                    false,
                    true,
                    false,
                    false
                );
            }
            await mgr.Connect(
                new Dictionary<string, string>() { { _matchBoard, _minVersion } },
                false,
                _hasExtension ? new List<string>() : null,
                false,
                false,
                false,
                false
            );
        }

        /// <summary>
        /// 退出实时模式
        /// </summary>
        public async FSTask<bool> ExitRealTime(
            bool waitThread = true,
            bool showPopup = false,
            bool waitIdle = true,
            Action callback = null
        )
        {
            return await HardwareManager.Instance.ExitRealTime(waitThread, showPopup, waitIdle, callback);
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Disconnect()
        {
            var mgr = HardwareManager.Instance;
            mgr.StopConnect = true;
            mgr.Close(true);
        }

        /// <summary>
        /// 当前状态快照
        /// </summary>
        public HardwareConnectState CurrentState => _currentState;

        /// <summary>
        /// 获取连接指引视频 URL 列表
        /// </summary>
        public string[] GetConnectTipVideos()
        {
            // Both video lookups use the board from Initialize; before Initialize it is null.
            return HardwareManager.Instance.GetConnectTipVideos(_matchBoard);
        }

        /// <summary>
        /// 获取电池视频 URL
        /// </summary>
        public string GetBatteryVideo()
        {
            return HardwareManager.Instance.GetBatteryVideo(_matchBoard);
        }

        /// <summary>
        /// 最近扫描到的板子型号（Connect 返回值）
        /// </summary>
        public string LastFoundBoard => HardwareManager.Instance.LastFoundBoard;

        /// <summary>
        /// 目标板子型号
        /// </summary>
        public string MatchBoard => _matchBoard;

        /// <summary>
        /// 最低固件版本
        /// </summary>
        public string MinVersion => _minVersion;

        /// <summary>
        /// 是否自动连接
        /// </summary>
        private bool _autoConnect;
        /// <summary>
        /// Only reflects the Initialize argument; nothing in this class reads it to connect.
        /// </summary>
        public bool IsAutoConnect
        {
            get => _autoConnect;
        }
    }

    /// <summary>
    /// 连接状态快照
    /// </summary>
    public class HardwareConnectState
    {
        /// <summary>
        /// Plain mutable fields; the service fills a new instance for every event instead of
        /// changing one already handed out.
        /// </summary>
        public HardwareStatusEnum Status;
        public BlockStep BlockStep;
        public bool HasHub;
        public bool HasDownloadSuccess;
        public int Electricity;
        public long LastDownloadSuccessTimestamp;
    }
}
