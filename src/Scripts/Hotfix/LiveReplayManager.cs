/*
 * Plays back a recorded live class: it downloads a JSON record, opens two media players (a camera
 * stream and a main stream) and replays the recorded messages as the camera player's position
 * moves forward. Init hooks late update and starts the download. When both players report load
 * complete, playback begins. From then on the camera player's position callback dispatches due
 * events and counts watch time, and the late-update hook keeps the main player aligned to the
 * camera, polls play state and sends a heartbeat every 20 seconds. Seek clears per-type trigger
 * flags so events are dispatched again from the new position, and a play error can rebuild
 * everything through UnInit and Init while keeping the position.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {
    public class LiveReplayManager {
        /// <summary>
        /// One eagerly created shared object; Init and UnInit work on these same fields, so values
        /// that neither resets carry over from one session to the next.
        /// </summary>
        public static LiveReplayManager Instance = new LiveReplayManager();
        /// <summary>
        /// Set between Init and UnInit; Init returns early while it is non-null, so a second Init
        /// call does nothing.
        /// </summary>
        public LivePlayerAgoraReplay ReplayPlayer { get; private set; }

        /// <summary>
        /// The camera player is the reference clock: its position callback drives event dispatch
        /// and watch time, and the main player is realigned to it.
        /// </summary>
        LiveReplayMediaPlayer m_camera_player = null;
        public LiveReplayMediaPlayer CameraPlayer { get { return m_camera_player; } }

        /// <summary>
        /// The main player only reports load complete and errors; its position is read and
        /// corrected by seeking in Pause and _checkMediaPlayerPos.
        /// </summary>
        LiveReplayMediaPlayer m_main_player = null;
        public LiveReplayMediaPlayer MainPlayer { get { return m_main_player; } }

        /// <summary>
        /// Every message parsed from the record's msgList, in record order, plus synthesized
        /// question end events appended by _readServerData. Each entry's IsTrigger flag is set once
        /// it is dispatched and cleared by the reset methods, which lets a seek dispatch it again.
        /// </summary>
        List<LiveReplayEventData> m_event_datas = new List<LiveReplayEventData>();
        public List<LiveReplayEventData> EventDatas { get { return m_event_datas; } }

        /// <summary>
        /// The question whose start has been dispatched but whose end has not; while set, other
        /// question events in range are dispatched as part of it.
        /// </summary>
        LiveReplayEventData m_cur_interactive_questions_start_event = null;
        public LiveReplayEventData CurInteractiveQuestionEvent { get { return m_cur_interactive_questions_start_event; } }

        /// <summary>
        /// Counts load-complete callbacks from the two players; playback starts when it reaches 2,
        /// and OpenSrc sets it back to 0.
        /// </summary>
        int m_loaded_src = 0;

        /// <summary>
        /// m_cur_seek_pos is the latest camera position in milliseconds; m_last_seek_pos is the
        /// position at the previous watch-time tally or seek, so their difference is time watched
        /// since then.
        /// </summary>
        long m_cur_seek_pos = 0;
        long m_last_seek_pos = 0;


        /// <summary>
        /// Mirrors the last OnMortonStatusChange value; while true the main player is hidden and
        /// muted, and _reInit waits for it to turn false.
        /// </summary>
        bool m_morton_status = false;
        public bool MortonStatus { get { return m_morton_status; } }

        AppProxy m_proxy = null;
        /// <summary>
        /// Milliseconds of playback counted since the last heartbeat; _sendHeartBeat reports it and
        /// resets it to 0.
        /// </summary>
        long m_cur_heart_watch_time = 0;
        /// <summary>
        /// Heartbeat JSON objects are reused; each send overwrites their keys instead of building
        /// new objects.
        /// </summary>
        JsonData m_heart_beat_expand = new JsonData();
        JsonData m_heart_beat_keep_info = new JsonData();
        /// <summary>
        /// Starts at 0, so the first heartbeat goes out on the first late update once the app has
        /// run at least 20 seconds.
        /// </summary>
        float m_last_send_heart_time = 0;

        /// <summary>
        /// Time of the last drift check in state 0; limits drift checks to one every half second.
        /// </summary>
        float m_check_pos_time = 0f;
        /// <summary>
        /// Playback sync state: -1 before playback starts or after teardown, 0 normal with periodic
        /// drift checks, 1 realigning after a drift correction, 2 while the play-error dialog is
        /// open. _checkMediaPlayerPos only acts on 0 and 1.
        /// </summary>
        int m_cur_play_state = -1;
        /// <summary>
        /// Counter stamped into each dispatched chat event as "version"; UnInit does not reset it,
        /// so it keeps counting across seeks and rebuilds.
        /// </summary>
        long m_chat_version = 0;

        public void Init() {
            Debug.Log("LiveReplayManager Init()");

            // UnInit clears ReplayPlayer, so after teardown the next Init runs in full.
            if(ReplayPlayer != null)
                return;

            ReplayPlayer = new LivePlayerAgoraReplay();
            // The media players must exist before the download finishes, because _readServerData
            // writes their sources and offsets and OpenSrc opens them.
            _initMediaPlayer();
            ReplayPlayer.Init();
            LivePlayerManager.Instance.ClearLiveData();

            // This hook drives drift correction, play-state polling and heartbeats; UnInit removes
            // it again.
            VeryFS.Framework.App.AppModule.onLateUpdate += _onLateUpdate;

            LiveDataBase.Facade = VeryFacade.Instance;

            m_proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;

            // Not awaited: the download goes on in the background and, on success, fills the
            // players and events and then calls OpenSrc, so the loading notification below is sent
            // before any data arrives.
            _downloadMsg(m_proxy.CurLiveClassInfo.recordUrl );
            VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_REPLAY_LOADING, true);
            m_proxy.SelfStudentData = LivePlayerManager.Instance.SelfStudentData;
        }

        /// <summary>
        /// Zeroes playback counters, removes the late-update hook, clears shared live data and
        /// releases all three players. The body is wrapped in a catch so that a failed teardown is
        /// logged and not thrown, which lets _reInit continue to Init. The event list and load
        /// counter are left alone here; the next download and OpenSrc replace them.
        /// </summary>
        public void UnInit() {
            try {
                Debug.Log("LiveReplayManager UnInit()");

                m_cur_play_state = -1;

                m_cur_seek_pos = 0;
                m_last_seek_pos = 0;

                m_morton_status = false;
                m_cur_heart_watch_time = 0;


                VeryFS.Framework.App.AppModule.onLateUpdate -= _onLateUpdate;
                LivePlayerManager.Instance.ClearLiveData();


                if (ReplayPlayer != null) {
                    ReplayPlayer.UnInit();
                    ReplayPlayer = null;
                }

                _unInitMediaPlayer();


                m_cur_interactive_questions_start_event = null;
                Debug.Log("LiveReplayManager UnInit() end");
            } catch (Exception ex) {
                Debug.LogErrorFormat("LiveReplayManager UnInit error {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Stores the camera position as text under a key built from the live id; for example live
        /// id "abc" at 65000 ms stores "65000" under "live_replay_progress+abc". OpenSrc reads it
        /// back through GetLastProgress.
        /// </summary>
        public void SaveProgress() {
            Debug.LogFormat("保存回放播放进度 {0} {1}", m_proxy.CurLiveClassInfo.liveId, m_cur_seek_pos);
            PlayerPrefs.SetString("live_replay_progress+" + m_proxy.CurLiveClassInfo.liveId, m_cur_seek_pos.ToString());
        }

        /// <summary>
        /// Returns 0 when nothing is stored or the text does not parse as a long, so playback then
        /// starts from the beginning. _onPlayComplete zeroes only the in-memory position; this
        /// stored value changes only through SaveProgress.
        /// </summary>
        public long GetLastProgress() {
            var str = PlayerPrefs.GetString("live_replay_progress+" + m_proxy.CurLiveClassInfo.liveId);
            if(string.IsNullOrEmpty(str) == false) {
                long value = 0;
                if(long.TryParse(str, out value)) {
                    Debug.LogFormat("回放播放进度 {0}", value);
                    return value;
                }
            }
            return 0;
        }


        /// <summary>
        /// The camera player gets stop, position, completion, load and error callbacks; the main
        /// player gets only load and error, so all position, stop and completion notifications come
        /// from the camera player.
        /// </summary>
        private void _initMediaPlayer() {


            m_camera_player = new LiveReplayMediaPlayer();
            m_camera_player.OnLoadComplete = _onVideoLoadComplete;
            m_camera_player.OnStop = _onVideoStop;
            m_camera_player.OnPositionChange = _onCameraVideoPositionChange;
            m_camera_player.OnPlayComplete = _onPlayComplete;
            m_camera_player.OnError = _onVideoError;
     

            m_main_player = new LiveReplayMediaPlayer();
            m_main_player.OnLoadComplete = _onVideoLoadComplete;
            m_main_player.OnError = _onVideoError;
        }

        /// <summary>
        /// Each player is null-checked, so a repeat call after teardown does nothing.
        /// </summary>
        private void _unInitMediaPlayer() {
            if (m_camera_player != null) {
                m_camera_player.UnInit();
                m_camera_player = null;
            }

            if(m_main_player != null) {
                m_main_player.UnInit();
                m_main_player = null;
            }

        }


        /// <summary>
        /// Recovery after a play error. If a question is open, its end is marked triggered and its
        /// end message is sent again once a second until m_morton_status turns false through
        /// OnMortonStatusChange. Every event type is then reset, the manager is torn down, and
        /// after 100 ms Init downloads the record again. The position captured before teardown is
        /// written back right after Init returns.
        /// </summary>
        async private FSTask _reInit() {
            Debug.Log("LiveReplayManager _reInit()");
            VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_REPLAY_LOADING, true);

            _unInitMediaPlayer();

            if (m_cur_interactive_questions_start_event != null) {
                m_cur_interactive_questions_start_event.EndEvent.IsTrigger = true;
                var json = m_cur_interactive_questions_start_event.EndEvent.All;
                m_cur_interactive_questions_start_event = null;

                while (m_morton_status) {
                    _onTriggerEvent(json);
                    await FSTask.Delay(1000);
                }
            }

            _resetInteractivequestionsEvent();
            _resetShowcaseEvent();
            _resetEngagementEvent();
            _resetChatEvent();
            // With 0, every gift with a non-negative offset becomes pending again; with (0, 0), a
            // vote stays triggered only when its linked span covers position 0.
            _resetGiveGiftEvent(0);
            _resetVoteEvent(0, 0);


            // Captured here because UnInit zeroes m_cur_seek_pos.
            var save_seek = m_cur_seek_pos;
            UnInit();

            await FSTask.Delay(100);




            Init();
            m_cur_seek_pos = save_seek;
            m_last_seek_pos = save_seek;
            VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_REPLAY_REINIT);
        }


        /// <summary>
        /// Fetches the record with a 30-second timeout, decodes the body as UTF-8 JSON, fills the
        /// players and event list, then opens both players. On a failed result or an exception it
        /// shows a retry/cancel box: result 1 calls this method again with the same URL and awaits
        /// it, so each retry nests one more call, and any other result sends the room-quit
        /// notification.
        /// </summary>
        async private FSTask _downloadMsg(string _url) {
            try {
                Debug.LogFormat("live replay _downloadMsg {0}", _url);
                UnityWebRequest request = null;
                request = UnityWebRequest.Get(_url);
                request.certificateHandler = new AppWebRequestCert();
                request.timeout = 30;
                await request.SendWebRequest().AsTask();
                if (request.result == UnityWebRequest.Result.Success) {
                    var str = System.Text.Encoding.UTF8.GetString(request.downloadHandler.data);
                    // _readServerData logs and absorbs its own parse errors, so OpenSrc runs here
                    // with whatever sources were assigned before any failure.
                    _readServerData(JsonMapper.ToObject(str));

                    // 开始播放
                    OpenSrc();

                    str = null;
                } else {
                    Debug.LogErrorFormat("live replay download file request error {0}", request.error);
                    var check = await UIUtil.MsgBox("MsgBoxStyle4.MultiWindowMain", string.Empty, "下载回放数据失败，请检查网络后重试！", "重试", "取消",  MsgBoxType.OkCancel);
                    if(check == 1) {
                        await _downloadMsg(_url);
                    } else {
                        VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_ROOM_QUIT);
                    }

                }
                request = null;
            } catch (Exception ex) {
                Debug.LogErrorFormat("live replay download file request exception {0}", ex);

                var check = await UIUtil.MsgBox("MsgBoxStyle4.MultiWindowMain", string.Empty, "下载回放数据失败，请检查网络后重试！", "重试", "取消", MsgBoxType.OkCancel);
                if (check == 1) {
                    await _downloadMsg(_url);
                } else {
                    VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_ROOM_QUIT);
                }
            }
        }

        /// <summary>
        /// Reads both stream descriptions and the message list, then links paired events. The user
        /// id picks the streams: for user 42 the camera key is "142" and the main key "242", and
        /// each takes url, startOffset and endOffset from the first entry under data["mp4"][key].
        /// </summary>
        private void _readServerData(JsonData _data) {
            try {
                var studnet_id = (VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy).CurLiveClassInfo.userId.ToString();
                var camera_id = "1" + studnet_id;
                var main_id = "2" + studnet_id;


                m_camera_player.Src = _data["mp4"][camera_id][0].ReadString("url");
                m_camera_player.Offset = _data["mp4"][camera_id][0].ReadLong("startOffset");
                m_camera_player.EndOffset = _data["mp4"][camera_id][0].ReadLong("endOffset");
                m_main_player.Src = _data["mp4"][main_id][0].ReadString("url");
                m_main_player.Offset = _data["mp4"][main_id][0].ReadLong("startOffset");
                m_main_player.EndOffset = _data["mp4"][main_id][0].ReadLong("endOffset");

                // Cleared first, so a repeat download replaces the event list and does not append
                // to it.
                m_event_datas.Clear();
                var data_list = _data["msgList"];
                if (data_list != null) {
                    for (int i = 0; i < data_list.Count; i++) {
                        LiveReplayEventData data = new LiveReplayEventData(data_list[i]);
                        m_event_datas.Add(data);
                    }
                }

                //处理
                for (int i = 0; i < m_event_datas.Count; i++) {
                    var e = m_event_datas[i];
                    if (e.MsgType == Common.MsgType.InteractiveQuestion) {
                        if (e.StartEvent == null) {
                            for (int j = i; j >= 0; j--) {
                                var data = m_event_datas[j];
                                if (data.Expand != null && data.Expand.ContainsKey("status") &&
                                    (data.Expand.ReadString("status")=="start" || data.Expand.ReadString("status") == "startBranch" || data.Expand.ReadString("status") == "startScene")
                                    ) {
                                    e.StartEvent = data;
                                    break;
                                }
                            }
                        }

                        if (e.EndEvent == null) {
                            for (int j = i; j < m_event_datas.Count; j++) {
                                var data = m_event_datas[j];
                                if (data.Expand != null && data.Expand.ContainsKey("status") &&
                                    (data.Expand.ReadString("status") == "stop" || data.Expand.ReadString("status") == "stopBranch" || data.Expand.ReadString("status") == "stopScene")
                                    ) {
                                    e.EndEvent = data;
                                    break;
                                }

                                // The forward scan reached the last entry without finding a stop,
                                // so an end event is synthesized. It copies the start's expand and
                                // message, maps startBranch to stopBranch and startScene to
                                // stopScene (anything else becomes stop), and is placed 2000 ms
                                // before the camera stream's end offset; for EndOffset 3600000 it
                                // sits at 3598000.
                                if (j == m_event_datas.Count-1) {
                                    Debug.Log("回放配置没有答题结束点 伪造一个防错");
                                    var end = new LiveReplayEventData();
                                    end. MsgType = Common.MsgType.InteractiveQuestion;

                                    end.StartEvent = e;
                                    // An end event is its own EndEvent;
                                    // _checkInteractivequestionsEvent relies on data ==
                                    // data.EndEvent to recognize the closing event.
                                    end.EndEvent = end;

                                    var expand = JsonMapper.ToObject(e.Expand.ToJson());
                                    if (e.Expand != null && e.Expand.ContainsKey("status") && e.Expand.ReadString("status") == "startBranch")
                                        expand["status"] = "stopBranch";
                                    else if (e.Expand != null && e.Expand.ContainsKey("status") && e.Expand.ReadString("status") == "startScene")
                                        expand["status"] = "stopScene";
                                    else
                                        expand["status"] = "stop";
                                    end.Expand = expand;
                                    Debug.Log(end.Expand.ToJson());

                                    var all = JsonMapper.ToObject(e.All.ToJson());
                                    // Expand is stored back as a JSON string, the form
                                    // _onTriggerEvent parses from All["expand"].
                                    all["expand"] = expand.ToJson();
                                    end.All = all;
                                    Debug.Log(end.All.ToJson());

                                    end.Offset = m_camera_player.EndOffset - 2000;

                                    // Appending grows the list the outer loop walks, so the loop
                                    // later visits this event, but both its links are already set
                                    // and it is skipped.
                                    m_event_datas.Add(end);
                                    e.EndEvent = end;
                                    break;
                                }
                            }
                        }
                    }else if(e.MsgType == Common.MsgType.VOTE) {
                        string vote_id = string.Empty;
                        string status = string.Empty;
                        if(e.Expand !=null) {
                            vote_id = e.Expand.ReadString("voteId");
                            status = e.Expand.ReadString("status");
                        }

                        if (status == "startVote") {
                            e.StartEvent = e;
                            for (int j = 0; j < m_event_datas.Count; j++) {
                                var data = m_event_datas[j];
                                string data_vote_id = string.Empty;
                                string data_status = string.Empty;
                                if (data.Expand != null) {
                                    data_vote_id = data.Expand.ReadString("voteId");
                                    data_status = data.Expand.ReadString("status");
                                }

                                if (data_vote_id == vote_id && data_status == "stopVote") {
                                    e.EndEvent = data;
                                    break;
                                }
                            }
                        } else if (status == "stopVote") {
                            e.EndEvent = e;
                            for (int j = 0; j < m_event_datas.Count; j++) {
                                var data = m_event_datas[j];
                                string data_vote_id = string.Empty;
                                string data_status = string.Empty;
                                if (data.Expand != null) {
                                    data_vote_id = data.Expand.ReadString("voteId");
                                    data_status = data.Expand.ReadString("status");
                                }

                                if (data_vote_id == vote_id && data_status == "startVote") {
                                    e.StartEvent = data;
                                    break;
                                }
                            }
                        }

                    }

                }

            } catch(Exception ex) {
                // Logs the exception with the whole record; fields assigned before the failure
                // keep their values.
                Debug.LogErrorFormat("读取直播回放数据失败 {0} {1}", ex.ToString(), _data.ToJson());
            }
        }




        /// <summary>
        /// Resets the load counter and sync state, then opens both players at the stored progress;
        /// for stored progress 65000, both players open at 65000. Playback itself starts from
        /// _onVideoLoadComplete once both players report loaded.
        /// </summary>
        public void OpenSrc() {
            m_loaded_src = 0;

            m_cur_play_state = -1;
            m_cur_seek_pos = GetLastProgress();
            m_last_seek_pos = m_cur_seek_pos;
            m_camera_player.OpenSrc(m_camera_player.Src, m_cur_seek_pos);
            m_main_player.OpenSrc(m_main_player.Src, m_cur_seek_pos);
        }

        public void Play() {
            // State 0 re-enables the periodic drift check in _checkMediaPlayerPos.
            m_cur_play_state = 0;
            m_camera_player.Play();
            m_main_player.Play();
            VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_REPLAY_VIDEO_PAUSE, false);
        }

        /// <summary>
        /// After pausing, compares how far each player is past its own start offset and, if they
        /// differ by more than 500 ms, seeks the main player to the camera's equivalent. Example:
        /// camera at 12000 with offset 1000 is 11000 in, main at 10200 with offset 0 is 10200 in,
        /// the gap is 800, so main seeks to 12000 - 1000 + 0 = 11000.
        /// </summary>
        public void Pause() {
            m_cur_play_state = 0;
            m_camera_player.Pause();
            m_main_player.Pause();
            VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_REPLAY_VIDEO_PAUSE, true);

            long camera_pos = 0;
            long main_pos = 0;
            m_camera_player.Player.GetPlayPosition(ref camera_pos);
            m_main_player.Player.GetPlayPosition(ref main_pos);

            if(Math.Abs((camera_pos - m_camera_player.Offset) - (main_pos - m_main_player.Offset)) > 500) {
                m_main_player.Seek(camera_pos - m_camera_player.Offset + m_main_player.Offset);
            }
        }

        /// <summary>
        /// Both players seek to the same value. Showcase, engagement and chat flags are cleared so
        /// everything up to the new position is dispatched on the next position change. Gifts more
        /// than 15 s before the target stay suppressed (seek to 60000 suppresses gifts before
        /// 45000), and votes whose span covers both the old and new positions stay triggered.
        /// Questions are not reset here; _checkInteractivequestionsEvent closes an open question
        /// once the position leaves its range.
        /// </summary>
        public void Seek(long _value) {

            m_camera_player.Seek(_value);
            m_main_player.Seek(_value);

            _resetShowcaseEvent();
            _resetEngagementEvent();
            _resetChatEvent();
            _resetGiveGiftEvent(_value - 15000);
            _resetVoteEvent(m_last_seek_pos, _value);

            // Moving m_last_seek_pos to the target keeps the jump itself out of the watch-time
            // tally.
            m_last_seek_pos = _value;
        }

        public void SetPlaybackSpeed(int _speed) {
            m_camera_player.Player.SetPlaybackSpeed(_speed);
            m_main_player.Player.SetPlaybackSpeed(_speed);
        }

        /// <summary>
        /// True hides and mutes the main player. False binds its video view to the player's id as a
        /// media-player source, shows it and sets volume to 100. _onVideoLoadComplete calls this
        /// again after loading so a rebuilt player gets the stored status.
        /// </summary>
        public void OnMortonStatusChange( bool _b) {
            Debug.LogFormat("OnMortonStatusChange {0}", _b);
            m_morton_status = _b;

            if (_b) {
                m_main_player.Video.SetEnable(false);
                m_main_player.AdjustPlayoutVolume(0);
            } else {   
                m_main_player.Video.SetForUser((uint)m_main_player.Player.GetId(), "", Agora.Rtc.VIDEO_SOURCE_TYPE.VIDEO_SOURCE_MEDIA_PLAYER);
                m_main_player.Video.SetEnable(true);
                m_main_player.AdjustPlayoutVolume(100);
            }
        }

        /// <summary>
        /// Runs once per player; the second call reads the duration from the camera player,
        /// broadcasts it, clears the loading flag, starts both players and applies the stored
        /// morton status.
        /// </summary>
        private void _onVideoLoadComplete() {
            m_loaded_src++;
            if (m_loaded_src == 2) {
                long duration = 0;
                m_camera_player.Player.GetDuration(ref duration);
                VeryFacade.Instance.SendNotificationImmediately(GameEvent.EVENT_LIVE_REPLAY_VIDEO_LOAD_COMPLETE, duration);

                VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_REPLAY_LOADING, false);

                Play();
                OnMortonStatusChange(m_morton_status);
            }
        }

        private void _onVideoStop() {
            VeryFacade.Instance.SendNotificationImmediately(GameEvent.EVENT_LIVE_REPLAY_VIDEO_STOP);
        }

        /// <summary>
        /// Zeroing both positions restarts the watch-time tally from the beginning; stored progress
        /// is left unchanged.
        /// </summary>
        private void _onPlayComplete() {
            m_cur_seek_pos = 0;
            m_last_seek_pos = 0;
            VeryFacade.Instance.SendNotificationImmediately(GameEvent.EVENT_LIVE_REPLAY_VIDEO_PLAY_COMPLETE);
        }

        /// <summary>
        /// The replay clock. It stores and broadcasts the position, runs each event checker in
        /// fixed order, then adds the elapsed time to the watch tally; going from 10000 to 10250
        /// adds 250.
        /// </summary>
        private void _onCameraVideoPositionChange(long _pos) {
            m_cur_seek_pos = _pos;

            VeryFacade.Instance.SendNotificationImmediately(GameEvent.EVENT_LIVE_REPLAY_VIDEO_POS_CHANGE, _pos);

            _checkInteractivequestionsEvent(_pos);
            _checkShowcaseEvent(_pos);
            _checkEngagementEvent(_pos);
            _checkChatEvent(_pos);
            _checkGiveGiftEvent(_pos);
            _checkVoteEvent(_pos);

            _calculateHeartWatchTime();
        }

        /// <summary>
        /// "net_bad" only shows a notice. "play_error" pauses and sets state 2, so further play
        /// errors are ignored while the dialog is open and drift correction stops. Retry rebuilds
        /// through _reInit, whose UnInit sets the state back to -1; any other choice sends the
        /// room-quit notification.
        /// </summary>
        async private void _onVideoError(string _error) {
            if(_error =="net_bad") {
                await UIUtil.MsgBox("MsgBoxStyle4.MultiWindowMain",  string.Empty, "视频加载较慢，请保证网络环境流畅！", "确定", string.Empty, MsgBoxType.Ok);
            } else if(_error =="play_error") {
                if (m_cur_play_state == 2)
                    return;
                Pause();
                m_cur_play_state = 2;

                var ret = await UIUtil.MsgBox("MsgBoxStyle4.MultiWindowMain", string.Empty, "视频播放失败，请检查网络后重试！", "重试", "退出", MsgBoxType.OkCancel);
                if (ret == 1) {
                    await _reInit();
                }else {
                    VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_ROOM_QUIT);
                }
            }
        }



        /// <summary>
        /// Runs each late update; _checkMediaPlayerPos only touches the players in states 0 and 1.
        /// </summary>
        private void _onLateUpdate() {
            _checkMediaPlayerPos();

            m_camera_player?.CheckPlayState();
            _sendHeartBeat();
        }


        /// <summary>
        /// Throttled by real time, not playback time, so pausing does not stop heartbeats.
        /// </summary>
        private void _sendHeartBeat() {
            // 客户端统一每20秒发送一次心跳
            if (Time.realtimeSinceStartup - m_last_send_heart_time < 20.0f)
                return;

            m_last_send_heart_time = Time.realtimeSinceStartup;

            // A seconds timestamp times 1000, so the millisecond part is always zero, and the
            // window reported below is 20000 ms wide.
            long time = TimeUtil.DateTimeToTimeStampSeconds(DateTime.Now) * 1000;

            m_heart_beat_expand["chapterId"] = m_proxy.CurLiveClassInfo.ChapterId;
            m_heart_beat_expand["liveType"] = m_proxy.CurLiveClassInfo.liveType;
            m_heart_beat_expand["btype"] = (int)m_proxy.CurLiveClassInfo.btype;
            // Reports the watched milliseconds since the previous heartbeat; the tally is reset to
            // 0 just after, so each span is counted once.
            m_heart_beat_expand["viewDurationMs"] = m_cur_heart_watch_time;
            // The class id comes from courseInfo when present, otherwise from the class info
            // itself.
            if(m_proxy.CurLiveClassInfo.courseInfo!=null)
                m_heart_beat_expand["classId"] = m_proxy.CurLiveClassInfo.courseInfo.classId;
            else
                m_heart_beat_expand["classId"] = m_proxy.CurLiveClassInfo.classId;

            m_heart_beat_keep_info["startTime"] = time;
            m_heart_beat_keep_info["endTime"] = time + 20*1000;
            m_heart_beat_keep_info["status"] = 0;
            m_heart_beat_keep_info["device"] = SystemInfo.operatingSystem;
            m_heart_beat_keep_info["duid"] = SystemInfo.deviceUniqueIdentifier;
            m_heart_beat_expand["keepInfo"] = m_heart_beat_keep_info;

            m_cur_heart_watch_time = 0;

            _sendLiveReplayMsgJson(Common.ConversationType.CHATROOM, 29, m_heart_beat_expand, string.Empty, true);
        }

        /// <summary>
        /// Adds the position difference since the last tally, which is negative when the position
        /// moves backwards without a Seek; Seek moves m_last_seek_pos, so seek jumps are not
        /// counted.
        /// </summary>
        private void _calculateHeartWatchTime() {
            var dur = m_cur_seek_pos - m_last_seek_pos;
            m_cur_heart_watch_time += dur;
            m_last_seek_pos = m_cur_seek_pos;
        }

        /// <summary>
        /// Builds the message envelope: sender id, nickname with a fallback name, avatar with the
        /// default icon as fallback, recipient defaulting to the live id when _to is blank, time in
        /// milliseconds, role student, and expand serialized to a string. It sends the envelope
        /// through WebAPI.SendLiveReplayHeartbeat. Nothing is sent without class info, and
        /// exceptions are logged.
        /// </summary>
        async private void _sendLiveReplayMsgJson(Common.ConversationType _type, int _msgType, JsonData _expand, string _msgText = "", bool _noWait = false, string _to ="", bool retry =false) {
            try {
                if (m_proxy.CurLiveClassInfo != null) {
                    AppProxy app_proxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
                    JsonData msg = new JsonData();
                    msg["conversationType"] = (int)_type;
                    msg["msgType"] = _msgType;
                    msg["msgText"] = _msgText;
                    msg["from"] = string.Format("{0}", app_proxy.UserId);
                    msg["nickName"] = !string.IsNullOrEmpty(app_proxy.UserInfo.nickname) ? app_proxy.UserInfo.nickname : "小创客";
                    msg["avatar"] = !string.IsNullOrEmpty(app_proxy.UserInfo.childAvatar) ? app_proxy.UserInfo.childAvatar : app_proxy.DefaultHeadIcon;
                    msg["to"] =  string.IsNullOrWhiteSpace(_to)? m_proxy.CurLiveClassInfo.liveId:_to;

                    msg["time"] = TimeUtil.GetTimestampMillisecond();
                    msg["role"] = (int)Common.Role.STUDENT;
                    if (_expand != null)
                        msg["expand"] = _expand.ToJson();
                    msg["im"] = 0;
                    msg["group"] = m_proxy.CurLiveClassInfo.group;

                    var api = WebAPI.Instance;
                    await api.SendLiveReplayHeartbeat(msg, _noWait, retry);
                }
            } catch (Exception e) {
                Debug.LogErrorFormat("_sendLiveReplayMsgJson Exception: {0} {1}", e.Message, e.StackTrace);
            }
        }


        /// <summary>
        /// Keeps the main player aligned to the camera player. State 0 checks drift twice a second.
        /// State 1 runs on every late update until the two players reach a consistent pair of
        /// states.
        /// </summary>
        private void _checkMediaPlayerPos() {
            switch (m_cur_play_state) {
                case 0:
                    if (Time.realtimeSinceStartup - m_check_pos_time >= 0.5f) {
                        m_check_pos_time = Time.realtimeSinceStartup;

                        long camera_pos = 0;
                        long main_pos = 0;
                        m_camera_player.Player.GetPlayPosition(ref camera_pos);
                        m_main_player.Player.GetPlayPosition(ref main_pos);

                        // Positions are compared as distance past each stream's start offset.
                        // Example: camera 30000 with offset 2000 is 28000 in, main 25500 with
                        // offset 0 is 25500 in, the gap 2500 exceeds 1500, so main seeks to 28000
                        // and the camera pauses while main catches up.
                        if (Math.Abs((camera_pos - m_camera_player.Offset) - (main_pos - m_main_player.Offset)) > 1500) {
                            Debug.LogFormat("开始对齐1 {0} {1} {2} {3}", m_camera_player.State, camera_pos - m_camera_player.Offset, m_main_player.State, main_pos - m_main_player.Offset);
                            m_main_player.Seek(camera_pos - m_camera_player.Offset + m_main_player.Offset);
                            m_cur_play_state = 1;
                            if (m_camera_player.State == LiveReplayMediaPlayerState.Playing)
                                m_camera_player.Pause();
                        }
                    }
                    break;
                case 1:
                    long camera_pos1 = 0;
                    long main_pos1 = 0;
                    m_camera_player.Player.GetPlayPosition(ref camera_pos1);
                    m_main_player.Player.GetPlayPosition(ref main_pos1);
                    // Both playing or both paused ends realignment. A freezing side makes the
                    // other side pause and wait. A paused side facing a playing side is resumed
                    // and realignment ends. Any other pair stays in state 1 until a later update.
                    if (m_camera_player.State == LiveReplayMediaPlayerState.Playing && m_main_player.State == LiveReplayMediaPlayerState.Playing) {
                        Debug.LogFormat("开始对齐2 {0} {1} {2} {3}", m_camera_player.State, camera_pos1 - m_camera_player.Offset, m_main_player.State, main_pos1 - m_main_player.Offset);
                        m_cur_play_state = 0;
                    } else if (m_camera_player.State == LiveReplayMediaPlayerState.Pause && m_main_player.State == LiveReplayMediaPlayerState.Pause) {
                        Debug.LogFormat("开始对齐3 {0} {1} {2} {3}", m_camera_player.State, camera_pos1 - m_camera_player.Offset, m_main_player.State, main_pos1 - m_main_player.Offset);
                        m_cur_play_state = 0;
                    } else if (m_camera_player.State == LiveReplayMediaPlayerState.Playing && m_main_player.State == LiveReplayMediaPlayerState.Freezing) {
                        Debug.LogFormat("开始对齐4 {0} {1} {2} {3}", m_camera_player.State, camera_pos1 - m_camera_player.Offset, m_main_player.State, main_pos1 - m_main_player.Offset);
                        m_camera_player.Pause();
                    } else if (m_camera_player.State == LiveReplayMediaPlayerState.Pause && m_main_player.State == LiveReplayMediaPlayerState.Playing) {
                        Debug.LogFormat("开始对齐5 {0} {1} {2} {3}", m_camera_player.State, camera_pos1 - m_camera_player.Offset, m_main_player.State, main_pos1 - m_main_player.Offset);
                        m_camera_player.Resume();
                        m_cur_play_state = 0;
                    } else if (m_camera_player.State == LiveReplayMediaPlayerState.Freezing && m_main_player.State == LiveReplayMediaPlayerState.Playing) {
                        Debug.LogFormat("开始对齐6 {0} {1} {2} {3}", m_camera_player.State, camera_pos1 - m_camera_player.Offset, m_main_player.State, main_pos1 - m_main_player.Offset);
                        m_main_player.Pause();
                    } else if (m_camera_player.State == LiveReplayMediaPlayerState.Playing && m_main_player.State == LiveReplayMediaPlayerState.Pause) {
                        Debug.LogFormat("开始对齐7 {0} {1} {2} {3}", m_camera_player.State, camera_pos1 - m_camera_player.Offset, m_main_player.State, main_pos1 - m_main_player.Offset);
                        m_main_player.Resume();
                        m_cur_play_state = 0;
                    }

                    // Restarting the timer on return to state 0 delays the next drift check by
                    // half a second.
                    if (m_cur_play_state == 0)
                        m_check_pos_time = Time.realtimeSinceStartup;
                break;
            }
        }

        /// <summary>
        /// First closes the open question when the position is at or past its end or before its
        /// start, as after a backward seek: it dispatches the end, clears the open question and
        /// resets all question flags. It then dispatches untriggered question events whose range
        /// from Offset to EndEvent.Offset covers the position.
        /// </summary>
        private void _checkInteractivequestionsEvent(long _pos) {
            if (m_cur_interactive_questions_start_event != null && (_pos >= m_cur_interactive_questions_start_event.EndEvent.Offset || _pos < m_cur_interactive_questions_start_event.StartEvent.Offset)) {
                Debug.LogFormat("_onTriggerEvent1 {0}", m_cur_interactive_questions_start_event.EndEvent.Offset);
                m_cur_interactive_questions_start_event.EndEvent.IsTrigger = true;
                _onTriggerEvent(m_cur_interactive_questions_start_event.EndEvent.All);
                m_cur_interactive_questions_start_event = null;
                _resetInteractivequestionsEvent();
            }

            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.InteractiveQuestion && data.IsTrigger == false) {
                    if(data.Offset <= _pos && _pos <= data.EndEvent.Offset) {
                        if(m_cur_interactive_questions_start_event == null) {
                            // A question opens only if enough time remains before its end to load:
                            // 30 s when IsIdeQuestion is true, otherwise 10 s. At position 100000
                            // with end 105000 and 10 s, 110000 >= 105000, so the method returns
                            // without opening it or checking later events.
                            int _nPreloadtime = data.IsIdeQuestion() ? 30000 : 10000;
                            if (_pos + _nPreloadtime >= data.EndEvent.Offset) {
                                Debug.LogFormat("预留加载时间不够 跳过当前答题 到结尾 {0}  {1}", data.EndEvent.Offset, _nPreloadtime);
                                return;
                            }

                            m_cur_interactive_questions_start_event = data;
                            data.IsTrigger = true;
                            Debug.LogFormat("_onTriggerEvent2 {0}", data.Offset);
                            _onTriggerEvent(data.All);
                        } else {
                            data.IsTrigger = true;
                            Debug.LogFormat("_onTriggerEvent3 {0}", data.Offset);
                            _onTriggerEvent(data.All);

                            // Only end events are their own EndEvent, synthesized ones included,
                            // so dispatching one closes the question and clears every question
                            // flag.
                            if (data == data.EndEvent) {
                                m_cur_interactive_questions_start_event = null;
                                _resetInteractivequestionsEvent();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears only the question flags; it leaves shared live data alone.
        /// </summary>
        private void _resetInteractivequestionsEvent() {
            Debug.Log("_resetInteractivequestionsEvent");
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.InteractiveQuestion) {
                    data.IsTrigger = false;
                }
            }
        }

        /// <summary>
        /// Each untriggered showcase at or before the position is dispatched once, in list order;
        /// after a seek all earlier ones are dispatched together on the next tick.
        /// </summary>
        private void _checkShowcaseEvent(long _pos) {
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.SHOW_CAMERA && data.IsTrigger == false) {
                    if (data.Offset <= _pos) {
                        data.IsTrigger = true;
                        _onTriggerEvent(data.All);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the shared camera data before clearing flags, so the next check rebuilds it only
        /// from events up to the current position.
        /// </summary>
        private void _resetShowcaseEvent() {
            var d = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(Common.MsgType.SHOW_CAMERA, true);
            d.CameraData.Clear();
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.SHOW_CAMERA) {
                    data.IsTrigger = false;
                }
            }
        }

        /// <summary>
        /// Same once-only dispatch as showcases, for messages of type BUSINESS.
        /// </summary>
        private void _checkEngagementEvent(long _pos) {
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.BUSINESS && data.IsTrigger == false) {
                    if (data.Offset <= _pos) {
                        data.IsTrigger = true;
                        _onTriggerEvent(data.All);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the shared engagement data through its replay clear, then the flags, so dispatch
        /// rebuilds the state from the new position.
        /// </summary>
        private void _resetEngagementEvent() {
            var d = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(Common.MsgType.BUSINESS, true);
            d.ClearForReplay();
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.BUSINESS) {
                    data.IsTrigger = false;
                }
            }
        }

        /// <summary>
        /// Each newly dispatched chat replaces its stored expand with {"version": n} from the
        /// running counter, dropping whatever expand it had. One chat-list update is sent per call,
        /// and only when something was dispatched.
        /// </summary>
        private void _checkChatEvent(long _pos) {
            bool change = false;
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.CHAT && data.IsTrigger == false) {
                    if (data.Offset <= _pos) {

                        data.IsTrigger = true;
                        JsonData j = new JsonData();
                        j["version"] = m_chat_version++;
                        data.All["expand"]= j.ToJson();
                        _onTriggerEvent(data.All);
                        change = true;
                    }
                }
            }

            if (change)
                VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_ROOM_UPDATE_CHATLIST, true);
        }

        /// <summary>
        /// Empties the chat contents and flags and sends a chat-list update with false.
        /// </summary>
        private void _resetChatEvent() {
            var d = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.CHAT, true);
            d.Chat.Contents.Clear();
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.CHAT) {
                    data.IsTrigger = false;
                }
            }

            VeryFacade.Instance.SendNotification(GameEvent.EVENT_LIVE_ROOM_UPDATE_CHATLIST, false);
        }

        /// <summary>
        /// ResetLastGift receives the position on every tick, before any dispatch. Gifts are
        /// dispatched with both position and offset, so the live data receives replay_pos and
        /// replay_offset.
        /// </summary>
        private void _checkGiveGiftEvent(long _pos) {
            var d = LivePlayerManager.Instance.GetLiveData<LiveDataGiveGift>(Common.MsgType.GIVE_GIFT, true);
            d.ResetLastGift(_pos);


            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.GIVE_GIFT && data.IsTrigger == false) {
                    if (data.Offset <= _pos) {
                        data.IsTrigger = true;
                        _onTriggerEvent(data.All, _pos, data.Offset);
                    }
                }
            }
        }

        /// <summary>
        /// Gifts with an offset strictly before the cutoff are marked triggered so they are never
        /// dispatched; the rest are pending. Seek passes target minus 15000, so seeking to 10000
        /// gives -5000 and every gift is pending.
        /// </summary>
        private void _resetGiveGiftEvent(long _pos) {
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.GIVE_GIFT) {
                    if (data.Offset < _pos)
                        data.IsTrigger = true;
                    else
                        data.IsTrigger = false;
                }
            }
        }

        /// <summary>
        /// While a vote is open, finds the last vote event in list order at or before the position
        /// and stops the vote if there is none or its voteId differs from the open vote. It then
        /// dispatches due vote events: a start only while the position is within its end (or it has
        /// no end), and stop or unlinked events as soon as reached.
        /// </summary>
        private void _checkVoteEvent(long _pos) {
            var d = LivePlayerManager.Instance.GetLiveData<LiveDataQuestion>(Common.MsgType.VOTE, true);
            if (d.VoteData.IsInVote) {   
                LiveReplayEventData start_e = null;
                for (int i = m_event_datas.Count - 1; i >= 0; i--) {
                    var data = m_event_datas[i];
                    if (data.Offset <= _pos && data.MsgType == Common.MsgType.VOTE) {
                        start_e = data;
                        break;
                    }
                }

                if (start_e == null) {
                    VeryFacade.Instance.SendNotificationImmediately(GameEvent.EVT_VOTE_STOP);
                } else {
                    string vote_id = string.Empty;
                    if (start_e.All.ContainsKey("expand")) {
                        var expand_json = JsonMapper.ToObject((string)start_e.All["expand"]);
                        if (expand_json.ContainsKey("voteId")) {
                            vote_id = expand_json.ReadString("voteId");
                        }
                    }

                    if (vote_id != d.VoteData.Id) {
                        VeryFacade.Instance.SendNotificationImmediately(GameEvent.EVT_VOTE_STOP);
                    }
                }
            }



            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.VOTE && data.IsTrigger == false) {
                    if (_pos >= data.Offset) {

                        // A start past its end stays untriggered and is checked again on every
                        // tick without being dispatched.
                        if(data.StartEvent== data) {
                            if (data.EndEvent == null || _pos <= data.EndEvent.Offset)
                            {
                                data.IsTrigger = true;
                                _onTriggerEvent(data.All, _pos, data.Offset);

                                // If the vote still reads as started after dispatch, the result
                                // recorded on its end event is applied right away.
                                if (data.EndEvent != null && d.VoteData.Status == LiveVoteData.VoteStatus.Start) {
                                    var result = JsonMapper.ToObject((string)data.EndEvent.All["expand"]);
                                    if (result.ContainsKey("result")) {
                                        d.VoteData.UpdateAnswerDetail(result["result"], false);
                                    }
                                }

                            }
                        } else {
                            data.IsTrigger = true;
                            _onTriggerEvent(data.All, _pos, data.Offset);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// A linked vote stays triggered only when its span covers both the previous and the new
        /// position. For a span of 50000 to 80000, seeking from 60000 to 70000 keeps it triggered
        /// and skips a second dispatch, while seeking from 60000 to 90000 clears it. Unlinked votes
        /// are always cleared.
        /// </summary>
        private void _resetVoteEvent(long _last, long _pos) {
            for (int i = 0; i < m_event_datas.Count; i++) {
                var data = m_event_datas[i];
                if (data.MsgType == Common.MsgType.VOTE) {
                    bool b1 = false;
                    bool b2 = false;
                    if (data.StartEvent != null && data.EndEvent != null) {
                        b1 = data.StartEvent.Offset <= _last && data.EndEvent.Offset >= _last;
                        b2 = data.StartEvent.Offset <= _pos && data.EndEvent.Offset >= _pos;
                    }

                    if (b1 && b2)
                        data.IsTrigger = true;
                    else
                        data.IsTrigger = false;

                }
            }
        }

        /// <summary>
        /// Converts a stored message JSON into Common.Msg, with empty text or 0 for each missing
        /// field. It parses expand from its string form, adds replay_pos and replay_offset when the
        /// given values are positive, and passes the result to the live data for the message type;
        /// chat data uses its replay-specific update.
        /// </summary>
        private void _onTriggerEvent(JsonData _json, long _pos = -1, long _offset =-1) {
            Common.Msg msg = new Common.Msg();
            msg.Version = _json.ContainsKey("Version") ? (string)_json["Version"] : string.Empty;
            msg.ConversationType = (Common.ConversationType)(_json.ContainsKey("conversationType") ? (int)_json["conversationType"] : 0);
            msg.MsgType = (Common.MsgType)(_json.ContainsKey("msgType") ? (int)_json["msgType"] : 0);
            msg.MsgText = _json.ContainsKey("msgText") ? (string)_json["msgText"] : string.Empty;
            msg.From = _json.ContainsKey("from") ? (string)_json["from"] : string.Empty;
            msg.NickName = _json.ContainsKey("nickName") ? (string)_json["nickName"] : string.Empty;
            msg.To = _json.ContainsKey("to") ? (string)_json["to"] : string.Empty;
            msg.Time = _json.ContainsKey("time") ? (long)_json["time"] : 0;
            msg.Role = (Common.Role)(_json.ContainsKey("role") ? (int)_json["role"] : 0);
            msg.Im = (Common.ImSdkType)(_json.ContainsKey("im") ? (int)_json["im"] : 0);
            msg.Group = _json.ContainsKey("group") ? (string)_json["group"] : string.Empty;
            msg.MsgId = _json.ContainsKey("msgId") ? (string)_json["msgId"] : string.Empty;

            JsonData exp = null;
            if (_json.ContainsKey("expand")) {
                exp = JsonMapper.ToObject((string)_json["expand"]);
            }

            if(_pos>0)
                exp["replay_pos"] = _pos;

            if (_offset > 0)
                exp["replay_offset"] = _offset;


            LiveDataBase d = LivePlayerManager.Instance.GetLiveData<LiveDataBase>(msg.MsgType, true);
            if (d is LiveDataChat) {
                (d as LiveDataChat).UpdateLiveDataForReplay(msg, exp);
            } else
                d.UpdateLiveData(msg, exp);
        }

    }

}
