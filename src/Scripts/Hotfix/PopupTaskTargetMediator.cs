/*
 * Shows a task popup built from a list of mixed elements. Registration drops extra audio and video
 * elements, sizes the content and passes the remaining pages to the base popup, then plays the
 * first audio element's URL through the shared audio player. The speaker button toggles that
 * audio. A per-frame Update drives the progress bar and stops playback when the course proxy
 * reports a locked screen, and an audio-stopped notification resets both. The begin button shrinks
 * and fades the popup toward the IDE's task button before hiding it, and hiding requests a Scratch
 * auto-run.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Scripts.Hotfix
{
    [VeryFS.Framework.Runtime.MVC.View("PopupTaskTextImg.Morton")]
    public class PopupTaskTargetMediator : PopupContentViewMediator
    {
        public override string MediatorName { get { return "PopupTaskTargetMediator"; } }

        /// <summary>
        /// Merged with ImgTxtMixViewControl's interests in ListNotificationInterests; every
        /// notification received is also forwarded to that control.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LEAVE_QUESTION",
            "EVT_AUDIO_STOPPED",
            "ESCAPEKEYDOWN",
            "EVT_AUDIO_PLAYED",
            "EVT_IDE_SHOW_MSG_BOX",
            "CMD_LOCK_SCREEN",
        };
        protected GComponent _mainView;

        protected AppProxy _appProxy;
        private AudioPlayer _audioPlayer;
        private Controller _speakerCtl;
        private Controller _audioCtl;
        /// <summary>
        /// Downloaded clip kept across speaker toggles so a replay skips the download; Update also
        /// needs its length to compute progress.
        /// </summary>
        private AudioClip _audioClip;

        /// <summary>
        /// URL of the first audio element, also passed as the sound name to Play, which is how
        /// HandleAudioStopped recognizes this popup's audio.
        /// </summary>
        private string _audioUrl;
        private GProgressBar _progressbar;
        private Proxies.CourseProxy _courseProxy;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, " OnCreate");
            base.OnCreate();
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            _mainView = Window.contentPane;

            _mainView.GetChild("btn_begin").asButton.onClick.Add(OnClickBegin);

            _speakerCtl = _mainView.GetController("speaker");
            _audioCtl = _mainView.GetController("audio");
            _progressbar = _mainView.GetChild("progress").asProgress;

            _contentCom.clipSoftness = Vector2.zero;
        }


        /// <summary>
        /// Expects args[0] as the title string and args[1] as a List&lt;MixElement&gt;; a missing
        /// or differently typed argument throws here.
        /// </summary>
        public override void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, " OnRegister");
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

            Facade.SendNotification("EVT_HIDE_PROMPT_VIEW");

            _progressbar.value = 0;

            // Restores opacity, position and scale, which the begin-button tween leaves faded,
            // moved and shrunk to zero, so a reopened popup appears normally.
            Window.contentPane.alpha = 1;
            Window.contentPane.position = Vector2.zero;
            Window.contentPane.scale = Vector2.one;

            _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;

            var title = (string)args[0];
            (_frame as GLabel).title = title;

            var pages = (List<MixElement>)args[1];
            // Filtering works on a copy, so the caller's list keeps its audio and duplicate video
            // elements.
            List<MixElement> pagesUse = new List<MixElement>();


            foreach (var item in pages)
            {
                pagesUse.Add(item);
            }

            MixElement tempAudioElement = null;
            MixElement tempVideoElement = null;

            var isOnlyHaveText = true;
            var isTextCenter = true;

            //去除重复
            for (int i = 0; i < pagesUse.Count; ++i)
            {
                // Every audio element is removed, with the first kept as the speaker source. The
                // first video stays and later ones are removed, and i-- revisits the index after a
                // removal. Example: [Txt, Audio, Video, Audio, Video] becomes [Txt, Video] with
                // the first Audio kept aside. The flags still see removed items, so an audio
                // element also clears isTextCenter.
                var item = pagesUse[i];
                if (item.infoType == EImgTxtElementType.Txt || item.infoType == EImgTxtElementType.Img)
                {
                    isOnlyHaveText = false;
                }
                else if (item.infoType == EImgTxtElementType.Audio)
                {
                    isOnlyHaveText = false;
                    if (tempAudioElement == null)
                        tempAudioElement = item;
                    pagesUse.RemoveAt(i);
                    i--;
                }
                else if (item.infoType == EImgTxtElementType.Video)
                {
                    if (tempVideoElement == null)
                    {
                        tempVideoElement = item;
                    }
                    else
                    {
                        pagesUse.RemoveAt(i);
                        i--;
                    }
                }
                if (!(item.infoType == EImgTxtElementType.Txt || item.infoType == EImgTxtElementType.Code))
                {
                    isTextCenter = false;
                }
            }

            // A video autoplays only when no Txt, Img or Audio element was seen, so code plus a
            // video starts the video at once.
            if (tempVideoElement != null)
            {
                if (isOnlyHaveText)
                {
                    tempVideoElement.autoPlay = true;
                }
                else
                {
                    tempVideoElement.autoPlay = false;
                }
            }

            // Audio controls start hidden and show only when an audio element with a non-empty URL
            // was found; playback then starts immediately through OnClickSpeaker.
            _audioCtl.SetSelectedPage("false");

            if (tempAudioElement != null)
            {
                _audioUrl = tempAudioElement.info;
                if (!string.IsNullOrEmpty(_audioUrl))
                {
                    _audioCtl.SetSelectedPage("true");
                    _mainView.GetChild("btn_speaker").onClick.Set(OnClickSpeaker);
                    OnClickSpeaker();
                }
                else
                {
                    _mainView.GetChild("btn_speaker").onClick.Clear();
                }
            }

            // The narrower width of 650 applies only when every element, removed ones included, is
            // Txt or Code; any other element gives 830.
            if (isTextCenter)
            {
                _contentCom.width = 650;
            }
            else
            {
                _contentCom.width = 830;
            }

            // The base receives only the filtered pages, and the image/text control is configured
            // after this call.
            base.OnRegister(new object[] { pagesUse });

            _imgTxtMixViewControl.IsImgShowMax = IsImgShowMax;
            _imgTxtMixViewControl.Init();

            // Removed in OnRemove; otherwise Update would keep running on a removed mediator.
            VeryFS.Framework.App.AppModule.onUpdate += Update;

            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupTaskTextImg.Morton", null);
        }
        /// <summary>
        /// Hides first, then requests the Scratch auto-run, whether hiding came from a
        /// notification, the begin button or the tween callback.
        /// </summary>
        protected override void Hide()
        {
            base.Hide();
            Facade.SendNotification("EVT_AUTO_RUN_SCRATCH", null, null);
        }

        private bool IsImgShowMax()
        {
            return true;
        }

        /// <summary>
        /// Toggles the speaker. From "off" it turns on and plays; from "on" it turns off, stops the
        /// player and zeroes progress. Any other page value plays without changing the page. A
        /// cached clip plays at once; otherwise the clip is downloaded first.
        /// </summary>
        private async void OnClickSpeaker()
        {
            if (_speakerCtl.selectedPage == "off")
            {
                _speakerCtl.SetSelectedPage("on");
            }
            else if (_speakerCtl.selectedPage == "on")
            {
                _speakerCtl.SetSelectedPage("off");

                _audioPlayer.Stop();
                _progressbar.value = 0;
                return;
            }

            if (string.IsNullOrEmpty(_audioUrl))
            {
                Debug.LogError("OnClickSpeaker invalid audio url");
                return;
            }

            if (_audioClip != null)
            {
                _audioPlayer.Play(_audioUrl, _audioClip, 0);
                return;
            }

            var audioClip = await WebRequestUtil.GetAudioClip(_audioUrl, UnityEngine.AudioType.MPEG, false, null, false);
            
            // The download is awaited, so its result is used only if the speaker is still on and
            // the popup still visible; otherwise it is dropped without caching.
            if (audioClip != null && _speakerCtl.selectedPage == "on" && Window.contentPane.visible)
            {
                _audioClip = audioClip;
                _audioPlayer?.Play(_audioUrl, audioClip, 0);
            }
        }

        private void HandleAudioStopped(string audioName)
        {
            // Notifications for other sounds are ignored, since the name is compared with this
            // popup's URL.
            if (_audioUrl == audioName)
            {
                _speakerCtl.SetSelectedPage("off");
                _progressbar.value = 0;
            }
        }

        public override string[] ListNotificationInterests()
        {
            List<string> list = new List<string>();
            list.AddRange(PopupTaskTargetMediator.notificationInterests);
            list.AddRange(ImgTxtMixViewControl.ListNotificationInterests);
            return list.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "EVENT_LEAVE_QUESTION":
                // IDE运行时,用户点击返回，弹出了结束运行的弹窗，点击确认的时候,该框自然消失
                case "ESCAPEKEYDOWN":
                // 测试课.解决题目的时候按 Esc 退出
                case "EVT_IDE_SHOW_MSG_BOX":
                // IDE运行时, 该弹窗不应当显示
                    this.Hide();
                    break;

                case "EVT_AUDIO_STOPPED":
                    HandleAudioStopped((string)notification.Body);
                    break;
                default:
                    break;
            }

            // Forwarded after local handling, including notifications this popup already acted on.
            _imgTxtMixViewControl?.HandleNotification(notification);
        }


        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, " OnRemove");

            VeryFS.Framework.App.AppModule.onUpdate -= Update;
            base.OnRemove();

           
            // Reset so that the next registration's OnClickSpeaker sees "off" and starts playback.
            _speakerCtl.SetSelectedPage("off");
            if (_audioPlayer != null)
            {
                _audioPlayer.StopSound(_audioUrl);
            }

            // The clip was downloaded by this popup and is destroyed with it.
            if (_audioClip != null)
                UnityEngine.Object.Destroy(_audioClip);
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_HIDE", "PopupTaskTextImg.Morton", null);

        }

        /// <summary>
        /// Runs every frame while registered. Progress is a percentage: 3 s into a 12 s clip gives
        /// 3 / 12 * 100 = 25. If the screen is locked during playback, OnClickSpeaker is called
        /// with the speaker "on", which turns it off and stops the audio.
        /// </summary>
        private void Update()
        {
            if (_audioClip != null && _audioPlayer.IsPlaying)
            {
                _progressbar.value = _audioPlayer.time / _audioClip.length * 100f;
                if (_courseProxy.lockScreenData.LockScreen)
                {
                    OnClickSpeaker();
                }
            }
        }

        /// <summary>
        /// If the IDE mediator is present, the popup fades, shrinks to zero and moves toward its
        /// task button over 0.25 s, hiding when the move finishes. Otherwise, or if any step
        /// throws, it hides at once.
        /// </summary>
        private void OnClickBegin()
        {
            HotLog.LogTrack(MediatorName, "OnClickBegin");
            try
            {
                var popupIDEMediator = Facade.RetrieveMediator("PopupScratch2DMorton");
                if (popupIDEMediator is Scripts.Hotfix.PopupScratch2DMorton)
                {
                    var popupIDE = popupIDEMediator as Scripts.Hotfix.PopupScratch2DMorton;

                    var finishBtn = popupIDE.IDEViewController.ButtonTask;

                    // Targets a point a quarter into the button: an 80×40 button gives an offset
                    // of (20, 10) from its top-left, which is converted to global coordinates and
                    // then into the content pane's local coordinates.
                    Vector2 curBtnPos = finishBtn.LocalToGlobal(Vector2.zero + new Vector2(finishBtn.width/4f, finishBtn.height/4f));
                    var targetPos = Window.contentPane.GlobalToLocal(curBtnPos);
                    Window.contentPane.TweenFade(0, 0.25f).SetEase(EaseType.Linear);
                    Window.contentPane.TweenScale(Vector2.zero, 0.25f).SetEase(EaseType.Linear);
                    Window.contentPane.TweenMove(targetPos,0.25f).SetEase(EaseType.Linear).OnComplete(OnHideTweenCallback);

                }
                else
                {
                    this.Hide();
                }

            }
            catch (Exception ex)
            {
                HotLog.LogTrackError(MediatorName, "OnClickBegin exception:" + ex.ToString());
                this.Hide();
            }
        }


        private void OnHideTweenCallback()
        {
            this.Hide();
        }
    }
}
