/*
 * Runs a popup video player: it binds FairyGUI controls to a Unity VideoPlayer and keeps the
 * progress bar, time labels, volume, speed, quality and source choice in step with playback.
 * OnCreate looks up the controls and attaches their handlers once. OnRegister takes a
 * ChapterItemVideoInfo from its arguments, gets a player, starts playback and hooks OnUpdate to
 * AppModule.onLateUpdate. OnUpdate runs each frame and handles first-frame preparation, progress
 * display, the hover cursor and auto-hiding the controls. Shared flags (isPrepared, isSeeking,
 * isDraging, isPlayEnd, isPlaying) and lastCurrentLen, which acts as the resume position,
 * coordinate all of these, and OnRemove unhooks everything and releases the player.
 */
using UnityEngine;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Framework.Utility;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using UnityEngine.Video;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The UI handlers bound in OnCreate and the per-frame OnUpdate read and write the same fields,
    /// so the state below is shared by all of them.
    /// </summary>
    [View("PopupVideoPlayer.Scratch")]
    public class PopupVideoPlayerMediator : VeryMediator
    {
        /// <summary>
        /// An empty array, so this mediator subscribes to no notifications.
        /// </summary>
        static readonly string[] notificationInterests = new string[0];

        /// <summary>
        /// Set from the first OnRegister argument; when it is null, no player is fetched and
        /// nothing plays.
        /// </summary>
        private ChapterItemVideoInfo videoInfo;

        private GLoader video;
        private GComponent videoController;
        private GButton btnPlay;
        private VideoPlayer videoPlayer;
        private GSlider videoProgress;
        private GTextField progressText;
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

        private Controller fullscreen;
        /// <summary>
        /// Index 1 shows the overlay controls and index 0 hides them; the roll-over handlers and
        /// OnUpdate switch it.
        /// </summary>
        private Controller showController;
        private Controller videoProgressHover;
        private Controller videoProgressShowLabel;

        /// <summary>
        /// Seconds left before the controls hide; -1 means no countdown is running.
        /// </summary>
        private float hideControllerTime = -1;
        private bool isRollOver = false;
        /// <summary>
        /// Set by OnVideoFinish. While it is true the player is stopped, so seek actions store the
        /// target in lastCurrentLen instead of seeking, and OnUpdate skips its playback work.
        /// </summary>
        private bool isPlayEnd = false;
        /// <summary>
        /// Raised just before videoPlayer.time is assigned and cleared in OnSeekCompleted, so the
        /// slider is not redrawn from a stale time while a seek is pending.
        /// </summary>
        private bool isSeeking = false;
        private bool isVideoProgressHover = false;
        /// <summary>
        /// False until OnUpdate first sees the player playing after Play is called; it is reset
        /// whenever the URL changes or playback ends.
        /// </summary>
        private bool isPrepared = false;
        private bool isPlaying = false;
        /// <summary>
        /// Last known playback position in seconds, and the position OnUpdate seeks back to once
        /// the player is prepared again.
        /// </summary>
        private double lastCurrentLen = 0f;
        /// <summary>
        /// Stays -1 until the first prepare reads the length; the seek, pause and key handlers do
        /// nothing while it is not positive.
        /// </summary>
        private double totalLen = -1;
        private bool isDraging = false;

        private Vector2 lastTouchPosition;
        private Vector2 lastVideoProgressHoverPos;

        private Scratch2DProxy mainProxy;
        private double fromTemp;
        public override string MediatorName => nameof(PopupVideoPlayerMediator);

        /// <summary>
        /// Chooses aliUrl when the routine index is 0 and qiniuUrl otherwise, then applies the
        /// quality suffix.
        /// </summary>
        private string VideoUrl
        {
            get
            {
                string res = "";
                if(videoInfo != null)
                {
                    res = curRoutine.selectedIndex == 0 ? videoInfo.aliUrl : videoInfo.qiniuUrl;
                }
                // A non-zero quality index inserts a tag before the last four characters, which
                // this code assumes are the extension, e.g. "a/b.mp4" at index 1 becomes
                // "a/b-SD.mp4" and at index 2 becomes "a/b-LD.mp4".
                if(curQuality.selectedIndex > 0)
                {
                    string suffix = res.Substring(res.Length - 4);
                    res = res.Substring(0, res.Length - 4);
                    res += (curQuality.selectedIndex == 1 ? "-SD" : "-LD") + suffix;
                }
                return WebAPI.AddHttpPrefix(res);
            }
        }
        /// <summary>
        /// Volume from 0 to 100 kept in PlayerPrefs; it returns 100 when nothing has been saved
        /// yet.
        /// </summary>
        private int LastVolume
        {
            get
            {
                if(PlayerPrefs.HasKey("COURSE_PLAYER_VOLUME"))
                {
                    return PlayerPrefs.GetInt("COURSE_PLAYER_VOLUME", 100);
                }
                else return 100;
            }
            set
            {
                PlayerPrefs.SetInt("COURSE_PLAYER_VOLUME", value);
            }
        }

        /// <summary>
        /// Runs the one-time wiring; OnRegister later depends on the fields bound here, such as
        /// showController, volume and the routine, quality and rate controllers.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.Trace("{0}.OnCreate()", MediatorName);

            ViewComponent.MakeFullScreen();

            mainProxy = (Scratch2DProxy)VeryFacade.Instance.RetrieveProxy(nameof(Scratch2DProxy));

            var container = ViewComponent.GetChildAt(0) as GComponent;
            var player = container.GetChild("player").asCom;
            // Entering the player shows the controls and starts the two-second hide countdown;
            // OnUpdate restarts that countdown whenever the pointer moves.
            player.onRollOver.Add(() =>
            {
                isRollOver = true;
                lastTouchPosition = Stage.inst.touchPosition;
                hideControllerTime = 2f;
                if(showController.selectedIndex == 0) showController.SetSelectedIndex(1);
            });
            player.onRollOut.Add(() =>
            {
                isRollOver = false;
            });
            // Keyboard input reaches OnKeyDown only while the view has focus, which OnRegister
            // requests.
            ViewComponent.onKeyDown.Add(OnKeyDown);

            fullscreen = container.GetController("fullscreen");
            showController = player.GetController("showController");
            video = player.GetChild("videoPlayer").asLoader;

            videoController = player.GetChild("videoController").asCom;
            var pause = videoController.GetChild("pause");
            pause.onClick.Add(PauseOrResume);
            btnPlay = player.GetChild("btnPlay").asButton;
            title = videoController.GetChild("title")?.asTextField;
            progressText = videoController.GetChild("progressText").asTextField;
            videoProgress = videoController.GetChild("videoProgress").asSlider;
            // Maps the pointer x onto the slider's usable width (width minus 30) and clamps it;
            // with width 330 and x 150 this gives 150/300 = 0.5, so the value is 50.
            videoProgress.onTouchBegin.Add((context) =>
            {
                isDraging = true;
                fromTemp = videoPlayer.time;
                var evt = context.inputEvent;
                var pos = videoProgress.GlobalToLocal(new Vector2(evt.x, evt.y));
                float total = videoProgress.width - 30;
                float curr = Mathf.Clamp01((float)(pos.x / total));
                videoProgress.value = curr * 100;
                // Capturing the touch keeps move and end events coming to the slider even if the
                // pointer leaves it during the drag.
                context.CaptureTouch();

                // Only the labels change while dragging; the actual seek waits for touch end. With
                // totalLen 600 and value 50 the text reads "05:00/10:00".
                if(totalLen > 0)
                {
                    double current = totalLen * videoProgress.value * 0.01f;
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)current / 60, (int)current % 60, (int)totalLen / 60, (int)totalLen % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)current / 60, (int)current % 60);
                }
            });
            videoProgress.onTouchMove.Add((context) =>
            {
                var evt = context.inputEvent;
                var pos = videoProgress.GlobalToLocal(new Vector2(evt.x, evt.y));
                float total = videoProgress.width - 30;
                float curr = Mathf.Clamp01((float)(pos.x / total));
                videoProgress.value = curr * 100;

                if(totalLen > 0)
                {
                    double current = totalLen * videoProgress.value * 0.01f;
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)current / 60, (int)current % 60, (int)totalLen / 60, (int)totalLen % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)current / 60, (int)current % 60);
                }
            });
            // Releasing the drag commits the slider position as a seek.
            videoProgress.onTouchEnd.Add((context) =>
            {
                isDraging = false;
                if(videoPlayer != null && totalLen > 0)
                {
                    // After the video ends the player is stopped, so the target is only stored in
                    // lastCurrentLen and is applied by OnUpdate's prepare step once playback
                    // resumes.
                    if(isPlayEnd)
                    {
                        isPlayEnd = false;
                        lastCurrentLen = totalLen * videoProgress.value * 0.01f;
                        progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)lastCurrentLen / 60, (int)lastCurrentLen % 60, (int)totalLen / 60, (int)totalLen % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)lastCurrentLen / 60, (int)lastCurrentLen % 60);
                    }
                    else
                    {
                        var len = videoPlayer.length;
                        var current = videoPlayer.time;
                        var dest = len * videoProgress.value * 0.01f;
                        // The flag holds the slider in place until seekCompleted fires.
                        isSeeking = true;
                        videoPlayer.time = dest;
                    }
                }
            });
            videoProgressHover = videoProgress.GetController("hover");
            videoProgressCursor = videoProgress.GetChild("cursor").asCom;
            videoProgressCursorLabel = videoProgressCursor.GetChild("label").asTextField;
            var label = videoProgress.GetChild("p").asCom;
            videoProgressLabel = label.GetChild("label").asTextField;
            videoProgressShowLabel = label.GetController("showLabel");
            // The hover cursor follows the pointer along the bar and shows the time under it;
            // OnUpdate keeps it moving while the hover lasts.
            videoProgress.onRollOver.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(1);
                videoProgressShowLabel.SetSelectedIndex(1);
                isVideoProgressHover = true;
                lastVideoProgressHoverPos = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                videoProgressCursor.SetPosition(lastVideoProgressHoverPos.x, 0, 0);

                if(totalLen > 0)
                {
                    float total = videoProgress.width - 30;
                    float curr = Mathf.Clamp01((float)(lastVideoProgressHoverPos.x / total));
                    double current = totalLen * curr;
                    videoProgressCursorLabel.text = string.Format("{0:d2}:{1:d2}", (int)current / 60, (int)current % 60);
                }
            });
            videoProgress.onRollOut.Add(() =>
            {
                videoProgressHover.SetSelectedIndex(0);
                videoProgressShowLabel.SetSelectedIndex(0);
                isVideoProgressHover = false;
            });

            // Starts from the saved volume, so the level carries over between popups.
            volume = videoController.GetChildByPath("volumeController.volumeBar").asSlider;
            volume.value = LastVolume;
            volume.onTouchBegin.Add((context) =>
            {
                var evt = context.inputEvent;
                var pos = volume.GlobalToLocal(new Vector2(evt.x, evt.y));
                float total = volume.width - 10;
                // Uses a 5-unit inset on each side; with width 110 and x 55 the result is
                // (55-5)/100 = 0.5, giving volume 50, which is applied to audio track 0 as 0.5.
                float curr = Mathf.Clamp01((float)((pos.x - 5) / total));
                volume.value = curr * 100;
                context.CaptureTouch();

                if(videoPlayer != null)
                {
                    videoPlayer.SetDirectAudioVolume(0, (float)volume.value/100f);
                }
            });
            volume.onTouchMove.Add((context) =>
            {
                var evt = context.inputEvent;
                var pos = volume.GlobalToLocal(new Vector2(evt.x, evt.y));
                float total = volume.width - 10;
                float curr = Mathf.Clamp01((float)((pos.x - 5) / total));
                volume.value = curr * 100;

                if(videoPlayer != null)
                {
                    videoPlayer.SetDirectAudioVolume(0, (float)volume.value/100f);
                }
            });
            // Values below 0.5 snap to mute without overwriting the saved level, so clicking the
            // icon can still restore it; any other value is saved as an int.
            volume.onTouchEnd.Add(()=>
            {
                if(volume.value < 0.5f)
                {
                    volume.value = 0;
                    if(videoPlayer != null)
                    {
                        videoPlayer.SetDirectAudioVolume(0, (float)volume.value/100f);
                    }
                }
                else
                {
                    LastVolume = (int)volume.value;
                }
            });
            var icon = videoController.GetChildByPath("volumeController.icon");
            // Toggles mute: from silence it restores LastVolume, and otherwise it sets 0 while
            // keeping the saved level.
            icon.onClick.Add(() =>
            {
                if(volume.value < 0.5f)
                {
                    volume.value = LastVolume;
                }
                else
                {
                    volume.value = 0;
                }
                if(videoPlayer != null)
                {
                    videoPlayer.SetDirectAudioVolume(0, (float)volume.value/100f);
                }
            });

            btnBack10Seconds = videoController.GetChild("btnBack10Seconds").asButton;
            // Jumps back 10 seconds, floored at 0; it needs a player and a known length.
            btnBack10Seconds.onClick.Add(() =>
            {
                if(videoPlayer != null && totalLen > 0)
                {
                    float fromModuleTime = (float)videoPlayer.time;
                    double dest = 0;
                    // If the video has ended, the target becomes the resume position, e.g.
                    // totalLen 125 gives 115, and it is applied when play resumes.
                    if(isPlayEnd)
                    {
                        isPlayEnd = false;
                        lastCurrentLen = totalLen - 10 > 0 ? totalLen - 10 : 0;
                        dest = lastCurrentLen;
                    }
                    else
                    {
                        isSeeking = true;
                        dest = videoPlayer.time - 10 > 0 ? videoPlayer.time - 10 : 0;
                        videoPlayer.time = dest;
                    }
                    // When paused, OnUpdate does not refresh the bar, so the labels are set here
                    // directly.
                    if(!isPlaying)
                    {
                        videoProgress.value = dest / totalLen * 100f;
                        progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)dest / 60, (int)dest % 60, (int)totalLen / 60, (int)totalLen % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)dest / 60, (int)dest % 60);
                    }
                    // Reports the jump to CourseProxy's LearningProxy when both are present,
                    // passing start, destination and length.
                    var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                    if(proxy is not null && (proxy.LearningProxy != null))
                    {
                        proxy.LearningProxy.TrackClassVideoBack(fromModuleTime, (float)dest, (float)totalLen);
                    }
                }
            });

            showRoutine = videoController.GetController("showRoutine");
            curRoutine = videoController.GetChild("routineList").asCom.GetController("curRoutine");
            btnRoutine = videoController.GetChild("btnRoutine").asButton;
            // Switching the source reloads the URL; Stop then Play with isPrepared cleared makes
            // OnUpdate seek back to lastCurrentLen, so playback continues where it was.
            curRoutine.onChanged.Add(() =>
            {
                showRoutine.SetSelectedIndex(0);
                btnRoutine.title = curRoutine.selectedPage;
                videoPlayer.url = VideoUrl;
                videoPlayer.Stop();
                isPrepared = false;
                videoPlayer.Play();
                isPlaying = true;
                btnPlay.visible = !isPlaying;
            });

            showMenu = videoController.GetController("showMenu");
            curQuality = videoController.GetChild("qualityList").asCom.GetController("curQuality");
            curRate = videoController.GetChild("rateList").asCom.GetController("curRate");
            btnQuality = videoController.GetChild("btnQuality").asButton;
            // The quality and rate buttons share showMenu: index 1 is the quality list, 2 is the
            // rate list, 0 closes both, and pressing a button again closes its own list.
            btnQuality.onClick.Add(() =>
            {
                if(showMenu.selectedIndex != 1)
                {
                    showMenu.SetSelectedIndex(1);
                }
                else
                {
                    showMenu.SetSelectedIndex(0);
                }
                var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
                if(proxy is not null && (proxy.LearningProxy != null))
                {
                    float localmodulePosistion =(float)videoPlayer.time;
                    proxy.LearningProxy.TrackClassVideoDefinitionClick(localmodulePosistion, localmodulePosistion, (float)totalLen);
                }
            });
            curQuality.onChanged.Add(() =>
            {
                // Position and duration are read before the URL changes so the tracking call
                // reports the values from before the switch.
                float modulePosition = (float)videoPlayer.time;
                float duration = (float)videoPlayer.length;
                showMenu.SetSelectedIndex(0);
                btnQuality.title = curQuality.selectedPage;
                videoPlayer.url = VideoUrl;
                videoPlayer.Stop();
                isPrepared = false;
                videoPlayer.Play();
                isPlaying = true;
                btnPlay.visible = !isPlaying;
                var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
        
                if(proxy is not null && (proxy.LearningProxy != null))
                {
                    proxy.LearningProxy.TrackClassVideoDefinitionSelect(modulePosition, duration, btnQuality.title);
                }
            });
            btnRate = videoController.GetChild("btnRate").asButton;
            btnRate.onClick.Add(() =>
            {
                if(showMenu.selectedIndex != 2)
                {
                    showMenu.SetSelectedIndex(2);
                }
                else
                {
                    showMenu.SetSelectedIndex(0);
                }
            });
            // Index 0 is 2x, 1 is 1.5x and 3 is 0.75x; every other index, including the 2 that
            // OnRegister selects, plays at normal speed.
            curRate.onChanged.Add(() =>
            {
                showMenu.SetSelectedIndex(0);
                btnRate.title = curRate.selectedPage;
                if(curRate.selectedIndex == 0)
                {
                    videoPlayer.playbackSpeed = 2f;
                }
                else if(curRate.selectedIndex == 1)
                {
                    videoPlayer.playbackSpeed = 1.5f;
                }
                else if(curRate.selectedIndex == 3)
                {
                    videoPlayer.playbackSpeed = 0.75f;
                }
                else
                {
                    videoPlayer.playbackSpeed = 1f;
                }
            });

            // Puts the controller skin into its popup state.
            Controller isPopup = videoController.GetController("isPopup");
            isPopup.SetSelectedIndex(1);
            Controller fs = videoController.GetController("fullscreen");
            // Mirrors the controller's fullscreen toggle onto the container's controller of the
            // same name.
            fs.onChanged.Add(() =>
            {
                fullscreen.SetSelectedIndex(fs.selectedIndex);
            });

            var close = videoController.GetChild("btnClose").asButton;
            // Records the close action through the main proxy and then hides the popup window.
            close.onClick.Add(() =>
            {
                mainProxy.TrackLearningContent("close_video_pop_window");
                (this.ViewComponent as PopupWindow).Hide();
            });
        }

        /// <summary>
        /// Runs on each registration: it resets the playback flags, takes the video info, starts
        /// playback and starts per-frame updates.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            videoInfo = null;
            if(args != null && args.Length > 0) videoInfo = args[0] as ChapterItemVideoInfo;

            // Clears the state left from any earlier video; totalLen goes back to -1 so the
            // controls stay inert until the new video is prepared.
            totalLen = -1;
            isRollOver = false;
            isPlayEnd = false;
            hideControllerTime = -1;
            isSeeking = false;
            isVideoProgressHover = false;
            isPrepared = false;
            ViewComponent.RequestFocus();
            showController.SetSelectedIndex(0);

            if(videoInfo != null)
            {
                lastCurrentLen = 0;
                
                // Asks for a player sized 1920x1080; if none comes back, only the titles and menus
                // below are set.
                videoPlayer = VideoPlayerManager.GetVideoPlayer(1920, 1080);
                if(title != null) title.text = videoInfo.name;
                if(videoPlayer != null)
                {
                    videoPlayer.url = VideoUrl;
                    // The player renders into its target texture, and wrapping that texture in an
                    // NTexture lets the loader display the frames.
                    video.texture = new NTexture(videoPlayer.targetTexture);
                    videoProgress.value = 0;
                    progressText.text = "";
                    videoProgressLabel.text = "";
                    videoProgressCursorLabel.text = "";
                    // These handlers go on the pooled player here and are removed in OnRemove.
                    videoPlayer.loopPointReached += OnVideoFinish;
                    videoPlayer.seekCompleted += OnSeekCompleted;
                    videoPlayer.Play();
                    btnPlay.visible = false;
                    videoPlayer.SetDirectAudioVolume(0, (float)volume.value/100f);
                    isPlaying = true;
                }

                // Button titles are set from the pages currently selected in each list.
                btnRoutine.title = curRoutine.selectedPage;
                // Index 2 selects normal speed in the rate mapping.
                curRate.SetSelectedIndex(2);
                btnQuality.title = curQuality.selectedPage;
                btnRate.title = curRate.selectedPage;
                showMenu.SetSelectedIndex(0);
                showRoutine.SetSelectedIndex(0);
            }

            // Subscribes to the late update, which OnRemove undoes.
            AppModule.onLateUpdate += OnUpdate;
        }

        /// <summary>
        /// Unsubscribes in the reverse order of OnRegister and hands the player back to
        /// VideoPlayerManager, dropping the reference so later handlers see null.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", MediatorName);

            AppModule.onLateUpdate -= OnUpdate;
            if(videoPlayer != null)
            {
                videoPlayer.loopPointReached -= OnVideoFinish;
                videoPlayer.seekCompleted -= OnSeekCompleted;
                VideoPlayerManager.ReleaseVideoPlayer(videoPlayer);
                videoPlayer = null;
            }
        }

        /// <summary>
        /// Clears the flag so OnUpdate resumes moving the progress bar.
        /// </summary>
        private void OnSeekCompleted(VideoPlayer source)
        {
            isSeeking = false;
        }

        /// <summary>
        /// Per-frame driver: it moves the hover cursor, detects preparation, refreshes progress and
        /// runs the auto-hide countdown, in that order.
        /// </summary>
        private void OnUpdate()
        {
            // Moves the cursor only when the pointer has shifted more than 1 unit since the last
            // update.
            if(isVideoProgressHover)
            {
                var pos = videoProgress.GlobalToLocal(Stage.inst.touchPosition);
                if(Vector2.Distance(pos, lastVideoProgressHoverPos) > 1)
                {
                    lastVideoProgressHoverPos = pos;
                    videoProgressCursor.SetPosition(pos.x, 0, 0);
                    if(totalLen > 0)
                    {
                        float total = videoProgress.width - 30;
                        float curr = Mathf.Clamp01((float)(pos.x / total));
                        double current = totalLen * curr;
                        videoProgressCursorLabel.text = string.Format("{0:d2}:{1:d2}", (int)current / 60, (int)current % 60);
                    }
                }
            }

            // After the video ends, preparation, progress and auto-hide are skipped, so the
            // controls that OnVideoFinish showed stay visible.
            if(isPlayEnd) return;

            // The first frame the player reports playing marks it prepared and reads the real
            // length.
            if(!isPrepared && videoPlayer != null && videoPlayer.isPlaying)
            {
                isPrepared = true;
                totalLen = videoPlayer.length;
                // If the resume position differs from the player time by at least 1 ms, e.g. 42.5
                // s saved before a quality switch, it seeks there instead of starting from 0.
                if(Mathf.Abs((float)lastCurrentLen - (float)videoPlayer.time) >= 0.001f)
                {
                    isSeeking = true;
                    videoPlayer.time = lastCurrentLen;
                }
                else
                {
                    isPlaying = true;
                }
            }

            // Progress redraws only while prepared and playing.
            if(isPrepared && isPlaying)
            {
                var len = videoPlayer.length;
                var current = videoPlayer.time;

                // Drag and seek take priority over the live time, so the thumb does not jump back
                // under the finger or before a seek completes.
                if(!isDraging && !isSeeking)
                {
                    lastCurrentLen = current;
                    videoProgress.value = current / len * 100f;
                    // Minutes are not wrapped into hours: 3725 s shows as "62:05", and 75 s of 300
                    // s sets the value to 25.
                    progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)current / 60, (int)current % 60, (int)len / 60, (int)len % 60);
                    videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)current / 60, (int)current % 60);
                }
            }

            // Pointer movement of more than 1 unit over the player restarts the two-second hide
            // timer.
            if(isRollOver)
            {
                var newTouchPos = Stage.inst.touchPosition;
                if(Vector2.Distance(newTouchPos, lastTouchPosition) > 1)
                {
                    lastTouchPosition = Stage.inst.touchPosition;
                    hideControllerTime = 2f;
                    if(showController.selectedIndex == 0) showController.SetSelectedIndex(1);
                }
            }
            // Counts down by the frame time; once it reaches 0 or below, it goes back to -1 and
            // the controls hide.
            if(hideControllerTime > 0)
            {
                hideControllerTime -= Time.deltaTime;
                if(hideControllerTime <= 0)
                {
                    hideControllerTime = -1;
                    showController.SetSelectedIndex(0);
                }
            }
        }

        /// <summary>
        /// Pins the display to the full length, stops the player and leaves the play button and
        /// controls visible; PauseOrResume later restarts from 0.
        /// </summary>
        private void OnVideoFinish(VideoPlayer source)
        {
            HotLog.Info("OnVideoFinish");
            videoProgress.value = 100f;
            // Setting time to the length before Stop keeps the bar and labels at the end, e.g. 300
            // s shows "05:00/05:00".
            videoPlayer.time = videoPlayer.length;
            progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)videoPlayer.length / 60, (int)videoPlayer.length % 60, (int)videoPlayer.length / 60, (int)videoPlayer.length % 60);
            videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)videoPlayer.length / 60, (int)videoPlayer.length % 60);
            // Clearing isPrepared makes the next Play go through OnUpdate's prepare step again.
            videoPlayer.Stop();
            isPlayEnd = true;
            isPlaying = false;
            isPrepared = false;
            btnPlay.visible = true;
            showController.SetSelectedIndex(1);
        }
        /// <summary>
        /// Toggles pause; nothing happens until a length is known, so input before the first
        /// prepare is ignored.
        /// </summary>
        private void PauseOrResume()
        {
            if(videoPlayer != null && totalLen > 0)
            {
                if(isPlaying)
                {
                    videoPlayer.Pause();
                    isPlaying = false;
                }
                else
                {
                    // Resuming after the end rewinds both the player and the resume position to 0,
                    // so the prepare step does not seek elsewhere.
                    if(isPlayEnd)
                    {
                        isPlayEnd = false;
                        videoPlayer.time = 0;
                        lastCurrentLen = 0;
                    }
                    videoPlayer.Play();
                    isPlaying = true;
                }
                btnPlay.visible = !isPlaying;
            }
        }
        /// <summary>
        /// Space toggles pause, Left goes back 5 seconds and Right goes forward 5 seconds.
        /// </summary>
        private void OnKeyDown(EventContext context)
        {
            if(context.inputEvent.keyCode == KeyCode.Space)
            {
                PauseOrResume();
            }
            else if(context.inputEvent.keyCode == KeyCode.LeftArrow)
            {
                // Same flow as the 10-second button: floored at 0, stored as the resume position
                // after the end, and the labels are set directly when paused.
                if(videoPlayer != null && totalLen > 0)
                {
                    double dest = 0;
                    if(isPlayEnd)
                    {
                        isPlayEnd = false;
                        lastCurrentLen = totalLen - 5 > 0 ? totalLen - 5 : 0;
                        dest = lastCurrentLen;
                    }
                    else
                    {
                        isSeeking = true;
                        dest = videoPlayer.time - 5 > 0 ? videoPlayer.time - 5 : 0;
                        videoPlayer.time = dest;
                    }
                    if(!isPlaying)
                    {
                        videoProgress.value = dest / totalLen * 100f;
                        progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)dest / 60, (int)dest % 60, (int)totalLen / 60, (int)totalLen % 60);
                        videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)dest / 60, (int)dest % 60);
                    }
                }
            }
            else if(context.inputEvent.keyCode == KeyCode.RightArrow)
            {
                // Forward seeks are ignored after the end and are capped one second before the
                // end, e.g. at 297 s of 300 s the target is 299, not 302.
                if(videoPlayer != null && totalLen > 0)
                {
                    if(!isPlayEnd)
                    {
                        isSeeking = true;
                        var dest = videoPlayer.time + 5 < totalLen - 1 ? videoPlayer.time + 5 : totalLen - 1;
                        videoPlayer.time = dest;
                        if(!isPlaying)
                        {
                            videoProgress.value = dest / totalLen * 100f;
                            progressText.text = string.Format("{0:d2}:{1:d2}/{2:d2}:{3:d2}", (int)dest / 60, (int)dest % 60, (int)totalLen / 60, (int)totalLen % 60);
                            videoProgressLabel.text = string.Format("{0:d2}:{1:d2}", (int)dest / 60, (int)dest % 60);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the shared empty array.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Only traces the call, since no interests are listed.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
    }
}
