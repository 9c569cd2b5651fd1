/*
 * Plays sound-effect and music clips, records microphone audio into numbered WAV slots or named
 * WAV files and plays them back, speaks text through streamed TTS, and recognizes one spoken
 * sentence through realtime ASR. Playback, recording, speech and recognition each keep a
 * generation counter. Starting or stopping an activity increments its counter, and every pending
 * loop that sees a changed counter gives up and returns -1. All waiting is done by awaiting
 * WaitForUpdate or FSTask.Delay and polling, so the work runs on Unity's frame loop. One
 * AudioSource is shared by effects, music, record playback and the record start and end cues.
 * Dispose stops TTS and ASR, saves any active recording, stops playback and destroys the
 * components the class created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using HardwarePlugin;
using HardwarePlugin.Core;
using HardwarePlugin.ResourceUpdate;
using HardwarePlugin.PriviLio.Common;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Framework.Utility;
using Scripts.Hotfix;
using Scripts.Hotfix.PuppyBot;
using Scripts.Hotfix.PuppyBot.Core;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using VeryFS.Utilities.Async;

namespace HardwarePlugin.Boards.PriviLio
{
    /// <summary>
    /// Owns one AudioSource added to the host GameObject in the constructor and, created on first
    /// use, one child PCMPlayer for speech. Dispose destroys both.
    /// </summary>
    public sealed class PriviLioAudioRuntime : IDisposable
    {
        private const string TAG = "[PriviLioAudioRuntime]";
        private const bool VerboseLog = false;

        /// <summary>
        /// Required. Its GameObject receives the AudioSource and parents the speech player, so both
        /// live as long as that object.
        /// </summary>
        private readonly MonoBehaviour _coroutineHost;
        /// <summary>
        /// The normalized user id and subject are part of every slot file name, so recordings are
        /// kept apart per user and subject.
        /// </summary>
        private readonly string _userId;
        private readonly string _subject;

        /// <summary>
        /// Becomes true only after the microphone reports a position above zero. FinalizeRecording
        /// runs only while it is true and clears it.
        /// </summary>
        private bool _isRecording;
        private int _currentRecordSlot;
        /// <summary>
        /// Set only for recordings whose caller waits. FinalizeRecording completes it with 0 when
        /// the file is saved and with -1 when the recording is empty or the save fails.
        /// </summary>
        private TaskCompletionSource<int> _recordUntilDoneCompletion;

        private AudioClip _recordClip;
        private string _recordDevice;
        private string _currentRecordPath;
        /// <summary>
        /// Realtime timestamp of Microphone.Start. FinalizeRecording uses it to limit the saved
        /// length to the time that actually passed.
        /// </summary>
        private float _recordStartTime;

        private AudioSource _playbackSource;
        private PCMPlayer _speakPcmPlayer;
        private bool _disposed;

        /// <summary>
        /// Each counter is captured by a pending operation and compared on every poll. A mismatch
        /// means a newer call or a stop took over.
        /// </summary>
        private int _playbackGeneration;
        private int _recordGeneration;
        private int _speakGeneration;
        private int _recognizeGeneration;
        /// <summary>
        /// Allows only one speech at a time. It is read and written only under _speakGateLock.
        /// </summary>
        private bool _speakInProgress;
        private readonly object _speakGateLock = new object();
        /// <summary>
        /// Id returned by StartRealtimeASR. It is reset to 0 after each stop so that later stops
        /// use 0.
        /// </summary>
        private int _activeAsrSessionId;

        private int _volume = DefaultVolume;
        /// <summary>
        /// Effective volume is Clamp01(_volume / 100 * multiplier). Assets use 1. Record playback
        /// uses 2, so volume 40 gives 0.8 and volume 60 gives 1.2, which is clamped to 1.0.
        /// </summary>
        private float _playbackVolumeMultiplier = 1f;

        /// <summary>
        /// Slots outside this range are clamped, not rejected. Slot 0 records to slot 1 and slot 9
        /// records to slot 6.
        /// </summary>
        private const int RecordSlotMin = 1;
        private const int RecordSlotMax = 6;
        /// <summary>
        /// Recording lengths are clamped to 1 through RecordMaxSeconds. A request for 0 seconds
        /// records 1 second and a request for 90 records 60.
        /// </summary>
        private const int DefaultRecordDurationSeconds = 15;
        private const int RecordMaxSeconds = 60;
        /// <summary>
        /// Minimum gap in seconds between progress updates sent to the tip presenter, which limits
        /// them to about thirty per second.
        /// </summary>
        private const float AudioTipUpdateIntervalSeconds = 0.033333335f;

        private const int DefaultVolume = 100;
        private const float RecordPlaybackVolumeMultiplier = 2f;

        /// <summary>
        /// The microphone is started at this rate. The saved WAV header always declares one channel
        /// and 16 bits, because FinalizeRecording mixes down to mono before writing.
        /// </summary>
        private const int RecordSampleRate = 16000;
        private const int RecordChannels = 1;
        private const int RecordBitDepth = 16;

        private const string DefaultVoiceName = "小核桃";
        /// <summary>
        /// Longer text is cut to this many characters. Each of the two speech wait phases ends
        /// after SpeakWaitTimeoutMs.
        /// </summary>
        private const int SpeakMaxTextLength = 1000;
        private const int SpeakWaitTimeoutMs = 30000;

        /// <summary>
        /// User id used when AppProxy is missing or reports an id that is not above zero.
        /// </summary>
        private const int FallbackUserId = 101;
        private const long DevFallbackUserId = 0L;
        private const string DevFallbackToken = "";

        /// <summary>
        /// The silence length goes to the ASR service. Recognition fails after the no-speech
        /// timeout if transcription has not begun, and fails after the overall timeout in any case.
        /// New microphone audio is sent once per feed interval.
        /// </summary>
        private const int AsrSilenceMs = 1500;
        private const int AsrNoSpeechTimeoutMs = 5000;
        private const int AsrOverallTimeoutMs = 10000;
        private const int AsrFeedIntervalMs = 100;

        /// <summary>
        /// When true, LoadAudioClipAsync tries a WAV file under
        /// Application.dataPath/BundleResources before it falls back to the asset loader.
        /// </summary>
        private const bool EnableEditorFileAudioFallback = true;

        /// <summary>
        /// Optional. It is used only to report a microphone start failure from RecognizeOnceAsync.
        /// </summary>
        private readonly IHardwareHostBridge _hostBridge;

        public bool IsRecording => _isRecording;

        public int Volume => _volume;

        /// <summary>
        /// Blank user ids become "0". Blank subjects become "python". Other subjects are trimmed
        /// and lowercased, so " Scratch " becomes "scratch" in record file names.
        /// </summary>
        public PriviLioAudioRuntime(MonoBehaviour coroutineHost, string userId, string subject,
            IHardwareHostBridge hostBridge = null)
        {
            _coroutineHost = coroutineHost ?? throw new ArgumentNullException(nameof(coroutineHost));
            _userId = string.IsNullOrWhiteSpace(userId) ? "0" : userId.Trim();
            _subject = string.IsNullOrWhiteSpace(subject) ? "python" : subject.Trim().ToLowerInvariant();
            _hostBridge = hostBridge;

            _playbackSource = _coroutineHost.gameObject.AddComponent<AudioSource>();
            // Nothing plays until a playback method assigns a clip and calls Play.
            _playbackSource.playOnAwake = false;
        }

        public void OnFrameUpdate()
        {
        }

        public int GetVolume()
        {
            return _volume;
        }

        /// <summary>
        /// Clamps to 0 through 100, so 130 becomes 100 and -5 becomes 0. The live AudioSource is
        /// updated right away, keeping the current multiplier.
        /// </summary>
        public void SetVolume(int volume)
        {
            _volume = Mathf.Clamp(volume, 0, 100);
            if (_playbackSource != null)
            {
                _playbackSource.volume = GetPlaybackVolume();
            }
        }

        /// <summary>
        /// Goes through SetVolume's clamp, so a volume of 95 with a delta of 10 ends at 100.
        /// </summary>
        public void ChangeVolume(int delta)
        {
            SetVolume(_volume + delta);
        }

        /// <summary>
        /// Bumping the generation makes any pending PlayAudioAssetAsync or PlayRecordInternalAsync
        /// return -1 and drop its clip. The multiplier is reset so later volume changes use the
        /// asset level.
        /// </summary>
        public void StopPlay()
        {
            _playbackGeneration++;
            if (_playbackSource != null && _playbackSource.isPlaying)
            {
                _playbackSource.Stop();
            }
            if (_playbackSource != null)
            {
                _playbackSource.clip = null;
            }
            _playbackVolumeMultiplier = 1f;
        }

        /// <summary>
        /// Queued and running SpeakUntilDoneAsync calls see the new generation and return -1. Their
        /// finally blocks then stop TTS and the PCM player again.
        /// </summary>
        public void StopSpeak()
        {
            _speakGeneration++;
            PuppyBotAPI.Instance.StopTTS();
        }

        /// <summary>
        /// Bumping the generation makes RecognizeOnceAsync return its closed result on its next
        /// poll. The ASR session and the streaming microphone are also stopped here directly.
        /// </summary>
        public void StopRecognize()
        {
            _recognizeGeneration++;
            PuppyBotAPI.Instance.StopRealtimeASR(_activeAsrSessionId);
            _activeAsrSessionId = 0;
            StreamingMicrophoneRecorder.Instance.StopRecording();
        }

        /// <summary>
        /// The play is started without waiting for it, and its result is discarded. A missing asset
        /// only logs a warning.
        /// </summary>
        public void PlayEffect(string effectName)
        {
            var resolved = ResolveEffectName(effectName, PriviLioAudioEffectNames.AllEffects);
            var path = PriviLioAudioEffectNames.GetBundlePath(resolved);
            if (path == null)
            {
                Debug.LogWarning($"{TAG} PlayEffect: {resolved} has no audio asset, skipped");
                return;
            }
            PlayAudioAssetAsync(path, false);
        }

        /// <summary>
        /// A name with no asset counts as done and returns 0. A load failure, or being replaced by
        /// another play or by StopPlay, returns -1.
        /// </summary>
        public Task<int> PlayEffectUntilDoneAsync(string effectName)
        {
            var resolved = ResolveEffectName(effectName, PriviLioAudioEffectNames.AllEffects);
            var path = PriviLioAudioEffectNames.GetBundlePath(resolved);
            if (path == null)
            {
                Debug.LogWarning($"{TAG} PlayEffectUntilDone: {resolved} has no audio asset, skipped");
                return Task.FromResult(0);
            }
            return PlayAudioAssetAsync(path, true);
        }

        /// <summary>
        /// Same flow as PlayEffect, but names are resolved against the music list.
        /// </summary>
        public void PlayMusic(string musicName)
        {
            var resolved = ResolveMusicName(musicName);
            var path = PriviLioMusicNames.GetBundlePath(resolved);
            if (path == null)
            {
                Debug.LogWarning($"{TAG} PlayMusic: {resolved} has no audio asset, skipped");
                return;
            }
            PlayAudioAssetAsync(path, false);
        }

        public Task<int> PlayMusicUntilDoneAsync(string musicName)
        {
            var resolved = ResolveMusicName(musicName);
            var path = PriviLioMusicNames.GetBundlePath(resolved);
            if (path == null)
            {
                Debug.LogWarning($"{TAG} PlayMusicUntilDone: {resolved} has no audio asset, skipped");
                return Task.FromResult(0);
            }
            return PlayAudioAssetAsync(path, true);
        }

        /// <summary>
        /// The generation is taken before the load, so a play or stop that arrives during the load
        /// wins and this clip is discarded.
        /// </summary>
        private async Task<int> PlayAudioAssetAsync(string bundlePath, bool waitForCompletion)
        {
            var generation = ++_playbackGeneration;
            var clip = await LoadAudioClipAsync(bundlePath);
            if (clip == null)
            {
                Debug.LogWarning($"{TAG} PlayAudioAsset: load failed: {bundlePath}");
                return -1;
            }
            if (generation != _playbackGeneration || _playbackSource == null)
            {
                return -1;
            }

            // Stopping before the clip swap ends any current sound at once. Assets always play at
            // multiplier 1 and in 2D.
            _playbackSource.Stop();
            _playbackSource.clip = clip;
            _playbackVolumeMultiplier = 1f;
            _playbackSource.volume = GetPlaybackVolume();
            _playbackSource.spatialBlend = 0f;
            _playbackSource.Play();

            LogVerbose($"PlayAudioAsset: playing {bundlePath}, length={clip.length:F2}s");

            if (!waitForCompletion)
            {
                return 0;
            }
            // Polled once per frame. The loop ends with 0 when the clip finishes on its own and
            // with -1 when it is replaced or stopped.
            while (generation == _playbackGeneration && _playbackSource != null && _playbackSource.isPlaying)
            {
                await new WaitForUpdate().AsTask();
            }
            return generation == _playbackGeneration ? 0 : -1;
        }

        /// <summary>
        /// Tries three sources in order and returns the first clip that loads: a downloaded file
        /// found by the bundle path's file name in PriviLioResourceStore, the editor file, and then
        /// the asset loader. A failed downloaded file falls through to the next source.
        /// </summary>
        private static async Task<AudioClip> LoadAudioClipAsync(string bundlePath)
        {
            var downloadedPath = PriviLioResourceStore.GetLocalPath(Path.GetFileName(bundlePath));
            if (!string.IsNullOrEmpty(downloadedPath))
            {
                var downloadedClip = await LoadAudioClipFromFileAsync(downloadedPath);
                if (downloadedClip != null)
                {
                    return downloadedClip;
                }

                Debug.LogWarning($"{TAG} downloaded audio load failed, fallback to AB: {downloadedPath}");
            }

            if (EnableEditorFileAudioFallback)
            {
                var editorClip = await LoadEditorAudioClipAsync(bundlePath);
                if (editorClip != null)
                {
                    return editorClip;
                }
            }

            // The loader is released in finally even when the wait throws. A loaded asset that is
            // not an AudioClip yields null.
            var loader = AssetLoader.StartLoad(bundlePath);
            try
            {
                var loaded = await loader.WaitForCompletion();
                return loaded as AudioClip;
            }
            finally
            {
                loader.Release();
            }
        }

        private static Task<AudioClip> LoadEditorAudioClipAsync(string bundlePath)
        {
            var filePath = Path.Combine(
                Application.dataPath,
                "BundleResources",
                bundlePath);
            return LoadAudioClipFromFileAsync(filePath);
        }

        /// <summary>
        /// Returns null without a request when the path is empty or the file is missing. The file
        /// is always decoded as WAV through a file URI, and a request that does not succeed also
        /// returns null.
        /// </summary>
        private static async Task<AudioClip> LoadAudioClipFromFileAsync(string absolutePath)
        {
            if (string.IsNullOrEmpty(absolutePath) || !File.Exists(absolutePath))
            {
                return null;
            }

            var url = new System.Uri(absolutePath).AbsoluteUri;
            using (var req = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.WAV))
            {
                var op = req.SendWebRequest();
                while (!op.isDone)
                {
                    await new WaitForUpdate().AsTask();
                }
                if (req.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"{TAG} LoadAudioClipFromFile failed: {absolutePath}, error={req.error}");
                    return null;
                }
                return DownloadHandlerAudioClip.GetContent(req);
            }
        }

        /// <summary>
        /// Returns at the first await inside RecordInternalAsync. The recording then stops by
        /// itself after the default duration or on StopRecord.
        /// </summary>
        public void StartRecordAsync(int slot)
        {
            _ = RecordInternalAsync(slot, false);
        }

        /// <summary>
        /// Completes only when FinalizeRecording runs, through the time limit or StopRecord. The
        /// result is 0 when the file was saved and -1 on any failure.
        /// </summary>
        public Task<int> RecordUntilDoneAsync(int slot, int durationSeconds = DefaultRecordDurationSeconds)
        {
            return RecordInternalAsync(slot, true, durationSeconds);
        }

        /// <summary>
        /// The name is reduced to a plain file name with ".wav" appended. A name that ends up empty
        /// returns -1 without touching the microphone. Slot 1 is passed only as a label, because
        /// the explicit path takes precedence.
        /// </summary>
        public Task<int> RecordUntilDoneAsync(string filename, int durationSeconds = DefaultRecordDurationSeconds)
        {
            var path = GetRecordPath(filename);
            if (string.IsNullOrWhiteSpace(path))
            {
                Debug.LogWarning($"{TAG} RecordUntilDone: filename is empty.");
                return Task.FromResult(-1);
            }
            return RecordInternalAsync(RecordSlotMin, true, durationSeconds, path);
        }

        private async Task<int> RecordInternalAsync(int slot, bool waitForCompletion,
            int durationSeconds = DefaultRecordDurationSeconds, string recordPath = null)
        {
            // A recording still running is saved and closed before the new one claims the shared
            // fields.
            if (_isRecording)
            {
                Debug.LogWarning($"{TAG} RecordInternal: already recording, stopping previous.");
                FinalizeRecording();
            }

            // The new generation cancels any earlier start that is still waiting for the device
            // and any earlier auto-stop loop.
            var generation = ++_recordGeneration;
            slot = Mathf.Clamp(slot, RecordSlotMin, RecordSlotMax);
            durationSeconds = Math.Clamp(durationSeconds, 1, RecordMaxSeconds);
            _currentRecordPath = string.IsNullOrWhiteSpace(recordPath) ? GetRecordPath(slot) : recordPath;

            // The start cue goes through the shared AudioSource, so it also cancels any playback
            // still waiting to finish.
            PlayEffect("record_start");

            if (Microphone.devices == null || Microphone.devices.Length == 0)
            {
                Debug.LogWarning($"{TAG} Microphone start failed: no device.");
                CleanupRecordState();
                return -1;
            }
            // Always uses the first device reported.
            _recordDevice = Microphone.devices[0];
            _recordStartTime = Time.realtimeSinceStartup;
            // A non-looping clip sized to the requested duration, so it holds at most
            // durationSeconds * 16000 frames. For example, 15 seconds gives 240000 frames.
            _recordClip = Microphone.Start(_recordDevice, false, durationSeconds, RecordSampleRate);
            if (_recordClip == null)
            {
                Debug.LogWarning($"{TAG} Microphone start failed: device={_recordDevice}");
                CleanupRecordState();
                return -1;
            }

            var waitStart = Time.realtimeSinceStartup;
            var startedClip = _recordClip;
            // Waits up to 3 seconds for the device to deliver its first sample. The wait ends
            // early if StopRecord or a newer start changes the generation.
            while (generation == _recordGeneration && Microphone.GetPosition(_recordDevice) <= 0 && Time.realtimeSinceStartup - waitStart < 3f)
            {
                await new WaitForUpdate().AsTask();
            }
            // A stop or a newer start arrived during the wait. The device is ended here only while
            // the shared state still belongs to this attempt, because _isRecording was never set,
            // so FinalizeRecording would not run for this attempt.
            if (generation != _recordGeneration)
            {
                if (ReferenceEquals(_recordClip, startedClip))
                {
                    if (!string.IsNullOrEmpty(_recordDevice))
                    {
                        Microphone.End(_recordDevice);
                    }
                    CleanupRecordState();
                }
                return -1;
            }
            // The device never produced data, so it is ended and the attempt fails without ever
            // setting _isRecording.
            if (Microphone.GetPosition(_recordDevice) <= 0)
            {
                Debug.LogWarning($"{TAG} Microphone not ready after timeout.");
                Microphone.End(_recordDevice);
                CleanupRecordState();
                return -1;
            }

            // From here on, StopRecord, Dispose and the auto-stop loop finalize this recording.
            _isRecording = true;
            _currentRecordSlot = slot;
            LogVerbose($"Record started: slot={slot}, device={_recordDevice}, frequency={_recordClip.frequency}, channels={_recordClip.channels}");
            PriviLioAudioTipPresenter.Update(PriviLioAudioTipMode.Record, 0f, durationSeconds);

            // A caller that does not wait gets 0 now. The auto-stop loop saves the file later.
            if (!waitForCompletion)
            {
                AutoStopRecordLoop(durationSeconds, generation);
                return 0;
            }

            // The completion is created before the loop starts, so whichever path calls
            // FinalizeRecording can complete it.
            _recordUntilDoneCompletion = new TaskCompletionSource<int>();
            AutoStopRecordLoop(durationSeconds, generation);
            var result = await _recordUntilDoneCompletion.Task;
            _recordUntilDoneCompletion = null;
            return result;
        }

        /// <summary>
        /// Runs without being awaited and reports progress about thirty times per second. It
        /// finalizes only if this recording is still current when the time runs out. After
        /// StopRecord the generation differs, so it exits without finalizing a second time.
        /// </summary>
        private async void AutoStopRecordLoop(int maxSeconds, int generation)
        {
            var start = Time.realtimeSinceStartup;
            var lastReportedTime = 0f;
            while (_isRecording && generation == _recordGeneration && Time.realtimeSinceStartup - start < maxSeconds)
            {
                var elapsedSeconds = Mathf.Clamp(Time.realtimeSinceStartup - start, 0f, maxSeconds);
                if (elapsedSeconds - lastReportedTime >= AudioTipUpdateIntervalSeconds)
                {
                    lastReportedTime = elapsedSeconds;
                    PriviLioAudioTipPresenter.Update(PriviLioAudioTipMode.Record, elapsedSeconds, maxSeconds);
                }
                await new WaitForUpdate().AsTask();
            }
            if (_isRecording && generation == _recordGeneration)
            {
                FinalizeRecording();
            }
        }

        private void FinalizeRecording()
        {
            // The position is read before Microphone.End and only while the device still reports
            // recording. Otherwise it stays 0 and the elapsed time is used instead.
            var position = 0;
            if (!string.IsNullOrEmpty(_recordDevice) && Microphone.IsRecording(_recordDevice))
            {
                position = Microphone.GetPosition(_recordDevice);
            }
            _isRecording = false;
            PriviLioAudioTipPresenter.Hide(PriviLioAudioTipMode.Record);
            if (!string.IsNullOrEmpty(_recordDevice))
            {
                Microphone.End(_recordDevice);
            }

            // Slot and path are copied before the state is reset, because they are still needed
            // for the save.
            var slot = _currentRecordSlot;
            var recordedPath = _currentRecordPath;
            _currentRecordSlot = 0;

            if (_recordClip != null)
            {
                // The saved length is the smaller of the device position and the elapsed time in
                // samples, falling back to elapsed time when the position is 0. For example, a
                // stop after 2.5 seconds at 16000 Hz gives 40000 samples, and a device position of
                // 40320 is cut to 40000. When a full 15-second clip has stopped the device, the
                // position is 0 and the elapsed time is capped at 15 seconds, so the result is
                // 240000.
                var elapsedSeconds = Mathf.Clamp(Time.realtimeSinceStartup - _recordStartTime, 0f, _recordClip.length);
                var elapsedSamples = Mathf.RoundToInt(elapsedSeconds * _recordClip.frequency);
                var rawPosition = position;
                if (position <= 0)
                {
                    position = elapsedSamples;
                }
                else if (elapsedSamples > 0)
                {
                    position = Mathf.Min(position, elapsedSamples);
                }
                LogVerbose($"Record stop: slot={slot}, rawPosition={rawPosition}, elapsedSamples={elapsedSamples}, elapsed={elapsedSeconds:F2}s");
                position = Mathf.Clamp(position, 0, _recordClip.samples);
                var channels = Mathf.Max(1, _recordClip.channels);
                // GetData fills interleaved samples, so the buffer needs frames times channels
                // values.
                var totalSamples = position * channels;
                if (totalSamples <= 0)
                {
                    Debug.LogWarning($"{TAG} Record empty: slot={slot}");
                    CleanupRecordState();
                    PlayEffect("record_end");
                    // An empty recording still plays the end cue, and a waiting caller gets -1.
                    _recordUntilDoneCompletion?.TrySetResult(-1);
                    return;
                }

                var data = new float[totalSamples];
                if (!_recordClip.GetData(data, 0))
                {
                    Debug.LogWarning($"{TAG} Record GetData failed: slot={slot}");
                    CleanupRecordState();
                    PlayEffect("record_end");
                    _recordUntilDoneCompletion?.TrySetResult(-1);
                    return;
                }

                // Data is mixed to mono and converted to 16-bit PCM, and the WAV header declares
                // the clip frequency, one channel and 16 bits.
                var monoFloat = channels == 1 ? data : ConvertInterleavedToMono(data, channels);
                var pcmBytes = FloatArrayToPcm16Bytes(monoFloat);
                var wavBytes = AudioUtil.AddWavHeader(pcmBytes, _recordClip.frequency, 1, RecordBitDepth);

                var filePath = string.IsNullOrWhiteSpace(recordedPath) ? GetRecordPath(slot) : recordedPath;
                EnsureRecordDirectory(filePath);
                try
                {
                    // Any existing file at this path is replaced.
                    File.WriteAllBytes(filePath, wavBytes);
                    var duration = (float)monoFloat.Length / _recordClip.frequency;
                    LogVerbose($"Record saved: slot={slot}, path={filePath}, bytes={wavBytes.Length}, duration={duration:F2}s, frequency={_recordClip.frequency}, sourceChannels={channels}");
                }
                catch (Exception ex)
                {
                    Debug.LogWarning($"{TAG} Record save failed: slot={slot}, error={ex.Message}");
                    CleanupRecordState();
                    _recordUntilDoneCompletion?.TrySetResult(-1);
                    PlayEffect("record_end");
                    return;
                }
            }
            else
            {
                Debug.LogWarning($"{TAG} Record empty: slot={slot}");
            }

            // The state is cleared and the end cue played before a waiting caller is released with
            // 0.
            CleanupRecordState();
            PlayEffect("record_end");
            _recordUntilDoneCompletion?.TrySetResult(0);
        }

        /// <summary>
        /// The generation is bumped first, so a start still waiting for the device or an auto-stop
        /// loop abandons its attempt. If recording is active it is saved. Otherwise any device that
        /// was opened is ended and the fields are cleared.
        /// </summary>
        public void StopRecord()
        {
            _recordGeneration++;
            if (_isRecording)
            {
                FinalizeRecording();
                return;
            }
            if (!string.IsNullOrEmpty(_recordDevice))
            {
                Microphone.End(_recordDevice);
            }
            CleanupRecordState();
        }

        /// <summary>
        /// Starts playback of a slot without waiting for it, and the result is discarded.
        /// </summary>
        public void PlayRecord(int slot)
        {
            _ = PlayRecordInternalAsync(slot, false);
        }

        public Task<int> PlayRecordUntilDoneAsync(int slot)
        {
            return PlayRecordInternalAsync(slot, true);
        }

        /// <summary>
        /// Uses the same file-name rules as RecordUntilDoneAsync(string), so a name recorded there
        /// plays back here. An empty name returns -1.
        /// </summary>
        public Task<int> PlayRecordUntilDoneAsync(string filename)
        {
            var path = GetRecordPath(filename);
            if (string.IsNullOrWhiteSpace(path))
            {
                Debug.LogWarning($"{TAG} PlayRecordUntilDone: filename is empty.");
                return Task.FromResult(-1);
            }
            return PlayRecordInternalAsync(path, true, $"filename={filename}");
        }

        /// <summary>
        /// Slots are clamped exactly as when recording, so slot 9 plays slot 6's file.
        /// </summary>
        private Task<int> PlayRecordInternalAsync(int slot, bool waitForCompletion)
        {
            slot = Mathf.Clamp(slot, RecordSlotMin, RecordSlotMax);
            var path = GetRecordPath(slot);
            return PlayRecordInternalAsync(path, waitForCompletion, $"slot={slot}");
        }

        /// <summary>
        /// Takes a new playback generation, which replaces any other playback. The request is
        /// aborted if the generation changes while loading. The generation is checked again after
        /// loading and before Play, so a late stop still wins.
        /// </summary>
        private async Task<int> PlayRecordInternalAsync(string path, bool waitForCompletion, string logLabel)
        {
            var generation = ++_playbackGeneration;
            if (!File.Exists(path))
            {
                Debug.LogWarning($"{TAG} PlayRecord: file not found: {logLabel}, path={path}");
                return -1;
            }
            var url = new Uri(path).AbsoluteUri;
            AudioClip clip;
            using (var req = UnityWebRequestMultimedia.GetAudioClip(url, AudioType.WAV))
            {
                var op = req.SendWebRequest();
                while (!op.isDone)
                {
                    if (generation != _playbackGeneration)
                    {
                        req.Abort();
                        return -1;
                    }
                    await new WaitForUpdate().AsTask();
                }
                if (generation != _playbackGeneration)
                {
                    return -1;
                }
                if (req.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"{TAG} PlayRecord: load failed: {req.error}, {logLabel}");
                    return -1;
                }
                clip = DownloadHandlerAudioClip.GetContent(req);
            }
            if (clip == null)
            {
                Debug.LogWarning($"{TAG} PlayRecord: clip is null after load, {logLabel}");
                return -1;
            }
            if (_playbackSource == null || _coroutineHost == null)
            {
                return -1;
            }
            if (generation != _playbackGeneration)
            {
                return -1;
            }

            _playbackSource.Stop();
            _playbackSource.clip = clip;
            // Recordings play at twice the asset level before clamping.
            _playbackVolumeMultiplier = RecordPlaybackVolumeMultiplier;
            _playbackSource.volume = GetPlaybackVolume();
            _playbackSource.spatialBlend = 0f;
            _playbackSource.loop = false;
            _playbackSource.Play();

            LogVerbose($"PlayRecord: playing {logLabel}, length={clip.length:F2}s");

            if (!waitForCompletion)
            {
                return 0;
            }
            // The progress tip is shown only when the caller waits. Progress comes from elapsed
            // realtime, capped at the clip length.
            var playbackDuration = Mathf.Max(0f, clip.length);
            PriviLioAudioTipPresenter.Update(PriviLioAudioTipMode.Play, 0f, playbackDuration);
            var playStart = Time.realtimeSinceStartup;
            var lastReportedTime = 0f;
            while (generation == _playbackGeneration && _playbackSource != null && _playbackSource.isPlaying)
            {
                var playedSeconds = Mathf.Clamp(Time.realtimeSinceStartup - playStart, 0f, playbackDuration);
                if (playedSeconds - lastReportedTime >= AudioTipUpdateIntervalSeconds)
                {
                    lastReportedTime = playedSeconds;
                    PriviLioAudioTipPresenter.Update(PriviLioAudioTipMode.Play, playedSeconds, playbackDuration);
                }
                await new WaitForUpdate().AsTask();
            }
            // Full progress is shown only when the clip ended on its own. The tip is hidden on
            // both outcomes.
            if (generation == _playbackGeneration)
            {
                PriviLioAudioTipPresenter.Update(PriviLioAudioTipMode.Play, playbackDuration, playbackDuration);
            }
            PriviLioAudioTipPresenter.Hide(PriviLioAudioTipMode.Play);
            return generation == _playbackGeneration ? 0 : -1;
        }

        /// <summary>
        /// Empty text returns -1. Text longer than 1000 characters is cut to its first 1000. The
        /// speech turn is always released in finally, even when the core throws.
        /// </summary>
        public async Task<int> SpeakUntilDoneAsync(string text, string voice)
        {
            if (string.IsNullOrEmpty(text))
            {
                Debug.LogWarning($"{TAG} Speak: text is empty.");
                return -1;
            }

            if (text.Length > SpeakMaxTextLength)
            {
                text = text.Substring(0, SpeakMaxTextLength);
            }

            if (!await WaitForSpeakTurnAsync())
            {
                return -1;
            }

            try
            {
                return await SpeakUntilDoneCoreAsync(text, voice);
            }
            finally
            {
                ReleaseSpeakTurn();
            }
        }

        /// <summary>
        /// Captures the speech generation at entry. A StopSpeak or Dispose while queued returns
        /// false instead of taking the turn. The flag is tested and set under the lock, and waiting
        /// callers poll once per frame, so their order of service is not fixed.
        /// </summary>
        private async Task<bool> WaitForSpeakTurnAsync()
        {
            var expectedGeneration = _speakGeneration;
            while (true)
            {
                if (_disposed || expectedGeneration != _speakGeneration)
                {
                    return false;
                }

                var acquired = false;
                lock (_speakGateLock)
                {
                    if (!_speakInProgress)
                    {
                        _speakInProgress = true;
                        acquired = true;
                    }
                }

                if (acquired)
                {
                    return true;
                }

                await new WaitForUpdate().AsTask();
            }
        }

        private void ReleaseSpeakTurn()
        {
            lock (_speakGateLock)
            {
                _speakInProgress = false;
            }
        }

        /// <summary>
        /// A blank voice uses the default name. A name whose definition has an empty id is replaced
        /// by the default voice's definition.
        /// </summary>
        private async Task<int> SpeakUntilDoneCoreAsync(string text, string voice)
        {
            var resolvedVoice = string.IsNullOrWhiteSpace(voice) ? DefaultVoiceName : voice.Trim();
            var voiceDef = AIDogProxy.GetVoiceNameDef(resolvedVoice);
            var id = voiceDef.Item1;
            var model = voiceDef.Item2;
            if (string.IsNullOrEmpty(id))
            {
                voiceDef = AIDogProxy.GetVoiceNameDef(DefaultVoiceName);
                id = voiceDef.Item1;
                model = voiceDef.Item2;
            }

            if (_coroutineHost == null)
            {
                Debug.LogWarning($"{TAG} Speak: coroutine host is null.");
                return -1;
            }

            // Clip playback is stopped so it does not overlap speech. The generation captured
            // after this point is what StopSpeak invalidates.
            StopPlay();
            var speakGeneration = _speakGeneration;
            var pcmPlayer = GetOrCreateSpeakPcmPlayer();
            pcmPlayer.BeginFeeding();
            var ttsFinished = false;
            var ttsFailed = false;
            var cred = GetUserCredentials();
            var userId = cred.UserId;
            var token = cred.Token;

            try
            {
                // The callbacks run outside this method and only set local flags or feed PCM
                // chunks to the player. The polling loops below read those flags. The error
                // callback sets both flags, so the first wait ends and the method returns -1.
                PuppyBotAPI.Instance.StartTTS(userId, token, text, id, model,
                    PuppyBotConfig.SAMPLE_RATE, PuppyBotConfig.VOLUME,
                    () => { PuppyBotAPI.Instance.FinishTTS(); },
                    () => { ttsFinished = true; },
                    (errorMsg) => { Debug.LogError($"{TAG} [SPEAK-ERR] onError 回调: {errorMsg}"); ttsFailed = true; ttsFinished = true; },
                    (pcm) => { pcmPlayer.FeedByteAudio(pcm); }, "tts");

                var waitStart = Time.realtimeSinceStartup;
                // The first phase waits for synthesis to finish. It also ends on dispose, stop,
                // TTS no longer running, or 30 seconds.
                while (!ttsFinished && !_disposed &&
                       speakGeneration == _speakGeneration &&
                       PuppyBotAPI.Instance.IsTTSRunning() &&
                       (Time.realtimeSinceStartup - waitStart) * 1000f < SpeakWaitTimeoutMs)
                {
                    await new WaitForUpdate().AsTask();
                }

                if (_disposed || speakGeneration != _speakGeneration) return -1;
                if (ttsFailed) return -1;

                // Tells the player no more audio is coming. The second phase then waits, up to
                // another 30 seconds, for the buffered audio to drain.
                pcmPlayer.MarkFeedingComplete();

                waitStart = Time.realtimeSinceStartup;
                while (!pcmPlayer.IsPlaybackComplete && !_disposed && speakGeneration == _speakGeneration &&
                       (Time.realtimeSinceStartup - waitStart) * 1000f < SpeakWaitTimeoutMs)
                {
                    await new WaitForUpdate().AsTask();
                }

                // Returns 0 whenever the speech was neither stopped nor disposed, including when
                // the drain wait timed out.
                return (!_disposed && speakGeneration == _speakGeneration) ? 0 : -1;
            }
            finally
            {
                // Runs on every exit, so TTS and the player are stopped even after a success or a
                // cancel.
                PuppyBotAPI.Instance.StopTTS();
                pcmPlayer?.Stop();
            }
        }

        /// <summary>
        /// Created on first use as a child of the host, and reused until Dispose destroys it.
        /// </summary>
        private PCMPlayer GetOrCreateSpeakPcmPlayer()
        {
            if (_speakPcmPlayer == null)
            {
                var go = new GameObject("PriviLioSpeakPcmPlayer");
                go.transform.SetParent(_coroutineHost.transform, false);
                _speakPcmPlayer = go.AddComponent<PCMPlayer>();
                _speakPcmPlayer.SourceSampleRate = PuppyBotConfig.SAMPLE_RATE;
            }
            return _speakPcmPlayer;
        }

        /// <summary>
        /// Stops playback and takes a new recognition generation, then starts the streaming
        /// microphone and waits for its start callback. After that it opens a realtime ASR session
        /// and sends new PCM every 100 ms until a sentence arrives, an error occurs, a timeout
        /// hits, or the session is cancelled. The result is a JSON object with a code of 0 or -1
        /// and a text result.
        /// </summary>
        public async FSTask<JsonData> RecognizeOnceAsync()
        {
            var session = new ASRSession();
            var credentials = GetUserCredentials();
            var userId = credentials.UserId;
            var token = credentials.Token;
            StopPlay();
            var generation = ++_recognizeGeneration;

            var mic = StreamingMicrophoneRecorder.Instance;
            session.micStarted = new TaskCompletionSource<bool>();
            // The callback resolves micStarted with true on NoError and false otherwise, which
            // releases the await below.
            mic.StartRecording(null, RecordSampleRate, (error, msg) =>
            {
                if (error == MicrophoneError.NoError)
                {
                    session.micStarted.TrySetResult(true);
                }
                else
                {
                    Debug.LogWarning($"{TAG} Mic start failed: {(int)error}, {msg}");
                    session.micStarted.TrySetResult(false);
                }
            });
            var micOk = await session.micStarted.Task;
            if (!micOk)
            {
                mic.StopRecording();
                // The host is notified only when the start callback reports an error.
                _hostBridge?.NotifyDeviceStartFailed(HardwarePermission.Microphone, "Microphone.Start 初始化失败");
                return RecognizeResult(-1, "麦克风启动失败");
            }
            Debug.Log($"{TAG} ASR recognize start: sessionId={_activeAsrSessionId}");

            // Drops audio captured before the session opened, so only audio after this point is
            // sent to ASR.
            mic.DiscardRecentData();
            session.recognized = null;
            session.transcriptionBegan = false;
            session.errored = false;

            try
            {
                // The returned id is stored so StopRecognize, Dispose and the finally block can
                // close this session.
                _activeAsrSessionId = PuppyBotAPI.Instance.StartRealtimeASR(
                    userId,
                    token,
                    RecordSampleRate,
                    "PCM",
                    AsrSilenceMs,
                    () => { session.transcriptionBegan = true; },
                    (partial) => {
                        if (!string.IsNullOrEmpty(partial))
                        {
                            Debug.Log($"{TAG} ASR partial: {partial}");
                        }
                    },
                    (sentence) => {
                        Debug.Log($"{TAG} ASR sentence: {sentence}");
                        if (!string.IsNullOrEmpty(sentence))
                        {
                            session.recognized = sentence;
                        }
                    },
                    (errorMsg) => {
                        Debug.LogWarning($"{TAG} Mic ASR error: {errorMsg}");
                        session.errored = true;
                    });

                var startTime = Time.realtimeSinceStartup;
                // Any non-empty final sentence ends the loop. For example, with no speech start by
                // 5000 ms it fails with the no-speech reason, and when speech began but no
                // sentence arrives by 10000 ms it fails with the overall timeout.
                while (session.recognized == null && !session.errored)
                {
                    await FSTask.Delay(AsrFeedIntervalMs);
                    if (_disposed || generation != _recognizeGeneration)
                    {
                        return RecognizeResult(-1, "已关闭");
                    }
                    var asrPcm = mic.GetNewAudioDataAsPcmBytes(true);
                    if (asrPcm != null && asrPcm.Length > 0)
                    {
                        PuppyBotAPI.Instance.AppendASRAudio(asrPcm);
                    }
                    var elapsedMs = (Time.realtimeSinceStartup - startTime) * 1000f;
                    if (!session.transcriptionBegan && elapsedMs > AsrNoSpeechTimeoutMs)
                    {
                        Debug.Log($"{TAG} ASR recognize result: failed, reason=未检测到人声");
                        return RecognizeResult(-1, "未检测到人声");
                    }
                    if (elapsedMs > AsrOverallTimeoutMs)
                    {
                        Debug.Log($"{TAG} ASR recognize result: failed, reason=识别超时");
                        return RecognizeResult(-1, "识别超时");
                    }
                }

                if (session.errored)
                {
                    Debug.Log($"{TAG} ASR recognize result: failed, reason=系统或网络异常");
                    return RecognizeResult(-1, "系统或网络异常");
                }

                Debug.Log($"{TAG} ASR recognize result: success, recognized={session.recognized}");
                return RecognizeResult(0, session.recognized);
            }
            finally
            {
                PuppyBotAPI.Instance.StopRealtimeASR(_activeAsrSessionId);
                _activeAsrSessionId = 0;
                mic.StopRecording();
            }
        }

        /// <summary>
        /// A null result becomes an empty string.
        /// </summary>
        private static JsonData RecognizeResult(int code, string result)
        {
            var data = new JsonData();
            data["code"] = code;
            data["result"] = result ?? string.Empty;
            return data;
        }

        /// <summary>
        /// Starts from FallbackUserId and an empty token. AppProxy overrides the id only when it is
        /// above zero, and the token only when it is not null.
        /// </summary>
        private static UserCredentials GetUserCredentials()
        {
            var credentials = new UserCredentials { UserId = FallbackUserId, Token = string.Empty };

            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy != null)
            {
                var uid = appProxy.UserId;
                if (uid > 0)
                {
                    credentials.UserId = uid;
                }

                if (appProxy.AccessToken != null)
                {
                    credentials.Token = appProxy.AccessToken;
                }
            }

            if (string.IsNullOrEmpty(credentials.Token) && !string.IsNullOrEmpty(DevFallbackToken))
            {
                credentials.Token = DevFallbackToken;
            }

            return credentials;
        }

        /// <summary>
        /// currentRecordSlot reads 0 whenever no recording is active, because FinalizeRecording
        /// resets it.
        /// </summary>
        public Dictionary<string, object> Snapshot()
        {
            return new Dictionary<string, object>
            {
                { "volume", _volume },
                { "isRecording", _isRecording },
                { "currentRecordSlot", _currentRecordSlot },
                { "isPlaybackPlaying", _playbackSource != null && _playbackSource.isPlaying }
            };
        }

        /// <summary>
        /// Safe to call more than once. _disposed is set first so the speech and recognition loops
        /// exit on their next poll. An active recording is saved before the components are
        /// destroyed.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            PuppyBotAPI.Instance.StopTTS();
            PuppyBotAPI.Instance.StopRealtimeASR(_activeAsrSessionId);
            _activeAsrSessionId = 0;

            if (_isRecording)
            {
                FinalizeRecording();
            }
            StopPlay();
            if (_speakPcmPlayer != null)
            {
                _speakPcmPlayer.Stop();
                UnityEngine.Object.Destroy(_speakPcmPlayer.gameObject);
                _speakPcmPlayer = null;
            }
            if (_playbackSource != null)
            {
                UnityEngine.Object.Destroy(_playbackSource);
                _playbackSource = null;
            }
        }

        private float GetPlaybackVolume()
        {
            return Mathf.Clamp01(_volume / 100f * _playbackVolumeMultiplier);
        }

        /// <summary>
        /// For example, user "42", subject "python" and slot 3 give record-42-python-3.wav under
        /// persistentDataPath/privilio/record.
        /// </summary>
        private string GetRecordPath(int slot)
        {
            var filename = $"record-{_userId}-{_subject}-{slot}.wav";
            return Path.Combine(Application.persistentDataPath, "privilio", "record", filename);
        }

        /// <summary>
        /// Returns an empty string when the name sanitizes to nothing. Callers treat that as a
        /// failure.
        /// </summary>
        private static string GetRecordPath(string filename)
        {
            var safe = SanitizeRecordFilename(filename);
            if (string.IsNullOrWhiteSpace(safe))
            {
                return string.Empty;
            }
            return Path.Combine(Application.persistentDataPath, "privilio", "record", safe + ".wav");
        }

        /// <summary>
        /// Trims the name, keeps only its last path segment, then replaces every invalid file-name
        /// character with "_". So "sub/take1" becomes "take1".
        /// </summary>
        private static string SanitizeRecordFilename(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return string.Empty;
            }
            var safe = System.IO.Path.GetFileName(filename.Trim());
            foreach (var invalid in System.IO.Path.GetInvalidFileNameChars())
            {
                safe = safe.Replace(invalid, '_');
            }
            return safe;
        }

        private static void EnsureRecordDirectory(string filePath)
        {
            var dir = System.IO.Path.GetDirectoryName(filePath);
            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Leaves _isRecording and the slot untouched. FinalizeRecording handles both itself.
        /// </summary>
        private void CleanupRecordState()
        {
            _recordClip = null;
            _recordDevice = null;
            _currentRecordPath = string.Empty;
            _recordStartTime = 0f;
        }

        /// <summary>
        /// Averages each frame's channels, and a trailing partial frame is dropped by the integer
        /// division. For example, stereo [0.2, 0.4, -0.6, 0.0] becomes [0.3, -0.3].
        /// </summary>
        private static float[] ConvertInterleavedToMono(float[] interleaved, int channels)
        {
            var frames = interleaved.Length / channels;
            var mono = new float[frames];
            for (var i = 0; i < frames; i++)
            {
                float sum = 0f;
                var baseIndex = i * channels;
                for (var c = 0; c < channels; c++)
                {
                    sum += interleaved[baseIndex + c];
                }
                mono[i] = sum / channels;
            }
            return mono;
        }

        /// <summary>
        /// Samples are clamped to -1 through 1, scaled by 32767, and written little-endian. For
        /// example, 0.5 becomes 16383, stored as the bytes 0xFF then 0x3F.
        /// </summary>
        private static byte[] FloatArrayToPcm16Bytes(float[] samples)
        {
            var bytes = new byte[samples.Length * 2];
            for (var i = 0; i < samples.Length; i++)
            {
                var clamped = Mathf.Clamp(samples[i], -1f, 1f);
                short pcm = (short)(clamped * 32767f);
                bytes[i * 2] = (byte)(pcm & 0xFF);
                bytes[i * 2 + 1] = (byte)((pcm >> 8) & 0xFF);
            }
            return bytes;
        }

        /// <summary>
        /// Only a blank name or exactly "random" picks a random entry, because the check runs
        /// before trimming and lowercasing. Any other name is trimmed and lowercased.
        /// </summary>
        private static string ResolveEffectName(string name, string[] pool)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "random")
            {
                return pool[UnityEngine.Random.Range(0, pool.Length)];
            }
            return name.Trim().ToLowerInvariant();
        }

        private static string ResolveMusicName(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "random")
            {
                return PriviLioMusicNames.AllMusic[UnityEngine.Random.Range(0, PriviLioMusicNames.AllMusic.Length)];
            }
            return name.Trim().ToLowerInvariant();
        }

        private static void LogVerbose(string message)
        {
            if (VerboseLog) { }
        }

        /// <summary>
        /// Written by the microphone and ASR callbacks and read by RecognizeOnceAsync's polling
        /// loop.
        /// </summary>
        private sealed class ASRSession
        {
            public TaskCompletionSource<bool> micStarted;
            public bool transcriptionBegan;
            public string recognized;
            public bool errored;
        }

        /// <summary>
        /// UserId comes from AppProxy or the fallback, and Token is never null.
        /// </summary>
        private struct UserCredentials
        {
            public long UserId;
            public string Token;
        }
    }
}
