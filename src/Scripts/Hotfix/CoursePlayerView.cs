/*
 * A view that plays one course video with its own overlay controls, and reports viewer actions to
 * Scratch2DProxy tracking calls. OnCreate looks up the UI parts and wires every handler once.
 * OnRegister loads a video and subscribes OnUpdate to the late update. OnRemove unsubscribes and
 * disposes the player. OnUpdate runs each frame: it notices when the video has started, builds the
 * split markers, moves the progress bar and hides idle controls. When playback passes an
 * unfinished split point, CheckSplitInfo pauses the video and ExamAsync shows an exam popup before
 * playback resumes.
 */
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class CoursePlayerView : ICourseView
    {
        /// <summary>
        /// The chapter item being played; null when OnRegister got no usable argument.
        /// </summary>
        private ChapterItemVideoInfo videoInfo;

        private Scratch2DProxy mainProxy;

        private GLoader video;

        private GComponent videoController;

        private GButton btnPlay;

        private IVideoPlayer videoPlayer;

        private GSlider videoProgress;

        private GTextField progressText;

        private GButton btnSkip;

        private GButton btnBack10Seconds;

        private GTextField title;

        private GSlider volume;

        private Controller showRoutine;

        private Controller curRoutine;

        private GButton btnRoutine;

        private Controller showMenu;

        private Controller curQuality;

        private Controller curRate;

        private GButton btnQuality;

        private GButton btnRate;

        private GComponent videoProgressCursor;

        private GTextField videoProgressCursorLabel;

        private GTextField videoProgressLabel;

        private GList splitFlagList;

        private Controller showController;

        private Controller videoProgressHover;

        private Controller videoProgressShowLabel;

        private Controller IMShowCtrl;

        /// <summary>
        /// Seconds left before the overlay controls hide; -1 means no countdown is running.
        /// </summary>
        private float hideControllerTime = -1f;

        private bool isRollOver = false;

        /// <summary>
        /// True from a seek request until the player's OnSeekEnd callback, so OnUpdate does not
        /// overwrite the bar with a stale time meanwhile.
        /// </summary>
        private bool isSeeking = false;

        private bool isVideoProgressHover = false;

        /// <summary>
        /// Set by OnUpdate the first frame the player reports IsPlaying after a Prepare; cleared
        /// whenever a new Prepare starts or the video finishes.
        /// </summary>
        private bool isPrepared = false;

        private bool isPlaying = false;

        /// <summary>
        /// Last playback time in seconds written by OnUpdate; after a source or quality switch the
        /// re-prepared stream is sought back to it.
        /// </summary>
        private float lastCurrentLen = 0f;

        /// <summary>
        /// Video length in seconds, known only once prepared; -1 before, and every path that
        /// divides by it or shows it checks for a positive value first or runs only when the player
        /// is prepared.
        /// </summary>
        private float totalLen = -1f;

        /// <summary>
        /// True while the progress slider is held, so OnUpdate leaves the slider value to the drag
        /// handlers.
        /// </summary>
        private bool isDraging = false;

        /// <summary>
        /// Cleared while the task popup is open so Space and the arrow keys don't control the
        /// hidden video.
        /// </summary>
        private bool captureKeyDown = true;

        private GComponent loadingAnim;

        private GTextField errorInfo;

        private Vector2 lastTouchPosition;

        private Vector2 lastVideoProgressHoverPos;

        /// <summary>
        /// Reset on register and again when playback starts, so video_load reports the wait time
        /// and video_end reports the watch time.
        /// </summary>
        private float startTime;

        /// <summary>
        /// Guards CheckSplitInfo so only one exam runs at a time while OnUpdate keeps calling it
        /// every frame.
        /// </summary>
        private bool isExaming = false;

        /// <summary>
        /// One "finished" controller per split marker, indexed like videoInfo.splitInfos; filled
        /// when the markers are built in OnUpdate.
        /// </summary>
        private Controller[] splitController;

        /// <summary>
        /// Scratch value shared by several handlers, each of which holds the "from" value of its
        /// own video_adjust event in it: a time, a volume fraction, or a routine or quality index.
        /// </summary>
        private float fromTemp;

        /// <summary>
        /// Ensures only one chapter-load tracking event per registration, whether the player first
        /// signals ready or first reports an error.
        /// </summary>
        private bool loaded = false;

        private AppProxy _appProxy;


        /// <summary>
        /// Builds the stream address from the selected routine and quality. The last four
        /// characters are treated as the extension, and a quality tag goes in front of them: with
        /// quality index 0, "a/lesson.mp4" becomes "a/lesson-HD.mp4"; index 1 gives "-SD" and any
        /// other index "-LD". Addresses shorter than four characters are left unchanged.
        /// </summary>
        private string VideoUrl
        {
            get
            {
                string videoUrl = "";
                if (videoInfo != null)
                {
                    // Routine index 0 picks aliUrl; any other index picks qiniuUrl.
                    videoUrl = curRoutine.selectedIndex == 0 ? videoInfo.aliUrl : videoInfo.qiniuUrl;
                }

                if (videoUrl.Length >= 4)
                {
                    string suffix = videoUrl.Substring(videoUrl.Length - 4);
                    videoUrl = videoUrl.Substring(0, videoUrl.Length - 4);
                    videoUrl += (curQuality.selectedIndex == 0 ? "-HD" : (curQuality.selectedIndex == 1 ? "-SD" : "-LD")) + suffix;
                }

                return WebAPI.AddHttpPrefix(videoUrl);
            }
        }

        /// <summary>
        /// Volume from 0 to 100, saved in PlayerPrefs so it carries over between sessions; 100 when
        /// nothing has been saved yet.
        /// </summary>
        private int LastVolume
        {
            get
            {

                if (PlayerPrefs.HasKey("COURSE_PLAYER_VOLUME"))
                {
                    return PlayerPrefs.GetInt("COURSE_PLAYER_VOLUME" , 100);
                }

                return 100;
            }

            set
            {
                PlayerPrefs.SetInt("COURSE_PLAYER_VOLUME", value);
            }
        }

        private VeryFacade Facade { get; }

        private GComponent ViewComponent { get; set; }

        /// <summary>
        /// Page of showController: 1 while the overlay controls are shown, 0 after the idle timer
        /// hides them.
        /// </summary>
        public Int32 ControllerState
        {
            get
            {
                return showController.selectedIndex;
            }
        }

        private OldScratchCourseMediator _courseMediator;

        public CoursePlayerView(OldScratchCourseMediator mediator)
        {
            Facade = VeryFacade.Instance;
            _courseMediator = mediator;
        }

        /// <summary>
        /// Called once with the view's root component. It caches every child and controller and
        /// attaches all handlers, so OnRegister can later reuse them for each new video.
        /// </summary>
        public void OnCreate(GComponent view)
        {
            ViewComponent = view;
            showController = ViewComponent.GetController("showController");
            // The mediator's "IM" controller always moves opposite to showController: page 0 while
            // the controls show, 1 once they hide.
            IMShowCtrl = _courseMediator.ViewComponent.GetController("IM");

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            mainProxy = (Scratch2DProxy)VeryFacade.Instance.RetrieveProxy("Scratch2DProxy");

            // A pointer entering the view shows the controls and restarts the 2-second hide
            // countdown; OnUpdate does the same on later pointer movement.
            ViewComponent.onRollOver.Add(() =>
            {
                isRollOver = true;
                lastTouchPosition = Stage.inst.touchPosition;
                hideControllerTime = 2f;
                if (showController.selectedIndex == 0)
                {
                    showController.SetSelectedIndex(1);

                    IMShowCtrl.SetSelectedIndex(0);
                }
            });

            ViewComponent.onRollOut.Add(() =>
            {
                isRollOver = false;
            });

            ViewComponent.onKeyDown.Add(OnKeyDown);

            video = ViewComponent.GetChild("videoPlayer").asLoader;
            videoController = ViewComponent.GetChild("videoController").asCom;

            GObject bg = videoController.GetChild("pause");
            bg.onClick.Add(PauseOrResume);

            btnPlay = ViewComponent.GetChild("btnPlay").asButton;
            progressText = videoController.GetChild("progressText").asTextField;
            videoProgress = videoController.GetChild("videoProgress").asSlider;
            // Pressing the bar jumps the slider under the pointer but does not seek yet; isDraging
            // stops OnUpdate from moving the slider until release. The slider is 0 to 100 and its
            // usable length is the width less 30, so on a 330-wide bar a press at x = 150 gives
            // 150/300 = 50.
            videoProgress.onTouchBegin.Add((EventContext context) =>
            {
                // The time when the drag starts is kept as the "from" value of the video_adjust
                // event sent on release.
                fromTemp = (int)videoPlayer.time;
                isDraging = true;
                InputEvent inputEvent = context.inputEvent;
                Vector2 pt = videoProgress.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                float barLen = videoProgress.width - 30;
                float percentage = Mathf.Clamp01(pt.x / barLen);
                videoProgress.value = percentage * 100;
                // Capturing the touch keeps move and end events coming to the slider even if the
                // pointer leaves it.
                context.CaptureTouch();

                if (totalLen > 0)
                {
                    // Only the labels show the target time while dragging; with totalLen 240 and
                    // value 50 they read "02:00/04:00".
                    double from = totalLen * videoProgress.value * 0.01f;
                    progressText.text = string.Format("{0:d2}:{1:d2}", (int)from / 60, (int)from % 60)
                                        + "/"
                                        + string.Format("{0:d2}:{1:d2}", (int)totalLen / 60, (int)totalLen % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)from / 60, (int)from % 60);
                }
            });

            videoProgress.onTouchMove.Add((EventContext context) =>
            {
                InputEvent inputEvent = context.inputEvent;
                Vector2 pt = videoProgress.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                float barLen = videoProgress.width - 30;
                float percentage = Mathf.Clamp01(pt.x / barLen);
                videoProgress.value = percentage * 100;

                if (totalLen > 0)
                {
                    double from = totalLen * videoProgress.value * 0.01f;
                    progressText.text = string.Format("{0:d2}:{1:d2}", (int)from / 60, (int)from % 60)
                                        + "/"
                                        + string.Format("{0:d2}:{1:d2}", (int)totalLen / 60, (int)totalLen % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)from / 60, (int)from % 60);
                }
            });

            // Release does the real seek: slider value times player length, e.g. value 25 on a
            // 400-second video seeks to 100 seconds. isSeeking then holds off OnUpdate until
            // OnSeekEnd fires.
            videoProgress.onTouchEnd.Add((EventContext context) =>
            {
                isDraging = false;
                if (videoPlayer != null && totalLen > 0)
                {
                    float time1 = videoPlayer.length;
                    float time2 = videoPlayer.time;
                    float seek = time1 * (float)videoProgress.value * 0.01f;
                    isSeeking = true;
                    videoPlayer.time = seek;

                    var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                    param["diy_type"] = "progress";
                    param["from"] = (int)fromTemp;
                    param["to"] = (int)videoPlayer.time;
                    mainProxy.TrackLearningContent("video_adjust", param);
                }
            });

            videoProgressHover = videoProgress.GetController("hover");
            videoProgressCursor = videoProgress.GetChild("cursor").asCom;
            videoProgressCursorLabel = videoProgressCursor.GetChild("label").asTextField;
            GComponent p = videoProgress.GetChild("p").asCom;
            videoProgressLabel = p.GetChild("label").asTextField;
            videoProgressShowLabel = p.GetController("showLabel");
            videoProgress.onRollOver.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(1);
                videoProgressShowLabel.SetSelectedIndex(1);
                isVideoProgressHover = true;
                lastVideoProgressHoverPos = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                videoProgressCursor.SetPosition(lastVideoProgressHoverPos.x, 0, 0);

                if (totalLen > 0)
                {
                    float barLen = videoProgress.width - 30;
                    float percentage = Mathf.Clamp01(lastVideoProgressHoverPos.x / barLen);
                    float currentLen = totalLen * percentage;
                    videoProgressCursorLabel.text = string.Format("{0:d2}:{1:d2}", (int)currentLen / 60, (int)currentLen % 60);
                }
            });

            videoProgress.onRollOut.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(0);
                videoProgressShowLabel.SetSelectedIndex(0);
                isVideoProgressHover = false;
            });

            volume = videoController.GetChildByPath("volumeController.volumeBar").asSlider;
            volume.value = LastVolume;
            // The volume bar's usable range is the width less 10, starting 5 units in from the
            // left, so the value is (x - 5)/(width - 10) clamped to 0–1, times 100. The player
            // gets that value divided by 100.
            volume.onTouchBegin.Add((EventContext context) =>
            {
                InputEvent inputEvent = context.inputEvent;
                Vector2 pt = volume.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                float barLen = volume.width - 10; ;
                float percentage = Mathf.Clamp01((pt.x - 5) / barLen);
                volume.value = percentage * 100;
                context.CaptureTouch();
                if (videoPlayer != null)
                {
                    // Player volume before the change, as a 0–1 fraction; the release handler
                    // reports it times 100.
                    fromTemp = videoPlayer.volume;
                    videoPlayer.volume = (float)volume.value / 100;
                }
            });

            volume.onTouchMove.Add((EventContext context) =>
            {
                InputEvent inputEvent = context.inputEvent;
                Vector2 pt = volume.GlobalToLocal(new Vector2(inputEvent.x, inputEvent.y));
                float barLen = volume.width - 10; ;
                float percentage = Mathf.Clamp01((pt.x - 5) / barLen);
                volume.value = percentage * 100;
                if (videoPlayer != null)
                {
                    videoPlayer.volume = (float)volume.value / 100;
                }
            });
            // On release, values below 0.5 snap to 0 and the result is saved as LastVolume. Only
            // this path saves it, so the mute icon below can restore the last dragged level.
            volume.onTouchEnd.Add(() =>
            {
                if (volume.value < 0.5)
                {
                    volume.value = 0;
                }

                LastVolume = (int)volume.value;

                if (videoPlayer != null)
                {
                    videoPlayer.volume = (float)volume.value / 100;

                    var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                    param["diy_type"] = "volume";
                    param["from"] = (int)(fromTemp * 100);
                    param["to"] = (int)(videoPlayer.volume * 100);
                    mainProxy.TrackLearningContent("video_adjust", param);
                }
            });

            GObject vlbg = videoController.GetChildByPath("volumeController.icon");
            // Mute toggle: a near-zero volume is restored to the saved LastVolume, anything else
            // is set to 0.
            vlbg.onClick.Add(() =>
                {
                    if (volume.value < 0.5)
                    {
                        volume.value = LastVolume;
                    }
                    else
                    {
                        volume.value = 0;
                    }

                    if (videoPlayer != null)
                    {
                        fromTemp = videoPlayer.volume;
                        videoPlayer.volume = (float)volume.value / 100;

                        var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                        param["diy_type"] = "volume";
                        param["from"] = (int)(fromTemp * 100);
                        param["to"] = (int)(videoPlayer.volume * 100);
                        mainProxy.TrackLearningContent("video_adjust", param);
                    }
                });

            btnSkip = videoController.GetChild("btnSkip").asButton;
            btnSkip.onClick.Add(() =>
            {
                OnVideoFinish();
            });

            btnBack10Seconds = videoController.GetChild("btnBack10Seconds").asButton;
            btnBack10Seconds.onClick.Add(() =>
            {
                if (videoPlayer != null && videoPlayer.isPrepared)
                {
                    isSeeking = true;
                    // Back ten seconds, never below zero: at 7.5 s it seeks to 0, at 70 s to 60.
                    float seek = videoPlayer.time - 10f > 0 ? videoPlayer.time - 10 : 0;
                    fromTemp = (int)videoPlayer.time;
                    videoPlayer.time = seek;
                    // While paused, OnUpdate does not refresh the progress display, so the new
                    // position is drawn here.
                    if (isPlaying == false)
                    {
                        videoProgress.value = seek / totalLen * 100;
                        progressText.text = string.Format("{0:d2}:{1:d2}", (int)seek / 60, (int)seek % 60)
                                            + "/"
                                            + string.Format("{0:d2}:{1:d2}", (int)totalLen / 60, (int)totalLen % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)seek / 60, (int)seek % 60);
                    }

                    var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                    param["diy_type"] = "progress";
                    param["from"] = (double)fromTemp;
                    param["to"] = (int)videoPlayer.time;
                    mainProxy.TrackLearningContent("video_adjust", param);

                    // Also reported through the course learning proxy when both it and its
                    // LearningProxy exist.
                    var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    if (courseProxy != null && courseProxy.LearningProxy != null)
                    {
                        courseProxy.LearningProxy.TrackClassVideoBack(fromTemp, videoPlayer.time, videoPlayer.length);
                    }
                }
            });

            GButton btnAllTask = videoController.GetChild("btnAllTask").asButton;
            // Opening the task list pauses playback first; the popup is shown by ShowAllTask.
            btnAllTask.onClick.Add(() =>
            {
                videoPlayer.Pause();
                isPlaying = false;
                btnPlay.visible = !isPlaying;
                ShowAllTask();
                var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                mainProxy.TrackLearningContent("video_pause", param);
            });

            showRoutine = videoController.GetController("showRoutine");
            curRoutine = videoController.GetChild("routineList").asCom.GetController("curRoutine");
            btnRoutine = videoController.GetChild("btnRoutine").asButton;
            // Changing the routine rebuilds VideoUrl and prepares the new stream from the start.
            // Clearing isPrepared makes OnUpdate seek it back to lastCurrentLen once it plays.
            // Playback speed is set again from curRate.
            curRoutine.onChanged.Add(() =>
            {
                showRoutine.SetSelectedIndex(0);
                fromTemp = curRoutine.selectedIndex;
                btnRoutine.title = curRoutine.selectedPage;
                videoPlayer.url = VideoUrl;
                videoPlayer.Stop();
                isPrepared = false;
                videoPlayer.Prepare();
                // Rate pages map to speeds: 0 → 2.0, 1 → 1.5, 3 → 0.75, any other page (including
                // 2, the page OnRegister selects) → 1.0.
                if (curRate.selectedIndex == 0)
                {
                    videoPlayer.playbackSpeed = 2.0f;
                }
                else if (curRate.selectedIndex == 1)
                {
                    videoPlayer.playbackSpeed = 1.5f;
                }
                else if (curRate.selectedIndex == 3)
                {
                    videoPlayer.playbackSpeed = 0.75f;
                }
                else
                {
                    videoPlayer.playbackSpeed = 1.0f;
                }
                videoPlayer.Play();
                isPlaying = true;
                btnPlay.visible = !isPlaying;

                var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                param["diy_type"] = "source";
                param["from"] = (double)fromTemp;
                param["to"] = curRoutine.selectedIndex;
                mainProxy.TrackLearningContent("video_adjust", param);
            });
            showMenu = videoController.GetController("showMenu");
            curQuality = videoController.GetChild("qualityList").asCom.GetController("curQuality");
            // Quality page 0 is the default; on screens smaller than 1920×1080 in either dimension
            // page 1 is chosen instead. VideoUrl turns these into "-HD" or "-SD".
            curQuality.selectedIndex = 0;
            if (Screen.width < 1920 || Screen.height < 1080)
            {
                curQuality.selectedIndex = 1;
            }

            curRate = videoController.GetChild("rateList").asCom.GetController("curRate");
            btnQuality = videoController.GetChild("btnQuality").asButton;
            // showMenu page 1 opens the quality list; pressing again while it is open closes it
            // (page 0).
            btnQuality.onClick.Add(() =>
            {
                if (showMenu.selectedIndex != 1)
                {
                    showMenu.SetSelectedIndex(1);
                }
                else
                {
                    showMenu.SetSelectedIndex(0);
                }

                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy != null && courseProxy.LearningProxy != null)
                {
                    float cursec = (float)videoPlayer.time;
                    courseProxy.LearningProxy.TrackClassVideoDefinitionClick(cursec, cursec, totalLen);
                }
            });
            // Time and length are read before the stream is replaced, so the definition-select
            // report carries the position where the switch happened. As with a routine change,
            // OnUpdate later seeks the new stream back to lastCurrentLen.
            curQuality.onChanged.Add(() =>
            {
                float starttime = (float)videoPlayer.time;
                float totaltime = (float)videoPlayer.length;

                showMenu.SetSelectedIndex(0);
                fromTemp = curQuality.selectedIndex;
                btnQuality.title = curQuality.selectedPage;
                videoPlayer.url = VideoUrl;
                videoPlayer.Stop();
                isPrepared = false;
                videoPlayer.Prepare();
                videoPlayer.Play();
                isPlaying = true;
                btnPlay.visible = !isPlaying;

                var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                param["diy_type"] = "definition";
                param["from"] = (double)fromTemp;
                param["to"] = curQuality.selectedIndex;
                mainProxy.TrackLearningContent("video_adjust", param);

                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy != null && courseProxy.LearningProxy != null)
                {
                    courseProxy.LearningProxy.TrackClassVideoDefinitionSelect(starttime, totaltime, btnQuality.title);
                }
            });
            btnRate = videoController.GetChild("btnRate").asButton;
            // showMenu page 2 opens the rate list; pressing again while it is open closes it.
            btnRate.onClick.Add(() =>
            {
                if (showMenu.selectedIndex != 2)
                {
                    showMenu.SetSelectedIndex(2);
                }
                else
                {
                    showMenu.SetSelectedIndex(0);
                }
            });
            curRate.onChanged.Add(() =>
            {
                showMenu.SetSelectedIndex(0);
                btnRate.title = curRate.selectedPage;
                if (curRate.selectedIndex == 0)
                {
                    videoPlayer.playbackSpeed = 2.0f;
                }
                else if (curRate.selectedIndex == 1)
                {
                    videoPlayer.playbackSpeed = 1.5f;
                }
                else if (curRate.selectedIndex == 3)
                {
                    videoPlayer.playbackSpeed = 0.75f;
                }
                else
                {
                    videoPlayer.playbackSpeed = 1.0f;
                }
            });
            splitFlagList = videoController.GetChild("splitFlagList").asList;
            // The navigation, refresh and close buttons may be missing from the layout, so each is
            // looked up and wired only if present.
            if (videoController.GetChild("btnDaohang") != null) videoController.GetChild("btnDaohang").onClick.Add(() =>
            {
                videoPlayer.Pause();
                isPlaying = false;
                btnPlay.visible = !isPlaying;
                ShowAllTask();
                var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                mainProxy.TrackLearningContent("video_pause", param);
            });

            // Refresh asks the proxy to start the current chapter again through the
            // CMD_START_CHAPTER notification.
            if (videoController.GetChild("btnRefresh") != null) videoController.GetChild("btnRefresh").onClick.Add(() => mainProxy.SendNotification("CMD_START_CHAPTER", mainProxy.GetCurrentChapter()));
            if (videoController.GetChild("btnClose") != null) videoController.GetChild("btnClose").onClick.Add(ExitCourseAsync);

            loadingAnim = ViewComponent.GetChild("loadingAnim").asCom;
            errorInfo = ViewComponent.GetChild("errorInfo").asTextField;
        }

        //关闭课程
        private async void ExitCourseAsync()
        {

            // Asks for confirmation; a result of 1 goes ahead with leaving, and any other result
            // does nothing. After the tracking calls and the exit notification, it waits for the
            // "main" scene to load, then navigates back and clears the proxy's resource cache.
            var ret = await UIModule.MsgBox(I18NEx.Str("ExitClassroom"), I18NEx.Str("ExitClassroomMsg"), MsgBoxType.YesNoBtnType, "quitCourse", null);
            if (ret == 1)
            {
                mainProxy.TrackLeaveChapter();
                mainProxy.TrackExitClassRoom();
                VeryFacade.Instance.SendNotification("EXIT_SCRATCH_COURSE");
                await AppModule.ChangeSceneAsync("main");

                VeryFacade.Instance.NavigateBack();

                mainProxy.ClearResCache();
            }
        }
        /// <summary>
        /// Starts a new video from args[0], which must be a ChapterItemVideoInfo. All playback
        /// flags are reset first. The player callbacks are set before Prepare so no ready or error
        /// signal is missed. OnUpdate is subscribed last and stays subscribed until OnRemove.
        /// Without a video argument no player is set up, but the update handler is still added.
        /// </summary>
        public void OnRegister(object[] args)
        {
            videoInfo = null;
            if (args != null && args.Length > 0) videoInfo = args[0] as ChapterItemVideoInfo;
            isRollOver = true;
            hideControllerTime = 2f;
            totalLen = -1f;
            isSeeking = false;
            isVideoProgressHover = false;
            isPrepared = false;
            isExaming = false;
            captureKeyDown = true;
            // Focus is taken so the view's onKeyDown handler receives Space and the arrow keys.
            ViewComponent.RequestFocus();
            loaded = false;

            startTime = Time.realtimeSinceStartup;

            if (videoInfo != null)
            {
                lastCurrentLen = 0;
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                videoPlayer = VideoPlayerType.GetPlayer(video);
                if (videoController.GetChild("title") != null) videoController.GetChild("title").asTextField.text = videoInfo.name;
                if (videoPlayer != null)
                {
                    videoPlayer.url = VideoUrl;
                    videoProgress.value = 0;
                    progressText.text = "";
                    videoProgressLabel.text = "";
                    videoProgressCursorLabel.text = "";
                    videoPlayer.OnComplete = OnVideoFinish;
                    videoPlayer.OnErrorReceived = OnErrorReceived;
                    videoPlayer.OnSeekEnd = () =>
                    {
                        isSeeking = false;
                    };
                    videoPlayer.OnPlayPrepared = OnPlayPrepared;
                    videoPlayer.Prepare();
                    btnPlay.visible = false;
                    videoPlayer.volume = (float)volume.value / 100;
                    // isPlaying is set before preparation ends so the loading animation shows
                    // during the wait; it is the isPrepared check in OnUpdate that waits for the
                    // video to start.
                    isPlaying = true;
                }
                if (videoInfo.splitInfos != null)
                {
                    splitFlagList.RemoveChildrenToPool();
                }

                btnRoutine.title = curRoutine.selectedPage;
                // Page 2 is the 1.0 speed, so each new video starts at normal speed.
                curRate.SetSelectedIndex(2);

                btnQuality.title = curQuality.selectedPage;
                btnRate.title = curRate.selectedPage;

                showMenu.SetSelectedIndex(0);
                showRoutine.SetSelectedIndex(0);
            }

            AppModule.onLateUpdate += OnUpdate;
        }

        /// <summary>
        /// Must pair with OnRegister; the update handler is removed before the player is disposed.
        /// </summary>
        public void OnRemove()
        {
            AppModule.onLateUpdate -= OnUpdate;
            videoPlayer.Dispose();
        }

        /// <summary>
        /// Runs on every late update while registered. In order: it tracks the hover cursor,
        /// notices that playback has started, refreshes the progress bar, checks split points,
        /// shows or hides the idle controls, updates the loading animation and finally pumps the
        /// player.
        /// </summary>
        private void OnUpdate()
        {
            if (isVideoProgressHover)
            {
                Vector2 pt = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                // Moves of 1 unit or less are ignored, so the cursor label is not rebuilt on every
                // frame.
                if (Vector2.Distance(pt, lastVideoProgressHoverPos) > 1)
                {
                    lastVideoProgressHoverPos = pt;
                    videoProgressCursor.SetPosition(pt.x, 0, 0);

                    if (totalLen > 0)
                    {
                        float barLen = videoProgress.width - 30;
                        float percentage = Mathf.Clamp01(pt.x / barLen);
                        float currentLen = totalLen * percentage;
                        videoProgressCursorLabel.text = string.Format("{0:d2}:{1:d2}", (int)currentLen / 60, (int)currentLen % 60);
                    }
                }
            }

            if (videoPlayer == null) return;

            // The first frame with the player playing after a Prepare counts as the video being
            // ready; totalLen is only known from here on.
            if (!isPrepared && videoPlayer.IsPlaying)
            {
                isPrepared = true;
                totalLen = videoPlayer.length;

                var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                // Wait time in milliseconds since OnRegister; startTime is then reset so video_end
                // measures watch time from this moment.
                param["waiting_duration"] = (int)((Time.realtimeSinceStartup - startTime) * 1000);
                mainProxy.TrackLearningContent("video_load", param);
                startTime = Time.realtimeSinceStartup;
                var param1 = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                param1["diy_type"] = "auto";
                mainProxy.TrackLearningContent("video_play", param1);

                // A re-prepared stream starts near zero; if it differs from the last shown
                // position it is sought back there, e.g. from 0 to 95.4 after a quality switch.
                if (Mathf.Abs(lastCurrentLen - (float)videoPlayer.time) >= 0.001)
                {
                    isSeeking = true;
                    videoPlayer.time = lastCurrentLen;
                }
                else
                {
                    isPlaying = true;
                }

                splitFlagList.RemoveChildrenToPool();
                if (videoInfo.splitInfos != null)
                {
                    int startTime = 0;
                    splitController = new Controller[videoInfo.splitInfos.Count];
                    for (int i = 0; i < videoInfo.splitInfos.Count; i++)
                    {
                        SplitInfo splitInfo = videoInfo.splitInfos[i];
                        // splitInfo.second is in milliseconds and each marker's width is its share
                        // of the video since the previous split point. For a 600-wide list, a
                        // 300-second video and splits at 60000 and 150000, the widths are 120 and
                        // 180.
                        float width = splitFlagList.width * (splitInfo.second - startTime) * 0.001f / totalLen;
                        GComponent item = splitFlagList.AddItemFromPool().asCom;
                        item.width = width;
                        item.asLabel.title = splitInfo.index.ToString();
                        startTime = splitInfo.second;
                        var controller = item.GetController("finished");
                        controller.selectedIndex = splitInfo.finished ? 1 : 0;
                        splitController[i] = controller;
                    }
                }
            }

            if (isPrepared && isPlaying)
            {
                float length = videoPlayer.length;
                float currentLen = videoPlayer.time;
                // While dragging or seeking, the player's time may still be the old one, so the
                // display and lastCurrentLen keep their values until that ends.
                if (isDraging == false && isSeeking == false)
                {
                    lastCurrentLen = currentLen;
                    videoProgress.value = currentLen / length * 100.0f;
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)currentLen / 60, (int)currentLen % 60, (int)length / 60, (int)length % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)currentLen / 60, (int)currentLen % 60);
                }

                // Split points are compared in milliseconds, so the time is scaled by 1000.
                CheckSplitInfo((int)(currentLen * 1000));
            }

            if (isRollOver)
            {
                Vector2 touchPosition = Stage.inst.touchPosition;
                if (Vector2.Distance(touchPosition, lastTouchPosition) > 1)
                {
                    lastTouchPosition = Stage.inst.touchPosition;
                    hideControllerTime = 2f;
                    if (showController.selectedIndex == 0)
                    {
                        showController.SetSelectedIndex(1);
                        IMShowCtrl.SetSelectedIndex(0);
                    }
                }
            }

            if (hideControllerTime > 0)
            {
                // Counts down in real frame time; when it reaches zero the controls hide and the
                // IM page comes back.
                hideControllerTime -= Time.deltaTime;

                if (hideControllerTime <= 0)
                {
                    hideControllerTime = -1;
                    showController.SetSelectedIndex(0);
                    IMShowCtrl.SetSelectedIndex(1);
                }
            }

            // Spinner shows only while playback is wanted and the video is still loading or a seek
            // is pending.
            loadingAnim.visible = isPlaying && (!isPrepared || isSeeking);

            videoPlayer.Update();
        }

        /// <summary>
        /// The first error before anything loaded is reported as the chapter's load result, and
        /// later ones as chapter errors. Either way a play_error event with the player type and
        /// message is sent first.
        /// </summary>
        private void OnErrorReceived(string message, bool switchPlayer)
        {
            var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
            param["diy_type"] = videoPlayer.Type + ": " + message;
            mainProxy.TrackLearningContent("play_error", param);

            if (!loaded)
            {
                loaded = true;
                mainProxy.TrackTechKeyChapterLoad(20020, message, VideoUrl);
            }
            else
            {
                mainProxy.TrackTechKeyPointChapterError(20020, message, VideoUrl);
            }

        }
        /// <summary>
        /// Called by the player on completion and by the Skip button. It pins the time and labels
        /// to the end, stops the player and announces CMD_CHAPTER_COMPLETE. Clearing isPrepared
        /// means OnUpdate will treat any later playback as a fresh start.
        /// </summary>
        private void OnVideoFinish()
        {
            HotLog.Info(message: "OnVideoFinish");
            videoProgress.value = 100;
            videoPlayer.time = videoPlayer.length;
            // 置底数字不再显示时间，强制对齐成 总时间/总时间
            progressText.text = string.Format("{0:d2}:{1:d2}", (int)videoPlayer.length / 60, (int)videoPlayer.length % 60) 
                                + "/" 
                                + string.Format("{0:d2}:{1:d2}", (int)videoPlayer.length / 60, (int)videoPlayer.length % 60);
            videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)videoPlayer.length / 60, (int)videoPlayer.length % 60);
            videoPlayer.Stop();
            isPlaying = false;
            isPrepared = false;
            btnPlay.visible = !isPlaying;
            Facade.SendNotification("CMD_CHAPTER_COMPLETE");

            var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
            param["diy_type"] = "normal";
            param["watch_duration"] = (int)((Time.realtimeSinceStartup - startTime) * 1000);
            // Watch time comes from startTime, which was reset when playback began; the waiting
            // fields are always sent as 0.
            param["waiting_nums"] = 0;
            param["waiting_duration"] = 0;
            mainProxy.TrackLearningContent("video_end", param);
        }

        /// <summary>
        /// Playback starts automatically once the player is ready; the first ready signal also
        /// counts as the chapter's successful load, unless an error was recorded first.
        /// </summary>
        private void OnPlayPrepared()
        {
            videoPlayer.Play();
            if (!loaded)
            {
                loaded = true;
                mainProxy.TrackTechKeyChapterLoad(10000, "", VideoUrl);
            }
        }

        /// <summary>
        /// Does nothing until the player reports itself prepared; otherwise it flips between play
        /// and pause and sends the matching tracking event.
        /// </summary>
        private void PauseOrResume()
        {
            if (videoPlayer != null && videoPlayer.isPrepared)
            {
                if (isPlaying)
                {
                    videoPlayer.Pause();
                    isPlaying = false;
                    var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                    mainProxy.TrackLearningContent("video_pause", param);
                }
                else
                {
                    videoPlayer.Play();
                    isPlaying = true;
                    var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                    param["diy_type"] = "click";
                    mainProxy.TrackLearningContent("video_play", param);
                }
                btnPlay.visible = !isPlaying;
            }
        }

        /// <summary>
        /// Space toggles play. Left and right seek 5 seconds, clamped to 0 and to one second before
        /// the end: at 100 s in a 102-second video, right seeks to 101. They act only once the
        /// player is prepared.
        /// </summary>
        private void OnKeyDown(EventContext context)
        {
            if (!captureKeyDown) return;

            if (context.inputEvent.keyCode == KeyCode.Space)
            {
                PauseOrResume();
            }
            else if (context.inputEvent.keyCode == KeyCode.LeftArrow)
            {
                if (videoPlayer != null && videoPlayer.isPrepared)
                {
                    isSeeking = true;
                    float seek = videoPlayer.time - 5.0f > 0 ? videoPlayer.time - 5.0f : 0;
                    fromTemp = (int)videoPlayer.time;
                    videoPlayer.time = seek;
                    // A paused video gets no refresh from OnUpdate, so the new position is drawn
                    // here.
                    if (isPlaying == false)
                    {
                        videoProgress.value = seek / totalLen * 100;
                        progressText.text = string.Format("{0:d2}:{1:d2}", (int)seek / 60, (int)seek % 60)
                                            + "/"
                                            + string.Format("{0:d2}:{1:d2}", (int)totalLen / 60, (int)totalLen % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)seek / 60, (int)seek % 60);
                    }

                    var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                    param["diy_type"] = "progress";
                    param["from"] = (double)fromTemp;
                    param["to"] = (int)videoPlayer.time;
                    mainProxy.TrackLearningContent("video_adjust", param);
                }
            }
            else if (context.inputEvent.keyCode == KeyCode.RightArrow)
            {
                if (videoPlayer != null && videoPlayer.isPrepared)
                {
                    isSeeking = true;
                    float seek = videoPlayer.time + 5f < totalLen - 1 ? videoPlayer.time + 5f : totalLen - 1;
                    videoPlayer.time = seek;
                    if (isPlaying == false)
                    {
                        videoProgress.value = seek / totalLen * 100;
                        progressText.text = string.Format("{0:d2}:{1:d2}", (int)seek / 60, (int)seek % 60)
                                            + "/"
                                            + string.Format("{0:d2}:{1:d2}", (int)totalLen / 60, (int)totalLen % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)seek / 60, (int)seek % 60);
                    }

                    var param = mainProxy.FillVideoCommonParam(videoInfo, (int)videoPlayer.length, (int)videoPlayer.time);
                    param["diy_type"] = "progress";
                    param["from"] = (double)fromTemp;
                    param["to"] = (int)videoPlayer.time;
                    mainProxy.TrackLearningContent("video_adjust", param);
                }
            }
        }

        /// <summary>
        /// Key handling is off while the task popup is open and comes back when it closes. Focus is
        /// requested again so the view receives key events afterwards.
        /// </summary>
        private async void ShowAllTask()
        {
            captureKeyDown = false;
            await Facade.ShowWindowAsync("PopupTask.Scratch", null, true);
            captureKeyDown = true;
            ViewComponent.RequestFocus();
            mainProxy.TrackLearningContent("click_task_list");
        }

        public void HandleNotification(INotification notification)
        {
            string name = notification.Name;
        }

        /// <summary>
        /// Takes the first split in list order whose time (in milliseconds) has been reached and
        /// that is not finished yet. It pauses playback and starts the exam; isExaming blocks
        /// further checks until ExamAsync ends.
        /// </summary>
        private void CheckSplitInfo(int currentLen)
        {
            if (isExaming) return;
            int splitIndex = -1;
            if (videoInfo.splitInfos != null)
            {
                for (int i = 0; i < videoInfo.splitInfos.Count; i++)
                {
                    SplitInfo splitInfo = videoInfo.splitInfos[i];
                    if (!splitInfo.finished && currentLen >= splitInfo.second)
                    {
                        splitIndex = i;
                        break;
                    }
                }
            }

            if (splitIndex >= 0)
            {
                videoPlayer.Pause();
                isPlaying = false;
                isExaming = true;
                ExamAsync(splitIndex);
            }
        }

        /// <summary>
        /// The exam chapter comes from the first project entry of the split. A popup is shown only
        /// when that chapter's info is exam info. The split is marked finished whether or not a
        /// popup was shown, and even when an exception occurs, so the same split point cannot pause
        /// the video again. Playback then resumes and split checking is enabled again.
        /// </summary>
        private async void ExamAsync(int splitIndex)
        {
            try
            {
                int chapterId = videoInfo.splitInfos[splitIndex].splitProjectInfos[0].chapterId;
                Scratch2DProxy mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
                ChapterItem chapter = mainProxy.GetChapterById(chapterId);
                if (chapter != null && chapter.info is ChapterItemExamInfo)
                {
                    await Facade.ShowWindowAsync("PopupExam.Scratch", new object[] { chapter.info }, true);
                }

                videoInfo.splitInfos[splitIndex].finished = true;
                splitController[splitIndex].selectedIndex = 1;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                videoInfo.splitInfos[splitIndex].finished = true;
                splitController[splitIndex].selectedIndex = 1;
            }

            videoPlayer.Play();
            isPlaying = true;
            isExaming = false;
        }
    }
}
