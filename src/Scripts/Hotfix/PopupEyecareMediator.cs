/*
 * Runs the eye-care break popup in three stages chosen by the "mode" controller: a cutscene
 * animation, then a video, then a 300-second countdown with a ball animation. OnRegister hooks
 * Update into AppModule.onUpdate, turns off the course player's activity check and starts the
 * cutscene. The cutscene's completion starts the video, the video's completion starts the
 * countdown, and Update ticks the countdown once per focused second until End. End, reached from
 * the countdown or the close button, sends tracking and then either hides the popup or, when a
 * chapter was passed in, moves to the next chapter or the home page. OnRemove restores the player
 * flag, unhooks Update and disposes the loaders and the video.
 */
using System;
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using PureMVC.Patterns.Facade;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
using EventContext = FairyGUI.EventContext;

namespace Scripts.Hotfix
{
    [View("PopupEyecareView.Common")]
    public class PopupEyecareMediator : VeryMediator
    {
        public override string MediatorName => nameof(PopupEyecareMediator);
        
        // UIElements
        private GLoader3D _cutsceneLoader;
        private GLoader3D _kickballLoader;
        private UISpineLoader _cutsceneSpine;
        private UISpineLoader _kickballSpine;
        private GComponent _videoPlayerCom;
        private VideoPlayerControl _videoPlayerControl;
        private Controller _modeCtl;
        
        private GProgressBar _dialPlate;
        /// <summary>
        /// Seconds counted so far in the countdown stage; the dial value and the remaining time are
        /// both derived from it and _totalTime.
        /// </summary>
        private int _countDownTime;
        /// <summary>
        /// Accumulates frame time; each time it reaches 1 a second is counted and 1 is subtracted,
        /// so the leftover fraction carries over to the next second.
        /// </summary>
        private float _oneSecond;
        /// <summary>
        /// Countdown length in seconds, set to 300 in OnVideoCompleted.
        /// </summary>
        private int _totalTime;
        private GTextField _timeText;
        
        private string _daojishiSound = "audio/daojishi10s.mp3";
        
        private float _chapterStartTime;
        /// <summary>
        /// The chapter this break follows, or null when the popup opens without one; End uses it to
        /// decide whether to move on to another chapter.
        /// </summary>
        private MortonUnitChapter _chapterData;

        private readonly string[] sNotificationInterests = new[]
        {
            AppEvent.EVT_HIDE_EYE_CARE_VIEW,
            AppEvent.APP_PAUSE,
           AppEvent.APP_RESUME,
           AppEvent.EVENT_MORTONG_SHUT_DOWN,
           AppEvent.CMD_LOCK_SCREEN,
           AppEvent.EVENT_CHANGE_SCENE,
        };

        private PopupWindow Window => ViewComponent as PopupWindow;
        const string EyeCareIDKey = "EyeCareID";

        /// <summary>
        /// Taken from args[1]; when true and a next chapter exists, the stage fades on entry and
        /// again in End.
        /// </summary>
        private bool _autoNext = false;

        /// <summary>
        /// True once End has started or the popup is removed. Update, the close button and the cutscene callback all stop
        /// acting after that.
        /// </summary>
        private bool _end = false;

        /// <summary>
        /// Picks the low or normal background texture by device memory and stores the controller
        /// and children the later stages use. The close button ends the break as manual unless End
        /// has already started.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate()");
            
            Window.onShowAnimation = pop =>
            {
            };

            (ViewComponent as GComponent).MakeFullScreen();
            
            GLoader bgLoader = (Window.contentPane.GetChild("bgLoader") as GLoader);
            if (DeviceInfo.LowMemoryDevice)
                bgLoader.url = $"texture/background/7_low.png";
            else
                bgLoader.url = $"texture/background/7.png";
            _modeCtl = Window.contentPane.GetController("mode");
            _videoPlayerCom = Window.contentPane.GetChild("videoPlayer") as GComponent;
            _cutsceneLoader = Window.contentPane.GetChild("cutsceneLoader") as GLoader3D;
            _kickballLoader = Window.contentPane.GetChild("kickballLoader") as GLoader3D;
            _dialPlate = Window.contentPane.GetChild("dialPlate") as GProgressBar;
            _timeText = _dialPlate.GetChild("title").asTextField;
            
            Window.contentPane.GetChild("btnClose").onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, $"click btnClose, end is {_end}");
                if(_end)
                    return;
                End(false);
            });
            

        }

        /// <summary>
        /// The player's NeedCheckActive value before this popup turned it off; OnRemove writes it
        /// back.
        /// </summary>
        private bool _prevCheckNoInput = false;
        private CourseProxy _courseProxy;
        /// <summary>
        /// args may hold an optional MortonUnitChapter at [0] and an optional bool auto-next flag
        /// at [1], and either may be missing. The chapter is marked finished here, when the break
        /// starts.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister()");
            // 防止保护眼睛游戏中有障碍物
            EyeProtection.Instance.EyeProtectonStatus = EEyeProtectonStatus.Show;
            var courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            if (courseProxy != null && courseProxy.Player != null)
            {
                _prevCheckNoInput = courseProxy.Player.NeedCheckActive;
                courseProxy.Player.NeedCheckActive = false;
            }
            // Kept in _courseProxy because Update reads it every frame.
            _courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME);
            if (_courseProxy != null && _courseProxy.LearningProxy != null)
            {
                _courseProxy.LearningProxy.TrackProtectEyesStart();
            }
            TimeUtil.NoInputStart();
            (ViewComponent as GComponent).onAddedToStage.Add(OnAddedToStage);
            _end = false;
            _chapterStartTime = TimeUtil.GetActiveTimeSecond();
            // Subscribed here; unsubscribed in OnRemove, or earlier by Update itself when the
            // countdown runs out.
            AppModule.onUpdate += Update;
            _countDownTime = 0;
            _oneSecond = 1;
            _chapterData = null;
            LoadSpine();
            _autoNext = false;
            if (args != null && args.Length > 0)
                _chapterData = (MortonUnitChapter)args[0];
            if (args != null && args.Length > 1)
                _autoNext = (bool)args[1];

            if (_chapterData != null)
            {
                _chapterData.finished = true;

                AppProxy appProxy = (AppProxy)Facade.RetrieveProxy(AppProxy.NAME);
                var unitCfg = appProxy.GetLearningUnit();
                var nextChapter = unitCfg?.detailInfo?.GetNextChapter(_chapterData.id);
                // Starts a stage fade on entry only when an auto-next chapter follows; End runs
                // the matching DoFade(true) before entering that chapter.
                if (nextChapter != null && _autoNext)
                {
                    AVGStage.Instance.DoFade(false, duration: 0.5f);
                }
            }
        }

        /// <summary>
        /// Undoes OnRegister: restores the player flag, ends the no-input span, unhooks Update,
        /// sets _end so pending callbacks stop, and frees the animations and the video.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");
            var courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            if (courseProxy != null && courseProxy.Player != null)
            {
                courseProxy.Player.NeedCheckActive = _prevCheckNoInput;
            }
            TimeUtil.NoInputEnd();
            (ViewComponent as GComponent).onAddedToStage.Remove(OnAddedToStage);
            base.OnRemove();
            AppModule.onUpdate -= Update;
            _end = true;
            _cutsceneSpine?.Dispose();
            _cutsceneSpine = null;
            _kickballSpine?.Dispose();
            _kickballSpine = null;
            _videoPlayerControl?.Dispose();
            _videoPlayerControl = null;

            EyeProtection.Instance.Reset();
            VeryFS.Framework.Runtime.AudioModule.StopSoundChannel(AudioChannel.Voice);
        }
        
        public override string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                // These close the popup without going through End, so no end tracking is sent.
                case AppEvent.EVT_HIDE_EYE_CARE_VIEW:
                case AppEvent.EVENT_CHANGE_SCENE:
                    Hide();
                    break;
                case AppEvent.APP_PAUSE:
                    // On iOS the video is not paused here on app pause, nor resumed on app resume.
                    if (UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer && _videoPlayerControl != null )
                        _videoPlayerControl.Pause();
                    break;
                case AppEvent.APP_RESUME:
                    if(UnityEngine.Application.platform != RuntimePlatform.IPhonePlayer && _videoPlayerControl != null)
                        _videoPlayerControl.Play();
                    break;
                case AppEvent.EVENT_MORTONG_SHUT_DOWN:
                    // A shutdown closes the popup only when no chapter is attached.
                    if (_chapterData == null)
                        Hide();
                    break;
                case AppEvent.CMD_LOCK_SCREEN:
                    HandleLockScreen();
                    break;
            }
        }

        /// <summary>
        /// Polls every 50 ms until the cutscene object exists, then hides the cloud popup, waits
        /// 500 ms, awaits the start sound and plays the cutscene once; its completion callback
        /// moves on to the video.
        /// </summary>
        private async void LoadSpine()
        {
            _modeCtl.SetSelectedPage("cutscene");
            if (_cutsceneSpine != null)
            {
                _cutsceneSpine.Dispose();
                _cutsceneSpine = null;
            }

            _cutsceneSpine = UISpineLoader.LoadSpine(_cutsceneLoader, "prefab/eff_huyan_cutscene.prefab", 1, null, true);

            while (_cutsceneLoader.wrapTarget == null)
            {
                await FSTask.Delay(50);
            }

            Facade.SendNotification(AppEvent.EVT_HIDE_CLOUD_POPUP_VIEW);
            await FSTask.Delay(500);
            await AudioUtil.PlaySound("audio/guard-start.mp3");

            var skeletonAnimCom = _cutsceneLoader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
            skeletonAnimCom.state.SetAnimation(0, "animation", false).Complete += OnCutsceneAnimationCompleted;
        }

        /// <summary>
        /// Waits 500 ms and stops if the break ended in the meantime, so a closed popup does not
        /// start a video.
        /// </summary>
        private async void OnCutsceneAnimationCompleted(Spine.TrackEntry trackEntry)
        {
            await FSTask.Delay(500);
            if(_end)
                return;
            _modeCtl.SetSelectedPage("video");
            AppProxy appProxy = (AppProxy)Facade.RetrieveProxy(AppProxy.NAME);
            // The per-user index cycles through 2 to 9 and then 1: a missing value reads as 1, so
            // the first video is 2, and after 9 comes 1.
            int lastVideoIndex = PlayerPrefs.GetInt($"{appProxy.UserId}_{EyeCareIDKey}", 1);
            if(lastVideoIndex < 9)
                lastVideoIndex += 1;
            else
                lastVideoIndex = 1;
            HotLog.LogTrack(MediatorName, "eye care video : " + lastVideoIndex);
            PlayerPrefs.SetInt($"{appProxy.UserId}_{EyeCareIDKey}", lastVideoIndex);
            // Example: index 3 plays videos/huyan/3.mp4 under the streaming assets path.
            string url = UnityEngine.Application.streamingAssetsPath + $"/videos/huyan/{lastVideoIndex}.mp4";
            _videoPlayerControl = new StaticVideoPlayerControl(_videoPlayerCom, url);
            _videoPlayerControl.OnComplete += OnVideoCompleted;
        }

        /// <summary>
        /// Frees the video and switches to the countdown, with _countDownTime at -1 and _oneSecond
        /// at 1, so the first Update tick brings the count to 0 and shows the full 05:00 at once.
        /// </summary>
        private void OnVideoCompleted()
        {
            _videoPlayerControl.Dispose();
            _videoPlayerControl = null;
            _modeCtl.SetSelectedPage("countdown");
            _oneSecond = 1;
            _countDownTime = -1;
            _totalTime = 300;

            if (_kickballSpine != null)
            {
                _kickballSpine.Dispose();
                _kickballSpine = null;
            }

            _kickballSpine = UISpineLoader.LoadSpine(_kickballLoader, "prefab/kickBall.prefab", 1, null, true);
        }

        /// <summary>
        /// Counts only while the app has focus, the countdown page shows and the break has not
        /// ended. Example: at _countDownTime 291 the text reads 00:09 and the countdown sound
        /// starts; at 300 Update unhooks itself and calls End.
        /// </summary>
        private void Update()
        {
            if (UnityEngine.Application.isFocused && _modeCtl.selectedPage == "countdown" && !_end)
            {
                _oneSecond += Time.deltaTime;
                if (_oneSecond >= 1)
                {
                    _oneSecond--;
                    _countDownTime++;
                    _dialPlate.value = _countDownTime * 100f / _totalTime;
                    _timeText.text = $"{((_totalTime - _countDownTime) / 60):D2}:{((_totalTime - _countDownTime) % 60):D2}";
                    if (_countDownTime >= _totalTime)
                    {
                        AppModule.onUpdate -= Update;
                        End();
                    }
                    if (_totalTime - _countDownTime == 9)
                    {
                        PlayCountDownSound();
                    }
                }
                
            }
           
            // Separately, while in the course scene with the screen lock on, a video that is
            // playing past 0.1 s is paused every frame; HandleLockScreen resumes it once the lock
            // clears.
            if (_courseProxy.IsInMorton && _courseProxy.lockScreenData.LockScreen && _videoPlayerControl != null)
            {
                if (_videoPlayerControl.VideoPlayer.time > 0.1f && _videoPlayerControl.VideoPlayer.IsPlaying)
                {
                    _videoPlayerControl.Pause();
                }
            }
        }

        /// <summary>
        /// isAuto is true when the countdown triggers End and false from the close button, and it
        /// only changes the tracking label. _end is set first so Update and the close button stop
        /// acting; then the popup stops background audio, pauses the video and waits for the
        /// transition texture and 100 ms.
        /// </summary>
        private async void End(bool isAuto = true)
        {
            CourseProxy _courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME);
            if (_courseProxy != null && _courseProxy.LearningProxy != null)
            {
                _courseProxy.LearningProxy.TrackProtectEyesEnd(isAuto ? "automatic" : "manual");
            }
            _end = true;
            AudioModule.StopSoundChannel(AudioChannel.Background);
            _videoPlayerControl?.Pause();
            if (AVGStage.Instance.SupportTransition)
            {
                await AVGStage.Instance.PrepareTexture4TransitionAsync("ContextNotReplaceable");
            }
            await FSTask.Delay(100);

            // When a chapter is attached, the non-universal path only sends EVT_EYE_CARE_END and
            // does not hide the popup here. The universal path hides the popup and enters the next
            // chapter, or goes to the home page when there is none.
            if (_chapterData != null)
            {
                if (!GlobalDefine.UseUniversal)
                {
                    Facade.SendNotification(AppEvent.EVT_EYE_CARE_END);
                }
                else
                {
                    AppProxy appProxy = (AppProxy)Facade.RetrieveProxy(AppProxy.NAME);
                    var unitCfg = appProxy.GetLearningUnit();
                    var nextChapter = unitCfg.detailInfo.GetNextChapter(_chapterData.id);
                    if(nextChapter != null && _autoNext)
                    {
                        await AVGStage.Instance.DoFade(true, "Eyecare", 0.5f);
                    }
                    Hide();
                    if (nextChapter != null)
                    {
                        LessonProxy lessonProxy = (LessonProxy)Facade.RetrieveProxy(LessonProxy.NAME);
                        lessonProxy.EnterChapter(unitCfg, nextChapter, _autoNext);
                    }
                    else
                    {
                        Facade.NavigateView("HomepageView.Universal");
                    }
                }
            }
            else
            {
                Hide();
            }
        }

        private void PlayCountDownSound()
        {
            AudioUtil.PlaySound(_daojishiSound);
        }
        
        private void OnAddedToStage()
        {
        }

        /// <summary>
        /// Resumes the video once the lock has been lifted; pausing during the lock is done in
        /// Update.
        /// </summary>
        public void HandleLockScreen()
        {
            var courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            if (!courseProxy.lockScreenData.LockScreen)
            {
                _videoPlayerControl?.Play();
            }
        }
        /// <summary>
        /// Resets eye protection before hiding; OnRemove also resets it.
        /// </summary>
        private void Hide()
        {
            EyeProtection.Instance.Reset();
            Window.Hide();
        }
    }
}
