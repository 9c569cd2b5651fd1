/*
 * Runs hand-gesture recognition over the shared webcam along one of two paths, chosen once by
 * LoadModelAsync: a network path that sends JPEG frames to a remote detector, or a local MediaPipe
 * path that pulls frames and pushes results through callbacks. Callers must call LoadModelAsync
 * before EnableGestureRecognitionAsync, because _useLocalPath is false until the path is chosen.
 * Both paths convert keypoints from recognition space to display space with flags that
 * SyncCameraDirection recomputes when the camera orientation changes. They then store the result
 * in _latestData, _lastHandData and _latestAllHands for the query methods. During a video
 * connection, enable and disable only record intent in IDEProxy instead of taking the camera, and
 * ReleaseModel resets all state so the path is chosen again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using MediaPipe = Scripts.Hotfix.MediaPipe;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 热更层 AI 手势识别代理 —— 网络服务路径 + 本地 MediaPipeGestureUtil 路径
    /// 
    /// 两条识别路径：
    ///   · 网络路径：发帧到手势识别服务，返回 21 关键点 + 手势名
    ///   · 本地路径：MediaPipeGestureUtil 推理，直出结果
    ///   · 路径选择：按 MediaPipeGestureUtil.IsSupportLocalGesture 判定
    ///   · ForceModelPath 可强制指定
    ///   · 最多 1 帧 in-flight，纯 async/await
    ///   · 取第一只手作为当前结果
    /// </summary>
    public class AiGestureProxy : IAiGestureInterface
    {
        private const string TAG = "[AiGestureProxy] ";
        /// <summary>
        /// Returned by the query methods while recognizing when there is no current hand or its
        /// gesture name is empty, so callers never see an empty name in that state.
        /// </summary>
        private const string NoGestureText = "无可识别手势";

        //===== 自定义手势分类（666/OK/比心） =====
        // 21 点索引（MediaPipe 标准）
        private const int LM_W = 0, LM_T4 = 4, LM_T3 = 3, LM_T2 = 2;
        private const int LM_I8 = 8, LM_I7 = 7, LM_I6 = 6, LM_I5 = 5;
        private const int LM_M12 = 12, LM_M11 = 11, LM_M10 = 10, LM_M9 = 9;
        private const int LM_R16 = 16, LM_R14 = 14, LM_R13 = 13;
        private const int LM_P20 = 20, LM_P18 = 18, LM_P17 = 17;

        /// <summary>
        /// Full 3D Euclidean distance, so the landmark z value affects every finger test below.
        /// </summary>
        private static float LmDist(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// A finger counts as raised when its tip is farther from the wrist than its PIP joint; a
        /// curled finger folds the tip back inside that radius.
        /// </summary>
        private static bool FingerUp(Vector3[] lms, int tip, int pip)
            => LmDist(lms[tip], lms[LM_W]) > LmDist(lms[pip], lms[LM_W]);

        /// <summary>
        /// Thumb extension is measured against the index MCP rather than the wrist: the thumb tip
        /// (4) must be farther from landmark 5 than the thumb MCP (2).
        /// </summary>
        private static bool ThumbExtended(Vector3[] lms)
            => LmDist(lms[LM_T4], lms[LM_I5]) > LmDist(lms[LM_T2], lms[LM_I5]);

        /// <summary>
        /// Returns "666", "OK", "比心" or "" from 21 landmarks, checked in that order so the first
        /// match wins; fewer than 21 points or a null array gives "".
        /// </summary>
        private static string ClassifyCustomGesture(Vector3[] lms)
        {
            if (lms == null || lms.Length < 21) return "";

            // Pinch distances are divided by wrist-to-middle-MCP length to make them independent
            // of hand size; a near-zero length falls back to 1 so the division stays finite.
            float handLen = LmDist(lms[LM_W], lms[9]);
            if (handLen < 0.0001f) handLen = 1f;

            bool iUp = FingerUp(lms, LM_I8, LM_I6);
            bool mUp = FingerUp(lms, LM_M12, LM_M10);
            bool rUp = FingerUp(lms, LM_R16, LM_R14);
            bool pUp = FingerUp(lms, LM_P20, LM_P18);
            bool thumbUp = ThumbExtended(lms);

            // Example: thumb tip to index tip 0.05 with handLen 0.2 gives pinchIndex 0.25, under
            // the 0.28 OK threshold; minPinch also considers the index DIP (7).
            float pinchIndex = LmDist(lms[LM_T4], lms[LM_I8]) / handLen;
            float pinchMiddle = LmDist(lms[LM_T4], lms[LM_I7]) / handLen;
            float minPinch = Mathf.Min(pinchIndex, pinchMiddle);

            // "666" needs thumb and pinky out with the other three fingers folded; OK then needs a
            // tight index pinch with middle, ring and pinky raised; 比心 only needs a pinch under
            // 0.35 with the middle finger down.
            if (thumbUp && pUp && !iUp && !mUp && !rUp) return "666";
            if (pinchIndex < 0.28f && mUp && rUp && pUp) return "OK";
            if (minPinch < 0.35f && !mUp) return "比心";
            return "";
        }

        /// <summary>
        /// 名称解析入口：按 GestureNameMap 解析 GestureName
        /// </summary>
        private static void ResolveGestureName(MediaPipe.MediaPipeHandGestureResult h, Vector3[] lms,
            ref string name, ref float confidence)
        {
            // Only the mapping table decides the name; a label missing from GestureNameMap leaves
            // name at the caller's value, which both local-path callers set to "".
            if (GestureNameMap.TryGetValue(h.Gesture, out var mapped)) name = mapped;
        }

        #region 全局实例 + IAiGestureInterface.Resolve 注入点

        /// <summary>
        /// Created on first access of Instance and kept for the process; ReleaseModel resets its
        /// state but does not clear this reference.
        /// </summary>
        private static AiGestureProxy s_instance;

        /// <summary>
        /// 全局单例
        /// </summary>
        public static AiGestureProxy Instance => s_instance ?? (s_instance = new AiGestureProxy());

        #endregion

        #region 状态字段

        /// <summary>
        /// -1 is a sentinel that differs from the reported rotation, so the first
        /// SyncCameraDirection call always computes the recognition flags.
        /// </summary>
        private int _lastSyncRotation = -1;
        private DeviceOrientation _lastSyncDeviceOrientation = DeviceOrientation.Unknown;
        private DeviceOrientation _lastLoggedDeviceOrientation = DeviceOrientation.Unknown;
        private bool _isModelLoaded = false;
        private bool _isRecognizing = false;
        /// <summary>
        /// Read only in LoadModelAsync and only while the path is undetermined; Network selects the
        /// network path and any other non-Auto value selects the local path. ReleaseModel sets it
        /// back to Auto.
        /// </summary>
        public AiGestureModelPath ForceModelPath { get; set; } = AiGestureModelPath.Auto;
        /// <summary>
        /// Stays false until LoadModelAsync runs, so before that IsModelLoaded, IsRecognizing and
        /// the enable and disable methods all follow the network path.
        /// </summary>
        private bool _useLocalPath;
        private bool _pathDetermined;
        private MediaPipe.MediaPipeGestureUtil _gestureUtil;
        private bool _recogFlipH;
        private bool _recogFlipV;
        private bool _recogRot180;
        /// <summary>
        /// True only when the front-facing rule asks for it and the 180° recognition rotation is
        /// active; ResolveHandedness then swaps "Left" and "Right".
        /// </summary>
        private bool _swapHandedness;
        private bool _lastSyncIsFrontFacing;
        /// <summary>
        /// Time of the last logged result; 0 means none yet, which makes LogGesturePerf print a gap
        /// of -1.
        /// </summary>
        private float _lastResultTime;
        private float _lastLocalCaptureCostMs;

        #endregion

        #region 网络路径状态

        private CancellationTokenSource _cts;

        /// <summary>最多在飞帧数（1 = 保证时序一致性）</summary>
        private static readonly int MAX_INFLIGHT = 1;
        /// <summary>稳定帧间距（66ms ≈ 15fps）</summary>
        private const int FRAME_INTERVAL_MS = 66;

        /// <summary>
        /// Detections sent but not finished; RecognitionLoopAsync stops capturing while this
        /// reaches MAX_INFLIGHT, and DetectAndApplyAsync decrements it.
        /// </summary>
        private int _inFlight;
        /// <summary>
        /// Sequence numbers start at 1 for each enable because this is reset to 0 and
        /// pre-incremented; _appliedSeq holds the newest sequence whose result was applied.
        /// </summary>
        private int _nextCaptureSeq;
        private int _appliedSeq;
        /// <summary>
        /// Current result for the gesture queries; it is cleared when a frame has no hand.
        /// </summary>
        private AiGestureHandData? _latestData;
        private List<AiGestureHandData> _latestAllHands = new List<AiGestureHandData>();
        /// <summary>
        /// Last frame that had a hand; a no-hand frame does not clear it, so the keypoint getters
        /// keep returning the last seen position until ReleaseModel.
        /// </summary>
        private AiGestureHandData? _lastHandData;
        private Action<AiGestureHandData> _onResult;

        #endregion

        #region 手势映射 + 关键点名称

        /// <summary>
        /// Maps local MediaPipe gesture labels to display names; "none" maps to "", which the query
        /// methods then report as NoGestureText.
        /// </summary>
        private static readonly Dictionary<string, string> GestureNameMap = new Dictionary<string, string>
        {
            { "open_palm",  "张开手" },
            { "closed_fist","握拳" },
            { "thumb_up",   "点赞" },
            { "finger_heart","比心" },
            { "ok",         "OK" },
            { "victory",    "比耶" },
            { "gesture_666","666" },
            { "none",       "" },
        };

        /// <summary>
        /// 关键点名称 → 索引映射
        /// </summary>
        private static readonly Dictionary<string, int> KeypointIndex = new Dictionary<string, int>
        {
            { "wrist",       0 },
            { "thumb_cmc",   1 },
            { "thumb_mcp",   2 },
            { "thumb_ip",    3 },
            { "thumb_tip",   4 },
            { "index_mcp",   5 },
            { "index_pip",   6 },
            { "index_dip",   7 },
            { "index_tip",   8 },
            { "middle_mcp",  9 },
            { "middle_pip",  10 },
            { "middle_dip",  11 },
            { "middle_tip",  12 },
            { "ring_mcp",    13 },
            { "ring_pip",    14 },
            { "ring_dip",    15 },
            { "ring_tip",    16 },
            { "pinky_mcp",   17 },
            { "pinky_pip",   18 },
            { "pinky_dip",   19 },
            { "pinky_tip",   20 }
        };

        #endregion

        #region IAiGestureInterface 实现

        /// <summary>
        /// The path decision is cached in _pathDetermined until ReleaseModel clears it. The local
        /// path builds the MediaPipe util once, with TakeLocalImage as the frame source and
        /// HandleLocalGestureResult as the result callback, and returns whether it initialized. The
        /// network path has nothing to preload and always returns true.
        /// </summary>
        public async FSTask<bool> LoadModelAsync()
        {
            // 首次调用才做判定，后续复用缓存
            if (!_pathDetermined)
            {
                if (ForceModelPath != AiGestureModelPath.Auto)
                {
                    _useLocalPath = ForceModelPath != AiGestureModelPath.Network;
                }
                else
                {
                    _useLocalPath = MediaPipe.MediaPipeGestureUtil.IsSupportLocalGesture;
                }
                _pathDetermined = true;
                Debug.Log(TAG + $"识别路径: {(_useLocalPath ? "本地 MediaPipe" : "网络远程")} (force={ForceModelPath})");
            }

            if (_useLocalPath)
            {
                if (_gestureUtil == null)
                {
                        // Detection runs at rotation 0 because SyncCameraDirection handles
                        // orientation separately; it sets this angle back to 0 on every
                        // orientation change.
                        _gestureUtil = new MediaPipe.MediaPipeGestureUtil(
                        TakeLocalImage,
                        HandleLocalGestureResult,
                        videoRotationAngle: 0,
                        modelAssetPath: "ai/mediapipe/gesture_recognizer_trans0807.bytes");
                }
                if (!_gestureUtil.IsInitialized)
                {
                    await _gestureUtil.InitializeAsync();
                }
                _isModelLoaded = _gestureUtil.IsInitialized;
                return _isModelLoaded;
            }

            // 网络路径：HTTP 无需预加载
            _isModelLoaded = true;
            await FSTask.CompletedTask;
            return true;
        }
        /// <summary>
        /// The local path reports the util's own state; the network path reports _isModelLoaded,
        /// which a WS connection or any Ok/NoHand result sets.
        /// </summary>
        public bool IsModelLoaded
            => _useLocalPath ? _gestureUtil != null && _gestureUtil.IsInitialized : _isModelLoaded;

        public bool IsRecognizing
            => _useLocalPath ? _gestureUtil != null && _gestureUtil.IsRecognizing : _isRecognizing;

        /// <summary>
        /// Starts the camera and the chosen recognizer, then polls every 50 ms until the camera
        /// delivers frames, and on the network path also waits for a service connection. Example:
        /// timeoutMs 5000 allows up to 100 polls. Returns true at once if already recognizing or if
        /// a video connection is active.
        /// </summary>
        public async FSTask<bool> EnableGestureRecognitionAsync(
            Action<AiGestureHandData> onResult,
            int timeoutMs = 5000)
        {
            // Stored before the early returns, so a repeat call while recognizing still replaces
            // the callback.
            _onResult = onResult;

            if (IsRecognizing)
                return true;

            // 视频通话生命周期内：仅宣告意图，不接管手麦接通中的共享摄像头
            if (IDEProxy.IsConnectVideoActive)
            {
                IDEProxy.RecognizingIntent = true;
                return true;
            }

            var mgr = WebCamTextureManager.Instance;
            // When Instance is null, null == false is false and StartWebCam is skipped; only a
            // manager that exists but is stopped is started, at 640×480, 20 fps.
            if (mgr?.IsRunning == false)
                mgr.StartWebCam(null, 640, 480, 20);

            // ── 本地路径：MediaPipeGestureUtil 自带 _isRecognizing，只需 StartRecognition ──
            if (_useLocalPath)
            {
                _gestureUtil?.StartRecognition();
                return await WaitForCameraReadyAsync(timeoutMs);
            }

            // The flag must be set before the loop starts, because RecognitionLoopAsync exits as
            // soon as _isRecognizing is false.
            _isRecognizing = true;
            HandGestureDriver.Instance.Start();

            // Counters are reset on every enable; a skipped decrement of _inFlight after
            // cancellation does not carry into the next session.
            _inFlight = 0;
            _nextCaptureSeq = 0;
            _appliedSeq = 0;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            // 启动 WebSocket 连接（同步等待，保证 IsModelLoaded 状态可用）
            var connected = await HandGestureWsClient.Instance.ConnectAsync(timeoutMs);
            // A failed connect does not abort enabling: the loop still runs, and a later Ok or
            // NoHand result sets _isModelLoaded to true, which the wait below also accepts.
            _isModelLoaded = connected;
            if (!connected)
                Debug.LogWarning("[AiGestureProxy] WS 连接失败，识别将丢帧直到重连成功");

            // Started without awaiting so frames begin flowing while this method waits; the token
            // ends it on ForceDisableRecognition.
            _ = RecognitionLoopAsync(token);

            // 等待摄像头就绪
            var elapsed = 0f;
            bool cameraReady = false;
            bool serviceAlive = false;
            // A texture width of 16 or less is treated as not yet delivering frames, the same test
            // the loop and TakeLocalImage use.
            while (elapsed < timeoutMs && !token.IsCancellationRequested)
            {
                var camMgr = WebCamTextureManager.Instance;
                cameraReady = camMgr != null && camMgr.IsRunning
                    && camMgr.Texture != null && camMgr.Texture.width > 16;
                serviceAlive = _isModelLoaded;
                if (cameraReady && serviceAlive)
                {
                    SyncCameraDirection(camMgr.Texture);
                    break;
                }
                await FSTask.Delay(50);
                elapsed += 50;
            }

            // On timeout recognition keeps running; only the return value and a warning report
            // which part was not ready.
            var ready = cameraReady && serviceAlive;
            if (!ready)
                Debug.LogWarning(TAG + $"就绪超时: camera={cameraReady}, service={serviceAlive}");

            return ready;
        }

        /// <summary>等待摄像头就绪（本地路径专用）</summary>
        private async FSTask<bool> WaitForCameraReadyAsync(int timeoutMs)
        {
            // The local path also starts the drawing driver here, because the network-path setup
            // in the caller is skipped.
            HandGestureDriver.Instance.Start();

            var elapsed = 0f;
            while (elapsed < timeoutMs)
            {
                var camMgr = WebCamTextureManager.Instance;
                if (camMgr != null && camMgr.IsRunning
                    && camMgr.Texture != null && camMgr.Texture.width > 16)
                    return true;
                await FSTask.Delay(50);
                elapsed += 50;
            }

            Debug.LogWarning(TAG + "摄像头就绪超时（本地路径）");
            return false;
        }

        /// <summary>
        /// During a video connection the camera belongs to the call, so this only withdraws the
        /// intent flag and leaves shutdown to the end of the call.
        /// </summary>
        public void DisableGestureRecognition()
        {
            // 视频通话生命周期内：不真停识别，只撤销用户意图，待挂断后统一收口
            if (IDEProxy.IsConnectVideoActive)
            {
                IDEProxy.RecognizingIntent = false;
                return;
            }
            ForceDisableRecognition();
        }

        // 被手麦接通动作调用，必须立即释放共享摄像头
        public void ReleaseForVideoConnect()
        {
            // Stops without checking the video-connection state, unlike DisableGestureRecognition,
            // so the camera is released at once.
            ForceDisableRecognition();
        }

        /// <summary>
        /// 真实停机：连接生命周期收口点复用。
        /// 不调用 WebCamCaptureFeed.Release()。
        /// </summary>
        private void ForceDisableRecognition()
        {
            // The webcam is stopped first on both paths, even when the network branch below
            // returns early.
            var webCamMgr = VeryFS.Framework.Utility.WebCamTextureManager.Instance;
            webCamMgr?.StopWebCam();

            if (_useLocalPath)
            {
                _gestureUtil?.StopRecognition();
            }
            else
            {
                // If the network path is not recognizing, this returns before _onResult and
                // _lastResultTime are cleared.
                if (!_isRecognizing)
                    return;

                _isRecognizing = false;
                HandGestureDriver.Instance.Stop();
                // Cancelling ends RecognitionLoopAsync and makes pending DetectAndApplyAsync calls
                // return without applying, so no result arrives after shutdown.
                _cts?.Cancel();
                _cts?.Dispose();
                _cts = null;
                // 同步断开 WS
                var _ws = HandGestureWsClient.Instance;
                _ws.Disconnect();
            }

            _onResult = null;
            _lastResultTime = 0f;
        }
        #region 识别主循环（async/await）

        /// <summary>
        /// Each pass checks camera readiness and orientation, captures only when fewer than
        /// MAX_INFLIGHT detections are pending, and always waits FRAME_INTERVAL_MS. With
        /// MAX_INFLIGHT 1, a frame is sent at most every 66 ms and only after the previous
        /// detection ends.
        /// </summary>
        private async FSTask RecognitionLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested && _isRecognizing)
            {
                var camMgr = VeryFS.Framework.Utility.WebCamTextureManager.Instance;
                if (camMgr == null || !camMgr.IsRunning
                    || camMgr.Texture == null || camMgr.Texture.width <= 16)
                {
                    await FSTask.Delay(FRAME_INTERVAL_MS);
                    continue;
                }

                SyncCameraDirection(camMgr.Texture);

                // Frames are dropped rather than queued, so a slow service lowers the frame rate
                // instead of building up latency.
                if (_inFlight >= MAX_INFLIGHT)
                {
                    Debug.LogFormat(TAG + " in-flight saturated ({0}/{1}), drop frame",
                        _inFlight, MAX_INFLIGHT);
                    await FSTask.Delay(FRAME_INTERVAL_MS);
                    continue;
                }

                byte[] jpgBytes = null;
                float captureCostMs = 0f;
                try
                {
                    // 采帧 320×240（4:3 保持摄像头原始宽高比）
                    var sw = Time.realtimeSinceStartup;
                    // JPEG quality 80 at 320×240; the horizontal flip and 180° rotation applied
                    // here are the same flags ConvertKeypoints later reverses.
                    jpgBytes = WebCamCaptureFeed.CaptureJPG(camMgr.Texture, 80, 320, 240, _recogFlipH, _recogRot180,
                        camMgr.IsFrontFacing);
                    captureCostMs = (Time.realtimeSinceStartup - sw) * 1000f;
                }
                catch (Exception ex)
                {
                    Debug.LogWarning(TAG + "采帧失败: " + ex.Message);
                    await FSTask.Delay(FRAME_INTERVAL_MS);
                    continue;
                }

                if (jpgBytes == null || jpgBytes.Length == 0)
                {
                    await FSTask.Delay(FRAME_INTERVAL_MS);
                    continue;
                }

                // The sequence number and in-flight count are taken only after a non-empty
                // capture, so failed captures use neither.
                var seq = ++_nextCaptureSeq;
                _inFlight++;

                // fire-and-forget 检测
                _ = DetectAndApplyAsync(jpgBytes, seq, captureCostMs, token);

                await FSTask.Delay(FRAME_INTERVAL_MS);
            }
        }

        /// <summary>
        /// 检测 + 结果应用（不阻塞主循环）
        /// </summary>
        private async FSTask DetectAndApplyAsync(byte[] jpgBytes, int seq, float captureCostMs, CancellationToken token)
        {
            // Awaits the remote result with a 3000 ms timeout argument; a thrown exception leaves
            // result null, which ApplyResult logs as an error status "null".
            HandGestureResult result = null;
            float detectCostMs = 0f;
            try
            {
                var swDet = Time.realtimeSinceStartup;
                result = await HandGestureRemoteClient.Instance.DetectAsync(jpgBytes, 3000);
                detectCostMs = (Time.realtimeSinceStartup - swDet) * 1000f;
            }
            catch (Exception ex)
            {
                Debug.LogWarning(TAG + "检测异常: " + ex.Message);
            }
            finally
            {
                // The decrement runs even when detection throws, but not after cancellation; the
                // next enable resets the counter.
                if (!token.IsCancellationRequested)
                    _inFlight--;
            }

            if (token.IsCancellationRequested)
                return;

            // An equal seq is not stale; only results older than the last applied frame are
            // dropped.
            if (seq < _appliedSeq)
            {
                Debug.LogFormat(TAG + " drop stale frame seq={0} (applied={1})", seq, _appliedSeq);
                return;
            }

            try
            {
                ApplyResult(result, seq, captureCostMs, detectCostMs);
            }
            catch (Exception ex)
            {
                Debug.LogWarning(TAG + "处理/绘制结果异常: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Three cases: Ok with a hand stores every hand and publishes the first, Ok or NoHand
        /// without a hand clears the current result, and any other status, including a null result,
        /// changes no state and is only logged.
        /// </summary>
        private void ApplyResult(HandGestureResult result, int seq, float captureCostMs, float detectCostMs)
        {
            var hasHand = false;
            var errStatus = "";
            var gesture = "";
            var conf = 0f;
            var handednessStr = "";
            float[] kpXlog = null;
            float[] kpYlog = null;

            if (result != null && result.Status == HandDetectStatus.Ok && result.HasHand)
            {
                _latestAllHands.Clear();
                for (var i = 0; i < result.Hands.Count; i++)
                {
                    var h = result.Hands[i];
                    var (kpX, kpY) = ConvertKeypoints(h.X, h.Y);
                    _latestAllHands.Add(new AiGestureHandData
                    {
                        KeypointX = kpX,
                        KeypointY = kpY,
                        GestureName = h.GestureZh ?? "",
                        Confidence = h.GestureScore,
                        Handedness = ResolveHandedness(h.Handedness ?? ""),
                    });
                }

                // The primary hand is converted again instead of reusing the first list entry, so
                // _latestData and _latestAllHands[0] hold separate arrays.
                var primary = result.Hands[0];
                var (kpX0, kpY0) = ConvertKeypoints(primary.X, primary.Y);
                var data = new AiGestureHandData
                {
                    KeypointX = kpX0,
                    KeypointY = kpY0,
                    GestureName = primary.GestureZh ?? "",
                    Confidence = primary.GestureScore,
                    Handedness = ResolveHandedness(primary.Handedness ?? ""),
                };
                _latestData = data;
                _lastHandData = data;
                _isModelLoaded = true;
                // _appliedSeq advances only on Ok or NoHand; error results leave it and the
                // previous _latestData unchanged.
                _appliedSeq = seq;
                _onResult?.Invoke(data);
                HandGestureDriver.Instance.Draw(data);

                hasHand = true;
                gesture = primary.GestureZh ?? "";
                conf = primary.GestureScore;
                handednessStr = ResolveHandedness(primary.Handedness ?? "");
                kpXlog = kpX0;
                kpYlog = kpY0;
            }
            else if (result != null && (result.Status == HandDetectStatus.Ok || result.Status == HandDetectStatus.NoHand))
            {
                // _lastHandData is kept, so keypoint getters still return the last seen hand while
                // the gesture queries report no gesture.
                _latestData = null;
                _latestAllHands.Clear();
                _isModelLoaded = true;
                _appliedSeq = seq;
                HandGestureDriver.Instance.Draw(null);
            }
            else
            {
                // The error branch only records the status text for the log line.
                errStatus = result != null ? result.Status.ToString() : "null";
            }

            LogGesturePerf("net", seq, captureCostMs, detectCostMs, hasHand, errStatus,
                gesture, conf, handednessStr, kpXlog, kpYlog);
        }

        #endregion

        #region 响应打印

        /// <summary>
        /// 打印单帧手势响应日志，路径 "net" / "local"
        /// </summary>
        private void LogGesturePerf(string path, int seq,
            float capMs, float detMs,
            bool hasHand, string errStatus,
            string gesture, float conf, string handedness,
            float[] kpX, float[] kpY)
        {
            var now = Time.realtimeSinceStartup;
            // Example: results at 10.000 s and 10.066 s give a gap of 66.0 ms; the first result
            // after a reset prints -1.
            var sinceLast = _lastResultTime > 0 ? (now - _lastResultTime) * 1000f : -1f;
            _lastResultTime = now;

            var sb = new StringBuilder(192);
            sb.Append("[AiGestureResult] ").Append(path);
            // The local path passes seq -1, so its lines have no seq field.
            if (seq >= 0) sb.Append(" seq=").Append(seq);
            sb.Append(" cap=").Append(capMs.ToString("F1")).Append("ms")
              .Append(" det=").Append(detMs.ToString("F1")).Append("ms")
              .Append(" gap=").Append(sinceLast.ToString("F1")).Append("ms");

            if (hasHand)
            {
                sb.Append(" | 有手");
                if (!string.IsNullOrEmpty(gesture)) sb.Append(" gesture=").Append(gesture);
                sb.Append(" conf=").Append(conf.ToString("F2"));
                if (!string.IsNullOrEmpty(handedness)) sb.Append(" ").Append(handedness);
                if (kpX != null && kpY != null && kpX.Length > 0 && kpY.Length > 0)
                {
                    sb.Append(string.Format(" w=({0:F3},{1:F3})", kpX[0], kpY[0]));
                    if (kpX.Length > 8 && kpY.Length > 8)
                        sb.Append(string.Format(" idx=({0:F3},{1:F3})", kpX[8], kpY[8]));
                }
            }
            else if (!string.IsNullOrEmpty(errStatus))
            {
                sb.Append(" | 错误(").Append(errStatus).Append(")");
            }
            else
            {
                sb.Append(" | 无手");
            }

            Debug.Log(sb);
        }

        #endregion

        #region 关键点转换 + 查询

        /// <summary>
        /// 识别坐标 → 显示坐标：先按识别翻转参数还原，再按摄像头方向映射到显示空间
        /// </summary>
        private (float[] x, float[] y) ConvertKeypoints(float[] srcX, float[] srcY)
        {
            // A null axis gives empty arrays; the keypoint getters then return 0 through their
            // bounds checks.
            if (srcX == null || srcY == null)
                return (Array.Empty<float>(), Array.Empty<float>());

            var count = Mathf.Min(srcX.Length, srcY.Length);
            var outX = new float[count];
            var outY = new float[count];
            // The first step reverses the recognition-time flips into new arrays of the shorter
            // input length; the display transform below then works in place on those arrays.
            WebCamOrientationMath.ConvertKeypoints(srcX, srcY, _recogFlipH, _recogFlipV, _recogRot180, outX, outY);

            var camMgr = WebCamTextureManager.Instance;
            var webCam = camMgr?.Texture;
            if (camMgr != null && webCam != null)
            {
                // The display step runs only with a live camera texture; without one the keypoints
                // stay in unflipped recognition space.
                WebCamOrientationMath.TransformKeypointsToDisplay(outX, outY, webCam.videoRotationAngle,
                    webCam.videoVerticallyMirrored, camMgr.IsFrontFacing, outX, outY);
            }
            return (outX, outY);
        }

        private string ResolveHandedness(string raw)
        {
            // Values other than "Left" and "Right" pass through unchanged, as do all values when
            // no swap is active.
            if (!_swapHandedness || string.IsNullOrEmpty(raw)) return raw;
            if (raw == "Left") return "Right";
            if (raw == "Right") return "Left";
            return raw;
        }

        private static float[] LandmarkX(Vector3[] lms)
        {
            var xs = new float[lms.Length];
            for (var i = 0; i < lms.Length; i++) xs[i] = lms[i].x;
            return xs;
        }

        private static float[] LandmarkY(Vector3[] lms)
        {
            var ys = new float[lms.Length];
            for (var i = 0; i < lms.Length; i++) ys[i] = lms[i].y;
            return ys;
        }

        /// <summary>
        /// "" means not recognizing and NoGestureText means recognizing with no named gesture, so
        /// callers can tell the two states apart.
        /// </summary>
        public string GetRecognitionResult()
        {
            if (!IsRecognizing) return "";
            if (!_latestData.HasValue) return NoGestureText;
            var name = _latestData.Value.GestureName;
            return string.IsNullOrEmpty(name) ? NoGestureText : name;
        }

        public bool IsGesture(string gestureName)
        {
            if (!IsRecognizing || !_latestData.HasValue) return false;
            // Ordinal comparison, so the name must match the display name exactly, including case
            // and Chinese characters.
            return string.Equals(_latestData.Value.GestureName, gestureName, StringComparison.Ordinal);
        }

        public bool HasHand(string hand)
        {
            if (!IsRecognizing || !_latestData.HasValue) return false;
            var handedness = _latestData.Value.Handedness ?? "";
            // Case-insensitive, unlike IsGesture; "left" matches "Left", and the check uses the
            // handedness after ResolveHandedness.
            return string.Equals(handedness, hand, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 按置信度从高到低取第 rank 只手的手势名或置信度（百分制）
        /// </summary>
        public string GetRankedResult(int rank, string field)
        {
            if (!IsRecognizing || _latestAllHands.Count == 0 || rank < 1)
                return field == "confidence" ? "0" : "";

            // Sorts a copy so _latestAllHands keeps detection order; List.Sort is not stable, so
            // hands with equal confidence may come in either order.
            var sorted = new List<AiGestureHandData>(_latestAllHands);
            sorted.Sort((a, b) => b.Confidence.CompareTo(a.Confidence));
            if (rank > sorted.Count)
                return field == "confidence" ? "0" : "";

            var hand = sorted[rank - 1];
            // rank is 1-based. Example: confidence 0.874 returns "87". Any field other than
            // "confidence" returns the gesture name.
            if (field == "confidence")
                return Mathf.RoundToInt(hand.Confidence * 100f).ToString();

            var name = hand.GestureName;
            return string.IsNullOrEmpty(name) ? NoGestureText : name;
        }

        public float GetKeypointX(string keypointName, int normalizedWidth = 480, int normalizedHeight = 360)
        {
            if (!IsRecognizing || !_lastHandData.HasValue) return 0f;
            if (!KeypointIndex.TryGetValue(keypointName, out var index)) return 0f;
            var data = _lastHandData.Value;
            if (index < 0 || index >= data.KeypointX.Length) return 0f;
            var x = data.KeypointX[index];
            // Maps 0..1 to a range centred on 0. Example: x 0.75 with width 480 gives 360 - 240 =
            // 120. normalizedHeight is not used here, and a width of 0 or less returns the raw
            // value.
            return normalizedWidth > 0 ? x * normalizedWidth - normalizedWidth / 2f : x;
        }

        public float GetKeypointY(string keypointName, int normalizedWidth = 480, int normalizedHeight = 360)
        {
            if (!IsRecognizing || !_lastHandData.HasValue) return 0f;
            if (!KeypointIndex.TryGetValue(keypointName, out var index)) return 0f;
            var data = _lastHandData.Value;
            if (index < 0 || index >= data.KeypointY.Length) return 0f;
            var y = data.KeypointY[index];
            // Same mapping on the Y axis with no sign flip, so larger y gives a larger result.
            // Example: y 0.25 with height 360 gives 90 - 180 = -90.
            return normalizedHeight > 0 ? y * normalizedHeight - normalizedHeight / 2f : y;
        }

        #endregion

        #region 摄像头方向同步

        private void SyncCameraDirection(WebCamTexture webCam)
        {
            // Device orientation changes are logged even when there is no texture, before the null
            // check below.
            var dev = Input.deviceOrientation;
            if (dev != _lastLoggedDeviceOrientation)
            {
                _lastLoggedDeviceOrientation = dev;
                LogOrientationSnapshot("旋转变化");
            }

            if (webCam == null)
                return;

            var isFrontFacing = WebCamTextureManager.Instance.IsFrontFacing;
            var rotation = webCam.videoRotationAngle;
            var devOrientation = dev;

            // A change in device orientation alone forces a recompute, though only rotation,
            // vertical mirroring and facing feed the calculation.
            var changed = rotation != _lastSyncRotation
                || devOrientation != _lastSyncDeviceOrientation
                || isFrontFacing != _lastSyncIsFrontFacing;

            if (!changed)
                return;

            // Cached values are updated before the flags are computed, so each change is processed
            // once.
            _lastSyncRotation = rotation;
            _lastSyncDeviceOrientation = devOrientation;
            _lastSyncIsFrontFacing = isFrontFacing;

            var logTag = TAG;

            var p = VeryFS.Framework.Utility.WebCamOrientationMath.ComputeRecognitionParams(
                rotation, webCam.videoVerticallyMirrored, isFrontFacing);

            _recogFlipH = p[0];
            _recogFlipV = p[1];
            _recogRot180 = p[2];
            // Handedness is swapped only with the 180° rotation active and only when
            // ShouldSwapHandedness allows it for this camera facing.
            _swapHandedness = VeryFS.Framework.Utility.WebCamOrientationMath.ShouldSwapHandedness(isFrontFacing) && _recogRot180;

            Debug.Log(logTag + $"摄像头方向: rotation={rotation}, flipH={_recogFlipH}, flipV={_recogFlipV}, rot180={_recogRot180}, swapHandedness={_swapHandedness}");

            if (_useLocalPath)
            {
                // 本地路径：MediaPipe 固定按 0° 检测，关键点再由 TransformKeypointsToDisplay
                // 以 webCam.videoRotationAngle 为源映射到显示空间。
                _gestureUtil?.SetVideoRotationAngle(0);
            }
        }


        private void LogOrientationSnapshot(string context)
        {
            var camMgr = VeryFS.Framework.Utility.WebCamTextureManager.Instance;
            var webCam = camMgr?.Texture;
            // -1 in the snapshot means no texture was available.
            var rot = webCam != null ? webCam.videoRotationAngle : -1;
            Debug.Log($"{TAG}[方向快照] {context} deviceOrientation={Input.deviceOrientation} "
                + $"screen={Screen.orientation} videoRotationAngle={rot} "
                + $"vvm={(webCam != null ? webCam.videoVerticallyMirrored : false)} "
                + $"flipH={_recogFlipH} flipV={_recogFlipV} rot180={_recogRot180} "
                + $"swap={_swapHandedness} lastRot={_lastSyncRotation}");
        }

        #endregion

        /// <summary>
        /// 本地路径取帧：同步摄像头方向后采集一帧供 MediaPipe 推理
        /// </summary>
        private UnityEngine.Texture2D TakeLocalImage()
        {
            var mgr = VeryFS.Framework.Utility.WebCamTextureManager.Instance;
            // Returning null when the camera is not ready gives the MediaPipe util no frame for
            // this tick.
            if (mgr == null || !mgr.IsRunning || mgr.Texture == null)
                return null;

            var wt = mgr.Texture;
            if (wt.width <= 16 || wt.height <= 16)
                return null;

            SyncCameraDirection(wt);

            var captureSw = UnityEngine.Time.realtimeSinceStartup;
            // The local feed is mirrored horizontally unless the 180° recognition rotation is
            // active; the capture time is kept for the next local log line.
            var tex = VeryFS.Framework.Utility.WebCamCaptureFeed.CaptureLocalFeed(wt, mirrorX: !_recogRot180);
            _lastLocalCaptureCostMs = (UnityEngine.Time.realtimeSinceStartup - captureSw) * 1000f;
            return tex;
        }

        /// <summary>
        /// MediaPipe 本地路径结果回调
        /// </summary>
        private void HandleLocalGestureResult(MediaPipe.MediaPipeGestureFrameResult result)
        {
            // A frame without hands clears the current and all-hands results but keeps
            // _lastHandData, matching the network NoHand case. This path never sets _appliedSeq or
            // _isModelLoaded.
            if (result == null || !result.HasHands)
            {
                _latestData = null;
                _latestAllHands.Clear();
                HandGestureDriver.Instance.Draw(null);
                LogGesturePerf("local", -1, _lastLocalCaptureCostMs, _gestureUtil?.LastDetectCostMs ?? 0f,
                    false, "", "", 0f, "", null, null);
                return;
            }

            _latestAllHands.Clear();
            for (var i = 0; i < result.Hands.Count; i++)
            {
                var h = result.Hands[i];
                var lms = h.NormalizedLandmarks;
                var (kpX, kpY) = ConvertKeypoints(
                    lms != null ? LandmarkX(lms) : null,
                    lms != null ? LandmarkY(lms) : null);

                // Starts as "" so a gesture label missing from GestureNameMap yields an empty
                // name, which queries report as NoGestureText.
                var gName = "";
                var gConf = h.GestureScore;
                ResolveGestureName(h, lms, ref gName, ref gConf);

                _latestAllHands.Add(new AiGestureHandData
                {
                    KeypointX = kpX,
                    KeypointY = kpY,
                    GestureName = gName,
                    Confidence = gConf,
                    Handedness = ResolveHandedness(h.Handedness.ToString()),
                });
            }

            // As on the network path, the first hand is published through _onResult and drawn; the
            // other hands are reachable only through GetRankedResult.
            var primary = result.Hands[0];
            var lms0 = primary.NormalizedLandmarks;
            var (kpX0, kpY0) = ConvertKeypoints(
                lms0 != null ? LandmarkX(lms0) : null,
                lms0 != null ? LandmarkY(lms0) : null);

            var gName0 = "";
            var gConf0 = primary.GestureScore;
            ResolveGestureName(primary, lms0, ref gName0, ref gConf0);

            var data = new AiGestureHandData
            {
                KeypointX = kpX0,
                KeypointY = kpY0,
                GestureName = gName0,
                Confidence = gConf0,
                Handedness = ResolveHandedness(primary.Handedness.ToString()),
            };
            _latestData = data;
            _lastHandData = data;
            _onResult?.Invoke(data);
            HandGestureDriver.Instance.Draw(data);
            LogGesturePerf("local", -1, _lastLocalCaptureCostMs, _gestureUtil?.LastDetectCostMs ?? 0f,
                true, "", gName0, gConf0, ResolveHandedness(primary.Handedness.ToString()),
                kpX0, kpY0);
        }

        #endregion

        #region 释放

        public void ReleaseModel()
        {
            // ForceDisableRecognition may return early on the network path, so the WS disconnect
            // below runs again unconditionally.
            ForceDisableRecognition();
            // 全局 ResolveInterface 释放时 WS 生命周期收口点
            var ws = HandGestureWsClient.Instance;
            ws.Disconnect();
            if (_gestureUtil != null)
            {
                _gestureUtil.Dispose();
                _gestureUtil = null;
            }
            WebCamCaptureFeed.Release();
            _latestData = null;
            _lastHandData = null;
            _latestAllHands.Clear();
            _isModelLoaded = false;
            // Clearing this with ForceModelPath back to Auto makes the next LoadModelAsync choose
            // the path again and rebuild the MediaPipe util.
            _pathDetermined = false;
            _recogFlipH = false;
            _recogFlipV = false;
            _recogRot180 = false;
            _swapHandedness = false;
            _lastSyncRotation = -1;
            _lastSyncDeviceOrientation = DeviceOrientation.Unknown;
            _lastSyncIsFrontFacing = false;
            // Any forced path set earlier does not survive a release.
            ForceModelPath = AiGestureModelPath.Auto;
            Debug.Log(TAG + "模型已释放");
        }

        /// <summary>
        /// Dispose and ReleaseModel do the same reset, so the shared Instance can be loaded again
        /// after either.
        /// </summary>
        public void Dispose() => ReleaseModel();

        #endregion
    }
}
