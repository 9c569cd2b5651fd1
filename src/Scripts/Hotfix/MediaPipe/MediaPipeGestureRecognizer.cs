/*
 * Wraps a MediaPipe gesture recognizer so Unity code can pass in readable textures, or MediaPipe
 * images, and get back plain per-hand results. The factories check the platform and model input,
 * then the private constructor validates the config, builds the MediaPipe options and creates the
 * native recognizer. Image and Video modes use the synchronous Recognize, which returns a frame
 * result directly. LiveStream mode uses SendLiveStream, and its results arrive later through
 * OnLiveStreamResult and the LiveStreamResultReceived event. Every send and Dispose runs under one
 * lock that also guards a shared timestamp counter, which keeps frame timestamps strictly
 * increasing. ConvertResult copies the landmarks into Vector3 arrays and keeps the first
 * handedness and gesture category for each hand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Mediapipe;
using Mediapipe.Tasks.Components.Containers;
using Mediapipe.Tasks.Core;
using Mediapipe.Tasks.Vision.Core;
using Mediapipe.Tasks.Vision.GestureRecognizer;
using Mediapipe.Unity;
using UnityEngine;
using Landmark = Mediapipe.Tasks.Components.Containers.Landmark;
using NormalizedLandmark = Mediapipe.Tasks.Components.Containers.NormalizedLandmark;

namespace Scripts.Hotfix.MediaPipe
{
    /// <summary>
    /// Settings are read once, when the recognizer is constructed, and ValidateConfig checks them
    /// there. NumHands must be at least 1, MaxGestureResults must be at least -1, and every
    /// confidence must lie in [0, 1]. The allow list and deny list cannot both be non-empty.
    /// </summary>
    public sealed class MediaPipeGestureRecognizerConfig
    {
        public MediaPipeGestureRunningMode RunningMode { get; set; } = MediaPipeGestureRunningMode.Video;
        public int NumHands { get; set; } = 1;
        public float MinHandDetectionConfidence { get; set; } = 0.5f;
        public float MinHandPresenceConfidence { get; set; } = 0.5f;
        public float MinTrackingConfidence { get; set; } = 0.5f;
        public float MinGestureConfidence { get; set; } = 0.5f;
        /// <summary>
        /// A value of 0 means no canned-gesture classifier options are passed at all, so
        /// MinGestureConfidence and both gesture lists are then ignored. A value of -1 passes
        /// validation and is forwarded unchanged.
        /// </summary>
        public int MaxGestureResults { get; set; } = 1;
        /// <summary>
        /// When true, the GPU delegate is chosen and GpuManager.GpuResources must already exist,
        /// otherwise construction throws.
        /// </summary>
        public bool UseGpu { get; set; }
        /// <summary>
        /// Copied at construction, so later edits to this list have no effect on a running
        /// recognizer. An empty list is sent to MediaPipe as null, the same as no list.
        /// </summary>
        public List<string> GestureAllowlist { get; set; }
        public List<string> GestureDenylist { get; set; }
    }

    /// <summary>
    /// Per-hand data for one frame. The setters are internal, so only ConvertResult fills these
    /// values. Fields that have no matching classification keep their defaults: empty strings and
    /// zero scores.
    /// </summary>
    public sealed class MediaPipeHandGestureResult
    {
        public int HandIndex { get; internal set; }
        public MediaPipeHandedness Handedness { get; internal set; }
        public string HandednessName { get; internal set; } = string.Empty;
        public float HandednessScore { get; internal set; }
        public string Gesture { get; internal set; } = string.Empty;
        public float GestureScore { get; internal set; }
        /// <summary>
        /// Holds the x, y and z values copied straight from MediaPipe. The array is empty when the
        /// hand has no landmark list.
        /// </summary>
        public Vector3[] NormalizedLandmarks { get; internal set; } = new Vector3[0];
        public Vector3[] WorldLandmarks { get; internal set; } = new Vector3[0];
        public bool Has21Landmarks => NormalizedLandmarks != null && NormalizedLandmarks.Length == 21;

        /// <summary>
        /// Uses the enum's integer value as the array index. It returns false with a zero vector
        /// when the index falls outside the array, for example on a hand with an empty landmark
        /// array.
        /// </summary>
        public bool TryGetNormalizedLandmark(MediaPipeHandLandmark landmark, out Vector3 point)
        {
            int index = (int)landmark;
            if (NormalizedLandmarks != null && index >= 0 && index < NormalizedLandmarks.Length)
            {
                point = NormalizedLandmarks[index];
                return true;
            }

            point = default;
            return false;
        }

        /// <summary>
        /// Scales the normalized x and y by the image size and drops z. With x=0.25, y=0.2 on a
        /// 640x480 image and default flags, the result is (160, 384), because y becomes
        /// (1-0.2)*480. With mirrorX also set, x becomes (1-0.25)*640=480. It fails on any
        /// non-positive dimension.
        /// </summary>
        public bool TryGetPixelPoint(
            MediaPipeHandLandmark landmark,
            int imageWidth,
            int imageHeight,
            out Vector2 point,
            bool invertYForUnity = true,
            bool mirrorX = false)
        {
            if (!TryGetNormalizedLandmark(landmark, out Vector3 normalized) || imageWidth <= 0 || imageHeight <= 0)
            {
                point = default;
                return false;
            }

            float x = mirrorX ? 1f - normalized.x : normalized.x;
            // Flipping swaps the 0 and 1 ends of the y axis, so the result counts pixels from the
            // opposite image edge to the one MediaPipe's normalized y counts from.
            float y = invertYForUnity ? 1f - normalized.y : normalized.y;
            point = new Vector2(x * imageWidth, y * imageHeight);
            return true;
        }
    }

    public sealed class MediaPipeGestureFrameResult
    {
        private readonly List<MediaPipeHandGestureResult> _hands;

        /// <summary>
        /// Capacity is the frame's hand count, so adding each hand never grows the list.
        /// </summary>
        internal MediaPipeGestureFrameResult(long timestampMilliseconds, int capacity)
        {
            TimestampMilliseconds = timestampMilliseconds;
            _hands = new List<MediaPipeHandGestureResult>(capacity);
        }

        public long TimestampMilliseconds { get; }
        public IReadOnlyList<MediaPipeHandGestureResult> Hands => _hands;
        public bool HasHands => _hands.Count > 0;

        internal void Add(MediaPipeHandGestureResult hand)
        {
            _hands.Add(hand);
        }
    }

    /// <summary>
    /// MediaPipe GestureRecognizer Unity 封装。
    /// </summary>
    internal sealed class MediaPipeGestureRecognizer : IDisposable
    {
        /// <summary>
        /// Set to null by Dispose. ThrowIfDisposed checks this field as well as _disposed.
        /// </summary>
        private GestureRecognizer _recognizer;
        private readonly MediaPipeGestureRunningMode _runningMode;
        private bool _disposed;
        /// <summary>
        /// Starts at -1, so a first timestamp of 0 is accepted. Every Recognize and SendLiveStream
        /// call shares this counter.
        /// </summary>
        private long _lastTimestampMilliseconds = -1;
        /// <summary>
        /// Serializes calls into the native recognizer, timestamp updates and Dispose, so a frame
        /// cannot run on a recognizer that is being released.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Raised only in LiveStream mode, from inside the MediaPipe result callback. Handler
        /// exceptions are logged, not rethrown. Dispose removes every handler.
        /// </summary>
        public event Action<MediaPipeGestureFrameResult> LiveStreamResultReceived;

        public MediaPipeGestureRunningMode RunningMode => _runningMode;
        public bool IsDisposed => _disposed;

        /// <summary>
        /// Both factory paths check this before any model work starts.
        /// </summary>
        public static bool IsSupportedPlatform => Environment.Is64BitProcess;

        /// <summary>
        /// Only rejects a null asset here. Empty bytes are caught by the byte overload.
        /// </summary>
        public static MediaPipeGestureRecognizer Create(
            TextAsset modelAsset,
            MediaPipeGestureRecognizerConfig config = null)
        {
            if (modelAsset == null)
            {
                throw new ArgumentNullException(nameof(modelAsset));
            }

            return Create(modelAsset.bytes, config);
        }

        /// <summary>
        /// The platform check runs before the byte check, so a 32-bit process always gets
        /// PlatformNotSupportedException. A null config is replaced with the defaults.
        /// </summary>
        public static MediaPipeGestureRecognizer Create(
            byte[] modelBytes,
            MediaPipeGestureRecognizerConfig config = null)
        {
            EnsurePlatformSupported();
            if (modelBytes == null || modelBytes.Length == 0)
            {
                throw new ArgumentException("MediaPipe gesture model bytes are empty.", nameof(modelBytes));
            }

            config = config ?? new MediaPipeGestureRecognizerConfig();
            var baseOptions = new BaseOptions(
                ToMediaPipeDelegate(config.UseGpu),
                modelAssetBuffer: modelBytes);
            return new MediaPipeGestureRecognizer(baseOptions, config);
        }

        /// <summary>
        /// The file's existence is checked here, before any options are built, which gives a clear
        /// FileNotFoundException.
        /// </summary>
        public static MediaPipeGestureRecognizer CreateFromModelPath(
            string modelPath,
            MediaPipeGestureRecognizerConfig config = null)
        {
            EnsurePlatformSupported();
            if (string.IsNullOrWhiteSpace(modelPath))
            {
                throw new ArgumentException("MediaPipe gesture model path is empty.", nameof(modelPath));
            }
            if (!File.Exists(modelPath))
            {
                throw new FileNotFoundException("MediaPipe gesture model was not found.", modelPath);
            }

            config = config ?? new MediaPipeGestureRecognizerConfig();
            var baseOptions = new BaseOptions(
                ToMediaPipeDelegate(config.UseGpu),
                modelAssetPath: modelPath);
            return new MediaPipeGestureRecognizer(baseOptions, config);
        }

        /// <summary>
        /// Order matters: validate first, then build the options, then get GPU resources, and only
        /// then create the native recognizer. Any earlier throw leaves nothing to dispose.
        /// </summary>
        private MediaPipeGestureRecognizer(
            BaseOptions baseOptions,
            MediaPipeGestureRecognizerConfig config)
        {
            ValidateConfig(config);
            _runningMode = config.RunningMode;

            var classifierOptions = config.MaxGestureResults == 0
                ? null
                : new ClassifierOptions
                {
                    maxResults = config.MaxGestureResults,
                    scoreThreshold = config.MinGestureConfidence,
                    categoryAllowlist = CopyList(config.GestureAllowlist),
                    categoryDenylist = CopyList(config.GestureDenylist),
                };

            // The result callback is attached only in LiveStream mode. The other modes return
            // results synchronously.
            var options = new GestureRecognizerOptions(
                baseOptions: baseOptions,
                runningMode: ToMediaPipeRunningMode(config.RunningMode),
                numHands: config.NumHands,
                minHandDetectionConfidence: config.MinHandDetectionConfidence,
                minHandPresenceConfidence: config.MinHandPresenceConfidence,
                minTrackingConfidence: config.MinTrackingConfidence,
                cannedGesturesClassifierOptions: classifierOptions,
                customGesturesClassifierOptions: null,
                resultCallback: config.RunningMode == MediaPipeGestureRunningMode.LiveStream
                    ? new GestureRecognizerOptions.ResultCallback(OnLiveStreamResult)
                    : null);

            // Checked after the options are built but before creation. GPU use needs resources
            // made elsewhere through GpuManager.
            GpuResources resources = config.UseGpu ? GpuManager.GpuResources : null;
            if (config.UseGpu && resources == null)
            {
                throw new InvalidOperationException("MediaPipe GPU resources must be initialized before creating a GPU GestureRecognizer.");
            }

            _recognizer = GestureRecognizer.CreateFromOptions(options, resources);
        }

        /// <summary>
        /// 识别纹理数据，读取到每帧每一手的数据数组，还有判断的手势数据
        /// </summary>
        public MediaPipeGestureFrameResult Recognize(
            Texture2D texture,
            long? timestampMilliseconds = null,
            int rotationDegrees = 0)
        {
            // The mode check runs before validation and locking, so a wrong-mode call fails
            // without touching the recognizer.
            if (_runningMode == MediaPipeGestureRunningMode.LiveStream)
            {
                throw new InvalidOperationException("Recognize cannot be used in LIVE_STREAM mode. Use SendLiveStream instead.");
            }

            ValidateTexture(texture);
            ValidateRotation(rotationDegrees);

            lock (_syncRoot)
            {
                ThrowIfDisposed();
                // A timestamp is resolved even in Image mode. That advances the shared counter and
                // stamps the returned frame, although the image call itself does not take a
                // timestamp.
                long timestamp = ResolveTimestamp(timestampMilliseconds);
                ImageProcessingOptions? imageOptions = CreateImageProcessingOptions(rotationDegrees);
                // The result is converted while still inside the using block. The image is
                // released once ConvertResult has copied everything into managed arrays.
                using (var image = new Mediapipe.Image(texture))
                {
                    GestureRecognizerResult result;
                    if (_runningMode == MediaPipeGestureRunningMode.Image)
                    {
                        result = _recognizer.Recognize(image, imageOptions);
                    }
                    else
                    {
                        result = _recognizer.RecognizeForVideo(image, timestamp, imageOptions);
                    }
                    return ConvertResult(result, timestamp);
                }
            }
        }

        /// <summary>
        /// 以 LIVE_STREAM 模式异步发送纹理帧
        /// </summary>
        public void SendLiveStream(
            Texture2D texture,
            long? timestampMilliseconds = null,
            int rotationDegrees = 0)
        {
            // Only valid in LiveStream mode. Nothing is returned, because results come back
            // through LiveStreamResultReceived.
            if (_runningMode != MediaPipeGestureRunningMode.LiveStream)
            {
                throw new InvalidOperationException("SendLiveStream can only be used in LIVE_STREAM mode.");
            }

            ValidateTexture(texture);
            ValidateRotation(rotationDegrees);

            lock (_syncRoot)
            {
                ThrowIfDisposed();
                long timestamp = ResolveTimestamp(timestampMilliseconds);
                ImageProcessingOptions? imageOptions = CreateImageProcessingOptions(rotationDegrees);
                using (var image = new Mediapipe.Image(texture))
                {
                    // The wrapper image is disposed as soon as this call returns.
                    _recognizer.RecognizeAsync(image, timestamp, imageOptions);
                }
            }
        }

        /// <summary>
        /// 以 LIVE_STREAM 模式异步发送 MediaPipe 图像
        /// </summary>
        public void SendLiveStream(
            global::Mediapipe.Image image,
            long? timestampMilliseconds = null,
            int rotationDegrees = 0)
        {
            // The caller owns this image, and this overload never disposes it.
            if (_runningMode != MediaPipeGestureRunningMode.LiveStream)
            {
                throw new InvalidOperationException("SendLiveStream can only be used in LIVE_STREAM mode.");
            }
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }
            ValidateRotation(rotationDegrees);

            lock (_syncRoot)
            {
                ThrowIfDisposed();
                long timestamp = ResolveTimestamp(timestampMilliseconds);
                ImageProcessingOptions? imageOptions = CreateImageProcessingOptions(rotationDegrees);
                _recognizer.RecognizeAsync(image, timestamp, imageOptions);
            }
        }

        /// <summary>
        /// Safe to call more than once, because later calls return early. Clearing the event first
        /// means a callback that checked _disposed too early still finds no handlers.
        /// </summary>
        public void Dispose()
        {
            // 数据释放锁
            lock (_syncRoot)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                LiveStreamResultReceived = null;
                _recognizer?.Dispose();
                _recognizer = null;
            }
        }

        /// <summary>
        /// Runs when MediaPipe reports a LiveStream result. It reads _disposed without taking the
        /// lock, so it may race with Dispose. The local event snapshot below keeps that race from
        /// invoking a null delegate.
        /// </summary>
        private void OnLiveStreamResult(
            GestureRecognizerResult result,
            global::Mediapipe.Image image,
            long timestampMilliseconds)
        {
            if (_disposed)
            {
                return;
            }

            MediaPipeGestureFrameResult frameResult = ConvertResult(result, timestampMilliseconds);
            // Copying the delegate to a local prevents a null call if Dispose clears the event
            // between the check and the invoke.
            Action<MediaPipeGestureFrameResult> callback = LiveStreamResultReceived;
            if (callback == null)
            {
                return;
            }

            try
            {
                callback(frameResult);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
            }
        }

        /// <summary>
        /// The hand count comes from handLandmarks alone, and handedness and gestures are matched
        /// to it by the same index. If two hands have landmarks but gestures holds one entry, hand
        /// 1 keeps an empty Gesture and a score of 0.
        /// </summary>
        private static MediaPipeGestureFrameResult ConvertResult(
            GestureRecognizerResult source,
            long timestampMilliseconds)
        {
            // A null landmark list yields a frame with no hands, so HasHands is false.
            int handCount = source.handLandmarks?.Count ?? 0;
            var result = new MediaPipeGestureFrameResult(timestampMilliseconds, handCount);

            for (int handIndex = 0; handIndex < handCount; handIndex++)
            {
                var hand = new MediaPipeHandGestureResult
                {
                    HandIndex = handIndex,
                    NormalizedLandmarks = CopyNormalizedLandmarks(source, handIndex),
                    WorldLandmarks = CopyWorldLandmarks(source, handIndex),
                };

                if (TryGetTopCategory(source.handedness, handIndex, out Category handedness))
                {
                    hand.HandednessName = handedness.categoryName ?? string.Empty;
                    hand.HandednessScore = handedness.score;
                    hand.Handedness = ParseHandedness(handedness.categoryName);
                }

                if (TryGetTopCategory(source.gestures, handIndex, out Category gesture))
                {
                    hand.Gesture = gesture.categoryName ?? string.Empty;
                    hand.GestureScore = gesture.score;
                }

                result.Add(hand);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty array, never null, when the hand index or its landmark list is missing.
        /// That keeps Has21Landmarks and TryGetNormalizedLandmark simple.
        /// </summary>
        private static Vector3[] CopyNormalizedLandmarks(GestureRecognizerResult source, int handIndex)
        {
            if (source.handLandmarks == null || handIndex >= source.handLandmarks.Count)
            {
                return new Vector3[0];
            }

            List<NormalizedLandmark> landmarks = source.handLandmarks[handIndex].landmarks;
            if (landmarks == null)
            {
                return new Vector3[0];
            }

            var points = new Vector3[landmarks.Count];
            for (int i = 0; i < landmarks.Count; i++)
            {
                NormalizedLandmark landmark = landmarks[i];
                points[i] = new Vector3(landmark.x, landmark.y, landmark.z);
            }
            return points;
        }

        /// <summary>
        /// Mirrors CopyNormalizedLandmarks for world landmarks and follows the same empty-array
        /// rule.
        /// </summary>
        private static Vector3[] CopyWorldLandmarks(GestureRecognizerResult source, int handIndex)
        {
            if (source.handWorldLandmarks == null || handIndex >= source.handWorldLandmarks.Count)
            {
                return new Vector3[0];
            }

            List<Landmark> landmarks = source.handWorldLandmarks[handIndex].landmarks;
            if (landmarks == null)
            {
                return new Vector3[0];
            }

            var points = new Vector3[landmarks.Count];
            for (int i = 0; i < landmarks.Count; i++)
            {
                Landmark landmark = landmarks[i];
                points[i] = new Vector3(landmark.x, landmark.y, landmark.z);
            }
            return points;
        }

        /// <summary>
        /// Takes the first category in the hand's list. It returns false for a null source, an
        /// index out of range, or an empty category list, and callers then keep their defaults.
        /// </summary>
        private static bool TryGetTopCategory(
            IReadOnlyList<Classifications> classifications,
            int handIndex,
            out Category category)
        {
            if (classifications != null &&
                handIndex >= 0 &&
                handIndex < classifications.Count)
            {
                List<Category> categories = classifications[handIndex].categories;
                if (categories != null && categories.Count > 0)
                {
                    category = categories[0];
                    return true;
                }
            }

            category = default;
            return false;
        }

        /// <summary>
        /// Case-sensitive exact match. Null or any other name maps to Unknown.
        /// </summary>
        private static MediaPipeHandedness ParseHandedness(string handedness)
        {
            switch (handedness)
            {
                case "Left":
                    return MediaPipeHandedness.Left;
                case "Right":
                    return MediaPipeHandedness.Right;
                default:
                    return MediaPipeHandedness.Unknown;
            }
        }

        /// <summary>
        /// Any value outside the three known modes throws, so a bad mode fails during construction.
        /// </summary>
        private static RunningMode ToMediaPipeRunningMode(MediaPipeGestureRunningMode mode)
        {
            switch (mode)
            {
                case MediaPipeGestureRunningMode.Image:
                    return Mediapipe.Tasks.Vision.Core.RunningMode.IMAGE;
                case MediaPipeGestureRunningMode.Video:
                    return Mediapipe.Tasks.Vision.Core.RunningMode.VIDEO;
                case MediaPipeGestureRunningMode.LiveStream:
                    return Mediapipe.Tasks.Vision.Core.RunningMode.LIVE_STREAM;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        private static BaseOptions.Delegate ToMediaPipeDelegate(bool useGpu)
        {
            return useGpu ? BaseOptions.Delegate.GPU : BaseOptions.Delegate.CPU;
        }

        /// <summary>
        /// Zero rotation passes no processing options at all, not an options object set to 0
        /// degrees.
        /// </summary>
        private static ImageProcessingOptions? CreateImageProcessingOptions(int rotationDegrees)
        {
            return rotationDegrees == 0
                ? (ImageProcessingOptions?)null
                : new ImageProcessingOptions(rotationDegrees: rotationDegrees);
        }

        /// <summary>
        /// Must be called inside _syncRoot, because it reads and writes the shared counter. An
        /// explicit negative value throws. Any value not above the last one is raised to last+1:
        /// after 1000, a request for 1000 or 990 both become 1001. A timestamp is never reused or
        /// reordered.
        /// </summary>
        private long ResolveTimestamp(long? requestedTimestamp)
        {
            // Converts Stopwatch ticks to milliseconds. With a frequency of 10,000,000, a reading
            // of 25,000,000 ticks gives 2500 ms.
            long timestamp = requestedTimestamp ?? (long)(Stopwatch.GetTimestamp() * TimestampToMilliseconds);
            if (timestamp < 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(requestedTimestamp),
                    "Timestamp must be greater than or equal to zero.");
            }

            if (timestamp <= _lastTimestampMilliseconds)
            {
                timestamp = _lastTimestampMilliseconds + 1;
            }

            _lastTimestampMilliseconds = timestamp;
            return timestamp;
        }

        /// <summary>
        /// Both flags are checked, so a recognizer that is null for any reason is treated as
        /// disposed.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_disposed || _recognizer == null)
            {
                throw new ObjectDisposedException(nameof(MediaPipeGestureRecognizer));
            }
        }

        /// <summary>
        /// The texture must be CPU-readable and in one of three 8-bit formats. Anything else throws
        /// before the lock is taken.
        /// </summary>
        private static void ValidateTexture(Texture2D texture)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }

            if (!texture.isReadable)
            {
                throw new ArgumentException(
                    "Texture2D must be readable because MediaPipe reads its raw pixel data.",
                    nameof(texture));
            }

            if (texture.format != TextureFormat.RGB24 &&
                texture.format != TextureFormat.RGBA32 &&
                texture.format != TextureFormat.BGRA32)
            {
                throw new NotSupportedException(
                    $"Texture format {texture.format} is not supported. Use RGB24, RGBA32 or BGRA32.");
            }
        }

        /// <summary>
        /// Any multiple of 90 passes, including -90 and 450. A value such as 45 throws.
        /// </summary>
        private static void ValidateRotation(int rotationDegrees)
        {
            if (rotationDegrees % 90 != 0)
            {
                throw new ArgumentException(
                    "MediaPipe rotation must be a multiple of 90 degrees.",
                    nameof(rotationDegrees));
            }
        }

        /// <summary>
        /// Called first in the constructor. A missing config throws here even though the factories
        /// replace null with the defaults.
        /// </summary>
        private static void ValidateConfig(MediaPipeGestureRecognizerConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            if (config.NumHands <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(config.NumHands));
            }
            if (config.MaxGestureResults < -1)
            {
                throw new ArgumentOutOfRangeException(nameof(config.MaxGestureResults));
            }
            ValidateConfidence(config.MinHandDetectionConfidence, nameof(config.MinHandDetectionConfidence));
            ValidateConfidence(config.MinHandPresenceConfidence, nameof(config.MinHandPresenceConfidence));
            ValidateConfidence(config.MinTrackingConfidence, nameof(config.MinTrackingConfidence));
            ValidateConfidence(config.MinGestureConfidence, nameof(config.MinGestureConfidence));
            // Throws only when both lists are non-empty. An empty list next to a filled one is
            // allowed.
            if (config.GestureAllowlist != null && config.GestureAllowlist.Count > 0 &&
                config.GestureDenylist != null && config.GestureDenylist.Count > 0)
            {
                throw new ArgumentException(
                    "GestureAllowlist and GestureDenylist cannot both be configured.");
            }
        }

        /// <summary>
        /// Both bounds are inclusive, so 0 and 1 are valid values.
        /// </summary>
        private static void ValidateConfidence(float value, string name)
        {
            if (value < 0.0f || value > 1.0f)
            {
                throw new ArgumentOutOfRangeException(name, "Confidence must be in [0, 1].");
            }
        }

        /// <summary>
        /// Copying keeps later changes to the caller's list from reaching MediaPipe. An empty list
        /// becomes null.
        /// </summary>
        private static List<string> CopyList(List<string> source)
        {
            return source == null || source.Count == 0
                ? null
                : new List<string>(source);
        }

        /// <summary>
        /// Throws whenever the process is not 64-bit.
        /// </summary>
        private static void EnsurePlatformSupported()
        {
            if (!IsSupportedPlatform)
            {
                throw new PlatformNotSupportedException(
                    "MediaPipe gesture recognition is disabled on Windows 32-bit.");
            }
        }

        /// <summary>
        /// Milliseconds per Stopwatch tick. As a static initializer it is set before any instance
        /// call reaches ResolveTimestamp.
        /// </summary>
        private static readonly double TimestampToMilliseconds = 1000.0 / Stopwatch.Frequency;
    }
}
