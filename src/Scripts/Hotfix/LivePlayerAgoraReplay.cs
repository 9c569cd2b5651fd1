/*
 * Sets up a separate Agora RTC engine for replay playback with two media players, "main" and
 * "camera". Init creates them and hands them to LiveReplayManager's MainPlayer and CameraPlayer
 * wrappers. Each player gets an MpkEventHandler that turns SDK source states, events and positions
 * into calls on its LiveReplayMediaPlayer. Init must succeed before preview or video calls take
 * effect. UnInit destroys both players before disposing the engine, and CreateAgoraMediaPlayer and
 * DestroyAgoraMediaPlayer add or remove further players wired the same way.
 */
using Agora.Rtc;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LivePlayerAgoraReplay
    {
        public bool Inited { get; set; }
        private IRtcEngine m_rtcEngine;
        private IMediaPlayer m_mainPlayer = null;
        private IMediaPlayer m_cameraPlayer = null;
        /// <summary>
        /// These return null before Init has created the players and again after UnInit.
        /// </summary>
        public IMediaPlayer MainPlayer {
            get {
                return m_mainPlayer;
            }
        }
        public IMediaPlayer CameraPlayer {
            get {
                return m_cameraPlayer;
            }
        }

        internal class UserEventHandler : IRtcEngineEventHandler
        {
            private readonly LivePlayerAgoraReplay player;
            internal UserEventHandler(LivePlayerAgoraReplay _player)
            {
                player = _player;
            }

            /// <summary>
            /// Forwards only the stopped and capturing states, as false and true, through the same
            /// notification the record player uses.
            /// </summary>
            public override void OnLocalVideoStateChanged(VIDEO_SOURCE_TYPE source, LOCAL_VIDEO_STREAM_STATE state, LOCAL_VIDEO_STREAM_REASON errorCode)
            {
                if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_STOPPED) {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", false);
                }
                else if (state == LOCAL_VIDEO_STREAM_STATE.LOCAL_VIDEO_STREAM_STATE_CAPTURING) {
                    VeryFacade.Instance.SendNotification("EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE", true);
                }
                base.OnLocalVideoStateChanged(source, state, errorCode);
            }
        }

        /// <summary>
        /// Maps one media player's SDK callbacks onto a LiveReplayMediaPlayer; m_name appears only
        /// in error logs, to tell the players apart.
        /// </summary>
        internal class MpkEventHandler : IMediaPlayerSourceObserver
        {
            private LiveReplayMediaPlayer m_player;
            private string m_name;

            internal MpkEventHandler(LiveReplayMediaPlayer _player, string _name)
            {
                m_player = _player;
                m_name = _name;
            }

            public override void OnPlayerSourceStateChanged(MEDIA_PLAYER_STATE state, MEDIA_PLAYER_REASON ec)
            {
                // Each handled SDK state maps to one LiveReplayMediaPlayerState. Any state not
                // listed here changes nothing.
                if (state == MEDIA_PLAYER_STATE.PLAYER_STATE_PLAYING) {
                    m_player.OnState(LiveReplayMediaPlayerState.Playing);
                }
                else if (state == MEDIA_PLAYER_STATE.PLAYER_STATE_OPEN_COMPLETED) {
                    m_player.OnState(LiveReplayMediaPlayerState.LoadComplete);
                }
                else if (state == MEDIA_PLAYER_STATE.PLAYER_STATE_STOPPED) {
                    m_player.OnState(LiveReplayMediaPlayerState.Stop);
                }
                else if (state == MEDIA_PLAYER_STATE.PLAYER_STATE_PAUSED) {
                    m_player.OnState(LiveReplayMediaPlayerState.Pause);
                }
                else if (state == MEDIA_PLAYER_STATE.PLAYER_STATE_PLAYBACK_ALL_LOOPS_COMPLETED) {
                    m_player.OnState(LiveReplayMediaPlayerState.PlayComplete);
                }
                else if (state == MEDIA_PLAYER_STATE.PLAYER_STATE_FAILED) {
                    Debug.LogErrorFormat("OnPlayerSourceStateChanged name: {0} state: {1}, ec: {2}",
                        m_name,
                        state,
                        ec);
                    m_player.OnState(LiveReplayMediaPlayerState.Error);
                }
            }
            public override void OnPlayerEvent(MEDIA_PLAYER_EVENT @event, long elapsedTime, string message)
            {
                if (@event == MEDIA_PLAYER_EVENT.MEDIA_PLAYER_EVENT_FREEZE_START) {
                    // Freeze start and stop are ignored while the player is paused, so buffering
                    // reports cannot switch a paused player to Freezing or Playing.
                    if (m_player.State == LiveReplayMediaPlayerState.Pause) return;
                    m_player.OnState(LiveReplayMediaPlayerState.Freezing);
                }
                else if (@event == MEDIA_PLAYER_EVENT.MEDIA_PLAYER_EVENT_FREEZE_STOP) {
                    if (m_player.State == LiveReplayMediaPlayerState.Pause) return;
                    m_player.OnState(LiveReplayMediaPlayerState.Playing);
                }
                else if (@event == MEDIA_PLAYER_EVENT.MEDIA_PLAYER_EVENT_TRY_OPEN_FAILED) {
                    Debug.LogErrorFormat("OnPlayerEvent name: {0} event: {1}, msg: {2}",
                        m_name,
                        @event,
                        message);
                    m_player.OnState(LiveReplayMediaPlayerState.Error);
                }
            }
            public override void OnPositionChanged(long positionMs, long timestampMs)
            {
                m_player.OnPositionChanged(positionMs);
            }
        }
        #region base
        /// <summary>
        /// Calling Init twice is harmless. If Initialize, either CreateMediaPlayer or anything else
        /// fails, Init returns with Inited false.
        /// </summary>
        public void Init()
        {
            if (Inited) return;
            try {
                this.m_rtcEngine = RtcEngine.CreateAgoraRtcEngine();
                RtcEngineContext context = new RtcEngineContext((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).GetAgoraAppId(), 0, CHANNEL_PROFILE_TYPE.CHANNEL_PROFILE_LIVE_BROADCASTING);
                int ret = this.m_rtcEngine.Initialize(context);
                if (ret != 0) {
                    Debug.LogErrorFormat("LivePlayerAgoraReplay Init Error {0}", ret);
                    Inited = false;
                    return;
                }
                UserEventHandler handler = new UserEventHandler(this);
                this.m_rtcEngine.InitEventHandler(handler);

                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
                    m_rtcEngine.SetParameters("{\"che.audio.keep.audiosession\":true}");
                }

                // The hardware encoder parameter is set only when AppProxy reports live hardware
                // encoding.
                if ((VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).IsLiveHardwareEncode())
                    m_rtcEngine.SetParameters("{\"engine.video.enable_hw_encoder\":true}");

                m_mainPlayer = m_rtcEngine.CreateMediaPlayer();
                if (m_mainPlayer == null) {
                    Debug.LogErrorFormat("LivePlayerAgoraReplay m_mainPlayer failed!");
                    Inited = false;
                    return;
                }
                // Each new player is stored on its LiveReplayManager wrapper before its event
                // handler is attached, so callbacks find the wrapper already holding the player.
                LiveReplayManager.Instance.MainPlayer.Player = m_mainPlayer;
                MpkEventHandler h1 = new MpkEventHandler(LiveReplayManager.Instance.MainPlayer, "main");
                m_mainPlayer.InitEventHandler(h1);

                m_cameraPlayer = m_rtcEngine.CreateMediaPlayer();
                if (m_cameraPlayer == null) {
                    Debug.LogErrorFormat("LivePlayerAgoraReplay m_cameraPlayer failed!");
                    Inited = false;
                    return;
                }
                LiveReplayManager.Instance.CameraPlayer.Player = m_cameraPlayer;
                MpkEventHandler h2 = new MpkEventHandler(LiveReplayManager.Instance.CameraPlayer, "camera");
                m_cameraPlayer.InitEventHandler(h2);

                // Runs after both players exist, because it may set decoder options on each of
                // them.
                _checkGpu();

                Inited = true;
                // Called after Inited is set because EnableVideo returns early while Inited is
                // false.
                EnableVideo();
                Debug.Log("LivePlayerAgoraReplay Init Success");
            }
            catch (Exception e) {
                Debug.LogErrorFormat("LivePlayerAgoraReplay Init Error {0}", e.ToString());
                Inited = false;
            }
        }
        /// <summary>
        /// Each player is first destroyed through the engine and then disposed, and the engine
        /// itself is disposed last.
        /// </summary>
        public void UnInit()
        {
            if (!Inited) return;

            m_rtcEngine.DestroyMediaPlayer(m_mainPlayer);
            m_mainPlayer.Dispose();
            m_mainPlayer = null;

            m_rtcEngine.DestroyMediaPlayer(m_cameraPlayer);
            m_cameraPlayer.Dispose();
            m_cameraPlayer = null;

            m_rtcEngine.Dispose(false);
            m_rtcEngine = null;
            Inited = false;
        }
        public void EnableVideo()
        {
            if (!Inited) return;
            m_rtcEngine.EnableVideo();
        }
        #endregion

        #region preview

        public void StartPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StartPreview();
        }
        public void StopPreview()
        {
            if (!Inited) return;
            m_rtcEngine.StopPreview();
        }
        #endregion

        /// <summary>
        /// If the graphics device name contains "AMD", both players switch to software video
        /// decoding; other GPUs keep the default.
        /// </summary>
        private void _checkGpu()
        {
            string graphicsDeviceName = SystemInfo.graphicsDeviceName;
            Debug.LogFormat("LivePlayerAgoraReplay _checkGpu {0}",
                graphicsDeviceName);
            if (graphicsDeviceName.Contains("AMD")) {
                Debug.LogFormat("LivePlayerAgoraReplay 设置软编");
                m_cameraPlayer.SetPlayerOption("video_use_sw_decoder", 1);
                m_mainPlayer.SetPlayerOption("video_use_sw_decoder", 1);
            }
        }

        /// <summary>
        /// Returns null and leaves _player unchanged if the engine cannot create a player. On
        /// success it stores the player on _player and attaches its event handler before returning
        /// it.
        /// </summary>
        public IMediaPlayer CreateAgoraMediaPlayer(LiveReplayMediaPlayer _player, string _name)
        {
            IMediaPlayer t = m_rtcEngine.CreateMediaPlayer();
            if (t == null) {
                Debug.LogErrorFormat("CreateAgoraMediaPlayer failed!");
                return null;
            }
            Debug.LogFormat("LivePlayerAgoraReplay CreateAgoraMediaPlayer {0} {1} succeeded!",
                _player, _name);
            _player.Player = t;
            MpkEventHandler src = new MpkEventHandler(_player, _name);
            t.InitEventHandler(src);
            return t;
        }
        /// <summary>
        /// Removes a player made by CreateAgoraMediaPlayer: first through the engine, then by
        /// disposing the player object.
        /// </summary>
        public void DestroyAgoraMediaPlayer(IMediaPlayer _player)
        {
            m_rtcEngine.DestroyMediaPlayer(_player);
            _player.Dispose();
            Debug.LogFormat("LivePlayerAgoraReplay DestroyAgoraMediaPlayer succeeded!");
        }
    }
}
