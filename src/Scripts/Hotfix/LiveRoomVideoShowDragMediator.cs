/*
 * Lays out the draggable video tiles on the live-room screen and keeps them in step with the
 * room's live data. Each PureMVC notification goes first to the video effect, sticker effect and
 * chat layers, then to a switch that reads the current live data and shows, positions, binds or
 * hides tiles. Tiles come from three grow-only pools (students, mp4 feeds, multi-active feeds)
 * plus one lazily built teacher-intro tile, all parented to the camera root. A pooled tile counts
 * as in use while visible, and its data field holds the record it shows. Each tile's screen loader
 * keeps its RtcVideoSurface in loader.data.
 */
using System.Collections.Generic;
using Scripts.Hotfix;
using Common;
using Agora.Rtc;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime.MVC;
using System.Linq;


namespace Scripts.Hotfix
{
    /// <summary>
    /// Mediator that owns the tile pools and routes notifications. Its OnCreate must run before
    /// ListNotificationInterests or HandleNotification, because both use the three sub-controllers
    /// built there.
    /// </summary>
    public class LiveRoomVideoShowDragMediator : VeryMediator
    {
        /// <summary>
        /// Application proxy fetched in OnCreate; it supplies quiz status, the local user id and
        /// class flags such as isBigClassSmallGroup and liveId.
        /// </summary>
        protected AppProxy mProxy;
        public override string MediatorName
        {
            get { return "LiveRoomVideoShowDragMediator"; }
        }
        /// <summary>
        /// Local student's record, compared by reference with tile data to pick local-camera
        /// playback, the self name suffix and self-only hiding. It is re-read in OnRegister.
        /// </summary>
        private LiveStudentData m_self_data;
        /// <summary>
        /// Pool of student tiles. Entries are never removed; a hidden tile with null data is free
        /// for reuse by _getIdleStudentComponent.
        /// </summary>
        private List<GComponent> m_com_students = new List<GComponent>();
        /// <summary>
        /// Pool of mp4 feed tiles; each in-use tile's data is a LiveDataVideoShowMp4.
        /// </summary>
        private List<GComponent> m_com_mp4s = new List<GComponent>();
        /// <summary>
        /// Pool of multi-active feed tiles; each in-use tile's data is a LiveDataVideoMultiActive.
        /// These are built from the same package item as the mp4 tiles.
        /// </summary>
        private List<GComponent> m_com_multi = new List<GComponent>();
        /// <summary>
        /// Container holding the drag component and the screen1 loader. It is protected, so a
        /// subclass may set it before OnCreate; otherwise OnCreate uses ViewComponent.
        /// </summary>
        protected GComponent m_parent;
        private GComponent m_root;
        private GComponent m_camera_root;
        /// <summary>
        /// Screen loader whose texture aspect ratio _setStudentPosSize uses to fit the tile layout
        /// to the shown picture.
        /// </summary>
        private GLoader m_loader;
        /// <summary>
        /// Teacher intro tile. It is created on the first intro update that carries data, and
        /// afterwards only shown or hidden, never recreated.
        /// </summary>
        private GComponent m_com_teacher_intro;
        private LiveRoomVideoEffectController m_effect_controller;
        private LiveRoomStickerEffectController m_sticker_effect_controller;
        public StudentChatShowLayer ChatShowLayer { get; private set; }

        /// <summary>
        /// Resolves the UI nodes, then builds the effect controller, the sticker controller and the
        /// chat layer. Each controller gets the drag root, the parent and this mediator, and later
        /// receives every notification through HandleNotification.
        /// </summary>
        public override void OnCreate()
        {
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            m_self_data = LivePlayerManager.Instance.SelfStudentData;
            if (m_parent == null)
                m_parent = ViewComponent;
            m_root = m_parent.GetChild("studentVideoShowDragComp").asCom;
            m_camera_root = m_root.GetChild("cameraRoot").asCom;
            m_loader = m_parent.GetChild("screen1").asLoader;

            m_effect_controller = new LiveRoomVideoEffectController(m_root, m_parent, this);
            m_effect_controller.OnCreate();

            m_sticker_effect_controller = new LiveRoomStickerEffectController(m_root, m_parent, this);
            m_sticker_effect_controller.OnCreate();
            ChatShowLayer = new StudentChatShowLayer();
            ChatShowLayer.OnCreate(m_camera_root); 
        }

        /// <summary>
        /// Makes the camera root visible again, since EVT_HAND_UP_STATUS_CHANGE may have hidden it.
        /// It refreshes the self record, then starts the sub-controllers with the same arguments.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            m_camera_root.visible = true;
            m_self_data = LivePlayerManager.Instance.SelfStudentData;

            m_effect_controller.OnRegister(args);
            m_sticker_effect_controller.OnRegister(args);
            ChatShowLayer.OnEnter();
        }

        /// <summary>
        /// Releases every pooled tile through _hideStudentCom, which destroys each bound video
        /// surface, and clears the intro tile before shutting down the sub-controllers and the base
        /// mediator.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            for (int i = 0; i < m_com_students.Count; i++)
                _hideStudentCom(m_com_students[i]);
            for (int i = 0; i < m_com_mp4s.Count; i++)
                _hideStudentCom(m_com_mp4s[i]);
            for (int i = 0; i < m_com_multi.Count; i++)
                _hideStudentCom(m_com_multi[i]);

            _hideTeacherIntro();

            m_effect_controller.OnRemove();
            m_sticker_effect_controller.OnRemove();
            ChatShowLayer.OnExit();
            base.OnRemove();
        }

        /// <summary>
        /// Notification names this mediator handles itself; the sub-controllers add their own names
        /// in ListNotificationInterests.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE",
            "EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE",
            "EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE",
            "EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE",
            "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE",
            "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_PLAY_END",
            "EVENT_LIVE_ROOM_MP4_OFFLINE",
            "EVENT_LIVE_ROOM_UPDATE_STUDENT",
            "EVENT_STUDENT_CAMERA_PLAY",
            "EVENT_STUDENT_CAMERA_STOP",
            "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE",
            "EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME",
            "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME",
            "EVT_LIVE_COURSE_START_QUIZ",
            "EVT_LIVE_COURSE_STOP_QUIZ",
            "EVENT_LIVE_ROOM_BROCER_STUDENT_LEAVE",
            "EVENT_LIVE_ROOM_PRAISE_STUDENT",
            "EVENT_LIVE_ROOM_PRAISE_UPDATE",
            "EVT_QUICK_HAND_UP_STATUS_CHANGE",
            "EVT_STUDENT_PARTAKE_HAND_UP",
            "EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE",
            "EVT_HAND_UP_STATUS_CHANGE",
        };
        /// <summary>
        /// Merged list shared by every instance of this class, built once by the first
        /// ListNotificationInterests call.
        /// </summary>
        private static string[] notificationInterestsMerged;

        /// <summary>
        /// Builds the merged list on first call by taking the union of the mediator's names with
        /// the effect, sticker and chat lists in turn, so a name repeated across them appears once.
        /// Later calls return the cached array without asking the controllers again.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            if (notificationInterestsMerged == null)
            {
                notificationInterestsMerged = notificationInterests.Union(m_effect_controller.ListNotificationInterests()).ToArray();
                notificationInterestsMerged = notificationInterestsMerged.Union(m_sticker_effect_controller.ListNotificationInterests()).ToArray();
                notificationInterestsMerged = notificationInterestsMerged.Union(ChatShowLayer.ListNotificationInterests()).ToArray();
            }
            return notificationInterestsMerged;
        }

        /// <summary>
        /// Sub-controllers see every notification before the switch runs. Cases that return instead
        /// of break skip base.HandleNotification at the end.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            m_effect_controller.HandleNotification(notification);
            m_sticker_effect_controller.HandleNotification(notification);
            ChatShowLayer.HandleNotification(notification);

            switch (notification.Name)
            {
                // Rebuilds the on-stage student tiles from the MSG_INT_VIDEO_SHOW data. With no
                // data, all student tiles are hidden. During a quiz the method returns without
                // changes. Otherwise each listed student gets a tile, is refreshed, bound and
                // positioned, and tiles whose students left the list are hidden.
                case "EVENT_LIVE_ROOM_VIDEO_DRAG_UPDATE":
                    {
                        // Missing data means the show has ended, which is why every student tile
                        // is hidden below.
                        LiveDataVideoShow _liveData = LivePlayerManager.Instance.GetLiveData<LiveDataVideoShow>(MsgType.MSG_INT_VIDEO_SHOW, false);
                        if (_liveData == null)
                        {
                            for (int i = 0; i < m_com_students.Count; i++)
                                _hideStudentCom(m_com_students[i]);
                            break;
                        }
                        if (mProxy.isInQuizStatus)
                        {
                            //测验状态零时不允许上台
                            return;
                        }
                        // The body, when it is a LiveDataVideoShowStudent, names the student just
                        // moved or added; that student's tile is raised above the others.
                        LiveDataVideoShowStudent _onStageStudent = null;
                        if (notification.Body != null)
                            _onStageStudent = notification.Body as LiveDataVideoShowStudent;
                        var _studentList = _liveData.Datas;
                        // The tile is found by UserId first, so a student already on stage keeps
                        // the same tile and video surface. Only a new student takes an idle or
                        // newly created tile.
                        foreach (var _studentKV in _studentList)
                        {
                            LiveStudentData _studentData = LivePlayerManager.Instance.GetStudentData(_studentKV.Key);
                            // A listed id without a loaded student record gets no tile. If it
                            // already had one, that tile stays as it was, because the cleanup loop
                            // checks list keys, not records.
                            if (_studentData == null)
                            {
                                Debug.Log("没有学生数据 无法上台");
                                continue;
                            }
                            GComponent _com = _getStudentComByUserId(_studentKV.Key);
                            if (_com == null)
                                _com = _getIdleStudentComponent();
                            _com.visible = true;

                            _refreshStudentItem(_com, _studentData);
                            _playStudentVideo(_com, _studentData);

                            _setStudentPosSize(_com, _studentKV.Value);

                            // Putting the tile at index numChildren - 1 of the camera root draws
                            // it on top of the other tiles.
                            if (_onStageStudent != null && _onStageStudent.UserId == _studentKV.Key)
                            {
                                m_camera_root.SetChildIndex(_com, m_camera_root.numChildren - 1);
                            }
                        }
                        // Cleanup pass. A visible tile whose student id is no longer a key of
                        // Datas is hidden, which frees it for reuse and destroys its video
                        // surface.
                        for (int i = 0; i < m_com_students.Count; i++)
                        {
                            GComponent _com = m_com_students[i];
                            if (!_com.visible || _com.data == null)
                                continue;
                            LiveStudentData _studentData = _com.data as LiveStudentData;
                            if (!_studentList.ContainsKey(_studentData.UserId))
                                _hideStudentCom(_com);
                        }
                    }
                    break;
                // Same flow as the drag update, but it reads CameraData.Datas from the
                // MSG_INT_SIDE_PIC_MONITOR data. Both the null-data case and the cleanup pass
                // touch only the local student's tile.
                case "EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE":
                    {
                        LiveDataShowCase _liveData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.MSG_INT_SIDE_PIC_MONITOR, false);
                        if (_liveData == null)
                        {
                            GComponent _com = _getStudentComByUserId(m_self_data.UserId);
                            if (_com != null)
                                _hideStudentCom(_com);
                            break;
                        }
                        if (mProxy.isInQuizStatus)
                        {
                            //测验状态零时不允许上台
                            return;
                        }
                        // The body is either a LiveDataVideoShowStudent, naming the tile to raise,
                        // or a bool. Any bool, true or false, marks a typing update.
                        LiveDataVideoShowStudent _onStageStudent = null;
                        if (notification.Body != null)
                        {
                            if (notification.Body is LiveDataVideoShowStudent) _onStageStudent = notification.Body as LiveDataVideoShowStudent;
                        }
                        bool _isTyping = false;
                        if (notification.Body != null)
                        {
                            if (notification.Body is bool) _isTyping = true;
                        }
                        var _studentList = _liveData.CameraData.Datas;
                        foreach (var _studentKV in _studentList)
                        {
                            LiveStudentData _studentData = LivePlayerManager.Instance.GetStudentData(_studentKV.Key);
                            if (_studentData == null)
                            {
                                Debug.Log("没有学生数据 无法上台");
                                continue;
                            }
                            GComponent _com = _getStudentComByUserId(_studentKV.Key);
                            if (_com == null)
                                _com = _getIdleStudentComponent();
                            _com.visible = true;

                            _refreshStudentItem(_com, _studentData);
                            _playStudentVideo(_com, _studentData);

                            _setStudentPosSize(_com, _studentKV.Value);

                            if (_onStageStudent != null && _onStageStudent.UserId == _studentKV.Key)
                            {
                                m_camera_root.SetChildIndex(_com, m_camera_root.numChildren - 1);
                            }
                        }
                        for (int i = 0; i < m_com_students.Count; i++)
                        {
                            GComponent _com = m_com_students[i];
                            if (!_com.visible || _com.data == null)
                                continue;
                            LiveStudentData _studentData = _com.data as LiveStudentData;
                            // Only the local student's tile is hidden when absent; tiles of other
                            // students left out of this list stay as they are.
                            if (_studentData == m_self_data && !_studentList.ContainsKey(m_self_data.UserId))
                                _hideStudentCom(_com);
                        }
                        #region 键盘焦点框
                        // On a typing update, the local tile is turned fully transparent and the
                        // select effect plays. After the 2000 timer delay the tile fades back to
                        // full opacity over 0.5 seconds. The lookup uses mProxy.UserId as a
                        // string, not m_self_data.UserId.
                        if (_isTyping)
                        {
                            long _selfid = mProxy.UserId;
                            GComponent com = _getStudentComByUserId(_selfid.ToString());
                            if (com != null && com.visible)
                            {
                                com.alpha = 0;
                                m_effect_controller.PlaySelectEffect();
                                FSTimer.Create(2000,
                                    _ =>
                                    {
                                        com.TweenFade(1, 0.5f);
                                    });
                            }
                        }
                        #endregion
                    }


                    break;

                // Syncs mp4 tiles with CameraData.Mp4Videos. A tile is found by the feed's Id. The
                // raise check compares the body's Uid with the dictionary key, and the cleanup
                // hides tiles whose Uid is no longer a key.
                case "EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE":
                    {
                        LiveDataShowCase _liveData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.MSG_INT_SIDE_PIC_MONITOR, false);
                        if (_liveData == null)
                        {
                            for (int i = 0; i < m_com_mp4s.Count; i++)
                                _hideStudentCom(m_com_mp4s[i]);
                            break;
                        }
                        LiveDataVideoShowMp4 _onshowMp4 = null;
                        if (notification.Body != null) _onshowMp4 = notification.Body as LiveDataVideoShowMp4;
                        var _mp4List = _liveData.CameraData.Mp4Videos;
                        foreach (var _mp4Kv in _mp4List)
                        {
                            GComponent com = _getMp4ComById(_mp4Kv.Value.Id);
                            if (com == null) com = _getIdleMp4Component();
                            com.visible = true;

                            // Data is set before playback so that later Id lookups and the cleanup
                            // pass can see this tile as in use.
                            com.data = _mp4Kv.Value;
                            com.GetChild("name").asTextField.text = _mp4Kv.Value.Name;
                            _playMp4Video(com, _mp4Kv.Value);

                            _setStudentPosSize(com, _mp4Kv.Value.Data);

                            if (_onshowMp4 != null && _onshowMp4.Uid == _mp4Kv.Key) m_camera_root.SetChildIndex(com, m_camera_root.numChildren - 1);
                        }
                        for (int i = 0; i < m_com_mp4s.Count; i++)
                        {
                            GComponent com = m_com_mp4s[i];
                            if (!com.visible || com.data == null) continue;
                            LiveDataVideoShowMp4 _mp4Data = com.data as LiveDataVideoShowMp4;
                            if (!_mp4List.ContainsKey(_mp4Data.Uid)) _hideStudentCom(com);
                        }
                    }
                    break;
                // Syncs multi-active tiles with CameraData.MultiActiveVideos. Entries with Visible
                // false get no tile. The cleanup hides any tile whose entry is gone by Id or has
                // become invisible, so clearing Visible takes a feed off stage on the next update.
                case "EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE":
                    {
                        LiveDataShowCase _liveData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.MSG_INT_SIDE_PIC_MONITOR, false);
                        if (_liveData == null)
                        {
                            for (int i = 0; i < m_com_multi.Count; i++)
                                _hideStudentCom(m_com_multi[i]);
                            break;
                        }
                        LiveDataVideoMultiActive _show = null;
                        if (notification.Body != null) _show = notification.Body as LiveDataVideoMultiActive;
                        var _multiList = _liveData.CameraData.MultiActiveVideos;
                        foreach (var _kv in _multiList)
                        {
                            if (!_kv.Value.Visible) continue;
                            GComponent com = _getMultiComById(_kv.Value.Id);
                            if (com == null) com = _getIdleMultiComponent();
                            com.visible = true;

                            com.data = _kv.Value;
                            com.GetChild("name").asTextField.text = _kv.Value.Name;
                            _playMultiVideo(com, _kv.Value);

                            _setStudentPosSize(com, _kv.Value.Data);

                            // Unlike the mp4 case, the raise check compares the body's Uid with
                            // the entry's Uid, not with the dictionary key.
                            if (_show != null && _show.Uid == _kv.Value.Uid) m_camera_root.SetChildIndex(com, m_camera_root.numChildren - 1);
                        }
                        for (int i = 0; i < m_com_multi.Count; i++)
                        {
                            GComponent com = m_com_multi[i];
                            if (!com.visible || com.data == null) continue;
                            LiveDataVideoMultiActive _mp4Data = com.data as LiveDataVideoMultiActive;
                            if (!_multiList.ContainsKey(_mp4Data.Id) || !_mp4Data.Visible) _hideStudentCom(com);
                        }
                    }
                    break;
                // Shows or hides the teacher intro tile from CameraData.TeacherIntroVideo and
                // positions it like the other tiles. It is suppressed during a quiz. A bool body
                // of true also binds the intro's main player to the tile's screen loader.
                case "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE":
                    {
                        LiveDataShowCase _liveData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.MSG_INT_SIDE_PIC_MONITOR, false);
                        if (_liveData == null)
                        {
                            _hideTeacherIntro();
                            break;
                        }
                        if (mProxy.isInQuizStatus)
                        {
                            // 测验状态零时不允许上台
                            return;
                        }
                        // Only a bool body counts; any other body type leaves the sync flag false.
                        bool _bSync = false;
                        if (notification.Body != null && notification.Body is bool)
                        {
                            _bSync = (bool) notification.Body;
                        }
                        LiveDataTeacherIntroVideo _introData = _liveData.CameraData.TeacherIntroVideo;
                        if (_introData != null)
                        {
                            if (m_com_teacher_intro == null)
                            {
                                m_com_teacher_intro =
                                    UIPackage.CreateObject("Main", "LiveScreenStudentCompentForTeacherIntroVideo")
                                        .asCom;
                                m_camera_root.AddChild(m_com_teacher_intro);
                            }
                            m_com_teacher_intro.visible = true;
                            _setStudentPosSize(m_com_teacher_intro, _introData.Data);
                        }
                        else
                        {
                            _hideTeacherIntro();
                        }

                        // The sync step runs even after the hide branch, but then the null-data
                        // guard skips binding.
                        if (_bSync)
                        {
                            //老师要求学生同步开始视频播放
                            if (_introData != null && _introData.MainPlayer != null && m_com_teacher_intro != null)
                            {
                                var loader = m_com_teacher_intro.GetChild("screen").asLoader;
                                _introData.MainPlayer.SetLoader(loader);
                            }
                        }
                    }
                    break;
                
                case "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_PLAY_END":
                {
                    _hideTeacherIntro();
                    
                } break;
                
                // The body is a numeric uid. The first multi-active entry that is Real, has that
                // uid as its string Uid and has AutoDownStage set is marked invisible, and its
                // tile is hidden. Because the entry stays invisible, the next multi update skips
                // it too.
                case "EVENT_LIVE_ROOM_MP4_OFFLINE":
                    {
                        LiveDataShowCase _liveData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.MSG_INT_SIDE_PIC_MONITOR, false);
                        if (_liveData == null) return;
                        // A direct cast, so the body must be a boxed uint; any other type makes
                        // the cast throw.
                        uint _uid = (uint)notification.Body;
                        var _multiList = _liveData.CameraData.MultiActiveVideos;
                        foreach (var _kv in _multiList)
                        {
                            if (_kv.Value.Real && _kv.Value.Uid == _uid.ToString() && _kv.Value.AutoDownStage)
                            {
                                _kv.Value.Visible = false;
                                GComponent com = _getMultiComById(_kv.Value.Id);
                                if (com != null) _hideStudentCom(com);
                                break;
                            }
                        }
                    }
                    break;
                // A null body refreshes every visible student tile. Otherwise only the given
                // student's tile is updated: it is refreshed while IsShowInDrag holds, and hidden
                // once it no longer does.
                case "EVENT_LIVE_ROOM_UPDATE_STUDENT":
                    if (notification.Body == null)
                    {
                        for (int i = 0; i < m_com_students.Count; i++)
                        {
                            GComponent _studentData = m_com_students[i];
                            if (!_studentData.visible || _studentData.data == null)
                                continue;
                            _refreshStudentItem(_studentData, _studentData.data as LiveStudentData);
                        }  
                    }
                    else
                    {
                        LiveStudentData _studentData = notification.Body as LiveStudentData;
                        GComponent _com = _getStudentComByUserId(_studentData.UserId);
                        if (_com != null)
                        {
                            if (_studentData.IsShowInDrag)
                                _refreshStudentItem(_com, _studentData);
                            else
                                _hideStudentCom(_com);
                        }
                    }
                    break;
                // The body is an object array whose first element is the uid. Both the student
                // pool and the multi pool are searched, so a uid shown in both is rebound in both.
                case "EVENT_STUDENT_CAMERA_PLAY":
                    {
                        object[] _data = notification.Body as object[];
                        uint _uid = (uint)_data[0];
                        GComponent _com = _getStudentComByUid(_uid);
                        if (_com != null)
                        {
                            _playStudentVideo(_com, _com.data as LiveStudentData);
                        }
                        _com = _getMultiComByUid(_uid);
                        if (_com != null)
                        {
                            _playMultiVideo(_com, _com.data as LiveDataVideoMultiActive);
                        }
                    }
                    break;
                // Here the body is the uid itself. The tile's surface is only disabled, not
                // destroyed, so a later camera-play event can re-enable it.
                case "EVENT_STUDENT_CAMERA_STOP": //关闭
                    {
                        uint _uid = (uint)notification.Body;
                        GComponent _com = _getStudentComByUid(_uid);
                        if (_com != null)
                        {
                            RtcVideoSurface com_video = _getStudentComVideo(_com);
                            com_video.SetEnable(false);
                        }
                        _com = _getMultiComByUid(_uid);
                        if (_com != null)
                        {
                            RtcVideoSurface com_video = _getStudentComVideo(_com);
                            com_video.SetEnable(false);
                        }
                    }
                    break;

                // A true body binds the local student's tile to the local camera (uid 0, empty
                // channel) and enables it; false only disables it.
                case "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE":
                    {
                        bool _main = (bool) notification.Body;
                        GComponent _com = _getStudentComByUid(m_self_data.Uid);
                        if (_com != null)
                        {
                            RtcVideoSurface com_video = _getStudentComVideo(_com);
                            if (_main)
                            {
                                com_video.SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA);
                                com_video.SetEnable(true);
                            }
                            else
                            {
                                com_video.SetEnable(false);
                            }
                        }
                    }
                    break;
                // Volume is scaled from 0–255 to the fill range. For example, 128 / 255f gives
                // about 0.50, so the meter image is half filled.
                case "EVENT_LIVE_ROOM_REMOTE_MIC_VOLUME":
                    {
                        AudioVolumeInfo _info = notification.Body as AudioVolumeInfo;
                        GComponent com = _getStudentComByUid(_info.uid);
                        if (com != null)
                        {
                            com.GetChild("sound").asImage.fillAmount = _info.volume / 255f;
                        }
                    }
                    break;
                // Same scaling for the local microphone, applied to the tile found by the self
                // uid.
                case "EVENT_LIVE_ROOM_LOCAL_MIC_VOLUME":
                    {
                        int _volume = (int)notification.Body;
                        GComponent com = _getStudentComByUid(m_self_data.Uid);
                        if (com != null)
                        {
                            com.GetChild("sound").asImage.fillAmount = _volume / 255f;
                        }
                    }
                    break;
                // Hides a student's tile by uid when the server reports the student left, but only
                // if the tile is visible.
                case "EVENT_LIVE_ROOM_BROCER_STUDENT_LEAVE":
                    {
                        uint _uid = (uint)notification.Body;
                        GComponent _com = _getStudentComByUid(_uid);
                        if (_com != null && _com.visible)
                        {
                            _hideStudentCom(_com);
                        }
                    }
                    break;
                // The body holds the student record and the coin count. The coin animation targets
                // the student's visible drag tile. Failing that, it targets a fixed seat on the
                // parent, or null for a student beyond the first four places of the current page.
                case "EVENT_LIVE_ROOM_PRAISE_STUDENT": //奖励金币动画
                    {
                        object[] _data = notification.Body as object[];
                        LiveStudentData _praiseStudent = _data[0] as LiveStudentData;
                        int _praiseCoin = (int)_data[1];

                        if (_praiseStudent == m_self_data)
                        {
                            //老师给自己奖励
                            GComponent _getCom = _getStudentComByUid(_praiseStudent.Uid);
                            if (_getCom != null && _getCom.visible)
                            {
                                m_effect_controller.PraiseStudent(_getCom, _praiseStudent, _praiseCoin, true);
                            }
                            else
                            {
                                // In the small-class layout, a place index from 0 to 3 maps to a
                                // seat named with index + 1; place 2, for example, uses
                                // "pc_student3". Otherwise the self seat "pc_student_self" is
                                // used.
                                if (mProxy.CurLiveClassInfo.isAdaptSmallClassLive)
                                {
                                    int studentIndex = LivePlayerManager.Instance.GetStudentInCurPageIndex(_praiseStudent.Uid);
                                    if (studentIndex < 4)
                                        m_effect_controller.PraiseStudent(m_parent.GetChild(string.Format("pc_student{0}", studentIndex + 1)).asCom, _praiseStudent, _praiseCoin, true);
                                    else
                                        m_effect_controller.PraiseStudent(null, _praiseStudent, _praiseCoin, true);
                                }
                                else
                                    m_effect_controller.PraiseStudent(m_parent.GetChild("pc_student_self").asCom, _praiseStudent, _praiseCoin, true);
                            }
                        }
                        else
                        {
                            //老师给其他学生奖励
                            GComponent _getCom = _getStudentComByUid(_praiseStudent.Uid);
                            if (_getCom != null && _getCom.visible)
                            {
                                m_effect_controller.PraiseStudent(_getCom, _praiseStudent, _praiseCoin, false);
                            }
                            else
                            {
                                int studentIndex = LivePlayerManager.Instance.GetStudentInCurPageIndex(_praiseStudent.Uid);
                                if (studentIndex < 4)
                                    m_effect_controller.PraiseStudent(m_parent.GetChild(string.Format("pc_student{0}", studentIndex + 1)).asCom, _praiseStudent, _praiseCoin, false);
                                else
                                    m_effect_controller.PraiseStudent(null, _praiseStudent, _praiseCoin, false);
                            }
                        }
                    }
                    break;
                // Refreshes only the coin counters of visible student tiles; names, audio state
                // and stickers are left as they are.
                case "EVENT_LIVE_ROOM_PRAISE_UPDATE": //更新金币数
                    for (int i = 0; i < m_com_students.Count; i++)
                    {
                        GComponent _studentData = m_com_students[i];
                        if (!_studentData.visible || _studentData.data == null)
                            continue;
                        _refreshStudentPraise(_studentData, _studentData.data as LiveStudentData);
                    }
                    break;
                // Both quick hand-up events fully refresh every visible student tile, which
                // recomputes the hand-up icon from the quick hand-up data.
                case "EVT_QUICK_HAND_UP_STUDENT_LIST_CHANGE":
                case "EVT_QUICK_HAND_UP_STATUS_CHANGE":
                    for (int i = 0; i < m_com_students.Count; i++)
                    {
                        GComponent _studentData = m_com_students[i];
                        if (!_studentData.visible || _studentData.data == null)
                            continue;
                        _refreshStudentItem(_studentData, _studentData.data as LiveStudentData);
                    }
                    break;
                // During an active quick hand-up, refreshes only the tile of the student currently
                // named. If the id does not parse, TryParse leaves uid at 0, and the lookup then
                // looks for uid 0.
                case "EVT_STUDENT_PARTAKE_HAND_UP":
                {
                    LiveDataEngagement _engage =
                        LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MSG_INT_ENGAGEMENT, true);
                    LiveHandUpData _data = _engage.QuickHandUpData;
                    if (_data.IsInHandUp)
                    {
                        uint.TryParse(_data.CurHandUpStudentId, out uint uid);
                        GComponent com = _getStudentComByUid(uid);
                        if (com != null) {
                            LiveStudentData _tmpdata = com.data as LiveStudentData;
                            if (_tmpdata != null && _tmpdata.IsShowInDrag)
                            {
                                _refreshStudentItem(com, _tmpdata);
                            }
                        }
                    }
}
                    break;

                // Hides all visible student tiles when a quiz starts, unless the class is
                // isBigClassSmallGroup, where the continue leaves every tile up. It then passes
                // the course info to the proxy.
                case "EVT_LIVE_COURSE_START_QUIZ":
                    {
                        for (int i = 0; i < m_com_students.Count; i++)
                        {
                            GComponent _com = m_com_students[i];
                            if (_com.visible)
                            {
                                if (mProxy.CurLiveClassInfo.isBigClassSmallGroup) continue;
                                _hideStudentCom(_com);
                            }
                        }
                        mProxy.OnTeacherCourseStartQuiz(notification.Body as LiveCourseMorton.CourseInfo);
                    }
                    break;
                case "EVT_LIVE_COURSE_STOP_QUIZ":
                    {
                        mProxy.OnTeacherCourseStopQuiz();
                    }
                    break;
                    
                // Hides the whole camera root, with every tile on it, while a hand-up is active
                // and shows it again when it ends.
                case "EVT_HAND_UP_STATUS_CHANGE":
                {
                    LiveDataEngagement _engage =
                        LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MSG_INT_ENGAGEMENT, true);
                    Debug.LogFormat("EVT_HAND_UP_STATUS_CHANGE {0}", _engage.HandUpData.IsInHandUp);
                    m_camera_root.visible = !_engage.HandUpData.IsInHandUp;
                } break;
            

            }
            base.HandleNotification(notification);
        }

        #region 学生方法
        /// <summary>
        /// Returns the first hidden student tile, raised to the top of the camera root. If none is
        /// free, it creates a tile from the package, names it with its pool index (the third one is
        /// named "2") and adds it to both the pool and the camera root.
        /// </summary>
        private GComponent _getIdleStudentComponent()
        {
                                for (int i = 0; i < m_com_students.Count; i++)
                {
                    GComponent com = m_com_students[i];
                    if (!com.visible)
                    {
                        m_camera_root.SetChildIndex(com, m_camera_root.numChildren - 1);
                        return com;
                    }
                }
                GComponent _tmp = UIPackage.CreateObject("Main", "LiveScreenStudentCompentForTeacherDrag").asCom;
_tmp.name = m_com_students.Count.ToString();
                m_com_students.Add(_tmp);
                m_camera_root.AddChild(_tmp);
                return _tmp;

        }
        /// <summary>
        /// Linear search by UserId over every pooled tile with data, hidden or not. Hidden tiles
        /// have null data, so in practice only tiles in use match.
        /// </summary>
        private GComponent _getStudentComByUserId(string _id)
        {
            for (int i = 0; i < m_com_students.Count; i++)
            {
                GComponent com = m_com_students[i];
                if (com.data != null)
                {
                    LiveStudentData _studentData = com.data as LiveStudentData;
                    if (_studentData.UserId == _id)
                        return com;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search by numeric Uid. This is the lookup used by the RTC events, which carry uids
        /// rather than user ids.
        /// </summary>
        private GComponent _getStudentComByUid(uint _id)
        {
            for (int i = 0; i < m_com_students.Count; i++)
            {
                GComponent com = m_com_students[i];
                if (com.data != null)
                {
                    LiveStudentData _studentData = com.data as LiveStudentData;
                    if (_studentData.Uid == _id)
                        return com;
                }
            }
            return null;
        }

        /// <summary>
        /// The local student is bound to the local camera (uid 0, empty channel), and stays
        /// disabled while VideoLock or VideoMute is set. Any other student is bound as a remote
        /// source with their own uid and ChannelId.
        /// </summary>
        private void _playStudentVideo(GComponent _com, LiveStudentData _data)
        {
            RtcVideoSurface com_video = _getStudentComVideo(_com);
            if (_data.Uid == m_self_data.Uid)
            {
                if (m_self_data.VideoLock || m_self_data.VideoMute)
                {
                    com_video.SetEnable(false);
                }
                else
                {
                    com_video.SetForUser(0, "", VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA);
                    com_video.SetEnable(true);
                }
            }
            else
            {
                com_video.SetForUser(_data.Uid, _data.ChannelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                com_video.SetEnable(true);
            }
        }

        /// <summary>
        /// Stores the record on the tile, then redraws it. A null record or an empty name selects
        /// empty state 1 and skips the rest, apart from resetting the sound meter. The hand-up icon
        /// is hidden first, so it only shows again if the current quick hand-up data counts this
        /// student.
        /// </summary>
        private void _refreshStudentItem(GComponent _com, LiveStudentData _data)
        {
            _com.data = _data;
            GObject _handUpIcon = _com.GetChild("handUpIcon");
            if (_handUpIcon != null)
            {
                _handUpIcon.visible = false;
            }
            if (_data == null || string.IsNullOrEmpty(_data.Name))
            {
                _com.GetController("empty").selectedIndex = 1;
            }
            else
            {
                _com.GetController("empty").selectedIndex = 0;
                if (_data == m_self_data)
                    _com.GetChild("name").asTextField.text = _data.Name + "(我)";
                else 
                    _com.GetChild("name").asTextField.text = _data.Name;
                LiveDataEngagement _engage =
                    LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MSG_INT_ENGAGEMENT, true);
                var _stickerUrl = _engage.StickerData.GetStudentStickerUrl(_data.UserId);
                _com.GetChild("sticker").asLoader.url = _stickerUrl;  
                _com.GetChild("icon").asLoader.url = _data.Avatar;
                // A sticker, when present, replaces the avatar: the icon is hidden whenever the
                // sticker url is non-empty.
                _com.GetChild("icon").visible = string.IsNullOrEmpty(_stickerUrl);
                // Audio state priority: a device that is not working shows index 3, then lock
                // shows 1, then mute shows 2. isBigClassSmallGroup shows muted students as index
                // 0.
                Controller _cState = _com.GetController("audioState");
                if (!_data.AudioWork)
                    _cState.selectedIndex = 3;
                else if (_data.AudioLock)
                    _cState.selectedIndex = 1;
                else if (_data.AudioMute)
                {
                    _cState.selectedIndex = 2;
                    if (mProxy.CurLiveClassInfo.isBigClassSmallGroup) _cState.selectedIndex = 0;
                }
                else
                    _cState.selectedIndex = 0;
                _refreshStudentPraise(_com, _data);
                
                if (_handUpIcon != null)
                {
                    LiveDataEngagement _handUpEngage =
                        LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.MSG_INT_ENGAGEMENT, true);
                    LiveHandUpData data = _handUpEngage.QuickHandUpData;
                    _handUpIcon.visible = data.IsInHandUp && data.GetHandUpTimes(_data.UserId) > 0;
                }
            }
            // The sound meter starts at zero after each refresh until the next volume event fills
            // it.
            _com.GetChild("sound").asImage.fillAmount = 0;
        }
        
        /// <summary>
        /// Skips tiles without a praise child. The counter is hidden in isBigClassSmallGroup
        /// classes; otherwise it shows the student's CoinNum, or "0" when no praise info exists.
        /// </summary>
        private void _refreshStudentPraise(GComponent _com, LiveStudentData _data)
        {
            if (_data == null)
                return;
            LiveDataChat _chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.MSG_INT_CHAT, true);
            PraiseInfo info = _chat.Chat.GetUserPraiseInfo(_data.UserId);
            if (_com.GetChild("praise") == null) return;
            GComponent _comPraise = _com.GetChild("praise").asCom;
            if (mProxy.CurLiveClassInfo.isBigClassSmallGroup)
            {
                _comPraise.visible = false;
            }
            else
            {
                _comPraise.visible = true;
                _comPraise.GetChild("num").asTextField.text = info == null ? "0" : info.CoinNum.ToString();
            }
        }
        /// <summary>
        /// Maps stage coordinates onto the drag root. When the loader has a texture, the layout
        /// area is fitted to the texture's aspect ratio and centered. Example: a 1280x800 root with
        /// a 1920x1080 texture gives a 1280x720 area offset 40 down. A 1920x1080 stage scales by
        /// 0.667, so a tile at (960,540) sized 480x270 becomes 320x180 at (640,400).
        /// </summary>
        private void _setStudentPosSize(GComponent _com, LiveDataVideoShowStudent _data)
        {
            float _root_w = m_root.width;
            float _root_h = m_root.height;
            Vector2 _starOffset = Vector2.zero;
            if (m_loader.texture != null)
            {
                float _srcScale = (float)m_loader.texture.width / (float)m_loader.texture.height;
                float _layoutScale = _root_w / _root_h;
                // A wider or equal source fills the full width and centers vertically; a narrower
                // one fills the full height and centers horizontally. Negative offsets are clamped
                // to 0.
                if (_srcScale >= _layoutScale)
                {
                    _root_w = m_root.width;
                    _root_h = _root_w / _srcScale;
                    _starOffset.y = (m_root.height - _root_h) / 2;
                    if (_starOffset.y < 0)
                        _starOffset.y = 0;
                }
                else
                {
                    _root_h = m_root.height;
                    _root_w = _root_h * _srcScale;
                    _starOffset.x = (m_root.width - _root_w) / 2;
                    if (_starOffset.x < 0)
                        _starOffset.x = 0;
                }
            }
            float _scale_x = _root_w / _data.StageWidth;
            float _scale_y = (float)_root_h / _data.StageHeight;
            _com.size = new Vector2(_data.Width * _scale_x, _data.Height * _scale_y);
            _com.SetXY(_data.X * _scale_x + _starOffset.x, _data.Y * _scale_y + _starOffset.y);
        }
        /// <summary>
        /// Frees a tile for reuse: it destroys the video surface, clears the tile's data and the
        /// loader texture and data, and hides the tile. A later _getStudentComVideo call therefore
        /// creates a new surface.
        /// </summary>
        private void _hideStudentCom(GComponent _com)
        {
            RtcVideoSurface com_video = _getStudentComVideo(_com);
            com_video.Destroy();
            _com.data = null;
            GLoader _loader = _com.GetChild("screen").asLoader;
            _loader.texture = null;
            _loader.data = null;
            _com.visible = false;
            Debug.Log("_hideStudentCom");
        }
        /// <summary>
        /// Lazily creates the tile's RtcVideoSurface and caches it in the screen loader's data.
        /// Each call re-attaches the loader, so callers can rebind a cached surface freely.
        /// </summary>
        private RtcVideoSurface _getStudentComVideo(GComponent _com)
        {
            GLoader _loader = _com.GetChild("screen").asLoader;
            if (_loader.data == null)
            {
                RtcVideoSurface vs = LivePlayerManager.Instance.CreateVideoSurface();
                vs.SetFGUILoader(_loader);
                _loader.data = vs;
                return vs;
            }
            else
            {
                RtcVideoSurface vs = _loader.data as RtcVideoSurface;
                vs.SetFGUILoader(_loader);
                return vs;
            }
        }
        #endregion
        #region MP4
        /// <summary>
        /// Same reuse-or-create logic as the student pool, for mp4 tiles.
        /// </summary>
        private GComponent _getIdleMp4Component()
        {
                                for (int i = 0; i < m_com_mp4s.Count; i++)
                {
                    GComponent com = m_com_mp4s[i];
                    if (!com.visible)
                    {
                        m_camera_root.SetChildIndex(com, m_camera_root.numChildren - 1);
                        return com;
                    }
                }
                GComponent _tmp = UIPackage.CreateObject("Main", "LiveScreenStudentCompentForMp4Drag").asCom;
_tmp.name = m_com_mp4s.Count.ToString();
                m_com_mp4s.Add(_tmp);
                m_camera_root.AddChild(_tmp);
                return _tmp;
        }
        /// <summary>
        /// Finds an mp4 tile by its feed Id, the key that MP4_UPDATE uses to keep a feed on its
        /// tile.
        /// </summary>
        private GComponent _getMp4ComById(string _id)
        {
            for (int i = 0; i < m_com_mp4s.Count; i++)
            {
                GComponent com = m_com_mp4s[i];
                if (com.data != null)
                {
                    LiveDataVideoShowMp4 _studentData = com.data as LiveDataVideoShowMp4;
                    if (_studentData.Id == _id)
                        return com;
                }
            }
            return null;
        }
        /// <summary>
        /// The feed's Uid must be decimal digits that fit in a uint, or uint.Parse throws. The feed
        /// plays as a remote source in the class's liveId channel.
        /// </summary>
        private void _playMp4Video(GComponent _com, LiveDataVideoShowMp4 _data)
        {
            RtcVideoSurface com_video = _getStudentComVideo(_com);
            com_video.SetForUser(uint.Parse(_data.Uid), mProxy.CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
            com_video.SetEnable(true);
        }

        #endregion
        #region MULTI      
        /// <summary>
        /// Same reuse-or-create logic for multi-active tiles, built from the same package item as
        /// the mp4 tiles.
        /// </summary>
        private GComponent _getIdleMultiComponent()
        {

                for (int i = 0; i < m_com_multi.Count; i++)
                {
                    GComponent com = m_com_multi[i];
                    if (!com.visible)
                    {
                        m_camera_root.SetChildIndex(com, m_camera_root.numChildren - 1);
                        return com;
                    }
                }
                GComponent _tmp = UIPackage.CreateObject("Main", "LiveScreenStudentCompentForMp4Drag").asCom;
                _tmp.name = m_com_multi.Count.ToString();
                m_com_multi.Add(_tmp);
                m_camera_root.AddChild(_tmp);
                return _tmp;
        }
        private GComponent _getMultiComById(string _id)
        {
            for (int i = 0; i < m_com_multi.Count; i++)
            {
                GComponent com = m_com_multi[i];
                if (com.data != null)
                {
                    LiveDataVideoMultiActive _studentData = com.data as LiveDataVideoMultiActive;
                    if (_studentData.Id == _id)
                        return com;
                }
            }
            return null;
        }
        /// <summary>
        /// Compares the entry's string Uid with the decimal text of the numeric uid, so entries
        /// padded with leading zeros would not match.
        /// </summary>
        private GComponent _getMultiComByUid(uint _id)
        {
            for (int i = 0; i < m_com_multi.Count; i++)
            {
                GComponent com = m_com_multi[i];
                if (com.data != null)
                {
                    LiveDataVideoMultiActive _studentData = com.data as LiveDataVideoMultiActive;
                    if (_studentData.Uid == _id.ToString())
                        return com;
                }
            }
            return null;
        }
        /// <summary>
        /// Picks the source from the Uid. "0" means the local camera. A Uid starting with "4" means
        /// a remote in the class liveId channel. Any other Uid means a remote in the group room's
        /// channel. Loader scaleX is -1 (mirrored) for the local camera and group feeds unless
        /// StudentRtcType is eStudentRtcType_Tencent, and always 1 for "4" uids.
        /// </summary>
        private void _playMultiVideo(GComponent _com, LiveDataVideoMultiActive _data)
        {
            RtcVideoSurface com_video = _getStudentComVideo(_com);
            if (_data.Uid == "0")
            {
                if (LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                {
                    com_video.Loader.scaleX = 1;
                }
                else
                {
                    com_video.Loader.scaleX = -1;
                    
                }

                com_video.SetForUser(0, string .Empty, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_CAMERA);
            }
            else if (_data.Uid.StartsWith("4"))
            {
                com_video.Loader.scaleX = 1;
                uint _uid = uint.Parse(_data.Uid);
                if (LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                {
                    // Under eStudentRtcType_Tencent, the surface is only rebound when the uid
                    // differs from the one it already shows; the other RTC type rebinds on every
                    // call.
                    if (_uid != com_video.Uid) com_video.SetForUser(_uid, mProxy.CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE); //独立出来的摄像头
                }
                else
                {
                    com_video.SetForUser(_uid, mProxy.CurLiveClassInfo.liveId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE); //独立出来的摄像头
                }
            }
            else
            {
                if (LivePlayerManager.Instance.StudentRtcType == eStudentRtcType.eStudentRtcType_Tencent)
                {
                    com_video.Loader.scaleX = 1;
                }
                else
                {
                    com_video.Loader.scaleX = -1;
                }
                uint _uid = uint.Parse(_data.Uid);
                com_video.SetForUser(_uid, LivePlayerManager.Instance.GroupLiveRoomRc.channelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE); //独立出来的摄像头
            }
            com_video.SetEnable(true);
        }

        #endregion
        #region 老师端专属引导视频
        
        /// <summary>
        /// Hides and clears the intro tile's loader but keeps the tile, which is reused by the next
        /// intro update. Unlike _hideStudentCom, it destroys no video surface.
        /// </summary>
        private void _hideTeacherIntro()
        {
            if (m_com_teacher_intro != null)
            {
                m_com_teacher_intro.visible = false;
                m_com_teacher_intro.data = null;
                GLoader _loader = m_com_teacher_intro.GetChild("screen").asLoader;
                _loader.texture = null;
                _loader.data = null;
                Debug.Log("_hideTeacherIntro");
            }
        }
        #endregion
        
    }
}
