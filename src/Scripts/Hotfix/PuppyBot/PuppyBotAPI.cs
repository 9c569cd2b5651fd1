/*
 * Serves as the single entry point that starts and stops streaming chat, text-to-speech, realtime
 * speech recognition and screen-capture recognition sessions. Chat and vision sessions live in two
 * session managers keyed by the integer ids handed back to the caller, so several can run at once.
 * TTS and ASR each keep one session in a field, and starting a new one disposes the previous one
 * first. Dispose tears down both single sessions and clears both managers.
 */
using System;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.PuppyBot.Services;
using Scripts.Hotfix.PuppyBot.Core;

namespace Scripts.Hotfix.PuppyBot
{
    /// <summary>
    /// PuppyBot 对外唯一门面
    /// 聊天、语音、视觉全部从这里进出
    /// </summary>
    public sealed class PuppyBotAPI : PuppyBotChatInterface, PuppyBotAudioInterface, PuppyBotVisionInterface, IDisposable
    {
        /// <summary>
        /// 单例
        /// </summary>
        public static readonly PuppyBotAPI Instance = new PuppyBotAPI();

        private PuppyBotAPI() { }

        public const string logTag = "[PuppyBotAPI]";

        #region 会话管理
        readonly SessionManager<ChatSessionSSE> _chatSessions = new SessionManager<ChatSessionSSE>();
        readonly SessionManager<VisionSession> _visionSessions = new SessionManager<VisionSession>();
        #endregion

        #region chat
        /// <summary>
        /// A null or empty sessionId is reported through onError and returns -1 with no session
        /// created; otherwise the session is registered first, then started, and the manager's id
        /// is returned for StopChatSSE.
        /// </summary>
        public int StartChatSSE(long userId, string sessionId, string prompt, Action<string> onMsg, Action onDone, Action<string> onError, string businessKey)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                onError?.Invoke("sessionId异常");
                return -1;
            }
            ChatSessionSSE session = new ChatSessionSSE(userId, sessionId, prompt, onMsg, onDone, onError, businessKey);
            int id = _chatSessions.Add(session);
            session.Start();
            return id;
        }

        public void StopChatSSE(int id) => _chatSessions.Remove(id);
        #endregion

        #region tts
        TtsSession _ttsSession;
        public void StartTTS(
            long userId,
            string token,
            string prompt,
            string voiceName,
            string modelName,
            int sampleRate,
            int voiceVolume,
            Action onStart,
            Action onFinished,
            Action<string> onError,
            Action<byte[]> onPcm,
            string feature = "tts")
        {
            // Only one TTS session lives at a time: the old one's socket is closed before the new
            // one is built, and AppendTTS, FinishTTS and StopTTS always act on the newest.
            _ttsSession?.Dispose();
            _ttsSession = TtsSession.BuildSession(userId, token, prompt, voiceName, modelName, sampleRate, voiceVolume, onStart, onFinished, onError, onPcm, feature);
            _ttsSession.Start();
        }

        public void AppendTTS(long userId, string prompt)
        {
            // Does nothing when no session is held; a userId that differs from the one given to
            // StartTTS is reported through the session's error callback instead.
            _ttsSession?.AppendPrompt(userId, prompt);
        }

        public void FinishTTS()
        {
            _ttsSession?.FinishPrompt();
        }

        public void StopTTS() => DisposeAndNull(ref _ttsSession);

        /// <summary>
        /// Reports whether a session object is held, not whether its socket is open: a session that
        /// closed itself after finishing still counts until StopTTS or the next StartTTS.
        /// </summary>
        public bool IsTTSRunning() => _ttsSession != null;
        #endregion

        #region asr 输入
        RealtimeAsrSession _asrSession;
        /// <summary>
        /// Counter that tags each ASR start; only its latest value can stop the current session.
        /// </summary>
        int _asrSessionIdSeq;
        public int StartRealtimeASR(
            long userId,
            string token,
            int sampleRate,
            string audioFormat,
            int maxSilenceMs,
            Action onTransBegin,
            Action<string> onPartial,
            Action<string> onSentence,
            Action<string> onError)
        {
            _asrSession?.Dispose();
            _asrSession = new RealtimeAsrSession(
                userId,
                token,
                sampleRate,
                audioFormat.ToLower(), // "pcm"/"mp3"...
                maxSilenceMs,
                onTransBegin,
                onPartial,
                onSentence,
                onError);

            _asrSession.Start();
            // Counted after Start, so the first session gets 1, the next 2, and so on.
            _asrSessionIdSeq++;
            return _asrSessionIdSeq;
        }

        /// <summary>喂音频</summary>
        public void AppendASRAudio(byte[] data)
        {
            _asrSession?.AppendAudio(data);
        }

        public void FinishAudioAppend()
        {
            _asrSession?.Finish();
        }

        public void StopRealtimeASR(int sessionId)
        {
            // Stale ids are ignored: after starts that returned 1 and 2, StopRealtimeASR(1) leaves
            // session 2 running, while StopRealtimeASR(2) disposes it.
            if (sessionId == _asrSessionIdSeq)
            {
                DisposeAndNull(ref _asrSession);
            }
        }
        #endregion

        #region 截屏识别
        public int StartVisionRecognizeLoop(
            long userId,
            VisionType type,
            Func<FSTask<string>> captureAsync,
            Action<string> onFound,
            Action onTimeout,
            Action<string> onError,
            int intervalMs,
            int timeoutMs)
        {
            var session = new VisionSession(
                type,
                userId,
                captureAsync,
                onFound,
                onTimeout,
                onError,
                intervalMs,
                timeoutMs);

            // Registered before it starts; the returned id is what StopVisionRecognizeLoop
            // expects.
            int id = _visionSessions.Add(session);
            session.Start();
            return id;
        }

        public void StopVisionRecognizeLoop(int id) => _visionSessions.Remove(id);
        #endregion

        public void Dispose()
        {
            DisposeAndNull(ref _ttsSession);
            DisposeAndNull(ref _asrSession);

            _chatSessions?.Clear();
            _visionSessions?.Clear();
        }

        /// <summary>
        /// Disposes the referenced field and sets it to null through the ref, so the null checks in
        /// the TTS and ASR methods treat it as stopped; a field that is already null is left
        /// unchanged.
        /// </summary>
        static void DisposeAndNull<T>(ref T disposable) where T : class, IDisposable
        {
            (disposable as IDisposable)?.Dispose();
            disposable = null;
        }
    }
}
