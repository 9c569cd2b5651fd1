/*
 * Shows the students, and optionally a teacher intro clip, that the teacher has placed on the
 * video stage during a replayed small class. Each shown student is drawn on a reusable tile under
 * the camera root, positioned to match the teacher's layout. OnCreate must run before any
 * notification is handled, because it resolves the proxy, the self data and the UI roots. The
 * mask-update notification drives the work: tiles are looked up by user id, reused when hidden, or
 * created. They are then filled with name, audio state, praise and sticker, bound to a video
 * surface and placed. Tiles whose student has left the show data are hidden again, and that
 * destroys their video surface; quiz start and stop calls pass straight through to AppProxy.
 */
using System;
using System.Collections.Generic;
using Agora.Rtc;
using Common;
using DG.Tweening;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds the shared mediator to the PC layout view; only the mediator name differs from the
    /// base class.
    /// </summary>
    [View("LiveReplaySmallClassPC.Main")]
    public class LiveReplayVideoShowDragPCMediator : LiveReplayVideoShowDragMediator
    {
        public override string MediatorName
        {
            get { return "LiveReplayVideoShowDragPCMediator"; }
        }
    }
    
    
    [View("LiveReplaySmallClassPad.Main")]
    public class LiveReplayVideoShowDragPadMediator : LiveReplayVideoShowDragMediator
    {
        public override string MediatorName
        {
            get { return "LiveReplayVideoShowDragPadMediator"; }
        }
    }

    /// <summary>
    /// Keeps a pool of tiles in m_com_students, and a tile's data field holds its LiveStudentData
    /// while it is shown. Hidden tiles have null data and are invisible, which is how they are
    /// found again for reuse.
    /// </summary>
    public class LiveReplayVideoShowDragMediator : VeryFS.Framework.Runtime.MVC.VeryMediator
    {
        protected AppProxy mProxy;

        /// <summary>
        /// The only notification names HandleNotification reacts to; the array is shared by every
        /// instance.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE",
            "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE",
            "EVT_LIVE_COURSE_START_QUIZ",
            "EVT_LIVE_COURSE_STOP_QUIZ",
            "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE",
            "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_PLAY_END"
        };

        /// <summary>
        /// Grows only; tiles are hidden and reused and never taken out of this list, so an index
        /// stays valid for the mediator's life.
        /// </summary>
        List<GComponent> m_com_students = new List<GComponent>();
        /// <summary>
        /// Compared by Uid to decide whether a tile shows local or remote video, and by reference
        /// to add the self marker to the name.
        /// </summary>
        LiveStudentData m_self_data;

        /// <summary>
        /// A subclass may set this before OnCreate; if it is still null, the view component itself
        /// is used as the parent.
        /// </summary>
        protected GComponent m_parent;
        GComponent m_root;
        GComponent m_camera_root;
        GLoader m_loader;

        // 老师课前片段
        GComponent m_com_teacher_intro;
        
        public override string MediatorName
        {
            get { return "LiveReplayVideoShowDragMediator"; }
        }

        /// <summary>
        /// Resolves everything the handlers use, so it must run before any notification arrives, or
        /// m_root, m_camera_root and m_self_data are null.
        /// </summary>
        public override void OnCreate()
        {
            mProxy = base.Facade.RetrieveProxy("AppProxy") as AppProxy;
            m_self_data = LivePlayerManager.Instance.SelfStudentData;


            if (m_parent == null)
                m_parent = ViewComponent;
            m_root = m_parent.GetChild("studentVideoShowDragComp").asCom;
            m_camera_root = m_root.GetChild("cameraRoot").asCom;
            m_loader = m_parent.GetChild("videoLoader").asLoader;

            
        }

        /// <summary>
        /// Re-reads the self data on each register, because the player manager may hold a different
        /// object than it held at creation.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            m_camera_root.visible = true;
            m_self_data = LivePlayerManager.Instance.SelfStudentData;
        }
        
        /// <summary>
        /// Every pooled tile is hidden, which destroys its video surface and clears its data; the
        /// teacher intro tile is only hidden, and none of them is removed from the camera root.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            LivePlayerManager.Instance.SelfStudentData.IsShowInDrag = false;

            for (int i = 0; i < m_com_students.Count; i++)
                _hideStudentCom(m_com_students[i]);
            _hideTeacherIntro();

            base.OnRemove();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// After the matching case runs, the base handler is also called, except on the two
        /// quiz-status early returns.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE":
                {
                    // If no show-case data exists, the stage has ended. Only the local student's
                    // tile is hidden here, and other tiles keep their state.
                    LiveDataShowCase mLiveData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.Msg_Teacher_VideoShow, false);
                
                    if (mLiveData == null)
                    {
                        GComponent com = _getStudentComByUserId(m_self_data.UserId);
                        if(com != null)
                            _hideStudentCom(com);
                    }
                    else
                    {
                        // During a quiz the whole update is skipped with return, so
                        // base.HandleNotification is not reached for this notification.
                        if(mProxy.isInQuizStatus)
                            return;
                        // The body is optional; when it is a LiveDataVideoShowStudent, that
                        // student's tile is raised to the top after it is updated.
                        LiveDataVideoShowStudent selectedStudent = null;
                        if (notification.Body != null)
                        {
                            if (notification.Body is LiveDataVideoShowStudent)
                                selectedStudent = notification.Body as LiveDataVideoShowStudent;
                        }

                        // Keyed by user id; each entry carries the student's rectangle in the
                        // teacher's stage coordinates.
                        Dictionary<string, LiveDataVideoShowStudent> dic = mLiveData.CameraData.Datas;
                
                        foreach (var kv in dic)
                        {
                            LiveStudentData studentData = LivePlayerManager.Instance.GetStudentData(kv.Key);
                            if (studentData == null)
                            {
                                Debug.Log("没有学生数据 无法上台");
                                continue;
                            }
                
                            // Finds the tile that is already showing this user so it is updated in
                            // place; only when none exists is a hidden tile reused or a new one
                            // made.
                            GComponent studentCom = _getStudentComByUserId(kv.Key);
                            if (studentCom == null)
                                studentCom = _getIdleStudentComponent();
                
                            // Order matters: _refreshStudentItem sets com.data first, and the
                            // lookups by id in later calls depend on it.
                            studentCom.visible = true;
                            _refreshStudentItem(studentCom, studentData);
                            _playStudentVideo(studentCom, studentData);
                            _setStudentPosSize(studentCom, kv.Value);

                            //当更新的是selectedStudent，把他放到最上方
                            if (selectedStudent != null && selectedStudent.UserId == kv.Key)
                            {
                                m_camera_root.SetChildIndex(studentCom,
                                    m_camera_root.numChildren - 1);
                            }
                        }
                
                        // Hides tiles no longer in the show data.
                        for (int i = 0; i < m_com_students.Count; i++)
                        {
                            GComponent com = m_com_students[i];
                            // Skips hidden tiles and tiles without data, so only live tiles whose
                            // user has left the dictionary are hidden.
                            if(!com.visible || com.data == null)
                                continue;
                            LiveStudentData studentData = com.data as LiveStudentData;
                            if(studentData == null)
                                continue;
                            if (!dic.ContainsKey(studentData.UserId))
                                _hideStudentCom(com);
                        }
                    }
                    
                    break;
                }
                    
                case "EVENT_LIVE_ROOM_LOCAL_VIDEO_STATE":
                    // The body must be a bool; true rebinds the local user's tile to the local
                    // camera, and false only turns the surface off.
                    bool enabled = (bool)notification.Body;
                    GComponent _com = _getStudentComByUid(m_self_data.Uid);
                    if (_com != null)
                    {
                        VideoSurface video = _getStudentComVideo(_com);
                        if (enabled)
                        {
                            // Uid 0 is the Agora convention for the local user's own video.
                            video.SetForUser(0);
                            video.SetEnable(true);
                        }
                        else
                        {
                            video.SetEnable(false);
                        }
                    }
                    break;
                case "EVT_LIVE_COURSE_START_QUIZ":
                    // Quiz start and stop are forwarded as they are; AppProxy's isInQuizStatus is
                    // what later blocks the stage updates above.
                    mProxy.OnTeacherCourseStartQuiz((notification.Body as LiveCourseMorton.CourseInfo));
                    break;
                case "EVT_LIVE_COURSE_STOP_QUIZ":
                    mProxy.OnTeacherCourseStopQuiz();
                    break;
                case "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_UPDATE":
                {
                    // Same source as the mask update, but this case handles only the teacher intro
                    // tile.
                    LiveDataShowCase mLiveData = LivePlayerManager.Instance.GetLiveData<LiveDataShowCase>(MsgType.Msg_Teacher_VideoShow, false);
                
                    if (mLiveData == null)
                    {
                        _hideTeacherIntro();
                        break;
                    }

                    // As with the mask update, a quiz makes this return, which skips the base
                    // handler.
                    if(mProxy.isInQuizStatus)
                        return;
                    // A true bool body asks for the intro player to be reattached to the tile's
                    // screen loader; any other body leaves the player as it is.
                    bool isNeedRefreshSound = false;
                    if (notification.Body != null)
                    {
                        if (notification.Body is bool)
                            isNeedRefreshSound = (bool)notification.Body;
                    }
                    
                    LiveDataTeacherIntroVideo tv = mLiveData.CameraData.TeacherIntroVideo;
                    if (tv != null)
                    {
                        // The intro tile is created once, on first use, and then only shown or
                        // hidden.
                        if (m_com_teacher_intro == null)
                        {
                            m_com_teacher_intro =UIPackage.CreateObject("Main", "LiveScreenStudentCompentForTeacherIntroVideo").asCom;
                            m_camera_root.AddChild(m_com_teacher_intro);
                        }
                    
                        m_com_teacher_intro.visible = true;
                        _setStudentPosSize(m_com_teacher_intro, tv.Data);
                        

                    }
                    else
                    {
                        _hideTeacherIntro();
                    }
                    
                    // Runs only when a TeacherIntroVideo exists and the tile has been made; if tv
                    // is null the tile was just hidden and nothing is attached.
                    if (isNeedRefreshSound)
                    {
                        if (tv != null && tv.MainPlayer != null && m_com_teacher_intro != null)
                        {
                            GLoader loader = m_com_teacher_intro.GetChild("screen").asLoader;
                            tv.MainPlayer.SetLoader(loader);
                        }
                    }
                    break;
                }
                case "EVENT_LIVE_ROOM_VIDEO_TEACHER_INTRO_PLAY_END":
                {
                    _hideTeacherIntro();
                    break;
                }
            }

            // The base handler sees every notification that reached a break.
            base.HandleNotification(notification);
        }

        /// <summary>
        /// Returns the first hidden tile and moves it to the top of the camera root. If none is
        /// hidden, it makes a new tile named after its pool index; for example, with 3 tiles
        /// already pooled, the new one is named "3".
        /// </summary>
        GComponent _getIdleStudentComponent()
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

            // New tiles are added last in the camera root, so they already draw on top.
            GComponent com2  = UIPackage.CreateObject("Main", "LiveScreenStudentCompentForTeacherDrag").asCom;
            com2.name = m_com_students.Count.ToString();
            m_com_students.Add(com2);
            m_camera_root.AddChild(com2);
            return com2;
        }

        /// <summary>
        /// Linear search over tiles that hold data; hidden tiles have null data and are never
        /// matched.
        /// </summary>
        GComponent _getStudentComByUserId(string _id)
        {
            for (int i = 0; i < m_com_students.Count; i++)
            {
                GComponent com = m_com_students[i];
                if (com.data != null)
                {
                    LiveStudentData studentData = com.data as LiveStudentData;
                    if (studentData.UserId == _id)
                        return com;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as by user id, but matching on the numeric Uid that the RTC layer uses.
        /// </summary>
        GComponent _getStudentComByUid(uint _id)
        {
            for (int i = 0; i < m_com_students.Count; i++)
            {
                GComponent com = m_com_students[i];
                if (com.data != null)
                {
                    LiveStudentData studentData = com.data as LiveStudentData;
                    if (studentData.Uid == _id)
                        return com;
                }
            }

            return null;
        }

        /// <summary>
        /// The local student shows the local camera unless their video is locked or muted. Other
        /// students are bound to their remote stream in their own channel and always enabled.
        /// </summary>
        void _playStudentVideo(GComponent _com, LiveStudentData _data)
        {
            VideoSurface video = _getStudentComVideo(_com);
            if (_data.Uid == m_self_data.Uid)
            {
                if (m_self_data.VideoLock || m_self_data.VideoMute)
                {
                    video.SetEnable(false);
                }
                else
                {
                    video.SetForUser(0);
                    video.SetEnable(true);
                }
            }
            else
            {
                // The channel id is passed so that remote video from the student's own channel can
                // be rendered.
                video.SetForUser(_data.Uid, _data.ChannelId, VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                video.SetEnable(true);
            }
        }
        
        /// <summary>
        /// Fills a tile from the student data and marks it as in use by setting data. A null data
        /// or empty name switches the tile to its empty page and skips the name, avatar, audio,
        /// praise and hand-up fields.
        /// </summary>
        void _refreshStudentItem(GComponent _com, LiveStudentData _data)
        {
            _com.data = _data;
            GObject handUpIcon = _com.GetChild("handUpIcon");
            if (handUpIcon != null)
                handUpIcon.visible = false;
            

            // When _data is null, com.data becomes null too, so the tile cannot be found by id
            // afterwards.
            if (_data == null || string.IsNullOrEmpty(_data.Name))
            {
                _com.GetController("empty").selectedIndex = 1;
            }
            else
            {
                _com.GetController("empty").selectedIndex = 0;
                // Reference equality, so only the exact self data object gets the self suffix.
                if (_data == m_self_data)
                    _com.GetChild("name").asTextField.text = _data.Name + "(我)";
                else
                    _com.GetChild("name").asTextField.text = _data.Name;

                LiveDataEngagement engagementData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Engagement, true);
                

                // A sticker takes the place of the avatar: the icon is shown only when the sticker
                // url is empty.
                string stickerUrl = engagementData.StickerData.GetStudentStickerUrl(_data.UserId);
                _com.GetChild("sticker").asLoader.url = stickerUrl;
                _com.GetChild("icon").asLoader.url = _data.Avatar;
                _com.GetChild("icon").visible = string.IsNullOrEmpty(stickerUrl);
                
                // Audio controller pages: 3 when audio is not working, then 1 when locked, 2 when
                // muted, and 0 when normal. The lock check comes before the mute check.
                Controller audioStateCon = _com.GetController("audioState");
                if (!_data.AudioWork)
                {
                    audioStateCon.selectedIndex = 3;
                }
                else
                {
                    if (_data.AudioLock)
                        audioStateCon.selectedIndex = 1;
                    else if (_data.AudioMute)
                        audioStateCon.selectedIndex = 2;
                    else
                        audioStateCon.selectedIndex = 0;
                }

                // Runs before the hand-up icon is set and reads the coin count from the chat data.
                _refreshStudentPraise(_com, _data);

                if (handUpIcon != null)
                {
                    LiveDataEngagement liveData = LivePlayerManager.Instance.GetLiveData<LiveDataEngagement>(MsgType.Engagement, true);
                    LiveHandUpData handupData =  liveData.QuickHandUpData;
                    handUpIcon.visible = handupData.IsInHandUp && handupData.GetHandUpTimes(_data.UserId) > 0;
                }
            }
            
            // Resets the volume fill on every refresh; this runs for empty tiles too.
            _com.GetChild("sound").asImage.fillAmount = 0;
        }

        /// <summary>
        /// Shows the student's praise coin count, or "0" when no praise info exists. The badge is
        /// hidden in big-class small-group mode, and a tile without a praise child is left as it
        /// is.
        /// </summary>
        void _refreshStudentPraise(GComponent _com, LiveStudentData _data)
        {
            if(_data == null)
                return;
            
            LiveDataChat liveDataChat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(MsgType.Msg_Chat, true);
            PraiseInfo info = liveDataChat.Chat.GetUserPraiseInfo(_data.UserId);

            if(_com.GetChild("praise") == null)
                return;
            
            var praiseCom = _com.GetChild("praise").asCom;
            // Group mode hides the badge even when the student has coins.
            if (mProxy.CurLiveClassInfo.isBigClassSmallGroup)
            {
                praiseCom.visible = false;
            }
            else
            {
                praiseCom.visible = true;
                praiseCom.GetChild("num").asTextField.text = info == null ? "0" : info.CoinNum.ToString();
            }
        }


        /// <summary>
        /// Maps a rectangle in the teacher's stage coordinates onto m_root. A 16:9 band is fitted
        /// to m_root's width, and the stage's own aspect is fitted to that band's height and
        /// centered horizontally. Example: with m_root 1600x1000, the band is 1600x900 at y=50. A
        /// 1280x720 stage then scales by 1.25, so X=100, Y=80, W=320, H=180 becomes size 400x225 at
        /// (125, 150).
        /// </summary>
        void _setStudentPosSize(GComponent _com, LiveDataVideoShowStudent _data)
        {
            float rootPosX, rootPosY, rootWidth, rootHeight;
            {
                // The band's height comes from the width alone; a root taller than 16:9 leaves
                // equal margins above and below.
                float aspect = 16f / 9f;
                rootWidth = m_root.width;
                rootHeight = rootWidth / aspect;
                rootPosX = 0.0f;
                rootPosY = (m_root.height - rootHeight) / 2f;
            }
            
            // Example for a 4:3 stage of 1024x768 on the same band: stageWidth = 900 × 1.333 =
            // 1200, so stagePosX = (1600 − 1200) / 2 = 200.
            float stagePosX, stagePosY, stageWidth, stageHeight;
            {
                float aspect = (float)_data.StageWidth / _data.StageHeight;
                stageHeight = rootHeight;
                stageWidth = stageHeight * aspect;
                stagePosY = 0 + rootPosY;
                stagePosX = (m_root.width - stageWidth) / 2f;

            }
                
            // For a stage whose aspect is kept, scaleX and scaleY come out equal; they are
            // computed apart from the two stage sides.
            float scaleX,scaleY;

            scaleX = stageWidth / _data.StageWidth;
            scaleY = stageHeight / _data.StageHeight;

            _com.size = new Vector2(_data.Width * scaleX, _data.Height * scaleY);
            _com.SetXY(_data.X * scaleX + stagePosX, _data.Y * scaleY + stagePosY);
        }

        /// <summary>
        /// Frees the tile for reuse: it destroys the VideoSurface, clears data and the screen
        /// texture, and hides the tile. The next _getStudentComVideo call adds a fresh surface.
        /// </summary>
        private void _hideStudentCom(GComponent _com)
        {
            VideoSurface video = _getStudentComVideo(_com);
            // Object.Destroy takes effect at the end of the frame, so the component is still
            // present until then.
            UnityEngine.Object.Destroy(video);
            _com.data = null;
            _com.GetChild("screen").asLoader.texture = null;
            _com.visible = false;
        }

        /// <summary>
        /// Gets the VideoSurface on the tile's screen loader object, or adds one. A newly added
        /// surface is bound to that loader once, at the time it is created.
        /// </summary>
        VideoSurface _getStudentComVideo(GComponent _com)
        {
            GLoader loader = _com.GetChild("screen").asLoader;

            // Lookup is on the loader's display GameObject, so each tile has at most one surface
            // found this way.
            VideoSurface video = loader.displayObject.gameObject.GetComponent<VideoSurface>();
            if (video == null)
            {
                video = loader.displayObject.gameObject.AddComponent<VideoSurface>();
                video.SetFGUILoader(loader);
            }

            return video;
        }
        
        
        /// <summary>
        /// Hides the intro tile and clears its data and its screen loader's texture and data. It
        /// does nothing if the tile was never created; the tile itself is kept for reuse.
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
    }
}
