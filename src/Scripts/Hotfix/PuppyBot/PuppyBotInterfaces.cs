/*
 * Interfaces for text-to-speech, real-time speech recognition, streamed chat and a repeated vision
 * recognition loop. Each start call takes callbacks for results and errors. The speech
 * recognition, chat and vision starts return an int id that their stop call takes, while StopTTS
 * takes none.
 */
using System;
using Scripts.Hotfix.PuppyBot.Core;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.PuppyBot
{
    public interface PuppyBotAudioInterface
    {
        void StartTTS(long userId, string token, string prompt, string voiceName, string modeName, int sampleRate, int voiceVolume, Action OnStart, Action OnFinished, Action<string> OnError, Action<byte[]> onPcm, string feature = "tts");
        void AppendTTS(long userId, string prompt);
        void FinishTTS();
        void StopTTS();
        /// <summary>
        /// AppendASRAudio and FinishAudioAppend take no session id, unlike StopRealtimeASR, which
        /// takes the id returned here.
        /// </summary>
        int StartRealtimeASR(long userId, string token, int sampleRate, string audioFormat, int maxSilenceMs, Action OnTransBegin, Action<string> OnPartial, Action<string> OnSetence, Action<string> OnError);
        void AppendASRAudio(byte[] data);
        void FinishAudioAppend();
        void StopRealtimeASR(int sessionId);
    }

    public interface PuppyBotChatInterface
    {
        int StartChatSSE(long userId, string sessionId, string prompt, Action<string> OnMsg, Action OnDone, Action<string> onError, string businessKey);
        void StopChatSSE(int id);
    }

    public interface PuppyBotVisionInterface
    {
        /// <summary>
        /// The image source is an async function yielding a string, so the loop can request a fresh
        /// capture each time; recongizeType selects the VisionType.
        /// </summary>
        int StartVisionRecognizeLoop(long userId, VisionType recongizeType, Func<FSTask<string>> captureBase64Async, Action<string> onSuccess, Action onTimeout, Action<string> onError, int intervalMs, int timeoutMs);
        void StopVisionRecognizeLoop(int id);
    }
}
