/*
 * Simulates a hardware board inside a Unity scene. Bind locates the board's anchor transforms and
 * creates the screen, camera and audio runtimes. A per-frame callback from the scene host then
 * polls the mouse for button presses and shake, advances screen and audio, and periodically
 * samples the camera for face detection that drives a face-follow controller choosing GIF
 * animations. Async calls capture a run generation and re-check it after each await, so work
 * outliving SetRunning(false) or Dispose is dropped; a separate look generation does the same for
 * face detection. Loaders and runtime textures are tracked so StopAll and Dispose can release
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using HardwarePlugin.Core;
using HardwarePlugin.ResourceUpdate;
using HardwarePlugin.PriviLio.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace HardwarePlugin.Boards.PriviLio
{
    /// <summary>
    /// AI 硬件板运行时实例：
    /// - 生命周期由宿主管理（Bind / SetRunning / Dispose）。
    /// </summary>
    public sealed class PriviLioBoardRuntime : IDisposable
    {
        /// <summary>
        /// Chosen once when the type is initialised: a device reporting under 4096 MB of system
        /// memory samples the camera every 2 s, any other device every 1 s. For example, 3072 MB
        /// gives 2.0f. LowEndMemoryThresholdMB is a const, so it is usable here even though it is
        /// declared further down.
        /// </summary>
        private static readonly float LookSampleIntervalSeconds = UnityEngine.SystemInfo.systemMemorySize < LowEndMemoryThresholdMB ? 2.0f : 1.0f;
        /// <summary>
        /// Holds only textures created by LoadTextureFromFile. ReleaseRuntimeTextures destroys them
        /// from StopAll and Dispose.
        /// </summary>
        private readonly List<Texture2D> _runtimeTextures = new List<Texture2D>();
        /// <summary>
        /// Every loader from AssetLoader.StartLoad is added here before its await. A failed loader
        /// is removed and released at once; a successful one stays listed until StopAll or Dispose
        /// calls ReleaseAssetLoaders.
        /// </summary>
        private readonly List<AssetLoader> _assetLoaders = new List<AssetLoader>();
        /// <summary>
        /// Created with the instance and never replaced. DetectLookAsync calls it with at most one
        /// request outstanding, because _lookRequestInFlight gates UpdateLookFrame.
        /// </summary>
        private readonly IPriviLioFaceLookProvider _faceLookProvider = new TflitePriviLioFaceLookProvider();
        private readonly IHardwareHostBridge _hostBridge;
        /// <summary>
        /// Keys are stored normalised (trimmed, upper-case). Only pressed keys are present: a
        /// release removes the entry, so a missing key reads as not pressed.
        /// </summary>
        private readonly Dictionary<string, bool> _externalPressedButtons = new Dictionary<string, bool>();
        /// <summary>
        /// Set by Bind and cleared by Dispose. The screen camera lookup and Audio's coroutine host
        /// both come from it.
        /// </summary>
        private IHardwareSceneHost _sceneHost;
        private Transform _boardRoot;
        private bool _disposed;
        private IHardwareFrameUpdateSource _frameUpdateSource;
        /// <summary>
        /// Incremented by both StartAll and StopAll. Async operations capture it before awaiting
        /// and compare it through IsCurrentRun afterwards.
        /// </summary>
        private int _runGeneration;
        private const int LowEndMemoryThresholdMB = 4096;
        /// <summary>
        /// Because this is false, LogVerbose returns before logging, so StartLook, EndLook and
        /// button-input messages are never written.
        /// </summary>
        private const bool VerboseLog = false;
        /// <summary>
        /// Mouse-driven press flags written only by SetSceneButtonState. GetButtonState ORs each of
        /// them with the external state for the same key.
        /// </summary>
        private bool _scenePressedButtonA;
        private bool _scenePressedButtonB;
        private bool _scenePressedButtonTop;
        /// <summary>
        /// Local X offset applied to a pressed button anchor: A moves by +0.05 and B by -0.05 from
        /// its captured origin.
        /// </summary>
        private const float ButtonPressDepth = 0.05f;
        /// <summary>
        /// Rest positions captured after the anchors are found, so releasing a button returns it to
        /// exactly this position rather than subtracting the offset again.
        /// </summary>
        private Vector3 _buttonAOriginLocalPos;
        private Vector3 _buttonBOriginLocalPos;
        private bool _hasButtonAOriginLocalPos;
        private bool _hasButtonBOriginLocalPos;
        /// <summary>
        /// Shake is a sine wave around local Z with a 12° peak at 7 cycles per second, evaluated in
        /// UpdateShakeAnimation.
        /// </summary>
        private const float ShakeAngleDegrees = 12f;
        private const float ShakeCyclesPerSecond = 7f;
        /// <summary>
        /// False until the host calls SetShakeSupported(true). While false, UpdateShakeInput forces
        /// StopShake every frame.
        /// </summary>
        private bool _supportsShake;
        private bool _isShaking;
        /// <summary>
        /// Captured in Bind when the board root is found. Shake rotations are applied on top of it,
        /// and StopShake restores it.
        /// </summary>
        private Quaternion _boardRootInitialLocalRotation;
        private bool _hasBoardRootInitialLocalRotation;
        private bool _isLooking;
        /// <summary>
        /// Blocks a new DetectAsync call while one is pending. It is cleared in DetectLookAsync's
        /// finally only for the current look generation; StartLookAsync and StopLook also reset it.
        /// </summary>
        private bool _lookRequestInFlight;
        /// <summary>
        /// Incremented by StartLookAsync and StopLook. Late detection results and face-follow GIF
        /// loads compare their captured value with it and are discarded on mismatch.
        /// </summary>
        private int _lookGeneration;
        /// <summary>
        /// Unscaled time before which no new sample is taken. A reset to 0 makes the first frame
        /// after StartLookAsync sample immediately.
        /// </summary>
        private float _nextLookSampleTime;
        private bool _lookHasFace;
        private int _lookFaceCount;
        /// <summary>
        /// "unknown" is both the initial and the reset value. FacePositionToSegment sends it to
        /// segment 2 through its default case.
        /// </summary>
        private string _lookFacePosition = "unknown";
        private string _lookLastError = string.Empty;
        /// <summary>
        /// Created in CacheBoardAnchors, so it stays null when Bind finds no board root. Every use
        /// is null-conditional for that reason.
        /// </summary>
        private PriviLioFaceFollowController _faceFollow;
        /// <summary>
        /// Keeps PreheatFaceFollowFramesAsync to one start. Only ReleaseFaceFollowFrames, called
        /// from Dispose, resets it.
        /// </summary>
        private bool _faceFollowPreheatStarted;
        /// <summary>
        /// Decoded GIF frames with matching per-frame delays in seconds, index for index.
        /// </summary>
        private sealed class GifFramesEntry
        {
            public Texture2D[] Frames;
            public float[] Delays;
        }

        /// <summary>
        /// Raw GIF bytes by key, filled by PlayFaceFollowGifAsync and by the preheat. It is the
        /// second choice in PlayFaceFollowGif and is cleared in Dispose.
        /// </summary>
        private readonly Dictionary<string, byte[]> _faceFollowGifCache = new Dictionary<string, byte[]>();
        /// <summary>
        /// Decoded frames by key, filled only by the preheat and preferred by PlayFaceFollowGif.
        /// ReleaseFaceFollowFrames destroys the textures.
        /// </summary>
        private readonly Dictionary<string, GifFramesEntry> _faceFollowFrameCache = new Dictionary<string, GifFramesEntry>();

        /// <summary>
        /// Both arguments are required. Nothing scene-related is created until Bind.
        /// </summary>
        public PriviLioBoardRuntime(IHardwareHostBridge hostBridge, PriviLioBoardConfig config)
        {
            _hostBridge = hostBridge ?? throw new ArgumentNullException(nameof(hostBridge));
            Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public PriviLioBoardConfig Config { get; }

        public IHardwareSceneHost SceneHost => _sceneHost;

        public Transform BoardRoot => _boardRoot;

        public Transform ScreenAnchor { get; private set; }
        public Transform ButtonAAnchor { get; private set; }
        public Transform ButtonBAnchor { get; private set; }
        public Transform ButtonTopAnchor { get; private set; }
        public Transform TopTouchAnchor { get; private set; }
        public Transform SpeakerAnchor { get; private set; }
        public Transform CameraPivotAnchor { get; private set; }
        public PriviLioScreenRuntime Screen { get; private set; }
        public PriviLioCameraRuntime Camera { get; private set; }
        public PriviLioAudioRuntime Audio { get; private set; }
        public bool IsReady { get; private set; }
        public bool IsRunning { get; private set; }
        public bool SupportsShake => _supportsShake;
        public bool IsShaking => _isShaking;
        public IHardwareHostBridge HostBridge => _hostBridge;

        /// <summary>
        /// May be called again. The previous frame callback is detached first so OnFrameUpdate is
        /// never subscribed twice. If the board root anchor is missing, no anchors, sub-runtimes or
        /// face-follow controller are created, yet IsReady still becomes true. Per-frame updates
        /// arrive only when the scene host also implements IHardwareFrameUpdateSource.
        /// </summary>
        public void Bind(IHardwareSceneHost sceneHost)
        {
            _sceneHost = sceneHost ?? throw new ArgumentNullException(nameof(sceneHost));
            UnbindFrameUpdateSource();
            _boardRoot = _sceneHost.FindAnchor(Config.BoardRootAnchorName);
            if (_boardRoot != null)
            {
                _boardRootInitialLocalRotation = _boardRoot.localRotation;
                _hasBoardRootInitialLocalRotation = true;
            }

            _frameUpdateSource = _sceneHost as IHardwareFrameUpdateSource;
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate += OnFrameUpdate;
            }

            if (_boardRoot != null)
            {
                CacheBoardAnchors();
            }

            IsReady = true;
        }

        /// <summary>
        /// Ignored until Bind has set IsReady. Either direction bumps the run generation, so even a
        /// repeated SetRunning(true) invalidates work captured under the earlier value.
        /// </summary>
        public void SetRunning(bool running)
        {
            if (!IsReady)
            {
                return;
            }

            // IsRunning is set before StartAll or StopAll, because IsCurrentRun reads both it and
            // the generation those methods change.
            IsRunning = running;
            if (running)
            {
                StartAll();
            }
            else
            {
                StopAll();
            }
        }

        /// <summary>
        /// Builds a fresh dictionary on each call. Sub-runtime entries are null when Bind created
        /// no runtimes, and the button entry reads combined state through GetButtonState.
        /// </summary>
        public Dictionary<string, object> Snapshot()
        {
            var snapshot = new Dictionary<string, object>
            {
                ["board"] = Config.Board,
                ["subject"] = Config.Subject,
                ["userId"] = Config.UserId,
                ["boardRootAnchor"] = Config.BoardRootAnchorName,
                ["hasBoardRoot"] = _boardRoot != null,
                ["hasScreenAnchor"] = ScreenAnchor != null,
                ["hasButtonAAnchor"] = ButtonAAnchor != null,
                ["hasButtonBAnchor"] = ButtonBAnchor != null,
                ["hasButtonTopAnchor"] = ButtonTopAnchor != null,
                ["hasTopTouchAnchor"] = TopTouchAnchor != null,
                ["hasSpeakerAnchor"] = SpeakerAnchor != null,
                ["hasCameraPivotAnchor"] = CameraPivotAnchor != null,
                ["screen"] = Screen?.Snapshot(),
                ["camera"] = Camera?.Snapshot(),
                ["audio"] = Audio?.Snapshot(),
                ["button"] = SnapshotButtonState(),
                ["look"] = SnapshotLookState(),
                ["supportsShake"] = SupportsShake,
                ["isShaking"] = IsShaking,
                ["isReady"] = IsReady,
                ["isRunning"] = IsRunning,
            };

            return snapshot;
        }

        /// <summary>
        /// Feeds the external input source, which is kept apart from mouse state so the mouse
        /// clearing its own flags on release never clears a host-reported press.
        /// </summary>
        public void ReceiveButtonInput(string key, bool pressed)
        {
            SetExternalButtonState(key, pressed);
        }

        /// <summary>
        /// Turning support off also ends any running shake and restores the board's initial
        /// rotation.
        /// </summary>
        public void SetShakeSupported(bool supported)
        {
            _supportsShake = supported;
            if (!supported)
            {
                StopShake();
            }
        }

        /// <summary>
        /// Returns 1 if either source reports the key pressed. For example, " a " normalises to
        /// "A"; with the mouse up but external "A" stored as true, the result is 1. Keys other than
        /// A, B and TOP, such as a top-touch key, are checked only against external input. A blank
        /// key becomes empty and always gives 0.
        /// </summary>
        public int GetButtonState(string key)
        {
            key = NormalizeButtonKey(key);
            switch (key)
            {
                case "A":
                    return _scenePressedButtonA || IsExternalButtonPressed(key) ? 1 : 0;
                case "B":
                    return _scenePressedButtonB || IsExternalButtonPressed(key) ? 1 : 0;
                case "TOP":
                    return _scenePressedButtonTop || IsExternalButtonPressed(key) ? 1 : 0;
                default:
                    return IsExternalButtonPressed(key) ? 1 : 0;
            }
        }

        /// <summary>
        /// Returns 0 once the camera is open and detection is armed, and -1 if the run is not
        /// current, the camera fails, or the run changes during the await. The camera is created on
        /// demand when Bind did not create one. On success the look generation increments so older
        /// detections are dropped, sampling starts on the next frame, face-follow is enabled, and
        /// the frame preheat starts once.
        /// </summary>
        public async Task<int> StartLookAsync()
        {
            var generation = _runGeneration;
            if (!IsCurrentRun(generation))
            {
                return -1;
            }

            if (Camera == null)
            {
                Camera = new PriviLioCameraRuntime();
            }

            // Opening the camera is awaited, so the run may stop in the meantime; that is why the
            // generation is checked again below.
            var cameraReady = await Camera.ShowAsync();
            if (!cameraReady || Camera.CurrentTexture == null)
            {
                _lookLastError = "camera_unavailable";
                // Only this path reports a camera start failure to the host; InitCameraAsync fails
                // without notifying it.
                _hostBridge?.NotifyDeviceStartFailed(
                    HardwarePermission.Camera,
                    "WebCamTexture 初始化失败");
                return -1;
            }

            if (!IsCurrentRun(generation))
            {
                // A camera opened for a run that is no longer current is hidden again so it does
                // not stay on.
                Camera.Hide();
                return -1;
            }
            _isLooking = true;
            _lookGeneration++;
            _lookRequestInFlight = false;
            _nextLookSampleTime = 0f;
            _lookLastError = string.Empty;
            _faceFollow?.Enable();
            LogVerbose("StartLook: camera opened for background face detection.");
            if (!_faceFollowPreheatStarted)
            {
                _faceFollowPreheatStarted = true;
                // Started without awaiting and given the current run generation; the preheat stops
                // by itself once that generation changes.
                _ = PreheatFaceFollowFramesAsync(_runGeneration);
            }
            return 0;
        }

        /// <summary>
        /// Opens the camera like StartLookAsync but does not arm detection, enable face-follow or
        /// report failure to the host. Returns 0 or -1 under the same run checks.
        /// </summary>
        public async Task<int> InitCameraAsync()
        {
            var generation = _runGeneration;
            if (!IsCurrentRun(generation))
            {
                return -1;
            }

            if (Camera == null)
            {
                Camera = new PriviLioCameraRuntime();
            }

            var cameraReady = await Camera.ShowAsync();
            if (!cameraReady || Camera.CurrentTexture == null)
            {
                return -1;
            }

            if (!IsCurrentRun(generation))
            {
                Camera.Hide();
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Synchronous: stops detection, hides the camera and clears the screen in one call.
        /// </summary>
        public void EndLook()
        {
            StopLook(closeCamera: true);
            Screen?.Clear();
            LogVerbose("EndLook: background face detection stopped and camera closed.");
        }

        /// <summary>
        /// Same steps as EndLook, but it awaits FSTask.Delay(200) between hiding the camera and
        /// clearing the screen. It always returns 0 and makes no run-generation check.
        /// </summary>
        public async FSTask<int> EndLookAsync()
        {
            StopLook(closeCamera: true);

            await FSTask.Delay(200);
            
            Screen?.Clear();
            LogVerbose("EndLook: background face detection stopped and camera closed.");
            return 0;
        }

        /// <summary>
        /// Synchronous lookup through ResolveTexture. Returns false when there is no screen, the
        /// key is blank, no texture is found, or the screen rejects it.
        /// </summary>
        private bool TrySetScreenBackgroundImage(string imageKey)
        {
            if (Screen == null || string.IsNullOrWhiteSpace(imageKey))
            {
                return false;
            }

            var texture = ResolveTexture(imageKey);
            return texture != null && Screen.SetBackgroundImage(texture, imageKey);
        }

        /// <summary>
        /// Tries the synchronous lookup first. Only keys that IsBundleResourcePath accepts fall
        /// through to an AssetLoader load. Returns 0 on display and -1 otherwise.
        /// </summary>
        public async Task<int> SetScreenBackgroundImageAsync(string imageKey)
        {
            var generation = _runGeneration;
            if (!IsCurrentRun(generation))
            {
                return -1;
            }

            if (TrySetScreenBackgroundImage(imageKey))
            {
                return 0;
            }

            if (Screen == null || string.IsNullOrWhiteSpace(imageKey) || !IsBundleResourcePath(imageKey))
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Screen image not found: {imageKey}");
                return -1;
            }

            AssetLoader loader = null;
            try
            {
                // The loader is added to the tracked list before the await, so a StopAll during
                // the wait reaches it through ReleaseAssetLoaders.
                loader = AssetLoader.StartLoad(imageKey, null, true, false);
                _assetLoaders.Add(loader);
                var texture = await loader.WaitForCompletion() as Texture2D;
                // A stale run returns -1 and leaves the loader in the tracked list for StopAll or
                // Dispose to release.
                if (!IsCurrentRun(generation))
                {
                    return -1;
                }
                if (texture == null)
                {
                    UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Screen image AssetLoader failed: {imageKey}, error={loader.error}");
                    // A load that produced no Texture2D is removed from tracking and released
                    // immediately.
                    ReleaseAssetLoader(loader);
                    return -1;
                }

                // On success the loader stays tracked; the screen now shows the texture it loaded.
                return Screen.SetBackgroundImage(texture, imageKey) ? 0 : -1;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Load screen image asset failed: {imageKey}, error={ex.Message}");
                if (loader != null)
                {
                    ReleaseAssetLoader(loader);
                }
                return -1;
            }
        }

        /// <summary>
        /// Resolves GIF bytes synchronously and, for bundle-style keys only, falls back to
        /// AssetLoader. It returns 0 only when the screen accepts the GIF and the run is still
        /// current.
        /// </summary>
        public async Task<int> SetScreenGifAsync(string gifKey, bool untilDone)
        {
            var generation = _runGeneration;
            if (!IsCurrentRun(generation))
            {
                return -1;
            }

            UnityEngine.Debug.Log(
                $"[PriviLioBoardRuntime] SetScreenGif enter: gifKey={gifKey}, " +
                $"untilDone={untilDone}, Screen={(Screen != null ? "ready" : "null")}");

            if (Screen == null || string.IsNullOrWhiteSpace(gifKey))
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Screen gif not found: {gifKey}");
                return -1;
            }

            var gifBytes = ResolveGifBytes(gifKey);
            if (gifBytes == null && IsBundleResourcePath(gifKey))
            {
                UnityEngine.Debug.Log($"[PriviLioBoardRuntime] SetScreenGif fallback AB load: gifKey={gifKey}");
                gifBytes = await LoadGifAssetBytesAsync(gifKey);
            }
            // The fallback load awaited, so the run is re-checked before anything is shown.
            if (!IsCurrentRun(generation))
            {
                return -1;
            }

            UnityEngine.Debug.Log(
                $"[PriviLioBoardRuntime] SetScreenGif resolve result: gifKey={gifKey}, " +
                $"bytesLen={(gifBytes?.Length ?? 0)}");

            if (gifBytes == null || gifBytes.Length == 0)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Screen gif not found: {gifKey}");
                return -1;
            }

            // Playing an explicit GIF ends face detection and closes the camera, so the
            // face-follow controller cannot replace this animation.
            StopLook(closeCamera: true);
            var setOk = Screen.SetGif(gifBytes, gifKey, untilDone);
            UnityEngine.Debug.Log(
                $"[PriviLioBoardRuntime] SetScreenGif play: gifKey={gifKey}, success={setOk}");
            if (!setOk)
            {
                return -1;
            }
            // A GIF set successfully still returns -1 if the run changed while SetGif ran.
            return IsCurrentRun(generation) ? 0 : -1;
        }

        /// <summary>
        /// Playback callback handed to the face-follow controller. It tries preheated frames first,
        /// then cached raw bytes, and otherwise starts an async load. A cached key with empty bytes
        /// plays nothing and starts no load.
        /// </summary>
        private void PlayFaceFollowGif(string gifKey, bool untilDone)
        {
            if (_faceFollowFrameCache.TryGetValue(gifKey, out var entry))
            {
                if (entry != null && entry.Frames != null && entry.Frames.Length > 0)
                {
                    Screen?.PlayPresetFrames(entry.Frames, entry.Delays, untilDone);
                    return;
                }
            }

            if (_faceFollowGifCache.TryGetValue(gifKey, out var gifBytes))
            {
                if (gifBytes != null && gifBytes.Length > 0)
                {
                    Screen?.SetGif(gifBytes, gifKey, untilDone);
                }
            }
            else
            {
                // The async load is bound to the current run and look generation, so it is ignored
                // if look stops before it finishes.
                _ = PlayFaceFollowGifAsync(gifKey, untilDone, _runGeneration, _lookGeneration);
            }
        }

        /// <summary>
        /// Loads a face-follow GIF the preheat has not cached and plays it, unless the run or look
        /// generation moved on before or after the load.
        /// </summary>
        private async Task PlayFaceFollowGifAsync(
            string gifKey,
            bool untilDone,
            int runGeneration,
            int lookGeneration)
        {
            if (!IsCurrentRun(runGeneration) || lookGeneration != _lookGeneration)
            {
                return;
            }

            var gifBytes = ResolveGifBytes(gifKey);
            if (gifBytes == null && IsBundleResourcePath(gifKey))
            {
                gifBytes = await LoadGifAssetBytesAsync(gifKey);
            }
            if (gifBytes == null || gifBytes.Length == 0)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] FaceFollow gif not found: {gifKey}");
                return;
            }

            // Cached before the second generation check, so bytes loaded for a discarded request
            // are still reused by the next PlayFaceFollowGif call.
            _faceFollowGifCache[gifKey] = gifBytes;

            if (!IsCurrentRun(runGeneration) || lookGeneration != _lookGeneration)
            {
                return;
            }

            if (Screen == null)
            {
                return;
            }

            Screen.SetGif(gifBytes, gifKey, untilDone);
        }

        /// <summary>
        /// Completion callback for the face-follow controller; false while no screen exists.
        /// </summary>
        private bool IsFaceFollowGifCompleted()
        {
            return Screen != null && Screen.IsGifCompleted;
        }

        /// <summary>
        /// Walks FaceFollowGifKeys one by one, skipping keys already decoded, and decodes each GIF
        /// into textures so later face-follow plays skip decoding. It returns early once disposed
        /// or the run generation changes. The final log counts results; with all 26 keys found and
        /// one undecodable, it reads "25/26 succeeded, 1 failed".
        /// </summary>
        private async Task PreheatFaceFollowFramesAsync(int runGeneration)
        {
            int succeeded = 0;
            int failed = 0;

            for (int i = 0; i < FaceFollowGifKeys.Length; i++)
            {
                if (_disposed || runGeneration != _runGeneration)
                {
                    return;
                }

                string gifKey = FaceFollowGifKeys[i];
                if (_faceFollowFrameCache.ContainsKey(gifKey))
                {
                    continue;
                }

                var gifBytes = ResolveGifBytes(gifKey);
                if (gifBytes == null && IsBundleResourcePath(gifKey))
                {
                    gifBytes = await LoadGifAssetBytesAsync(gifKey);
                }

                // Loading may have awaited, so disposal and the run are checked again before
                // decoding.
                if (_disposed || runGeneration != _runGeneration)
                {
                    return;
                }

                if (gifBytes == null || gifBytes.Length == 0)
                {
                    failed++;
                    continue;
                }

                var entry = DecodeGifToFrames(gifBytes, gifKey);
                if (entry != null)
                {
                    // Both caches are filled. PlayFaceFollowGif prefers the frames, and the bytes
                    // serve as its second choice.
                    _faceFollowFrameCache[gifKey] = entry;
                    _faceFollowGifCache[gifKey] = gifBytes;
                    succeeded++;
                }
                else
                {
                    failed++;
                }
            }

            UnityEngine.Debug.Log(
                $"[PriviLioBoardRuntime] FaceFollow preheat done: {succeeded}/{FaceFollowGifKeys.Length} succeeded, {failed} failed.");
        }

        /// <summary>
        /// Turns each image token into an ARGB32 texture sized to the header's width and height,
        /// with its delay taken from SafeDelaySeconds. Comments are consumed and other tokens
        /// skipped. Returns null when no image is found or decoding throws; the stream is disposed
        /// in every case.
        /// </summary>
        private GifFramesEntry DecodeGifToFrames(byte[] gifBytes, string gifKey)
        {
            GifDecoder.GifStream stream = null;
            try
            {
                stream = new GifDecoder.GifStream(gifBytes);
                stream.ReadHeader();
                int width = stream.Header.width;
                int height = stream.Header.height;

                var framesList = new List<Texture2D>();
                var delaysList = new List<float>();

                while (stream.HasMoreData)
                {
                    switch (stream.CurrentToken)
                    {
                        case GifDecoder.GifStream.Token.Image:
                            GifDecoder.GifImage image = stream.ReadImage();
                            var frameTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
                            frameTexture.SetPixels32(image.colors);
                            // Uploads without mipmaps and marks the texture non-readable, which
                            // drops its CPU-side pixel copy.
                            frameTexture.Apply(false, true);
                            framesList.Add(frameTexture);
                            delaysList.Add(image.SafeDelaySeconds);
                            break;
                        case GifDecoder.GifStream.Token.Comment:
                            stream.ReadComment();
                            break;
                        default:
                            stream.SkipToken();
                            break;
                    }
                }

                if (framesList.Count == 0)
                {
                    return null;
                }

                return new GifFramesEntry
                {
                    Frames = framesList.ToArray(),
                    Delays = delaysList.ToArray()
                };
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] DecodeGifToFrames failed: {gifKey}, error={ex.Message}");
                return null;
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Looks up each named anchor among the board root's direct children only, then recreates
        /// the screen, camera and audio runtimes and the face-follow controller.
        /// </summary>
        private void CacheBoardAnchors()
        {
            ScreenAnchor = FindAnchor("Screen");
            ButtonAAnchor = FindAnchor("ButtonA");
            ButtonBAnchor = FindAnchor("ButtonB");
            ButtonTopAnchor = FindAnchor("ButtonTop");
            TopTouchAnchor = FindAnchor("TopTouch");
            SpeakerAnchor = FindAnchor("Speaker");
            CameraPivotAnchor = FindAnchor("CameraPivot");

            // The screen runtime is created even when the Screen anchor is missing (null). Any
            // previous runtimes, including a camera created lazily before Bind, are disposed
            // before being replaced.
            Audio?.Dispose();
            Camera?.Dispose();
            Screen?.Dispose();
            Screen = new PriviLioScreenRuntime(ScreenAnchor);
            Camera = new PriviLioCameraRuntime();
            Audio = new PriviLioAudioRuntime(_sceneHost.CoroutineHost, Config.UserId, Config.Subject, _hostBridge);
            // Wired to this instance's GIF playback and completion checks; OnFrameUpdate ticks it
            // and DetectLookAsync feeds it positions.
            _faceFollow = new PriviLioFaceFollowController(PlayFaceFollowGif, IsFaceFollowGifCompleted);
            CacheButtonOriginLocalPos();
        }

        /// <summary>
        /// Only buttons A and B get a rest position; TOP has no press visual.
        /// </summary>
        private void CacheButtonOriginLocalPos()
        {
            if (ButtonAAnchor != null)
            {
                _buttonAOriginLocalPos = ButtonAAnchor.localPosition;
                _hasButtonAOriginLocalPos = true;
            }
            if (ButtonBAnchor != null)
            {
                _buttonBOriginLocalPos = ButtonBAnchor.localPosition;
                _hasButtonBOriginLocalPos = true;
            }
        }

        /// <summary>
        /// Any key other than "A" is treated as B. For example, with a rest position of (0,0,0),
        /// pressing A moves the anchor to (0.05,0,0) and pressing B moves it to (-0.05,0,0). It
        /// does nothing if the anchor or its rest position is missing.
        /// </summary>
        private void ApplyButtonPressVisual(string key, bool pressed)
        {
            var anchor = key == "A" ? ButtonAAnchor : ButtonBAnchor;
            var hasOrigin = key == "A" ? _hasButtonAOriginLocalPos : _hasButtonBOriginLocalPos;
            if (anchor == null || !hasOrigin)
            {
                return;
            }

            var origin = key == "A" ? _buttonAOriginLocalPos : _buttonBOriginLocalPos;
            float sign = key == "A" ? 1f : -1f;
            Vector3 target = pressed
                ? origin + new Vector3(sign * ButtonPressDepth, 0f, 0f)
                : origin;
            anchor.localPosition = target;
        }

        /// <summary>
        /// Matches names exactly against direct children only, and the first match wins. A miss
        /// logs a warning and returns null. It expects _boardRoot to be set, which holds because
        /// only CacheBoardAnchors calls it, and only after that check.
        /// </summary>
        private Transform FindAnchor(string name)
        {
            foreach (Transform child in _boardRoot)
            {
                if (child.name == name)
                {
                    return child;
                }
            }
            UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Board anchor not found: {name} (boardRoot={Config.BoardRootAnchorName})");
            return null;
        }

        /// <summary>
        /// Buttons are updated before shake so shake input sees this frame's mouse state. Shake
        /// input is read before the animation so a shake starting now rotates the board on this
        /// frame.
        /// </summary>
        private void OnFrameUpdate()
        {
            Screen?.UpdateFrame();
            Audio?.OnFrameUpdate();
            UpdateSceneButtonState();
            UpdateShakeInput();
            UpdateShakeAnimation();
            UpdateLookFrame();
            _faceFollow?.Tick();
        }

        /// <summary>
        /// A shake starts on the frame the left mouse button goes down over the screen, continues
        /// while the button is held even if the pointer leaves, and stops on release. If shake is
        /// unsupported or the board is not running, the board is reset every frame.
        /// </summary>
        private void UpdateShakeInput()
        {
            if (!_supportsShake || !IsRunning)
            {
                StopShake();
                return;
            }

            if (UnityEngine.Input.GetMouseButtonDown(0) && IsPointerOverScreen())
            {
                _isShaking = true;
            }

            if (!UnityEngine.Input.GetMouseButton(0))
            {
                StopShake();
            }
        }

        private bool IsPointerOverScreen()
        {
            var target = RaycastButton();
            return target != null && ScreenAnchor != null && IsHit(target, ScreenAnchor);
        }

        /// <summary>
        /// For example, at t = 1/28 s the phase is 7 × 1/28 × 2π = π/2, so sin gives 1 and the
        /// angle is the full 12°.
        /// </summary>
        private void UpdateShakeAnimation()
        {
            if (!_isShaking ||
                _boardRoot == null ||
                !_hasBoardRootInitialLocalRotation)
            {
                return;
            }

            float angle = Mathf.Sin(Time.unscaledTime * ShakeCyclesPerSecond * Mathf.PI * 2f) * ShakeAngleDegrees;
            _boardRoot.localRotation = _boardRootInitialLocalRotation * Quaternion.Euler(0f, 0f, angle);
        }

        private void StopShake()
        {
            _isShaking = false;
            if (_boardRoot != null && _hasBoardRootInitialLocalRotation)
            {
                _boardRoot.localRotation = _boardRootInitialLocalRotation;
            }
        }

        /// <summary>
        /// Throttles sampling to one request per interval. The next sample time is set before the
        /// texture check, so a missing texture is retried only after a full interval.
        /// </summary>
        private void UpdateLookFrame()
        {
            if (!_isLooking || _lookRequestInFlight || Time.unscaledTime < _nextLookSampleTime)
            {
                return;
            }

            _nextLookSampleTime = Time.unscaledTime + LookSampleIntervalSeconds;
            var tex = Camera?.CurrentTexture;
            if (tex == null)
            {
                _lookLastError = "camera_texture_missing";
                return;
            }

            var generation = _lookGeneration;
            _lookRequestInFlight = true;
            // Not awaited. DetectLookAsync catches its own exceptions and clears the in-flight
            // flag itself.
            DetectLookAsync(tex, generation);
        }

        /// <summary>
        /// The result is discarded if look was stopped or restarted while detection ran. A null
        /// result means no face, a count of 0 and "unknown". Face-follow receives segment 0 to 4,
        /// or -1 when no face is seen.
        /// </summary>
        private async Task DetectLookAsync(Texture tex, int generation)
        {
            try
            {
                var result = await _faceLookProvider.DetectAsync(tex);
                if (!_isLooking || generation != _lookGeneration)
                {
                    return;
                }

                _lookHasFace = result != null && result.HasFace;
                // A negative face count from the provider is clamped to 0.
                _lookFaceCount = result != null ? Math.Max(0, result.FaceCount) : 0;
                _lookFacePosition = result != null && !string.IsNullOrWhiteSpace(result.Position)
                    ? result.Position
                    : "unknown";
                _lookLastError = string.Empty;
                _faceFollow?.OnFacePositionUpdate(_lookHasFace ? FacePositionToSegment(_lookFacePosition) : -1);
            }
            catch (Exception ex)
            {
                if (_isLooking && generation == _lookGeneration)
                {
                    _lookLastError = ex.Message;
                    UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Detect look failed: {ex.Message}");
                }
            }
            finally
            {
                // Only the request of the current look generation clears the flag, because
                // StartLookAsync and StopLook already reset it for any newer generation.
                if (generation == _lookGeneration)
                {
                    _lookRequestInFlight = false;
                }
            }
        }

        /// <summary>
        /// With the mouse up, all three buttons release. While it is held, a pressed button stays
        /// pressed even if the pointer slides off, and an unpressed one becomes pressed when the
        /// pointer moves onto it. One raycast serves all three buttons.
        /// </summary>
        private void UpdateSceneButtonState()
        {
            if (!UnityEngine.Input.GetMouseButton(0))
            {
                SetSceneButtonState("A", false);
                SetSceneButtonState("B", false);
                SetSceneButtonState("TOP", false);
                return;
            }

            var target = RaycastButton();
            if (!_scenePressedButtonA)
            {
                SetSceneButtonState("A", target != null &&
                    ButtonAAnchor != null &&
                    IsHit(target, ButtonAAnchor));
            }

            if (!_scenePressedButtonB)
            {
                SetSceneButtonState("B", target != null &&
                    ButtonBAnchor != null &&
                    IsHit(target, ButtonBAnchor));
            }

            if (!_scenePressedButtonTop)
            {
                SetSceneButtonState("TOP", target != null &&
                    ButtonTopAnchor != null &&
                    IsHit(target, ButtonTopAnchor));
            }
        }

        /// <summary>
        /// Casts from the first enabled scene camera through the mouse position using
        /// Physics.Raycast's default distance and layers. Returns the hit collider's transform, or
        /// null if there is no camera or no hit.
        /// </summary>
        private Transform RaycastButton()
        {
            var camera = ResolveSceneCamera();
            if (camera == null)
            {
                return null;
            }

            var ray = camera.ScreenPointToRay(UnityEngine.Input.mousePosition);
            if (Physics.Raycast(ray, out var hit) && hit.collider != null)
            {
                return hit.collider.transform;
            }

            return null;
        }

        /// <summary>
        /// Blank keys are rejected with a warning. The press or release is logged only when the
        /// stored state actually changes.
        /// </summary>
        private void SetExternalButtonState(string key, bool pressed)
        {
            key = NormalizeButtonKey(key);
            if (string.IsNullOrEmpty(key))
            {
                UnityEngine.Debug.LogWarning("[PriviLioBoardRuntime] ReceiveButtonInput: key is empty, ignored.");
                return;
            }

            var previous = IsExternalButtonPressed(key);
            if (pressed)
            {
                _externalPressedButtons[key] = true;
            }
            else
            {
                _externalPressedButtons.Remove(key);
            }

            if (previous != pressed)
            {
                LogButtonInput("external", key, pressed);
            }
        }

        /// <summary>
        /// Updates the flag, the visual and the log only on a change. Keys other than A, B and TOP
        /// are ignored.
        /// </summary>
        private void SetSceneButtonState(string key, bool pressed)
        {
            switch (key)
            {
                case "A":
                    if (_scenePressedButtonA != pressed)
                    {
                        _scenePressedButtonA = pressed;
                        ApplyButtonPressVisual("A", pressed);
                        LogButtonInput("scene", key, pressed);
                    }
                    break;
                case "B":
                    if (_scenePressedButtonB != pressed)
                    {
                        _scenePressedButtonB = pressed;
                        ApplyButtonPressVisual("B", pressed);
                        LogButtonInput("scene", key, pressed);
                    }
                    break;
                case "TOP":
                    if (_scenePressedButtonTop != pressed)
                    {
                        _scenePressedButtonTop = pressed;
                        LogButtonInput("scene", key, pressed);
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears both input sources and moves A and B back to their rest positions.
        /// </summary>
        private void ResetButtonState()
        {
            _scenePressedButtonA = false;
            _scenePressedButtonB = false;
            _scenePressedButtonTop = false;
            _externalPressedButtons.Clear();
            ApplyButtonPressVisual("A", false);
            ApplyButtonPressVisual("B", false);
        }

        private Dictionary<string, object> SnapshotButtonState()
        {
            return new Dictionary<string, object>
            {
                ["hasButtonA"] = ButtonAAnchor != null,
                ["hasButtonB"] = ButtonBAnchor != null,
                ["hasButtonTop"] = ButtonTopAnchor != null,
                ["hasTopTouch"] = TopTouchAnchor != null,
                ["scenePressedA"] = _scenePressedButtonA,
                ["scenePressedB"] = _scenePressedButtonB,
                ["scenePressedTop"] = _scenePressedButtonTop,
                ["pressedA"] = GetButtonState("A") == 1,
                ["pressedB"] = GetButtonState("B") == 1,
                ["pressedTop"] = GetButtonState("TOP") == 1,
                ["externalPressed"] = new Dictionary<string, bool>(_externalPressedButtons),
            };
        }

        private Dictionary<string, object> SnapshotLookState()
        {
            return new Dictionary<string, object>
            {
                ["isLooking"] = _isLooking,
                ["requestInFlight"] = _lookRequestInFlight,
                ["hasFace"] = _lookHasFace,
                ["faceCount"] = _lookFaceCount,
                ["facePosition"] = _lookFacePosition,
                ["lastError"] = _lookLastError,
                ["sampleInterval"] = LookSampleIntervalSeconds,
                ["faceFollow"] = _faceFollow?.Snapshot(),
            };
        }

        /// <summary>
        /// Twenty-six keys: one no-face clip, five E clips and twenty M clips. The preheat loads
        /// them in this order.
        /// </summary>
        private static readonly string[] FaceFollowGifKeys = new[]
        {
            "video/privilio/face_follow/noface.bytes",
            "video/privilio/face_follow/E1.bytes",
            "video/privilio/face_follow/E2.bytes",
            "video/privilio/face_follow/E3.bytes",
            "video/privilio/face_follow/E4.bytes",
            "video/privilio/face_follow/E5.bytes",
            "video/privilio/face_follow/M1-2.bytes",
            "video/privilio/face_follow/M1-3.bytes",
            "video/privilio/face_follow/M1-4.bytes",
            "video/privilio/face_follow/M1-5.bytes",
            "video/privilio/face_follow/M2-1.bytes",
            "video/privilio/face_follow/M2-3.bytes",
            "video/privilio/face_follow/M2-4.bytes",
            "video/privilio/face_follow/M2-5.bytes",
            "video/privilio/face_follow/M3-1.bytes",
            "video/privilio/face_follow/M3-2.bytes",
            "video/privilio/face_follow/M3-4.bytes",
            "video/privilio/face_follow/M3-5.bytes",
            "video/privilio/face_follow/M4-1.bytes",
            "video/privilio/face_follow/M4-2.bytes",
            "video/privilio/face_follow/M4-3.bytes",
            "video/privilio/face_follow/M4-5.bytes",
            "video/privilio/face_follow/M5-1.bytes",
            "video/privilio/face_follow/M5-2.bytes",
            "video/privilio/face_follow/M5-3.bytes",
            "video/privilio/face_follow/M5-4.bytes"
        };

        /// <summary>
        /// Case-insensitive and trimmed. For example, " Far_Left " becomes "far_left" and maps to
        /// 0. Blank or unrecognised positions, including "unknown", map to 2, the centre segment.
        /// </summary>
        private static int FacePositionToSegment(string position)
        {
            if (string.IsNullOrWhiteSpace(position))
            {
                return 2;
            }

            switch (position.Trim().ToLowerInvariant())
            {
                case "far_left":
                case "farleft":
                case "leftmost":
                case "0":
                    return 0;
                case "left":
                case "1":
                    return 1;
                case "center":
                case "middle":
                case "mid":
                case "2":
                    return 2;
                case "right":
                case "3":
                    return 3;
                case "far_right":
                case "farright":
                case "rightmost":
                case "4":
                    return 4;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Incrementing the look generation invalidates pending detections and face-follow loads.
        /// The stored results are reset so snapshots show no face. The camera is hidden only when
        /// closeCamera is true.
        /// </summary>
        private void StopLook(bool closeCamera)
        {
            _isLooking = false;
            _lookGeneration++;
            _lookRequestInFlight = false;
            _lookHasFace = false;
            _lookFaceCount = 0;
            _lookFacePosition = "unknown";
            _lookLastError = string.Empty;
            _faceFollow?.Disable();

            if (closeCamera)
            {
                Camera?.Hide();
            }
        }

        private bool IsExternalButtonPressed(string key)
        {
            return !string.IsNullOrEmpty(key) && _externalPressedButtons.TryGetValue(key, out var pressed) && pressed;
        }

        /// <summary>
        /// A hit counts when the collider's transform is the anchor, lies below it, or is one of
        /// its ancestors. So a collider on a child mesh of ButtonA counts for A, and a collider on
        /// a common ancestor such as the board root matches every anchor below it.
        /// </summary>
        private static bool IsHit(Transform clicked, Transform target)
        {
            return clicked == target || clicked.IsChildOf(target) || target.IsChildOf(clicked);
        }

        /// <summary>
        /// Null or whitespace becomes empty; otherwise the key is trimmed and upper-cased, so " top
        /// " becomes "TOP".
        /// </summary>
        private static string NormalizeButtonKey(string key)
        {
            return string.IsNullOrWhiteSpace(key) ? string.Empty : key.Trim().ToUpperInvariant();
        }

        private static void LogButtonInput(string source, string key, bool pressed)
        {
            LogVerbose($"ButtonInput: source={source}, key={key}, pressed={pressed}");
        }

        private static void LogVerbose(string message)
        {
            if (!VerboseLog)
            {
                return;
            }

            UnityEngine.Debug.Log($"[PriviLioBoardRuntime] {message}");
        }

        private UnityEngine.Camera ResolveSceneCamera()
        {
            return PriviLioSceneCameraUtil.ResolveFirstEnabledSceneCamera(_sceneHost);
        }

        /// <summary>
        /// Search order: the scene host's assets, taking the first non-null one, then Resources,
        /// then the file system. Only the file path creates a texture this instance owns and
        /// tracks.
        /// </summary>
        private Texture ResolveTexture(string imageKey)
        {
            if (_sceneHost != null && _sceneHost.TryGetAssets<Texture2D>(imageKey, out var assets) && assets != null)
            {
                for (int i = 0; i < assets.Length; i++)
                {
                    if (assets[i] != null)
                    {
                        return assets[i];
                    }
                }
            }

            var resourcesTexture = Resources.Load<Texture2D>(imageKey);
            if (resourcesTexture != null)
            {
                return resourcesTexture;
            }

            return LoadTextureFromFile(imageKey);
        }

        /// <summary>
        /// Tries a local file (including a resource-store path from NormalizeFilePath), then a
        /// Resources TextAsset, then the editor-only BundleResources source file. Returns null if
        /// none is found.
        /// </summary>
        private byte[] ResolveGifBytes(string gifKey)
        {
            var localPath = NormalizeFilePath(gifKey);
            var localExists = !string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath);
            UnityEngine.Debug.Log(
                $"[PriviLioBoardRuntime] ResolveGif step1 localFile: key={gifKey}" +
                $", path={localPath}, exists={localExists}");
            if (localExists)
            {
                return File.ReadAllBytes(localPath);
            }

            var resourcesAsset = Resources.Load<TextAsset>(gifKey);
            UnityEngine.Debug.Log(
                $"[PriviLioBoardRuntime] ResolveGif step2 resources: key={gifKey}" +
                $", hit={resourcesAsset != null}");
            if (resourcesAsset != null)
            {
                return resourcesAsset.bytes;
            }

            UnityEngine.Debug.Log(
                $"[PriviLioBoardRuntime] ResolveGif step3 editorBundle: key={gifKey}" +
                $", isEditor={UnityEngine.Application.isEditor}");
            return LoadEditorBundleResourceBytes(gifKey);
        }

        /// <summary>
        /// Only in the editor and only for bundle-style paths. For example, "video/x.bytes" is read
        /// from dataPath/BundleResources/video/x.bytes when that file exists.
        /// </summary>
        private static byte[] LoadEditorBundleResourceBytes(string resourcePath)
        {
            if (!UnityEngine.Application.isEditor || !IsBundleResourcePath(resourcePath))
            {
                return null;
            }

            var sourcePath = Path.GetFullPath(Path.Combine(
                UnityEngine.Application.dataPath,
                "BundleResources",
                resourcePath));
            if (!File.Exists(sourcePath))
            {
                return null;
            }

            UnityEngine.Debug.LogWarning(
                $"[PriviLioBoardRuntime] Editor fallback load gif source bytes: {resourcePath}. " +
                "This bypasses AssetLoader and is only for display validation.");

            return File.ReadAllBytes(sourcePath);
        }

        /// <summary>
        /// Makes no run-generation check; callers re-check after awaiting it. Failed loaders are
        /// released here, while successful ones stay tracked until StopAll or Dispose.
        /// </summary>
        private async Task<byte[]> LoadGifAssetBytesAsync(string path)
        {
            AssetLoader loader = null;
            try
            {
                loader = AssetLoader.StartLoad(path, null, true, false);
                _assetLoaders.Add(loader);
                var asset = await loader.WaitForCompletion() as TextAsset;
                if (asset == null)
                {
                    UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Screen gif AssetLoader failed: {path}, error={loader.error}");
                    ReleaseAssetLoader(loader);
                    return null;
                }

                return asset.bytes;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Load screen gif asset failed: {path}, error={ex.Message}");
                if (loader != null)
                {
                    ReleaseAssetLoader(loader);
                }
                return null;
            }
        }

        /// <summary>
        /// Decides which keys may go through AssetLoader and the editor BundleResources fallback.
        /// </summary>
        private static bool IsBundleResourcePath(string imageKey)
        {
            if (string.IsNullOrWhiteSpace(imageKey))
            {
                return false;
            }

            var value = imageKey.Trim();
            // For example, "video/privilio/face_follow/E1.bytes" is a bundle path, while
            // "Assets/x.png", "/tmp/x.png" and an extensionless "video/x" are not.
            return !Path.IsPathRooted(value) &&
                   !value.StartsWith("file://", StringComparison.OrdinalIgnoreCase) &&
                   !value.StartsWith("Assets/", StringComparison.Ordinal) &&
                   !value.StartsWith("Assets\\", StringComparison.Ordinal) &&
                   !value.StartsWith("BundleResources/", StringComparison.Ordinal) &&
                   !value.StartsWith("BundleResources\\", StringComparison.Ordinal) &&
                   Path.HasExtension(value);
        }

        /// <summary>
        /// The initial 2×2 size is replaced by LoadImage with the decoded size. A texture that
        /// fails to decode is destroyed, and one that succeeds is tracked for
        /// ReleaseRuntimeTextures.
        /// </summary>
        private Texture LoadTextureFromFile(string imageKey)
        {
            var path = NormalizeFilePath(imageKey);
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return null;
            }

            try
            {
                var bytes = File.ReadAllBytes(path);
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(bytes))
                {
                    UnityEngine.Object.Destroy(texture);
                    return null;
                }

                texture.name = Path.GetFileNameWithoutExtension(path);
                _runtimeTextures.Add(texture);
                return texture;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning($"[PriviLioBoardRuntime] Load screen image failed: {imageKey}, error={ex.Message}");
                return null;
            }
        }

        private static string NormalizeFilePath(string imageKey)
        {
            if (string.IsNullOrWhiteSpace(imageKey))
            {
                return string.Empty;
            }

            var value = imageKey.Trim();
            if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring("file://".Length);
                value = Uri.UnescapeDataString(value);
            }

            if (Path.IsPathRooted(value))
            {
                return value;
            }

            // Only the file name is passed, so "a/x.bytes" and "b/x.bytes" resolve to the same
            // store entry.
            var decrypted = PriviLioResourceStore.GetLocalPath(Path.GetFileName(value));
            if (!string.IsNullOrEmpty(decrypted))
            {
                return decrypted;
            }

            if (value.StartsWith("Assets/", StringComparison.Ordinal) ||
                value.StartsWith("Assets\\", StringComparison.Ordinal))
            {
                var projectRoot = Directory.GetParent(UnityEngine.Application.dataPath)?.FullName;
                return string.IsNullOrEmpty(projectRoot) ? value : Path.GetFullPath(Path.Combine(projectRoot, value));
            }

            if (value.StartsWith("BundleResources/", StringComparison.Ordinal) ||
                value.StartsWith("BundleResources\\", StringComparison.Ordinal))
            {
                return Path.GetFullPath(Path.Combine(UnityEngine.Application.dataPath, value));
            }

            return value;
        }

        /// <summary>
        /// Only bumps the generation. Camera, look and screen work start on demand through the
        /// public async calls.
        /// </summary>
        private void StartAll()
        {
            _runGeneration++;
        }

        /// <summary>
        /// The generation is bumped first so any awaiting operation finds its run stale. Then
        /// shake, look, screen, camera, buttons and audio are stopped, and tracked loaders and
        /// textures are released.
        /// </summary>
        private void StopAll()
        {
            _runGeneration++;
            StopShake();
            StopLook(closeCamera: true);
            Screen?.Clear();
            Camera?.Hide();
            ResetButtonState();
            if (Audio != null)
            {
                Audio.StopSpeak();
                Audio.StopRecognize();
                Audio.StopPlay();
                Audio.StopRecord();
            }
            ReleaseAssetLoaders();
            ReleaseRuntimeTextures();
        }

        /// <summary>
        /// Requires the board to be running and the captured generation to match the current one.
        /// </summary>
        private bool IsCurrentRun(int generation)
        {
            return IsRunning && generation == _runGeneration;
        }

        private void ReleaseAssetLoaders()
        {
            for (int i = 0; i < _assetLoaders.Count; i++)
            {
                _assetLoaders[i]?.Release();
            }
            _assetLoaders.Clear();
        }

        /// <summary>
        /// Releases only a loader still in the list. A loader already released and cleared by
        /// ReleaseAssetLoaders is therefore not released twice.
        /// </summary>
        private void ReleaseAssetLoader(AssetLoader loader)
        {
            if (loader == null)
            {
                return;
            }

            if (_assetLoaders.Remove(loader))
            {
                loader.Release();
            }
        }

        private void ReleaseRuntimeTextures()
        {
            for (int i = 0; i < _runtimeTextures.Count; i++)
            {
                if (_runtimeTextures[i] != null)
                {
                    UnityEngine.Object.Destroy(_runtimeTextures[i]);
                }
            }

            _runtimeTextures.Clear();
        }

        /// <summary>
        /// Destroys every decoded frame texture and resets the preheat flag, so a later
        /// StartLookAsync could start the preheat again.
        /// </summary>
        private void ReleaseFaceFollowFrames()
        {
            foreach (var pair in _faceFollowFrameCache)
            {
                var entry = pair.Value;
                if (entry == null || entry.Frames == null)
                {
                    continue;
                }

                for (int i = 0; i < entry.Frames.Length; i++)
                {
                    if (entry.Frames[i] != null)
                    {
                        UnityEngine.Object.Destroy(entry.Frames[i]);
                    }
                }
            }

            _faceFollowFrameCache.Clear();
            _faceFollowPreheatStarted = false;
        }

        private void UnbindFrameUpdateSource()
        {
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate -= OnFrameUpdate;
                _frameUpdateSource = null;
            }
        }

        /// <summary>
        /// Repeated calls return early. SetRunning(false) runs StopAll only if Bind had made the
        /// board ready. Face-follow is disabled before it is dropped, and the sub-runtimes are
        /// disposed before their properties are nulled. Setting IsReady to false makes any later
        /// SetRunning call a no-op.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            SetRunning(false);
            StopShake();
            UnbindFrameUpdateSource();
            _sceneHost = null;
            _boardRoot = null;
            _faceFollow?.Disable();
            _faceFollow = null;
            _faceFollowGifCache.Clear();
            Audio?.Dispose();
            Audio = null;
            Camera?.Dispose();
            Camera = null;
            Screen?.Dispose();
            Screen = null;
            ResetButtonState();
            ReleaseAssetLoaders();
            ReleaseRuntimeTextures();
            ReleaseFaceFollowFrames();
            ScreenAnchor = null;
            ButtonAAnchor = null;
            ButtonBAnchor = null;
            ButtonTopAnchor = null;
            TopTouchAnchor = null;
            SpeakerAnchor = null;
            CameraPivotAnchor = null;
            IsReady = false;
            _disposed = true;
        }
    }
}
