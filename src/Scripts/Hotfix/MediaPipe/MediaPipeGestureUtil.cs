/*
 * Runs MediaPipe hand gesture recognition on camera frames supplied by a caller and hands each
 * result back through a result callback. The device tier is checked first, then InitializeAsync
 * loads the model bytes and, on iOS and Android, MediaPipe's GPU resources before creating a
 * live-stream recognizer. StartRecognition hooks the app's late-update event, and each late update
 * then delivers finished results and submits at most one new frame at about 15 per second.
 * Recognizer callbacks only queue results under a lock, and the late update drains that queue, so
 * the result callback always runs from the late-update path. Calls must go InitializeAsync,
 * StartRecognition, then StopRecognition or Dispose, and every public member except Dispose and
 * the properties throws once disposed.
 */
using System;
using System.Diagnostics;
using Cysharp.Threading.Tasks;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix.MediaPipe
{
    /// <summary>
    /// Camera frame adapter for MediaPipe hand gesture tracking.
    /// </summary>
    internal sealed class MediaPipeGestureUtil : IDisposable
    {
        public const string DefaultModelAssetPath = "ai/mediapipe/gesture_recognizer.bytes";

        private const string LogTag = "[MediaPipe][MediaPipeGestureUtil]";

        private const float GestureRecognizeTargetFps = 15f;
        /// <summary>
        /// About 0.0667 seconds between submissions; TryTakeRecognitionSlot advances its schedule
        /// in whole multiples of this.
        /// </summary>
        private const float GestureRecognizeIntervalSeconds = 1f / GestureRecognizeTargetFps;
        /// <summary>
        /// Caps how many submitted frames may await a recognizer result at once; SubmitNextImage
        /// skips the frame when four are outstanding.
        /// </summary>
        private const int GestureLiveStreamBufferCount = 4;
        private const float GestureGpuInitializationTimeoutSeconds = 15f;
        private const int RequiredGraphicsShaderLevel = 45;
        /// <summary>
        /// Stopwatch ticks are converted to seconds for the submission schedule and to milliseconds
        /// for live-stream timestamps and the cost measurement.
        /// </summary>
        private static readonly double GestureStopwatchTicksToSeconds =
            1d / System.Diagnostics.Stopwatch.Frequency;
        private static readonly double GestureStopwatchTicksToMilliseconds =
            1_000d / System.Diagnostics.Stopwatch.Frequency;

        // Android and GPU drivers commonly under-report local physical RAM.
        // A tolerance avoids assigning an otherwise high-tier device to Medium.
        private const int MemoryReportingToleranceMegabytes = 656;
        
        // Windows thresholds. Windows reports both system RAM and dedicated GPU VRAM.
        private const int DesktopMediumSystemMemoryMegabytes = 16 * 1024;
        /// <summary>
        /// Desktop memory thresholds are shared by the Windows and macOS checks, and
        /// HasSystemMemory adds the tolerance before comparing against them.
        /// </summary>
        private const int DesktopHighSystemMemoryMegabytes = 32 * 1024;
        /// <summary>
        /// VRAM thresholds apply only in the Windows check; macOS checks only memory and
        /// processors.
        /// </summary>
        private const int WindowsMediumGraphicsMemoryMegabytes = 6 * 1024;
        private const int WindowsHighGraphicsMemoryMegabytes = 12 * 1024;

        private const int DesktopMediumProcessorCount = 16;
        private const int DesktopHighProcessorCount = 32;
        private const int DesktopMacMediumProcessorCount = 10;
        private const int DesktopMacHighProcessorCount = 16;

        private const int IosMediumSystemMemoryMegabytes = 6 * 1024;
        private const int IosHighSystemMemoryMegabytes = 8 * 1024;
        private const int IosMediumProcessorCount = 6;
        private const int IosHighProcessorCount = 8;

        /// <summary>
        /// The Android high tier reuses the medium processor count but requires strictly more than
        /// it, so 9 or more processors.
        /// </summary>
        private const int AndroidMediumSystemMemoryMegabytes = 8 * 1024;
        private const int AndroidHighSystemMemoryMegabytes = 10 * 1024;
        private const int AndroidMediumProcessorCount = 8;

        private readonly string _modelAssetPath;
        /// <summary>
        /// Always 0, 90, 180 or 270 after NormalizeRotationDegrees, and passed with every submitted
        /// frame.
        /// </summary>
        private int _rotationDegrees;

        private Func<Texture2D> _imageCallback;
        private Action<MediaPipeGestureFrameResult> _resultCallback;

        private AssetLoader _modelLoader;
        private MediaPipeGestureRecognizer _recognizer;
        /// <summary>
        /// Realtime second at or after which the next frame may be submitted; reset to 0 when
        /// recognition stops.
        /// </summary>
        private double _nextRecognizeTime;
        /// <summary>
        /// Last timestamp handed out for a submission; -1 before any, and each new timestamp must
        /// be larger so the live stream sees strictly increasing values.
        /// </summary>
        private long _lastLiveTimestampMilliseconds;
        /// <summary>
        /// Results stamped earlier than this belong to a previous recognition run and are dropped
        /// by HandleLiveStreamResult.
        /// </summary>
        private long _minimumAcceptedTimestampMilliseconds;
        /// <summary>
        /// Guarded by _liveStreamLock; while false, results are ignored, pending results are not
        /// delivered and no new submission can be registered.
        /// </summary>
        private bool _acceptLiveStreamResults;
        /// <summary>
        /// Set when the platform or device is unsupported, on initialization failure and on
        /// Dispose; pending async loading checks it after each await and abandons the work.
        /// </summary>
        private bool _stopped;
        /// <summary>
        /// Set after a submission throws so the late update stops trying; StartRecognition clears
        /// it.
        /// </summary>
        private bool _recognitionFailed;
        private bool _disposed;

        private readonly object _liveStreamLock = new object();
        /// <summary>
        /// Timestamps of frames sent to the recognizer but not yet answered, in submission order,
        /// so values only grow from front to back.
        /// </summary>
        private readonly System.Collections.Generic.Queue<long> _liveSubmissions =
            new System.Collections.Generic.Queue<long>();
        /// <summary>
        /// Results received from the recognizer that wait for the next late update to be delivered.
        /// </summary>
        private readonly System.Collections.Generic.Queue<MediaPipeGestureFrameResult>
            _pendingResults = new System.Collections.Generic.Queue<MediaPipeGestureFrameResult>();

        /// <summary>
        /// Declaration order matters because IsSupportedDevice compares levels with &gt;=, so
        /// Unsupported and Low both fail the check.
        /// </summary>
        private enum DeviceLevel
        {
            Unsupported,
            Low,
            Medium,
            High
        }

        /// <summary>
        /// Creates a MediaPipe gesture recognition data source.
        /// </summary>
        public MediaPipeGestureUtil(Func<Texture2D> imageCallback,
            Action<MediaPipeGestureFrameResult> resultCallback,
            int videoRotationAngle,
            string modelAssetPath = DefaultModelAssetPath)
        {
            // Both callbacks are required; a null one throws immediately rather than failing later
            // on the update loop.
            _imageCallback = imageCallback ?? throw new ArgumentNullException(nameof(imageCallback));
            _resultCallback = resultCallback ?? throw new ArgumentNullException(nameof(resultCallback));
            _rotationDegrees = NormalizeRotationDegrees(videoRotationAngle);
            // An empty or whitespace path falls back to the default model asset.
            _modelAssetPath = string.IsNullOrWhiteSpace(modelAssetPath)
                ? DefaultModelAssetPath
                : modelAssetPath;
        }

        /// <summary>
        /// Latest successful MediaPipe gesture result.
        /// </summary>
        public MediaPipeGestureFrameResult LatestGestureResult { get; private set; }

        /// <summary>
        /// Whether MediaPipe has completed initialization and can recognize gestures.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Whether the Unity update loop is actively submitting camera frames.
        /// </summary>
        public bool IsRecognizing { get; private set; }

        /// <summary>
        /// Whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// Time from submitting a frame to receiving MediaPipe's callback, in milliseconds.
        /// </summary>
        public float LastDetectCostMs { get; private set; }

        /// <summary>
        /// Whether MediaPipe gesture recognition is available on the current platform.
        /// </summary>
        private static bool IsSupportedPlatform
        {
            get { return MediaPipeGestureRecognizer.IsSupportedPlatform; }
        }

        /// <summary>
        /// Whether the current Windows, macOS, iOS, or Android device reaches at least the medium tier.
        /// </summary>
        private static bool IsSupportedDevice
        {
            // GetDeviceLevel is recomputed on every read, which also re-logs the hardware figures
            // each time.
            get { return IsSupportedPlatform && GetDeviceLevel() >= DeviceLevel.Medium; }
        }

        public static bool IsSupportLocalGesture
        {
            get { return IsSupportedPlatform && IsSupportedDevice; }
        }

        public void StartRecognition()
        {
            ThrowIfDisposed();
            // Requires InitializeAsync to have completed; on an unsupported device initialization
            // returns without setting IsInitialized, so this throws there.
            if (!IsInitialized || _recognizer == null)
            {
                throw new InvalidOperationException(
                    "Gesture recognition must be initialized before it can be started.");
            }

            // A second start while running is a no-op and does not reset the stream state.
            if (IsRecognizing)
            {
                return;
            }

            // Must run before the lock block below because the returned value becomes the minimum
            // accepted result timestamp, which filters late results from an earlier run.
            var timestampMilliseconds = NextRecognitionStartTimestampMilliseconds();
            lock (_liveStreamLock)
            {
                _liveSubmissions.Clear();
                _pendingResults.Clear();
                _minimumAcceptedTimestampMilliseconds = timestampMilliseconds;
                _acceptLiveStreamResults = true;
            }

            LatestGestureResult = null;
            _recognitionFailed = false;
            // The first frame becomes eligible on the very next late update.
            _nextRecognizeTime = GetRealtimeSeconds();
            IsRecognizing = true;
            // Removing before adding keeps exactly one subscription even if a previous unsubscribe
            // was skipped.
            AppModule.onLateUpdate -= HandleLateUpdate;
            AppModule.onLateUpdate += HandleLateUpdate;
        }

        /// <summary>
        /// Stops frame submission while retaining the loaded recognizer resources.
        /// </summary>
        public void StopRecognition()
        {
            ThrowIfDisposed();
            StopRecognitionInternal();
        }

        /// <summary>
        /// Updates the clockwise rotation required to make tracked points upright.
        /// </summary>
        public void SetVideoRotationAngle(int videoRotationAngle)
        {
            ThrowIfDisposed();
            _rotationDegrees = NormalizeRotationDegrees(videoRotationAngle);
        }

        /// <summary>
        /// Whether the current platform will run the hand gesture model on the GPU.
        /// Only iOS and Android use the GPU.
        /// </summary>
        public static bool ShouldUseGpu
        {
            get
            {
                return UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer
                    || UnityEngine.Application.platform == RuntimePlatform.Android;
            }
        }

        /// <summary>
        /// Loads the model and creates the native MediaPipe recognizer.
        /// </summary>
        public async FSTask InitializeAsync()
        {
            ThrowIfDisposed();
            if (IsInitialized)
            {
                return;
            }

            // Both unsupported branches mark the instance stopped and return without throwing,
            // leaving IsInitialized false.
            if (!IsSupportedPlatform)
            {
                _stopped = true;
                LatestGestureResult = null;
                Debug.Log($"{LogTag} Gesture recognition is disabled on 32-bit processes.");
                return;
            }

            if (!IsSupportedDevice)
            {
                _stopped = true;
                LatestGestureResult = null;
                Debug.Log($"{LogTag} Gesture recognition is enabled only on medium- and high-tier Windows, macOS, iOS, and Android devices.");
                return;
            }

            _stopped = false;
            _recognitionFailed = false;
            // Resets the timestamp sequence so the first live timestamp comes straight from the
            // stopwatch.
            _lastLiveTimestampMilliseconds = -1;
            LatestGestureResult = null;

            try
            {
                await LoadRecognizerAsync();
                // Dispose during the load sets _stopped, so the load returns early and
                // initialization is not marked complete.
                if (_stopped || _recognizer == null)
                {
                    return;
                }

                IsInitialized = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Errors are logged only if nothing stopped the instance meanwhile; the resources
                // are released either way so a later InitializeAsync starts from a clean state.
                if (!_stopped)
                {
                    Debug.LogError($"{LogTag} Failed to initialize gesture recognition: {exception}");
                }

                _stopped = true;
                DisposeResources();
            }
        }

        /// <summary>
        /// Stops recognition and releases all MediaPipe native resources.
        /// </summary>
        public void Dispose()
        {
            // Idempotent: repeated calls return here.
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            _stopped = true;
            IsInitialized = false;
            DisposeResources();
            // Clearing the callbacks makes any result still drained afterward skip the callback in
            // ConsumeLiveStreamResults.
            _imageCallback = null;
            _resultCallback = null;
        }

        /// <summary>
        /// Asynchronously loads the raw model bytes and creates native recognizer resources.
        /// </summary>
        private async FSTask LoadRecognizerAsync()
        {
            var modelLoader = AssetLoader.StartLoad(
                _modelAssetPath,
                null,
                true,
                false);
            Debug.LogFormat("tester--- 摄像头 media pipe load model {0}", _modelAssetPath);
            // Kept in a field so DisposeResources can release the loader if disposal happens while
            // the load is awaited.
            _modelLoader = modelLoader;
            try
            {
                var modelAsset =
                    await modelLoader.WaitForCompletion() as TextAsset;

                // Checked after every await because Dispose or a failure may have run while this
                // method was suspended.
                if (_stopped)
                {
                    return;
                }

                if (modelAsset == null)
                {
                    throw new InvalidOperationException(
                        $"Failed to load MediaPipe model: {_modelAssetPath}");
                }

                // GPU setup happens only for iOS and Android, and must finish before the
                // recognizer is created with UseGpu set.
                var useGpu = ShouldUseGpu;
                if (useGpu)
                {
                    await EnsureGpuResourcesAsync();
                    if (_stopped)
                    {
                        return;
                    }
                }

                // Live-stream mode with one hand; detection, presence and tracking need 0.4
                // confidence and gestures need 0.5.
                _recognizer = MediaPipeGestureRecognizer.Create(
                    modelAsset,
                    new MediaPipeGestureRecognizerConfig
                    {
                        RunningMode = MediaPipeGestureRunningMode.LiveStream,
                        NumHands = 1,
                        UseGpu = useGpu,
                        MinHandDetectionConfidence = 0.4f,
                        MinHandPresenceConfidence = 0.4f,
                        MinTrackingConfidence = 0.4f,
                        MinGestureConfidence = 0.5f
                    });

                InitializeLiveStream();
            }
            finally
            {
                // Releases only if the field still holds this loader; if DisposeResources already
                // took and released it, the field is null and no second release happens.
                if (_modelLoader == modelLoader)
                {
                    _modelLoader = null;
                    modelLoader.Release();
                }
            }
        }

        /// <summary>
        /// Initializes Mediapipe's native GPU resources on Unity's main thread.
        /// </summary>
        private static async FSTask EnsureGpuResourcesAsync()
        {
            // GPU setup is shared native state, so it is started only when not already available.
            if (!Mediapipe.Unity.GpuManager.IsInitialized ||
                Mediapipe.Unity.GpuManager.GpuResources == null)
            {
                // Initialization runs as a coroutine, and the loop below polls it once per update
                // until it reports ready or 15 realtime seconds pass.
                MonoSingleton<AsyncCoroutineRunner>.Instance.StartCoroutine(
                    Mediapipe.Unity.GpuManager.Initialize());
                var deadline = Time.realtimeSinceStartup + GestureGpuInitializationTimeoutSeconds;
                while (!Mediapipe.Unity.GpuManager.IsInitialized &&
                    Time.realtimeSinceStartup < deadline)
                {
                    await new WaitForUpdate().AsTask();
                }
            }

            // Checked again after the wait so both a timeout and a run that finished without GPU
            // resources end in the exception.
            if (!Mediapipe.Unity.GpuManager.IsInitialized ||
                Mediapipe.Unity.GpuManager.GpuResources == null)
            {
                throw new InvalidOperationException(
                    $"MediaPipe GPU resources failed to initialize within {GestureGpuInitializationTimeoutSeconds:F0} seconds.");
            }
        }

        /// <summary>
        /// Subscribes to recognizer completion callbacks.
        /// </summary>
        private void InitializeLiveStream()
        {
            // Removing first prevents double subscription if this runs again on the same
            // recognizer.
            _recognizer.LiveStreamResultReceived -= HandleLiveStreamResult;
            _recognizer.LiveStreamResultReceived += HandleLiveStreamResult;

            lock (_liveStreamLock)
            {
                _liveSubmissions.Clear();
                _pendingResults.Clear();
                // Results stay rejected until StartRecognition opens the stream, so nothing is
                // accepted between initialization and the first start.
                _acceptLiveStreamResults = false;
            }
        }

        private static double GetRealtimeSeconds()
        {
            return Stopwatch.GetTimestamp() * GestureStopwatchTicksToSeconds;
        }

        /// <summary>
        /// Picks the first timestamp of a new run: the current stopwatch millisecond, or one past
        /// the last issued value if the clock has not moved beyond it.
        /// </summary>
        private long NextRecognitionStartTimestampMilliseconds()
        {
            var timestamp = (long)(Stopwatch.GetTimestamp() * GestureStopwatchTicksToMilliseconds);
            if (timestamp <= _lastLiveTimestampMilliseconds)
            {
                timestamp = _lastLiveTimestampMilliseconds + 1;
            }

            // The first submitted frame may reuse exactly this timestamp.
            _lastLiveTimestampMilliseconds = timestamp - 1;
            return timestamp;
        }

        private static DeviceLevel GetDeviceLevel()
        {
            Debug.LogFormat("机器性能评估(shader)：SystemInfo.supportsComputeShaders={0}; SystemInfo.graphicsShaderLevel={1}(need over {2})",
                SystemInfo.supportsComputeShaders,
                SystemInfo.graphicsShaderLevel,
                RequiredGraphicsShaderLevel);
            // Any platform without compute shaders or below shader level 45 is rated Low before
            // the per-platform checks run.
            if (!SystemInfo.supportsComputeShaders ||
                SystemInfo.graphicsShaderLevel < RequiredGraphicsShaderLevel)
            {
                return DeviceLevel.Low;
            }

            switch (UnityEngine.Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return GetWindowsDeviceLevel();
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return GetMacDeviceLevel();
                case RuntimePlatform.IPhonePlayer:
                    return GetIosDeviceLevel();
                case RuntimePlatform.Android:
                    return GetAndroidDeviceLevel();
                // Platforms not listed are Unsupported, which IsSupportedDevice treats the same as
                // Low.
                default:
                    return DeviceLevel.Unsupported;
            }
        }

        private static DeviceLevel GetWindowsDeviceLevel()
        {
            Debug.LogFormat("机器性能评估(win)：SystemInfo.systemMemorySize={0}; SystemInfo.processorCount={1}; SystemInfo.graphicsMemorySize={2}",
                SystemInfo.systemMemorySize, SystemInfo.processorCount, SystemInfo.graphicsMemorySize);
            Debug.LogFormat("机器性能评估(win)：systemMemorySize: {0}-{1}-low", DesktopHighSystemMemoryMegabytes, DesktopMediumSystemMemoryMegabytes);
            // Windows must meet memory, processor count and VRAM together for a tier. Example:
            // 16,200 MB reported RAM, 16 processors and 8 GB VRAM miss High but reach Medium,
            // since 16,200 + 656 is at least 16,384.
            if (HasSystemMemory(DesktopHighSystemMemoryMegabytes) &&
                SystemInfo.processorCount >= DesktopHighProcessorCount &&
                SystemInfo.graphicsMemorySize >= WindowsHighGraphicsMemoryMegabytes)
            {
                return DeviceLevel.High;
            }

            if (HasSystemMemory(DesktopMediumSystemMemoryMegabytes) &&
                SystemInfo.processorCount >= DesktopMediumProcessorCount &&
                SystemInfo.graphicsMemorySize >= WindowsMediumGraphicsMemoryMegabytes)
            {
                return DeviceLevel.Medium;
            }

            return DeviceLevel.Low;
        }

        private static DeviceLevel GetMacDeviceLevel()
        {
            Debug.LogFormat("机器性能评估(mac)：SystemInfo.systemMemorySize={0}; SystemInfo.processorCount={1};",
                SystemInfo.systemMemorySize, SystemInfo.processorCount);
            if (HasSystemMemory(DesktopHighSystemMemoryMegabytes) &&
                SystemInfo.processorCount >= DesktopMacHighProcessorCount)
            {
                return DeviceLevel.High;
            }

            if (HasSystemMemory(DesktopMediumSystemMemoryMegabytes) &&
                SystemInfo.processorCount >= DesktopMacMediumProcessorCount)
            {
                return DeviceLevel.Medium;
            }

            return DeviceLevel.Low;
        }

        private static DeviceLevel GetIosDeviceLevel()
        {
            Debug.LogFormat("机器性能评估(ios)：SystemInfo.systemMemorySize={0}; SystemInfo.processorCount={1};",
                SystemInfo.systemMemorySize, SystemInfo.processorCount);
            if (HasSystemMemory(IosHighSystemMemoryMegabytes) &&
                SystemInfo.processorCount >= IosHighProcessorCount)
            {
                return DeviceLevel.High;
            }

            if (HasSystemMemory(IosMediumSystemMemoryMegabytes) &&
                SystemInfo.processorCount >= IosMediumProcessorCount)
            {
                return DeviceLevel.Medium;
            }

            return DeviceLevel.Low;
        }

        private static DeviceLevel GetAndroidDeviceLevel()
        {
            Debug.LogFormat("机器性能评估(android)：SystemInfo.systemMemorySize={0}; SystemInfo.processorCount={1};",
                SystemInfo.systemMemorySize, SystemInfo.processorCount);
            // Example: 7,600 MB reported RAM plus the 656 MB tolerance is 8,256, which meets the
            // 8,192 MB medium threshold with 8 processors but stays below high.
            if (HasSystemMemory(AndroidHighSystemMemoryMegabytes) &&
                SystemInfo.processorCount > AndroidMediumProcessorCount)
            {
                return DeviceLevel.High;
            }

            if (HasSystemMemory(AndroidMediumSystemMemoryMegabytes) &&
                SystemInfo.processorCount >= AndroidMediumProcessorCount)
            {
                return DeviceLevel.Medium;
            }

            return DeviceLevel.Low;
        }

        private static bool HasSystemMemory(int requiredMegabytes)
        {
            // A zero or negative report never passes; otherwise the tolerance is added before
            // comparing, so a device reporting 656 MB below a threshold still meets it.
            return SystemInfo.systemMemorySize > 0 &&
                SystemInfo.systemMemorySize + MemoryReportingToleranceMegabytes >= requiredMegabytes;
        }

        private static int NormalizeRotationDegrees(int videoRotationAngle)
        {
            // Only multiples of 90 are accepted, and others throw.
            if (videoRotationAngle % 90 != 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(videoRotationAngle),
                    videoRotationAngle,
                    "MediaPipe rotation must be a multiple of 90 degrees.");
            }

            // C# remainder keeps the sign, so negatives are shifted into range: -90 becomes 270,
            // 450 becomes 90 and -360 becomes 0.
            var normalized = videoRotationAngle % 360;
            return normalized < 0 ? normalized + 360 : normalized;
        }

        /// <summary>
        /// Returns a strictly increasing timestamp in milliseconds.
        /// </summary>
        private long NextLiveTimestampMilliseconds()
        {
            var timestamp = (long)(Stopwatch.GetTimestamp() * GestureStopwatchTicksToMilliseconds);
            if (timestamp <= _lastLiveTimestampMilliseconds)
            {
                timestamp = _lastLiveTimestampMilliseconds + 1;
            }

            _lastLiveTimestampMilliseconds = timestamp;
            return timestamp;
        }

        /// <summary>
        /// Delivers completed results and submits the next frame on the Unity update cadence.
        /// </summary>
        private void HandleLateUpdate()
        {
            // The handler may still fire once after stopping, so both flags are rechecked here.
            if (_stopped || !IsRecognizing)
            {
                return;
            }

            // Results are delivered before the failure check so anything already queued still
            // reaches the callback.
            ConsumeLiveStreamResults();
            if (_recognitionFailed || _recognizer == null)
            {
                return;
            }

            var realtimeSeconds = GetRealtimeSeconds();
            if (!TryTakeRecognitionSlot(realtimeSeconds))
            {
                return;
            }

            SubmitNextImage();
        }

        /// <summary>
        /// Advances the fixed-interval gate without submitting backlog frames after a Unity hitch.
        /// </summary>
        private bool TryTakeRecognitionSlot(double realtimeSeconds)
        {
            if (realtimeSeconds < _nextRecognizeTime)
            {
                return false;
            }

            var missedIntervals = (int)Math.Floor(
                (realtimeSeconds - _nextRecognizeTime) / GestureRecognizeIntervalSeconds);
            _nextRecognizeTime += (missedIntervals + 1) * GestureRecognizeIntervalSeconds;
            return true;
        }

        private void SubmitNextImage()
        {
            // Checked before capturing so the image callback is not invoked when four frames
            // already await results or the stream is closed.
            if (!HasLiveSubmissionCapacity())
            {
                return;
            }

            long submittedTimestampMilliseconds = -1;
            var submissionRegistered = false;
            try
            {
                var capturedImage = _imageCallback();
                if (capturedImage == null)
                {
                    // A null frame skips this slot without consuming a timestamp; the next slot
                    // tries again.
                    return;
                }

                // The recognizer is copied to a local because Dispose can null the field.
                var recognizer = _recognizer;
                if (_stopped || recognizer == null)
                {
                    return;
                }

                submittedTimestampMilliseconds = NextLiveTimestampMilliseconds();
                // Registered before sending so a result that arrives quickly finds its submission
                // in the queue; otherwise the entry would linger and keep taking a capacity slot.
                RegisterLiveSubmission(submittedTimestampMilliseconds);
                submissionRegistered = true;
                recognizer.SendLiveStream(
                    capturedImage,
                    submittedTimestampMilliseconds,
                    _rotationDegrees);
            }
            catch (Exception exception)
            {
                if (submissionRegistered)
                {
                    // Removes the entry registered above so a failed send does not occupy capacity
                    // or skew the cost measurement.
                    CancelLiveSubmission(submittedTimestampMilliseconds);
                }

                // Exceptions caused by a stop or disposal happening meanwhile are ignored
                // silently.
                if (_stopped)
                {
                    return;
                }

                Debug.LogError($"{LogTag} Gesture recognition stopped: {exception}");
                StopRecognitionInternal();
                // Set after StopRecognitionInternal because that method clears the flag.
                _recognitionFailed = true;
            }
        }

        private bool HasLiveSubmissionCapacity()
        {
            lock (_liveStreamLock)
            {
                return _acceptLiveStreamResults &&
                    _liveSubmissions.Count < GestureLiveStreamBufferCount;
            }
        }

        private void RegisterLiveSubmission(long timestampMilliseconds)
        {
            lock (_liveStreamLock)
            {
                if (!_acceptLiveStreamResults)
                {
                    throw new InvalidOperationException(
                        "Gesture live stream is no longer accepting frames.");
                }

                _liveSubmissions.Enqueue(timestampMilliseconds);
            }
        }

        /// <summary>
        /// Rotates the queue once, dropping every entry equal to the timestamp and re-enqueueing
        /// the others, so the remaining order stays unchanged.
        /// </summary>
        private void CancelLiveSubmission(long timestampMilliseconds)
        {
            lock (_liveStreamLock)
            {
                var submissionCount = _liveSubmissions.Count;
                for (var index = 0; index < submissionCount; index++)
                {
                    var submittedTimestamp = _liveSubmissions.Dequeue();
                    if (submittedTimestamp != timestampMilliseconds)
                    {
                        _liveSubmissions.Enqueue(submittedTimestamp);
                    }
                }
            }
        }

        /// <summary>
        /// Called by the recognizer on whatever thread it uses, so all shared state here goes
        /// through the lock and delivery is left to the next late update.
        /// </summary>
        private void HandleLiveStreamResult(MediaPipeGestureFrameResult result)
        {
            lock (_liveStreamLock)
            {
                // Rejects results while the stream is closed and stale results from before the
                // current StartRecognition.
                if (!_acceptLiveStreamResults ||
                    result.TimestampMilliseconds < _minimumAcceptedTimestampMilliseconds)
                {
                    return;
                }

                // Drop every submission up to the result's timestamp and measure the cost
                // against the latest one of them.
                var submittedTimestamp = -1L;
                while (_liveSubmissions.Count > 0 &&
                    _liveSubmissions.Peek() <= result.TimestampMilliseconds)
                {
                    submittedTimestamp = _liveSubmissions.Dequeue();
                }

                // If no submission was matched, the value stays -1 and the previous cost is kept.
                // Example: submissions 100, 167 and 233 with a result stamped 167 remove the first
                // two and measure against 167.
                if (submittedTimestamp > 0)
                {
                    LastDetectCostMs = (float)(Stopwatch.GetTimestamp() * GestureStopwatchTicksToMilliseconds -
                        submittedTimestamp);
                }

                _pendingResults.Enqueue(result);
            }
        }

        private void ConsumeLiveStreamResults()
        {
            // Drains every queued result, taking the lock only to dequeue one at a time so the
            // callback runs outside it.
            while (true)
            {
                MediaPipeGestureFrameResult result;
                lock (_liveStreamLock)
                {
                    // If the callback stops recognition, the stream closes and the loop ends on
                    // its next pass.
                    if (!_acceptLiveStreamResults || _pendingResults.Count == 0)
                    {
                        return;
                    }

                    result = _pendingResults.Dequeue();
                }

                // Set before invoking the callback, so the property reflects the result even when
                // the callback is gone or throws.
                LatestGestureResult = result;

                var callback = _resultCallback;
                if (callback == null)
                {
                    continue;
                }

                try
                {
                    callback(result);
                }
                catch (Exception exception)
                {
                    // A throwing callback is logged and the remaining results are still delivered.
                    Debug.LogException(exception);
                }
            }
        }

        private void DisposeResources()
        {
            // Stopping first unhooks the late update and closes the stream, so no submission or
            // delivery runs while the recognizer is torn down.
            StopRecognitionInternal();

            var modelLoader = _modelLoader;
            _modelLoader = null;
            modelLoader?.Release();

            if (_recognizer != null)
            {
                // Unsubscribing before disposing keeps callbacks raised during teardown from
                // reaching this instance.
                _recognizer.LiveStreamResultReceived -= HandleLiveStreamResult;
                _recognizer.Dispose();
            }

            _recognizer = null;
            LatestGestureResult = null;
            _lastLiveTimestampMilliseconds = -1;
            _minimumAcceptedTimestampMilliseconds = 0;
            _recognitionFailed = false;
            IsInitialized = false;
        }

        /// <summary>
        /// Unlike DisposeResources, the recognizer and model stay loaded, so StartRecognition can
        /// resume without reinitializing.
        /// </summary>
        private void StopRecognitionInternal()
        {
            AppModule.onLateUpdate -= HandleLateUpdate;
            IsRecognizing = false;

            lock (_liveStreamLock)
            {
                _acceptLiveStreamResults = false;
                _liveSubmissions.Clear();
                _pendingResults.Clear();
            }

            // Resetting the schedule means nothing carries over; StartRecognition sets a fresh
            // time before subscribing again.
            _nextRecognizeTime = 0;
            _recognitionFailed = false;
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(MediaPipeGestureUtil));
            }
        }
    }
}
