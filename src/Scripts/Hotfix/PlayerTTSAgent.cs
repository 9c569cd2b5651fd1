/*
 * Speaks text through a 3D player model by streaming TTS audio from PuppyBotAPI into a PCMPlayer
 * component added to the model's GameObject. StartTTS moves ttsState from Stopped to Starting, the
 * first PCM chunk moves it to Streaming, and the service's finish moves it to Finish.
 * AwaitAudioCompelte then polls until playback ends, returns the state to Stopped and reports
 * success through onAudioComplete. Only one request runs at a time. Language, StopSpeak and the
 * error callback reset the state and cancel the pending completion through _stepCts. Dispose
 * unhooks and destroys the PCMPlayer.
 */
using Scripts.Hotfix.PuppyBot;
using Scripts.Hotfix.PuppyBot.Core;
using System;
using System.Threading;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class PlayerTTSAgent : IDisposable
    {
        public enum TTSState
        {
            Stopped = 0,
            Starting = 1,
            Streaming = 2,
            Finish = 3,
        }
        private AppProxy appProxy;
        private PCMPlayer pcmPlayer;
        public Action<bool> onAudioComplete;
        public Action onAudioStart;
        private bool isAudioPlaying;
        private Player3DModel playerModel;
        /// <summary>
        /// The accent name used by the next StartTTS; only Language changes it.
        /// </summary>
        string currentAccent = "小核桃";
        /// <summary>
        /// Replaced on every StartTTS. Cancelling it stops AwaitAudioCompelte from reporting
        /// completion.
        /// </summary>
        CancellationTokenSource _stepCts;
        TTSState ttsState = TTSState.Stopped;
        public PlayerTTSAgent(Player3DModel model)
        {
            playerModel = model;
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            pcmPlayer = model.gameObject.AddComponent<PCMPlayer>();
            // Matches the sample rate that StartTTS requests from the service, so the fed PCM
            // plays at the right speed.
            pcmPlayer.SourceSampleRate = PuppyBotConfig.SAMPLE_RATE_8K;
            pcmPlayer.OnPlaybackComplete += OnAudioComplete;
        }
        public void Speak(string msg)
        {
            this.LogInternal($"Speak:{msg} ttsState={ttsState}");
            if (ttsState == TTSState.Stopped)
            {
                StartTTS(msg, currentAccent);
            }
            else
            {
                // A busy agent rejects the new text at once by reporting failure; the text is not
                // queued.
                onAudioComplete?.Invoke(false);
                this.LogInternal("tts is still working", true);
            }
        }
        public void Language(string accent)
        {
            PuppyBotAPI.Instance.StopTTS();
            _stepCts?.Cancel();
            currentAccent = accent;
            ttsState = TTSState.Stopped;
        }
        void StartTTS(string text, string tone)
        {
            this.LogInternal($"StartTTS");
            _stepCts = new CancellationTokenSource();
            ttsState = TTSState.Starting;
            var voiceDef = AIDogProxy.GetVoiceNameDef(tone);
            // An accent with no voice name, or one of the three listed dialect accents, falls back
            // to the voice of the default accent.
            if ((string.IsNullOrEmpty(voiceDef.Item1) || tone == "四川话" || tone == "北京话") || tone == "陕西话")
            {
                voiceDef = AIDogProxy.GetVoiceNameDef("小核桃");
            }
            PuppyBotAPI.Instance.StartTTS(appProxy?.UserId ?? 0, appProxy?.AccessToken ?? "", text, voiceDef.Item1, voiceDef.Item2,
                PuppyBotConfig.SAMPLE_RATE_8K, PuppyBotConfig.VOLUME, () =>
                {
                    this.LogInternal("starting");
                    // FinishTTS is called as soon as the start callback fires, before any audio
                    // arrives.
                    PuppyBotAPI.Instance.FinishTTS();
                }, () =>
                {
                    ttsState = TTSState.Finish;
                    //播须完毕
                    this.LogInternal("finish");
                    // Reads _stepCts when the callback runs, so it uses the current token source
                    // for the wait.
                    AwaitAudioCompelte(_stepCts.Token);
                },
                (s) =>
                {
                    this.LogInternal($"error: {s}", true);
                    ttsState = TTSState.Stopped;
                    isAudioPlaying = false;
                    PuppyBotAPI.Instance.StopTTS();
                    _stepCts?.Cancel();

                    onAudioComplete?.Invoke(false);
                },
                (pcm) =>
                {
                    this.LogInternal("receive data : " + pcm.Length + " bytes");
                    // Only the first chunk of a stream fires onAudioStart and starts the speaking
                    // animation. Later chunks are only fed to the player.
                    if (ttsState != TTSState.Streaming)
                    {
                        isAudioPlaying = true;
                        onAudioStart?.Invoke();
                        playerModel.StartSpeaking();
                    }
                    ttsState = TTSState.Streaming;
                    pcmPlayer.FeedByteAudio(pcm);
                }, "tts");
        }
        void OnAudioComplete()
        {
            isAudioPlaying = false;
        }
        async void AwaitAudioCompelte(CancellationToken token)
        {
            // The first one-second delay gives playback time to begin before isAudioPlaying is
            // polled every 500 ms. The flag is cleared by the player's completion event, by
            // StopSpeak or by an error.
            await FSTask.Delay(1000);
            while (isAudioPlaying)
            {
                await FSTask.Delay(500);
            }
            this.LogInternal($"OnAudioComplete ttsState={ttsState} IsCancellationRequested={token.IsCancellationRequested}");
            // A stop or cancellation during the wait suppresses the success path, so a cancelled
            // request never reports true.
            if (ttsState != TTSState.Stopped && !token.IsCancellationRequested)
            {
                ttsState = TTSState.Stopped;
                playerModel.StopSpeaking();
                PuppyBotAPI.Instance.StopTTS();
                onAudioComplete?.Invoke(true);
            }
        }
        void AppendTTS(string msg)
        {
            this.LogInternal("AppendTTS");
            PuppyBotAPI.Instance.AppendTTS(appProxy.UserId, msg);
        }
        public void StopSpeak()
        {
            ttsState = TTSState.Stopped;
            PuppyBotAPI.Instance.StopTTS();
            playerModel.StopSpeaking();
            pcmPlayer.Stop();
            // The callbacks are cleared so that later events cannot notify the previous caller.
            // Callers must set them again after StopSpeak.
            onAudioStart = null;
            onAudioComplete = null;
            isAudioPlaying = false;
            _stepCts?.Cancel();
        }
        void LogInternal(string msg, bool error = false)
        {
            if (error)
                Log.Error($"[{this.GetType().Name}] {msg} {Time.time}");
            else
                Log.Debug($"[{this.GetType().Name}] {msg} {Time.time}");
        }
        public void Dispose()
        {
            pcmPlayer.OnPlaybackComplete -= OnAudioComplete;
            // Only the PCMPlayer component is destroyed; the model's GameObject stays.
            GameObject.Destroy(pcmPlayer);
        }
    }
}
