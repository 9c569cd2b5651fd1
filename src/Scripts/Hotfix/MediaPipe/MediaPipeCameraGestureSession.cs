/*
 * Runs a hand-gesture recognizer in live-stream mode on a front camera feed, while the same feed
 * is shown in a FairyGUI loader with hand landmarks drawn over it and a text field of status and
 * performance figures. InitializeAsync loads the model asset, readies GPU resources on iOS and
 * Android, creates the recognizer, opens the camera and then hooks HandleGestureCameraLateUpdate.
 * Each late update drains results that the recognizer's callback staged under a shared lock. It
 * throttles submissions to a target rate and starts an async readback of the camera texture into a
 * pooled frame, which is sent with a strictly increasing timestamp. A queue of outstanding
 * submissions pairs results with send times to count latency and dropped frames. Dispose or a
 * failed initialization tears everything down, and a readback still in flight defers disposal of
 * the frame pool until it ends.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using FairyGUI;
using UnityEngine;
using UnityEngine.Rendering;
using Mediapipe;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using MediapipeFrame = Mediapipe.Unity.Experimental.TextureFrame;
using MediapipeFramePool = Mediapipe.Unity.Experimental.TextureFramePool;
using MediapipeGpuManager = Mediapipe.Unity.GpuManager;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix.MediaPipe
{
    /// <summary>Owns the native hand-gesture detector while keeping the FairyGUI camera preview visible.</summary>
    internal sealed class MediaPipeCameraGestureSession : IDisposable
    {
        /// <summary>
        /// Used whenever the constructor receives a null, empty or whitespace model path.
        /// </summary>
        public const string DefaultModelAssetPath = "ai/mediapipe/gesture_recognizer.bytes";

        private const string LogTag = "[MediaPipe][MediaPipeCameraGestureSession]";
        /// <summary>
        /// Submission rate cap; the derived interval is 1/15 ≈ 0.0667 seconds between slots.
        /// </summary>
        private const float GestureRecognizeTargetFps = 15f;
        private const float GestureRecognizeIntervalSeconds = 1f / GestureRecognizeTargetFps;
        /// <summary>
        /// The status text is rebuilt at most four times a second unless a caller forces it.
        /// </summary>
        private const float GesturePerformanceTextRefreshSeconds = 0.25f;
        private const float GestureVerboseLogIntervalSeconds = 1f;
        /// <summary>
        /// Sizes the texture frame pool and also caps how many submissions may await a result at
        /// once, so both limits stay equal.
        /// </summary>
        private const int GestureLiveStreamBufferCount = 4;
        /// <summary>
        /// Requested capture size and rate only; the pool and the preview use whatever width and
        /// height the opened texture actually reports.
        /// </summary>
        private const int GestureCameraWidth = 480;
        private const int GestureCameraHeight = 360;
        private const int GestureCameraFps = 30;
        /// <summary>
        /// EnsureGestureGpuResourcesAsync polls for this many seconds of Time.realtimeSinceStartup
        /// before giving up with an exception.
        /// </summary>
        private const float GestureGpuInitializationTimeoutSeconds = 10f;
        /// <summary>
        /// Multiplying raw Stopwatch ticks by these factors yields seconds or milliseconds; with a
        /// 10,000,000 Hz frequency one tick is 0.0001 ms.
        /// </summary>
        private static readonly double GestureStopwatchTicksToSeconds = 1.0 / Stopwatch.Frequency;
        private static readonly double GestureStopwatchTicksToMilliseconds = 1000.0 / Stopwatch.Frequency;

        private readonly string _modelAssetPath;
        private readonly GLoader _cameraPreviewLoader;
        private readonly GTextField _mediaPipeText;
        private readonly MediaPipePerformanceStats _gesturePerformanceStats = new MediaPipePerformanceStats();
        /// <summary>
        /// Guards the submission queue, every _pendingGestureLive field and
        /// _acceptGestureLiveStreamResults, which the recognizer's result callback and the
        /// late-update code both touch.
        /// </summary>
        private readonly object _gestureLiveStreamLock = new object();
        /// <summary>
        /// Holds submissions awaiting a result in send order, so timestamps increase from head to
        /// tail; entries leave when a result reaches or passes them, on failure, or on teardown.
        /// </summary>
        private readonly System.Collections.Generic.Queue<GestureLiveSubmission> _gestureLiveSubmissions =
            new System.Collections.Generic.Queue<GestureLiveSubmission>();

        private WebCamTexture _gestureWebCamTexture;
        private NTexture _gesturePreviewTexture;
        private CameraAccessController _gestureCameraController;
        private CancellationTokenSource _gestureCameraCancellation;
        private AssetLoader _gestureModelLoader;
        private MediaPipeGestureRecognizer _recognizer;
        /// <summary>
        /// Overwritten by each callback, so only the newest result between two late updates reaches
        /// the app; the count fields tell how many arrived.
        /// </summary>
        private MediaPipeGestureFrameResult _pendingGestureLiveResult;
        private int _pendingGestureLiveResultCount;
        private int _pendingGestureLiveLatencySampleCount;
        private int _pendingGestureLiveDroppedFrameCount;
        private double _pendingGestureLiveLatencyTotalMilliseconds;
        private double _pendingGestureLiveLatencyMaxMilliseconds;
        private double _pendingGestureLiveLatestLatencyMilliseconds;
        /// <summary>
        /// Stopwatch-based seconds, not Unity time, marking when the next submission slot opens.
        /// </summary>
        private double _nextGestureRecognizeTime;
        private double _nextGestureSubmissionLogTime;
        private double _nextGestureResultLogTime;
        private float _nextGesturePerformanceTextTime;
        /// <summary>
        /// Starts at -1 so the first generated timestamp is accepted as-is.
        /// </summary>
        private long _lastGestureLiveTimestampMilliseconds;
        /// <summary>
        /// int.MinValue matches no real rotation angle, which forces the first orientation check to
        /// apply a layout.
        /// </summary>
        private int _lastGestureCameraRotation = int.MinValue;
        private bool _lastGestureCameraMirror;
        /// <summary>
        /// When false, results are ignored and new registrations throw; DisposeResources clears it
        /// before the recognizer is disposed.
        /// </summary>
        private bool _acceptGestureLiveStreamResults;
        /// <summary>
        /// Only one readback runs at a time; a late update that finds this set records a dropped
        /// frame instead.
        /// </summary>
        private bool _gestureFrameReadbackInProgress;
        private bool _disposeGestureTextureFramePoolAfterReadback;
        /// <summary>
        /// Set by an unsupported platform, by Dispose and by a failed start; async steps test it
        /// after each await and abandon their work.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// Latched by a failed submission so no further frames are sent; cleared again by
        /// InitializeAsync or DisposeResources.
        /// </summary>
        private bool _gestureRecognitionFailed;
        private bool _disposed;
        private MediaPipeHandLandmarkFguiRenderer _gestureLandmarkRenderer;
        private MediapipeFramePool _gestureTextureFramePool;
        private int _gestureRecognizeCallCount;
        private int _gestureRecognizeResultCount;

        public MediaPipeCameraGestureSession(
            GLoader cameraPreviewLoader,
            GTextField mediaPipeText,
            string modelAssetPath = DefaultModelAssetPath)
        {
            _cameraPreviewLoader = cameraPreviewLoader;
            _mediaPipeText = mediaPipeText;
            // Whitespace-only paths fall back to the default, so the loader never receives an
            // empty key.
            _modelAssetPath = string.IsNullOrWhiteSpace(modelAssetPath) ? DefaultModelAssetPath : modelAssetPath;
            // The preview layout and status text are set in the constructor so the UI is ready
            // before InitializeAsync runs.
            ConfigurePresentation();
        }

        /// <summary>Raised on Unity's main thread when a new gesture result is available.</summary>
        public event Action<MediaPipeGestureFrameResult> GestureResultUpdated;

        public MediaPipeGestureFrameResult LatestGestureResult { get; private set; }
        /// <summary>
        /// Becomes true only after both the recognizer and the camera are ready; DisposeResources
        /// sets it false.
        /// </summary>
        public bool IsInitialized { get; private set; }
        public bool IsDisposed => _disposed;
        public static bool IsSupportedPlatform => MediaPipeGestureRecognizer.IsSupportedPlatform;
        /// <summary>
        /// GPU delegation is chosen only on iOS and Android; every other platform creates a CPU
        /// recognizer.
        /// </summary>
        public static bool ShouldUseGpu =>
            UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer ||
            UnityEngine.Application.platform == RuntimePlatform.Android;

        /// <summary>
        /// Starts the model load, then the camera; each await is followed by a _stopped check so a
        /// Dispose during startup leaves IsInitialized false. A call after initialization returns
        /// at once, and a call after Dispose throws.
        /// </summary>
        public async FSTask InitializeAsync()
        {
            ThrowIfDisposed();
            if (IsInitialized)
            {
                return;
            }

            // On an unsupported platform the session marks itself stopped and only updates the
            // status text; nothing is loaded and IsInitialized stays false.
            if (!IsSupportedPlatform)
            {
                _stopped = true;
                LatestGestureResult = null;
                _gestureLandmarkRenderer?.Clear();
                if (_mediaPipeText != null)
                {
                    _mediaPipeText.text = "MediaPipe: disabled on Windows 32-bit.";
                }

                Debug.Log($"{LogTag} Gesture recognition is disabled on Windows 32-bit.");
                return;
            }

            _stopped = false;
            // DisposeResources sets the renderer to null, so a retry after a failed start builds a
            // new one here.
            if (_gestureLandmarkRenderer == null && _cameraPreviewLoader != null)
            {
                _gestureLandmarkRenderer = new MediaPipeHandLandmarkFguiRenderer(_cameraPreviewLoader);
            }

            // Clears failure state, counters and timing so a re-initialized session reports fresh
            // figures.
            _gestureRecognitionFailed = false;
            _gestureRecognizeCallCount = 0;
            _gestureRecognizeResultCount = 0;
            _lastGestureLiveTimestampMilliseconds = -1;
            _nextGestureSubmissionLogTime = 0d;
            _nextGestureResultLogTime = 0d;
            LatestGestureResult = null;
            _gesturePerformanceStats.Reset(Time.realtimeSinceStartup);
            _nextGesturePerformanceTextTime = 0f;
            // Forced so the "Initializing" status appears at once rather than waiting for the
            // refresh interval.
            UpdateGesturePerformanceText(Time.realtimeSinceStartup, force: true);
            Debug.Log(
                $"{LogTag} Initialize begin. " +
                $"model={_modelAssetPath}, targetFps={GestureRecognizeTargetFps:F1}, " +
                $"interval={GestureRecognizeIntervalSeconds:F4}s");

            try
            {
                await LoadGestureRecognizerAsync();
                // A null recognizer means loading was abandoned because the session stopped, so
                // the camera is not opened.
                if (_stopped || _recognizer == null)
                {
                    return;
                }

                await StartGestureCameraAsync();
                if (_stopped)
                {
                    return;
                }

                IsInitialized = true;
                Debug.Log($"{LogTag} Initialize completed.");
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // An exception while already stopped comes from teardown, so it is not logged as
                // an error.
                if (!_stopped)
                {
                    Debug.LogError($"{LogTag} Failed to initialize gesture recognition: {exception}");
                }

                // Marks the session stopped and releases whatever was already created, so a later
                // InitializeAsync can start over.
                _stopped = true;
                DisposeResources();
            }
        }

        /// <summary>
        /// Idempotent: the first call tears down resources and later calls return immediately.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _stopped = true;
            IsInitialized = false;
            DisposeResources();
            // Dropping subscribers means no handler stays referenced after disposal.
            GestureResultUpdated = null;
        }

        /// <summary>
        /// Missing widgets are only logged; the rest of the class null-checks both of them, so the
        /// session still runs without a preview or status text.
        /// </summary>
        private void ConfigurePresentation()
        {
            if (_mediaPipeText == null)
            {
                Debug.LogError($"{LogTag} FairyGUI status GTextField was not provided.");
            }
            else
            {
                _mediaPipeText.touchable = false;
                _mediaPipeText.text = "MediaPipe: waiting for initialization...";
            }

            if (_cameraPreviewLoader == null)
            {
                Debug.LogError($"{LogTag} FairyGUI camera preview GLoader was not provided.");
                return;
            }

            // The preview scales to fill without borders, stays centered and ignores touches, with
            // its pivot moved to the middle.
            _cameraPreviewLoader.autoSize = false;
            _cameraPreviewLoader.fill = FillType.ScaleNoBorder;
            _cameraPreviewLoader.align = AlignType.Center;
            _cameraPreviewLoader.verticalAlign = VertAlignType.Middle;
            _cameraPreviewLoader.touchable = false;
            _cameraPreviewLoader.SetPivot(0.5f, 0.5f, true);
            // Created here so landmarks can be cleared or drawn before initialization;
            // InitializeAsync builds one only if this is null.
            _gestureLandmarkRenderer = new MediaPipeHandLandmarkFguiRenderer(_cameraPreviewLoader);
        }

        private async FSTask LoadGestureRecognizerAsync()
        {
            Debug.Log($"{LogTag} Loading model: {_modelAssetPath}");
            // The loader is stored in a field so DisposeResources can release it while the await
            // below is pending.
            var loader = AssetLoader.StartLoad(_modelAssetPath, null, autoRelease: true);
            _gestureModelLoader = loader;
            try
            {
                // After the await, a non-TextAsset result becomes null and is reported as a load
                // failure below, unless the session stopped first.
                var loadedObject = await loader.WaitForCompletion();
                var asset = loadedObject as TextAsset;
                loadedObject = null;
                if (_stopped)
                {
                    return;
                }

                if (asset == null)
                {
                    throw new InvalidOperationException($"Failed to load MediaPipe model: {_modelAssetPath}");
                }

                Debug.Log(
                    $"{LogTag} Model loaded. " +
                    $"name={asset.name}, bytes={asset.bytes.Length}");

                // GPU resources must exist before a GPU recognizer is created, so they are awaited
                // first and _stopped is checked again afterwards.
                var useGpu = ShouldUseGpu;
                if (useGpu)
                {
                    await EnsureGestureGpuResourcesAsync();
                    if (_stopped)
                    {
                        return;
                    }
                }

                // Live-stream mode with a single hand; results arrive through
                // LiveStreamResultReceived rather than as return values.
                _recognizer = MediaPipeGestureRecognizer.Create(asset, new MediaPipeGestureRecognizerConfig
                {
                    RunningMode = MediaPipeGestureRunningMode.LiveStream,
                    NumHands = 1,
                    UseGpu = useGpu,
                    MinGestureConfidence = 0.5f
                });
                // Subscribes to results and resets the staging state before any frame can be
                // submitted.
                InitializeGestureLiveStream();
                Debug.Log(
                    $"{LogTag} GestureRecognizer created in " +
                    $"LIVE_STREAM mode with {GestureLiveStreamBufferCount} frame buffers. " +
                    $"Delegate={(useGpu ? "GPU" : "CPU")}");
                asset = null;
            }
            finally
            {
                // The loader is released here only if DisposeResources has not already taken and
                // released it, so it is released once.
                if (_gestureModelLoader == loader)
                {
                    _gestureModelLoader = null;
                    loader.Release();
                }
            }
        }

        /// <summary>
        /// Starts the GPU initialization coroutine only when resources are missing, then waits one
        /// update at a time for it to report ready.
        /// </summary>
        private static async FSTask EnsureGestureGpuResourcesAsync()
        {
            if (!MediapipeGpuManager.IsInitialized || MediapipeGpuManager.GpuResources == null)
            {
                Debug.Log($"{LogTag} Initializing GPU resources...");
                MonoSingleton<AsyncCoroutineRunner>.Instance.StartCoroutine(MediapipeGpuManager.Initialize());
                var deadline = Time.realtimeSinceStartup + GestureGpuInitializationTimeoutSeconds;
                // The loop ends as soon as initialization reports ready or the deadline passes,
                // whichever comes first.
                while (!MediapipeGpuManager.IsInitialized && Time.realtimeSinceStartup < deadline)
                {
                    await new WaitForUpdate().AsTask();
                }
            }

            // Checked again because the wait may time out, or initialization may finish with
            // GpuResources still null.
            if (!MediapipeGpuManager.IsInitialized || MediapipeGpuManager.GpuResources == null)
            {
                throw new InvalidOperationException(
                    "MediaPipe GPU resources failed to initialize within " +
                    $"{GestureGpuInitializationTimeoutSeconds:F0} seconds.");
            }

            Debug.Log($"{LogTag} GPU resources initialized.");
        }

        private async FSTask StartGestureCameraAsync()
        {
            Debug.Log(
                $"{LogTag} Opening camera. " +
                $"request={GestureCameraWidth}x{GestureCameraHeight}@{GestureCameraFps}");
            // The controller prefers a front-facing device; its facing flag is later used to pick
            // the frame flips.
            _gestureCameraController = new CameraAccessController(
                GestureCameraWidth,
                GestureCameraHeight,
                GestureCameraFps)
            {
                PreferFrontFacing = true
            };
            // Keeping the token source in a field lets DisposeResources cancel the camera wait.
            // The comparison after the await detects that this start was superseded.
            var cancellation = new CancellationTokenSource();
            _gestureCameraCancellation = cancellation;

            var webCamTexture = await _gestureCameraController.EnsureCameraAsync(cancellation.Token);
            if (_stopped || _gestureCameraCancellation != cancellation)
            {
                // An abandoned start still owns the texture it was given, so the texture is
                // stopped and disposed here rather than leaked.
                CameraAccessController.StopAndDispose(ref webCamTexture);
                return;
            }

            _gestureWebCamTexture = webCamTexture;
            // The pool is sized from the texture's actual dimensions, which can differ from the
            // requested 480x360.
            InitializeGestureTextureFramePool(webCamTexture.width, webCamTexture.height);
            BindGestureCameraPreview();
            // Setting the next slot to now lets the first camera update submit a frame at once.
            _nextGestureRecognizeTime = GetGestureRealtimeSeconds();
            UpdateGesturePerformanceText(Time.realtimeSinceStartup, force: true);
            Debug.Log(
                $"{LogTag} Camera opened. " +
                $"device={webCamTexture.deviceName}, " +
                $"actual={webCamTexture.width}x{webCamTexture.height}, " +
                $"frontFacing={_gestureCameraController.ActiveDeviceIsFrontFacing}, " +
                $"rotation={webCamTexture.videoRotationAngle}, " +
                $"verticallyMirrored={webCamTexture.videoVerticallyMirrored}");

            // Removing before adding keeps a single subscription even when the camera is started
            // more than once.
            AppModule.onLateUpdate -= HandleGestureCameraLateUpdate;
            AppModule.onLateUpdate += HandleGestureCameraLateUpdate;
        }

        /// <summary>
        /// Wraps the camera texture for FairyGUI, replacing any earlier wrapper, and resets the
        /// cached orientation so the layout is recomputed.
        /// </summary>
        private void BindGestureCameraPreview()
        {
            if (_cameraPreviewLoader == null || _gestureWebCamTexture == null)
            {
                return;
            }

            _gesturePreviewTexture?.Dispose();
            _gesturePreviewTexture = new NTexture(_gestureWebCamTexture);
            _cameraPreviewLoader.texture = _gesturePreviewTexture;
            _gestureLandmarkRenderer?.Clear();
            // Forces UpdateGestureCameraOrientation to reapply the layout for the new texture.
            _lastGestureCameraRotation = int.MinValue;
            UpdateGestureCameraOrientation();
            Debug.Log($"{LogTag} Camera texture bound to FairyGUI GLoader.");
        }

        private void InitializeGestureLiveStream()
        {
            // Unsubscribe then subscribe so a re-run never attaches the handler twice.
            _recognizer.LiveStreamResultReceived -= HandleGestureLiveStreamResult;
            _recognizer.LiveStreamResultReceived += HandleGestureLiveStreamResult;
            lock (_gestureLiveStreamLock)
            {
                _gestureLiveSubmissions.Clear();
                _pendingGestureLiveResult = null;
                _pendingGestureLiveResultCount = 0;
                _pendingGestureLiveLatencySampleCount = 0;
                _pendingGestureLiveDroppedFrameCount = 0;
                _pendingGestureLiveLatencyTotalMilliseconds = 0d;
                _pendingGestureLiveLatencyMaxMilliseconds = 0d;
                _pendingGestureLiveLatestLatencyMilliseconds = 0d;
                // Reopening the gate inside the lock makes the cleared queue and the accept flag
                // visible together to the callback.
                _acceptGestureLiveStreamResults = true;
            }

            _gestureFrameReadbackInProgress = false;
            _disposeGestureTextureFramePoolAfterReadback = false;
        }

        /// <summary>
        /// Any previous pool is disposed first; the new one holds GestureLiveStreamBufferCount
        /// RGBA32 frames at camera resolution.
        /// </summary>
        private void InitializeGestureTextureFramePool(int width, int height)
        {
            DisposeGestureTextureFramePool();
            _gestureTextureFramePool = new MediapipeFramePool(
                width,
                height,
                TextureFormat.RGBA32,
                GestureLiveStreamBufferCount);
            Debug.Log(
                $"{LogTag} TextureFramePool created. " +
                $"frame={width}x{height}, buffers={GestureLiveStreamBufferCount}, " +
                $"readMode=CPUAsync");
        }

        /// <summary>
        /// Throws once the stream is closed. The exception reaches the submission's catch block,
        /// which flags a failure only if the session is not stopped.
        /// </summary>
        private void RegisterGestureLiveSubmission(long timestampMilliseconds, long startedAtStopwatchTicks)
        {
            lock (_gestureLiveStreamLock)
            {
                if (!_acceptGestureLiveStreamResults)
                {
                    throw new InvalidOperationException("Gesture live stream is no longer accepting frames.");
                }

                _gestureLiveSubmissions.Enqueue(
                    new GestureLiveSubmission(timestampMilliseconds, startedAtStopwatchTicks));
            }
        }

        /// <summary>
        /// Rotates the queue exactly once, dropping entries with the given timestamp and keeping
        /// the rest in order; [10, 11, 12] with 11 cancelled becomes [10, 12].
        /// </summary>
        private void CancelGestureLiveSubmission(long timestampMilliseconds)
        {
            lock (_gestureLiveStreamLock)
            {
                var submissionCount = _gestureLiveSubmissions.Count;
                for (var submissionIndex = 0; submissionIndex < submissionCount; submissionIndex++)
                {
                    var submission = _gestureLiveSubmissions.Dequeue();
                    if (submission.TimestampMilliseconds != timestampMilliseconds)
                    {
                        _gestureLiveSubmissions.Enqueue(submission);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the stopwatch to milliseconds and bumps the value past the last one issued; if
        /// the last was 5000 and now reads 5000, the result is 5001.
        /// </summary>
        private long NextGestureLiveTimestampMilliseconds()
        {
            var timestampMilliseconds =
                (long)(Stopwatch.GetTimestamp() * GestureStopwatchTicksToMilliseconds);
            if (timestampMilliseconds <= _lastGestureLiveTimestampMilliseconds)
            {
                timestampMilliseconds = _lastGestureLiveTimestampMilliseconds + 1;
            }

            _lastGestureLiveTimestampMilliseconds = timestampMilliseconds;
            return timestampMilliseconds;
        }

        /// <summary>
        /// The same clock as live-stream timestamps; it drives throttling and log pacing, while the
        /// status text uses Time.realtimeSinceStartup.
        /// </summary>
        private static double GetGestureRealtimeSeconds()
        {
            return Stopwatch.GetTimestamp() * GestureStopwatchTicksToSeconds;
        }

        /// <summary>
        /// Stats, result draining and status text run every late update even before the camera
        /// plays. A frame is submitted only when the camera produced a new image, the recognizer
        /// exists, no failure is latched and a rate slot is free.
        /// </summary>
        private void HandleGestureCameraLateUpdate()
        {
            if (_stopped)
            {
                return;
            }

            var appRealtimeSeconds = Time.realtimeSinceStartup;

            var cameraUpdatedThisFrame = _gestureWebCamTexture != null &&
                                         _gestureWebCamTexture.isPlaying &&
                                         _gestureWebCamTexture.didUpdateThisFrame;
            _gesturePerformanceStats.TickFrame(appRealtimeSeconds, cameraUpdatedThisFrame);
            // Results are drained before a new frame is considered, so landmarks and the event
            // reflect the latest completed frame.
            ConsumeGestureLiveStreamResults();
            UpdateGesturePerformanceText(appRealtimeSeconds);

            if (_gestureWebCamTexture == null || !_gestureWebCamTexture.isPlaying)
            {
                return;
            }

            UpdateGestureCameraOrientation();
            if (_gestureRecognitionFailed || _recognizer == null || !cameraUpdatedThisFrame)
            {
                return;
            }

            var realtimeSeconds = GetGestureRealtimeSeconds();
            if (!TryTakeGestureRecognitionSlot(realtimeSeconds))
            {
                return;
            }

            // Fire-and-forget; the async method catches its own exceptions and records them as a
            // recognition failure.
            SubmitGestureLiveStreamFrameAsync();
        }

        /// <summary>
        /// Advances the schedule in whole intervals so it stays on a fixed grid. With next = 1.000,
        /// now = 1.150 and a 0.0667 interval, skipped = floor(0.150 / 0.0667) = 2 and next becomes
        /// 1.200; the 2 skipped slots count as dropped.
        /// </summary>
        private bool TryTakeGestureRecognitionSlot(double realtimeSeconds)
        {
            if (realtimeSeconds < _nextGestureRecognizeTime)
            {
                return false;
            }

            var skippedIntervals = (int)Math.Floor(
                (realtimeSeconds - _nextGestureRecognizeTime) / GestureRecognizeIntervalSeconds);
            _nextGestureRecognizeTime += (skippedIntervals + 1) * GestureRecognizeIntervalSeconds;
            _gesturePerformanceStats.RecordDroppedFrames(skippedIntervals);
            return true;
        }

        /// <summary>
        /// Rents a pool frame, reads the camera into it asynchronously, builds a CPU image and
        /// sends it with a fresh timestamp. The frame is returned to the pool on every path, and
        /// any deferred pool disposal happens in the finally block.
        /// </summary>
        private async void SubmitGestureLiveStreamFrameAsync()
        {
            // An ongoing readback or a full submission queue turns this slot into a dropped frame.
            if (_gestureFrameReadbackInProgress || !HasGestureLiveSubmissionCapacity())
            {
                _gesturePerformanceStats.RecordDroppedFrames(1);
                return;
            }

            var framePool = _gestureTextureFramePool;
            if (framePool == null || !framePool.TryGetTextureFrame(out var textureFrame))
            {
                _gesturePerformanceStats.RecordDroppedFrames(1);
                return;
            }

            // Set before the first await so overlapping late updates see the readback in progress.
            _gestureFrameReadbackInProgress = true;
            var textureFrameReleased = false;
            var timestampMilliseconds = -1L;
            var registered = false;
            try
            {
                // Fields are captured into locals so the comparisons after the readback can tell
                // whether the session was torn down or restarted meanwhile.
                var callIndex = ++_gestureRecognizeCallCount;
                var submissionStartTicks = Stopwatch.GetTimestamp();
                var webCamTexture = _gestureWebCamTexture;
                var recognizer = _recognizer;

                // Mirror transform is resolved from the WebCamTexture identity, not from a FairyGUI display rule.
                var frameTransform = MediaPipeWebCamTextureConverter.GetFrameTransform(
                    webCamTexture,
                    _gestureCameraController.ActiveDeviceIsFrontFacing);
                // The flips are applied during the copy; the rotation is passed separately to
                // SendLiveStream below.
                var readbackRequest = textureFrame.ReadTextureAsync(
                    webCamTexture,
                    frameTransform.FlipHorizontally,
                    frameTransform.FlipVertically);
                // Polls once per update until the readback completes.
                while (!readbackRequest.done)
                {
                    await new WaitForUpdate().AsTask();
                }
                if (readbackRequest.hasError)
                {
                    throw new InvalidOperationException("AsyncGPUReadback failed for the camera frame.");
                }

                // Any mismatch between the captured and current pool, texture or recognizer means
                // the frame belongs to a dead session, so it is not sent.
                if (_stopped ||
                    _gestureRecognitionFailed ||
                    framePool != _gestureTextureFramePool ||
                    webCamTexture != _gestureWebCamTexture ||
                    recognizer != _recognizer)
                {
                    // Release must still run on the native pool before the pool can be disposed deterministically.
                    return;
                }

                // Conversion time is measured from submission start, so it includes the readback
                // wait.
                var conversionCompletedTicks = Stopwatch.GetTimestamp();
                using (var image = textureFrame.BuildCPUImage())
                {
                    // The GPU copy is finished; return the buffer before the native recognizer work completes.
                    textureFrame.Release();
                    textureFrameReleased = true;

                    // Timestamp assignment and native submission must match. MediaPipe rejects backwards timestamps.
                    timestampMilliseconds = NextGestureLiveTimestampMilliseconds();
                    // The entry is queued before sending so the result callback can already match
                    // it; registered lets the catch block withdraw it.
                    RegisterGestureLiveSubmission(timestampMilliseconds, submissionStartTicks);
                    registered = true;
                    recognizer.SendLiveStream(image, timestampMilliseconds, frameTransform.RotationDegrees);
                }

                var sendCompletedTicks = Stopwatch.GetTimestamp();
                // Records three durations in milliseconds: readback plus conversion, image build
                // plus send, and the whole submission.
                _gesturePerformanceStats.RecordSubmission(
                    (float)((conversionCompletedTicks - submissionStartTicks) * GestureStopwatchTicksToMilliseconds),
                    (float)((sendCompletedTicks - conversionCompletedTicks) * GestureStopwatchTicksToMilliseconds),
                    (float)((sendCompletedTicks - submissionStartTicks) * GestureStopwatchTicksToMilliseconds));

                var logTime = GetGestureRealtimeSeconds();
                // Submission details are logged at most once per GestureVerboseLogIntervalSeconds.
                if (logTime >= _nextGestureSubmissionLogTime)
                {
                    _nextGestureSubmissionLogTime = logTime + GestureVerboseLogIntervalSeconds;
                    Debug.Log(
                        $"{LogTag} LiveStream submit #{callIndex}. " +
                        $"timestamp={timestampMilliseconds}, " +
                        $"frame={webCamTexture.width}x{webCamTexture.height}, " +
                        $"rotation={frameTransform.RotationDegrees}, " +
                        $"flipH={frameTransform.FlipHorizontally}, " +
                        $"flipV={frameTransform.FlipVertically}, " +
                        "readMode=CPUAsync");
                }
            }
            catch (Exception exception)
            {
                // A registered entry whose send failed is withdrawn so it is not counted as
                // pending or dropped.
                if (registered)
                {
                    CancelGestureLiveSubmission(timestampMilliseconds);
                }

                // While running, any exception latches failure, which halts further submissions
                // and shows the error state.
                if (!_stopped)
                {
                    _gestureRecognitionFailed = true;
                    _gesturePerformanceStats.RecordFailure();
                    _gestureLandmarkRenderer?.Clear();
                    UpdateGesturePerformanceText(Time.realtimeSinceStartup, force: true);
                    Debug.LogError($"{LogTag} Gesture recognition stopped: {exception}");
                }
            }
            finally
            {
                if (!textureFrameReleased)
                {
                    textureFrame.Release();
                }

                _gestureFrameReadbackInProgress = false;
                // Completes a pool disposal that DisposeResources deferred because this readback
                // still held a frame.
                if (_disposeGestureTextureFramePoolAfterReadback)
                {
                    _disposeGestureTextureFramePoolAfterReadback = false;
                    DisposeGestureTextureFramePool();
                }
            }
        }

        /// <summary>
        /// At most GestureLiveStreamBufferCount submissions may await results at once, and none are
        /// allowed after the gate closes.
        /// </summary>
        private bool HasGestureLiveSubmissionCapacity()
        {
            lock (_gestureLiveStreamLock)
            {
                return _acceptGestureLiveStreamResults &&
                       _gestureLiveSubmissions.Count < GestureLiveStreamBufferCount;
            }
        }

        /// <summary>
        /// Stages a result for the next late update. The arrival time is taken before the lock so
        /// lock contention does not count as latency.
        /// </summary>
        private void HandleGestureLiveStreamResult(MediaPipeGestureFrameResult result)
        {
            var resultReceivedTicks = Stopwatch.GetTimestamp();
            lock (_gestureLiveStreamLock)
            {
                if (!_acceptGestureLiveStreamResults)
                {
                    return;
                }

                var matched = false;
                double latencyMilliseconds = 0d;
                // Walks the timestamp-ordered queue: older entries got no result and count as
                // dropped, an equal entry yields latency, and newer ones stay. For a queue [100,
                // 167, 233] and a result at 167, 100 is dropped, 167 is matched and 233 remains.
                while (_gestureLiveSubmissions.Count > 0)
                {
                    var submission = _gestureLiveSubmissions.Peek();
                    if (submission.TimestampMilliseconds > result.TimestampMilliseconds)
                    {
                        break;
                    }

                    _gestureLiveSubmissions.Dequeue();
                    if (submission.TimestampMilliseconds < result.TimestampMilliseconds)
                    {
                        _pendingGestureLiveDroppedFrameCount++;
                        continue;
                    }

                    matched = true;
                    latencyMilliseconds =
                        (resultReceivedTicks - submission.StartedAtStopwatchTicks) *
                        GestureStopwatchTicksToMilliseconds;
                    break;
                }

                // MediaPipe supplies an immutable result; only the most recent one is retained for the app loop.
                _pendingGestureLiveResult = result;
                // Every result is counted, even one matching no queued entry, but only matched
                // ones add latency samples.
                _pendingGestureLiveResultCount++;
                if (matched)
                {
                    _pendingGestureLiveLatencySampleCount++;
                    _pendingGestureLiveLatencyTotalMilliseconds += latencyMilliseconds;
                    _pendingGestureLiveLatencyMaxMilliseconds = Math.Max(
                        _pendingGestureLiveLatencyMaxMilliseconds,
                        latencyMilliseconds);
                    _pendingGestureLiveLatestLatencyMilliseconds = latencyMilliseconds;
                }
            }
        }

        /// <summary>
        /// Snapshots and resets the staged values under the lock, then renders and raises the event
        /// outside it so the callback is not held up by UI work.
        /// </summary>
        private void ConsumeGestureLiveStreamResults()
        {
            MediaPipeGestureFrameResult result;
            int resultCount;
            int latencySampleCount;
            int droppedFrameCount;
            double latencyTotalMilliseconds;
            double latencyMaxMilliseconds;
            double latestLatencyMilliseconds;
            lock (_gestureLiveStreamLock)
            {
                result = _pendingGestureLiveResult;
                resultCount = _pendingGestureLiveResultCount;
                latencySampleCount = _pendingGestureLiveLatencySampleCount;
                droppedFrameCount = _pendingGestureLiveDroppedFrameCount;
                latencyTotalMilliseconds = _pendingGestureLiveLatencyTotalMilliseconds;
                latencyMaxMilliseconds = _pendingGestureLiveLatencyMaxMilliseconds;
                latestLatencyMilliseconds = _pendingGestureLiveLatestLatencyMilliseconds;
                _pendingGestureLiveResult = null;
                _pendingGestureLiveResultCount = 0;
                _pendingGestureLiveLatencySampleCount = 0;
                _pendingGestureLiveDroppedFrameCount = 0;
                _pendingGestureLiveLatencyTotalMilliseconds = 0d;
                _pendingGestureLiveLatencyMaxMilliseconds = 0d;
                _pendingGestureLiveLatestLatencyMilliseconds = 0d;
            }
            // Dropped frames are recorded even when no new result arrived.
            _gesturePerformanceStats.RecordDroppedFrames(droppedFrameCount);

            if (resultCount <= 0 || result == null)
            {
                return;
            }

            var renderStartTicks = Stopwatch.GetTimestamp();
            LatestGestureResult = result;
            // The texture size, or 0 without a texture, is passed so the renderer can map
            // normalized landmarks onto the preview.
            _gestureLandmarkRenderer?.Render(
                result,
                _gestureWebCamTexture != null ? _gestureWebCamTexture.width : 0,
                _gestureWebCamTexture != null ? _gestureWebCamTexture.height : 0);
            // Raised from the late-update handler after LatestGestureResult and the overlay are
            // updated.
            GestureResultUpdated?.Invoke(result);

            var renderCompletedTicks = Stopwatch.GetTimestamp();
            _gestureRecognizeResultCount += resultCount;
            var logTime = renderCompletedTicks * GestureStopwatchTicksToSeconds;
            if (logTime >= _nextGestureResultLogTime)
            {
                _nextGestureResultLogTime = logTime + GestureVerboseLogIntervalSeconds;
                // Logs once per interval, using the cumulative result count as the index and the
                // latest matched latency.
                LogGestureResult(_gestureRecognizeResultCount, result, (float)latestLatencyMilliseconds);
            }

            var logCompletedTicks = Stopwatch.GetTimestamp();
            _gesturePerformanceStats.RecordResults(
                resultCount,
                latencySampleCount,
                (float)latencyTotalMilliseconds,
                (float)latencyMaxMilliseconds,
                (float)latestLatencyMilliseconds,
                (float)((renderCompletedTicks - renderStartTicks) * GestureStopwatchTicksToMilliseconds),
                (float)((logCompletedTicks - renderCompletedTicks) * GestureStopwatchTicksToMilliseconds));
        }

        /// <summary>
        /// Rebuilds the status text at most every GesturePerformanceTextRefreshSeconds unless
        /// forced; it does nothing without a text field.
        /// </summary>
        private void UpdateGesturePerformanceText(float realtimeSeconds, bool force = false)
        {
            if (_mediaPipeText == null ||
                (!force && realtimeSeconds < _nextGesturePerformanceTextTime))
            {
                return;
            }

            _nextGesturePerformanceTextTime = realtimeSeconds + GesturePerformanceTextRefreshSeconds;
            // A latched failure takes precedence; otherwise the state is "Initializing" until the
            // camera texture exists and plays.
            var state = !_gestureRecognitionFailed
                ? (_gestureWebCamTexture == null || !_gestureWebCamTexture.isPlaying
                    ? "Initializing"
                    : "Running (LIVE_STREAM)")
                : "Stopped (recognition error)";
            // Each rate reads "warming up" until the stats have a window sample.
            var submitFps = _gesturePerformanceStats.HasWindowSample
                ? _gesturePerformanceStats.SubmissionFps.ToString("F1") : "warming up";
            var recognitionFps = _gesturePerformanceStats.HasWindowSample
                ? _gesturePerformanceStats.ResultFps.ToString("F1") : "warming up";
            var droppedFps = _gesturePerformanceStats.HasWindowSample
                ? _gesturePerformanceStats.DroppedFrameFps.ToString("F1") : "warming up";
            var cameraFps = _gesturePerformanceStats.HasWindowSample
                ? _gesturePerformanceStats.CameraFps.ToString("F1") : "warming up";
            var appFps = _gesturePerformanceStats.HasWindowSample
                ? _gesturePerformanceStats.AppFps.ToString("F1") : "warming up";
            var inputWidth = _gestureWebCamTexture != null ? _gestureWebCamTexture.width : 0;
            var inputHeight = _gestureWebCamTexture != null ? _gestureWebCamTexture.height : 0;
            var rotation = _gestureWebCamTexture != null ? _gestureWebCamTexture.videoRotationAngle : 0;
            var frameTransform = _gestureWebCamTexture != null && _gestureCameraController != null
                ? MediaPipeWebCamTextureConverter.GetFrameTransform(
                    _gestureWebCamTexture,
                    _gestureCameraController.ActiveDeviceIsFrontFacing)
                : default(MediaPipeWebCamFrameTransform);
            // The queue length is read under the lock. With 2 pending and a readback running, the
            // buffer line shows 4 - 2 - 1 = 1 free of 4.
            int pendingSubmissionCount;
            lock (_gestureLiveStreamLock)
            {
                pendingSubmissionCount = _gestureLiveSubmissions.Count;
            }
            // A GPU readback owns one rented TextureFrame until it is released.
            var availableTextureBufferCount = Math.Max(0,
                GestureLiveStreamBufferCount - pendingSubmissionCount -
                (_gestureFrameReadbackInProgress ? 1 : 0));
            var landmarkHandCount = LatestGestureResult?.Hands.Count ?? 0;
            var gestureText = "No hand detected";
            var handednessText = "Unknown";
            // Only the first hand is described, although the hand count covers all of them.
            if (LatestGestureResult != null && LatestGestureResult.HasHands)
            {
                var hand = LatestGestureResult.Hands[0];
                var rawGestureLabel = string.IsNullOrEmpty(hand.Gesture) ? "No classification" : hand.Gesture;
                gestureText = $"raw: {rawGestureLabel} | score: {hand.GestureScore:F3}";
                handednessText =
                    $"{hand.Handedness} | raw: {hand.HandednessName} | score: {hand.HandednessScore:F3}";
            }

            _mediaPipeText.text =
                "MediaPipe: " + state + "\n" +
                "Submit FPS: " + submitFps + " / target " + $"{GestureRecognizeTargetFps:F1}\n" +
                "Recognition FPS: " + recognitionFps + " | Dropped FPS: " + droppedFps + "\n" +
                "Camera FPS: " + cameraFps + " | App FPS: " + appFps + "\n" +
                "Result latency ms: last " + $"{_gesturePerformanceStats.LastResultLatencyMilliseconds:F1} | " +
                $"avg {_gesturePerformanceStats.AverageResultLatencyMilliseconds:F1} | " +
                $"max {_gesturePerformanceStats.MaxResultLatencyMilliseconds:F1}\n" +
                "Submit ms: last " + $"{_gesturePerformanceStats.LastSubmissionMilliseconds:F1} | " +
                $"avg {_gesturePerformanceStats.AverageSubmissionMilliseconds:F1} | " +
                $"max {_gesturePerformanceStats.MaxSubmissionMilliseconds:F1}\n" +
                "Convert/Send/Render/Log ms: " + $"{_gesturePerformanceStats.LastConversionMilliseconds:F1} / " +
                $"{_gesturePerformanceStats.LastSendMilliseconds:F1} / " +
                $"{_gesturePerformanceStats.LastRenderMilliseconds:F1} / " +
                $"{_gesturePerformanceStats.LastLogMilliseconds:F1}\n" +
                $"Input: {inputWidth}x{inputHeight} | Rotation: {rotation} | " +
                $"Flip H/V: {frameTransform.FlipHorizontally}/" +
                $"{frameTransform.FlipVertically}\n" +
                $"Submitted: {_gesturePerformanceStats.TotalSubmissionCount} | " +
                $"Results: {_gesturePerformanceStats.TotalResultCount} | " +
                $"Dropped: {_gesturePerformanceStats.TotalDroppedFrameCount}\n" +
                $"Pending: {pendingSubmissionCount} | Buffers: " +
                $"{availableTextureBufferCount}/{GestureLiveStreamBufferCount} | " +
                $"Failures: {_gesturePerformanceStats.TotalFailureCount} | " +
                $"Hands: {landmarkHandCount}\n" +
                $"Gesture Result: {gestureText}\n" +
                $"Handedness: {handednessText}";
        }

        /// <summary>
        /// Reapplies the preview layout only when the rotation angle or vertical mirror flag
        /// changes; otherwise it just keeps the landmark overlay aligned with the preview.
        /// </summary>
        private void UpdateGestureCameraOrientation()
        {
            if (_gestureWebCamTexture == null || _cameraPreviewLoader == null || _gestureCameraController == null)
            {
                return;
            }

            var rotation = _gestureWebCamTexture.videoRotationAngle;
            var mirror = _gestureWebCamTexture.videoVerticallyMirrored;
            if (rotation == _lastGestureCameraRotation && mirror == _lastGestureCameraMirror)
            {
                _gestureLandmarkRenderer?.SyncToPreview();
                return;
            }

            _lastGestureCameraRotation = rotation;
            _lastGestureCameraMirror = mirror;

            var orientation = _gestureCameraController.ComputeOrientation(_gestureWebCamTexture);
            _gestureCameraController.ApplyOrientationToLoader(_cameraPreviewLoader, orientation);
            _gestureLandmarkRenderer?.SyncToPreview();
        }

        /// <summary>
        /// Writes one summary line per result and one line per hand, listing every landmark with
        /// its coordinates to four decimals.
        /// </summary>
        private static void LogGestureResult(
            int callIndex,
            MediaPipeGestureFrameResult result,
            float elapsedMilliseconds)
        {
            if (result == null)
            {
                Debug.LogWarning(
                    $"{LogTag} Recognize result #{callIndex}: " +
                    $"result is null, elapsed={elapsedMilliseconds:F1}ms");
                return;
            }

            Debug.Log(
                $"{LogTag} Recognize result #{callIndex}: " +
                $"hands={result.Hands.Count}, " +
                $"timestamp={result.TimestampMilliseconds}, " +
                $"elapsed={elapsedMilliseconds:F1}ms");

            if (!result.HasHands)
            {
                Debug.Log($"{LogTag} Recognize result #{callIndex}: no hand detected.");
                return;
            }

            for (var handIndex = 0; handIndex < result.Hands.Count; handIndex++)
            {
                var hand = result.Hands[handIndex];
                var builder = new StringBuilder(768);
                builder.Append(LogTag)
                    .Append(" Recognize result #").Append(callIndex)
                    .Append(", hand=").Append(handIndex)
                    .Append(", handedness=").Append(hand.Handedness)
                    .Append(", handednessScore=").Append(hand.HandednessScore.ToString("F3"))
                    .Append(", gesture=").Append(hand.Gesture)
                    .Append(", gestureScore=").Append(hand.GestureScore.ToString("F3"))
                    .Append(", landmarks=").Append(hand.NormalizedLandmarks.Length);

                for (var landmarkIndex = 0; landmarkIndex < hand.NormalizedLandmarks.Length; landmarkIndex++)
                {
                    var landmark = hand.NormalizedLandmarks[landmarkIndex];
                    builder.Append(" | ")
                        .Append((MediaPipeHandLandmark)landmarkIndex)
                        .Append('=')
                        .Append('(')
                        .Append(landmark.x.ToString("F4"))
                        .Append(',')
                        .Append(landmark.y.ToString("F4"))
                        .Append(',')
                        .Append(landmark.z.ToString("F4"))
                        .Append(')');
                }

                Debug.Log(builder.ToString());
            }
        }

        /// <summary>
        /// Unhooks the late update first so no new submissions start, then cancels the camera wait,
        /// releases the model loader and stops the camera. The gate closes before the recognizer is
        /// disposed so late callbacks are ignored. Counters reset so a later InitializeAsync starts
        /// fresh.
        /// </summary>
        private void DisposeResources()
        {
            AppModule.onLateUpdate -= HandleGestureCameraLateUpdate;

            _gestureCameraCancellation?.Cancel();
            _gestureCameraCancellation?.Dispose();
            _gestureCameraCancellation = null;

            var modelLoader = _gestureModelLoader;
            _gestureModelLoader = null;
            modelLoader?.Release();

            // The loader's texture is cleared only if it still shows this session's preview
            // texture.
            if (_cameraPreviewLoader != null && _cameraPreviewLoader.texture == _gesturePreviewTexture)
            {
                _cameraPreviewLoader.texture = null;
            }

            _gesturePreviewTexture?.Dispose();
            _gesturePreviewTexture = null;
            CameraAccessController.StopAndDispose(ref _gestureWebCamTexture);
            _gestureCameraController = null;

            lock (_gestureLiveStreamLock)
            {
                // Closed before disposing the recognizer so a result arriving during disposal
                // returns early.
                _acceptGestureLiveStreamResults = false;
            }
            if (_recognizer != null)
            {
                _recognizer.LiveStreamResultReceived -= HandleGestureLiveStreamResult;
                _recognizer.Dispose();
            }

            _recognizer = null;
            lock (_gestureLiveStreamLock)
            {
                _gestureLiveSubmissions.Clear();
                _pendingGestureLiveResult = null;
                _pendingGestureLiveResultCount = 0;
                _pendingGestureLiveLatencySampleCount = 0;
                _pendingGestureLiveDroppedFrameCount = 0;
                _pendingGestureLiveLatencyTotalMilliseconds = 0d;
                _pendingGestureLiveLatencyMaxMilliseconds = 0d;
                _pendingGestureLiveLatestLatencyMilliseconds = 0d;
            }

            // The deferred flag is consumed in the finally block of
            // SubmitGestureLiveStreamFrameAsync.
            if (_gestureFrameReadbackInProgress)
            {
                // The active readback owns a borrowed native buffer. Dispose the pool after ReadTextureAsync returns.
                _disposeGestureTextureFramePoolAfterReadback = true;
            }
            else
            {
                DisposeGestureTextureFramePool();
            }
            _gestureLandmarkRenderer?.Dispose();
            _gestureLandmarkRenderer = null;
            LatestGestureResult = null;
            _gestureRecognizeCallCount = 0;
            _gestureRecognizeResultCount = 0;
            _nextGestureRecognizeTime = 0d;
            _nextGestureSubmissionLogTime = 0d;
            _nextGestureResultLogTime = 0d;
            _nextGesturePerformanceTextTime = 0f;
            _lastGestureLiveTimestampMilliseconds = -1;
            _lastGestureCameraRotation = int.MinValue;
            _gestureRecognitionFailed = false;
            IsInitialized = false;
            Debug.Log($"{LogTag} Resources disposed.");
        }

        /// <summary>
        /// The field is cleared before Dispose, so an in-flight submission comparing pools sees a
        /// mismatch and abandons its frame.
        /// </summary>
        private void DisposeGestureTextureFramePool()
        {
            var framePool = _gestureTextureFramePool;
            _gestureTextureFramePool = null;
            framePool?.Dispose();
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(MediaPipeCameraGestureSession));
            }
        }

        /// <summary>
        /// Pairs the live-stream timestamp sent to the recognizer with the stopwatch tick at which
        /// the submission began, used to compute result latency.
        /// </summary>
        private readonly struct GestureLiveSubmission
        {
            public GestureLiveSubmission(long timestampMilliseconds, long startedAtStopwatchTicks)
            {
                TimestampMilliseconds = timestampMilliseconds;
                StartedAtStopwatchTicks = startedAtStopwatchTicks;
            }

            public long TimestampMilliseconds { get; }
            public long StartedAtStopwatchTicks { get; }
        }
    }
}
