/*
 * Builds a scrolling, vertically stacked view of mixed content entries (text, multi-style text,
 * code, images, audio and video) from a list of MixElement data, and sizes the view between a
 * minimum and a maximum height. Init creates and places every item; each image resizes its item
 * when its download arrives, and UpdateHeight then refits the view. The audio and video controls
 * it creates are kept so owners can pause, resume or stop them, and HandleNotification pauses
 * videos on app pause or audio events. Dispose comes last: it sets _disposed so late image
 * callbacks do nothing, then tears down controls and children.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Dravilix.Morton3D.Player
{
    public class QuestionImgTxtMixViewControl
    {
        private static string TAG = "QuestionImgTxtMixViewControl";
        /// <summary>
        /// Init copies this to View.minHeight.
        /// </summary>
        private int _minHeight;
        /// <summary>
        /// Caps View.height in Init and UpdateHeight; content beyond it scrolls.
        /// </summary>
        private int _maxHeight;
        private List<MixElement> _elementsData;
        private AudioPlayer _audioPlayer;
        /// <summary>
        /// Every created item as a GComponent, in data order.
        /// </summary>
        public List<GComponent> Elements = new List<GComponent>();
        /// <summary>
        /// When false, image loads no longer resize the view and the height set by Init stays.
        /// </summary>
        public bool EnableUpdateHeight = true; 
        public System.Action audioPlayCallback;
        public GComponent View { get; set; }
        /// <summary>
        /// Queried when an image finishes loading; true shows its zoom button, and a null delegate
        /// counts as false.
        /// </summary>
        public Func<bool> IsImgShowMax;
        /// <summary>
        /// A title equal to this string is treated as a blank line and shrunk to height 10.
        /// </summary>
        public static string HtmlWhiteConst = "[size=24][color=#000000]&nbsp; &nbsp;&nbsp;\n[/color][/size]";
        /// <summary>
        /// Task mode: videos become click-to-open placeholders and image zoom buttons stay hidden.
        /// </summary>
        private bool _isTask = false;
        /// <summary>
        /// Raised when a task video placeholder is clicked, after the video popup is requested.
        /// </summary>
        public Action TaskVideoClick;

        /// <summary>When set, every audio element starts playing on its own, not only those marked so.</summary>
        private bool _autoPlayAudio = false;

        public QuestionImgTxtMixViewControl(GComponent view, int minH, int maxH,
            List<MixElement> elementsData, AudioPlayer audioPlayer = null, bool isTask = false)
        {
            View = view;
            _minHeight = minH;
            _maxHeight = maxH;
            _elementsData = elementsData;
            _audioPlayer = audioPlayer;
            _isTask = isTask;
        }

        /// <summary>
        /// As the other constructor; with <paramref name="autoPlayAudio"/> every audio element
        /// starts playing on its own.
        /// </summary>
        public QuestionImgTxtMixViewControl(GComponent view, int minH, int maxH,
            List<MixElement> elementsData, AudioPlayer audioPlayer, bool autoPlayAudio, bool isTask = false)
            : this(view, minH, maxH, elementsData, audioPlayer, isTask)
        {
            _autoPlayAudio = autoPlayAudio;
        }

        /// <summary>
        /// Set by Dispose; image download callbacks that arrive later see it and return.
        /// </summary>
        private bool _disposed = false;

        public List<FairyGUI.GObject> TaskVideoControls => _taskVideoCtls;
        private List<AudioPlayerControl> _audioCtls = new List<AudioPlayerControl>();
        private List<VideoPlayerControl> _videoCtls = new List<VideoPlayerControl>();

        private List<GObject> _taskVideoCtls = new List<GObject>();
        /// <summary>
        /// The playState controller of the last audio element Init built, since each audio element
        /// overwrites it; the play and stop callbacks switch it to 1 and 0.
        /// </summary>
        public FairyGUI.Controller audioController;

        /// <summary>
        /// Builds one item per data entry and stacks them: each goes at bottomY, the next bottomY
        /// is its bottom plus 15, and a Top_Bottom relation ties it to the item before, so later
        /// items follow when an earlier one resizes. Example: a first item of height 100 sits at y
        /// 10 and the next at 125. Existing children are not removed first, so a second call
        /// appends another set.
        /// </summary>
        public void Init()
        {
            View.scrollPane.posY = 0;
            float bottomY = 10;
            GObject lastLayoutItem = null;
            View.minHeight = _minHeight;
            // Every image URL in data order, passed to the zoom popup together with the clicked
            // one so it can show the whole set.
            List<string> images=new List<string>();
            foreach(var item in _elementsData)
            {
                if(item.infoType==EImgTxtElementType.Img)
                {
                    images.Add(item.info);
                }
            }
            foreach (var oneInfo in _elementsData)
            {
                GObject item = null;
                switch (oneInfo.infoType)
                {
                    case EImgTxtElementType.Txt:
                        var txtInfo = (MixElementTxt)oneInfo;
                        item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Text");
                        View.AddChild(item);
                        item.width = View.width - 10;
                        // Size markup wraps the info; the colour markup added next wraps that, so
                        // colour ends up outermost.
                        item.asLabel.title = string.Format("[size={0}]", txtInfo.fontSize) + txtInfo.info + "[/size]";
                        if (txtInfo.showBg)
                        {
                            item.asCom.GetChild("bg").visible = true;
                        }
                        if (!string.IsNullOrEmpty(txtInfo.fontColor)) item.asLabel.title = "[color=" + txtInfo.fontColor + "]" + item.asLabel.title + "[/color]";
                        // 这样设置是做TXT的行间距
                        var textFormat = item.asLabel.GetTextField().textFormat;
                        textFormat.lineSpacing = 5;
                        item.asLabel.GetTextField().textFormat = textFormat;
                        //解决空行问题
                        if (item.asLabel.title == HtmlWhiteConst)
                        {
                            item.height = 10;
                        }
                        break;
                    // The subtype picks the template; the background-colour and plain-colour
                    // variants share one template and differ only in whether bg is shown, and both
                    // cap the title width at the view width minus 10.
                    case EImgTxtElementType.PythonMultiText:
                        var txtMultiTypeInfo = (MixElementMultiTypeText)oneInfo;
                        switch (txtMultiTypeInfo.eMultiTxtElementType)
                        {
                            case EMultiTxtElementType.HightLight:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_HightLight");
                                break;
                            case EMultiTxtElementType.BackgroundColorText:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_BgColor_item");
                                item.asCom.GetChild("bg").asGraph.visible = true;
                                item.asCom.GetChild("bg").asGraph.color = txtMultiTypeInfo.txtBgColor;
                                item.asCom.GetChild("title").maxWidth = (int)View.width - 10;
                                break;
                            case EMultiTxtElementType.ColorText:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_BgColor_item");
                                item.asCom.GetChild("bg").asGraph.visible = false;
                                item.asCom.GetChild("title").maxWidth = (int)View.width - 10;
                                break;
                            default:
                                break;
                        }
                        View.AddChild(item);
                        item.width = View.width - 10;
                        // A fontSize of 0 keeps the info's own size, with no size wrapper.
                        if (txtMultiTypeInfo.fontSize != 0)
                        {
                            item.asLabel.title = string.Format("[size={0}]", txtMultiTypeInfo.fontSize) + txtMultiTypeInfo.info + "[/size]";
                        }
                        else
                        {
                            item.asLabel.title = txtMultiTypeInfo.info;
                        }
                        if (!string.IsNullOrEmpty(txtMultiTypeInfo.fontColor)) item.asLabel.title = "[color=" + txtMultiTypeInfo.fontColor + "]" + item.asLabel.title + "[/color]";
                        // 这样设置是做TXT的行间距
                        var textFormat1 = item.asLabel.GetTextField().textFormat;
                        textFormat1.lineSpacing = 5;
                        item.asLabel.GetTextField().textFormat = textFormat1;
                        //解决空行问题
                        if (item.asLabel.title == HtmlWhiteConst)
                        {
                            item.height = 10;
                        }
                        break;
                    case EImgTxtElementType.Code:
                        var codeInfo = (MixElementCode)oneInfo;
                        item = UIPackage.CreateObjectFromURL("ui://Common/Element_Code");
                        View.AddChild(item);
                        item.width = View.width - 10;
                        item.asLabel.title = string.Format("[size={0}]", codeInfo.fontSize) + codeInfo.info + "[/size]";
                        if (!string.IsNullOrEmpty(codeInfo.fontColor)) item.asLabel.title = "[color=" + codeInfo.fontColor + "]" + item.asLabel.title + "[/color]";
                        // The copy controller page shows or hides the copy button; copying puts
                        // the raw info, without the size and colour markup, on the clipboard.
                        item.asCom.GetController("copy").SetSelectedPage(codeInfo.showCopy ? "true" : "false");
                        item.asCom.GetChild("btn_copy").onClick.Set(() =>
                        {
                            GUIUtility.systemCopyBuffer = codeInfo.info;
                            VeryFacade.Instance.ShowHint(I18NEx.Str("CopySuccess"), false);
                        });
                        break;
                    case EImgTxtElementType.Img:
                        // The item starts on the loading page and is resized once the download
                        // reports back.
                        item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Img_New");
                        View.AddChild(item);
                        item.width = View.width - 10;
                        var stateCtl = item.asCom.GetController("state");
                        stateCtl.SetSelectedPage("loading");
                        var loader = item.asLabel.GetChild("icon").asLoader;
                        FitImageContent fitImageContent = new FitImageContent((CustomGLoader)loader, false);
                        ((CustomGLoader)loader).DownloadCallback = (isOk, texture) =>
                        {
                            if (!isOk)
                                ((CustomGLoader)loader).ReleaseImmediate();
                            if (_disposed)
                                return;
                            if (texture != null)
                            {
                                var width = View.width - 10;
                                var scale = 1f;
                                scale = width / texture.width;
                                loader.parent.SetSize(scale * texture.width, scale * texture.height);
                                stateCtl.SetSelectedPage("success");
                                var viewBtn = item.asCom.GetChild("viewBig");
                                viewBtn.visible = IsImgShowMax != null ? IsImgShowMax() : false;
                                if (viewBtn.visible)
                                {
                                    // The popup opens only while the item is on the success page,
                                    // with all image URLs and this one.
                                    item.onClick.Set(() =>
                                    {
                                        Debug.Log(TAG + " click img item");
                                        if (stateCtl.selectedPage == "success")
                                            VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { images.ToArray(), oneInfo.info },true);
                                    });
                                }
                                if (_isTask) {
                                    viewBtn.visible = false;
                                }
                                // Refits the view now that this item's real height is known.
                                UpdateHeight();
                            }
                            else
                            {
                                stateCtl.SetSelectedPage("failed");
                            }
                        };
                        item.asLabel.icon = oneInfo.info;
                        break;
                    case EImgTxtElementType.Audio:
                        item = UIPackage.CreateObjectFromURL("ui://Common/AudioNoControl");
                        View.AddChild(item);
                        item.width = View.width - 15;
                        audioController = item.asCom.GetController("playState");
                        // Starts on its own when the entry is marked autoPlay or the control was
                        // built with autoPlayAudio.
                        var audioCtl = new AudioPlayerControl(item.asCom, _audioPlayer, oneInfo.info, oneInfo.autoPlay || _autoPlayAudio);
                        audioCtl.PlayCallback = AudioPlayCallback;
                        audioCtl.StopCallback = AudioStopCallback;
                        _audioCtls.Add(audioCtl);
                        break;
                    case EImgTxtElementType.Video:
                        if (_isTask)
                        {
                            item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Video");
                            View.AddChild(item);
                            item.width = View.width - 10;
                            // Height is 0.5625 of the width, a 16:9 frame.
                            item.height = item.width * 0.5625f;
                            item.data = oneInfo.info;
                            item.onClick.Set(() =>
                            {
                                OnTaskVedioClick(oneInfo.info);
                                TaskVideoClick?.Invoke();
                            });
                            _taskVideoCtls.Add(item);
                        }
                        else
                        {
                            item = UIPackage.CreateObjectFromURL("ui://Common/VideoPlayer");
                            View.AddChild(item);
                            item.width = View.width - 10;
                            item.height = item.width * 0.5625f;
                            var playUrl = oneInfo.info;
                            // Replaces the last four characters with -SD.mp4, e.g. lesson/clip.mp4
                            // becomes lesson/clip-SD.mp4.
                            playUrl = playUrl.Substring(0, playUrl.Length - 4) + "-SD.mp4";
                            var videoCtl = new VideoPlayerControl(item.asCom, playUrl,oneInfo.autoPlay);
                            _videoCtls.Add(videoCtl);
                        }
                        break;
                }
                if (item != null)
                {
                    Elements.Add(item.asCom);
                    item.y = bottomY;
                    bottomY = item.y + item.height + 15;
                    if (lastLayoutItem != null)
                    {
                        item.relations.Add(lastLayoutItem, RelationType.Top_Bottom);
                    }
                    lastLayoutItem = item;
                    // Example: with _maxHeight 600 and bottomY 640 the view stays 600 high and
                    // scrolls.
                    if (bottomY < _maxHeight)
                        View.height = bottomY;
                    else
                    {
                        View.height = _maxHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Pauses only the first playing video whose Url differs from exclude and returns that Url
        /// for a later UnPauseVideo; returns an empty string when none was playing.
        /// </summary>
        public string PauseVideo(string exclude)
        {
            foreach (var ctl in _videoCtls)
            {
                if (ctl.IsPlaying && ctl.Url != exclude)
                {
                    ctl.Pause();
                    return ctl.Url;
                }
            }
            return "";
        }

        /// <summary>
        /// Resumes every video whose Url equals name through its play-button handler; the empty
        /// string from PauseVideo matches only controls with an empty Url.
        /// </summary>
        public void UnPauseVideo(string name)
        {
            foreach (var ctl in _videoCtls)
            {
                if (ctl.Url == name)
                {
                    ctl.OnClickBtnPlay(true);
                }
            }
        }

        /// <summary>
        /// Stops every audio control except those whose AudioUrl equals exclude; with the default
        /// empty string, only controls with an empty AudioUrl are spared.
        /// </summary>
        public void StopAudio(string exclude = "")
        {
            foreach (var ctl in _audioCtls)
            {
                if (ctl.AudioUrl == exclude)
                    continue;
                ctl.Stop(false);
            }
        }

        /// <summary>
        /// Pauses only the first playing audio not matching exclude and returns its AudioUrl for
        /// UnPauseAudio, or an empty string if none was playing.
        /// </summary>
        public string PauseAduio(string exclude = "")
        {
            foreach (var ctl in _audioCtls)
            {
                if (ctl.AudioUrl == exclude)
                    continue;

                if (ctl.IsPlaying)
                {
                    ctl.Pause();
                    return ctl.AudioUrl;
                }
            }
            return "";
        }

        /// <summary>
        /// Resumes the first audio control whose AudioUrl matches and stops looking.
        /// </summary>
        public void UnPauseAudio(string name)
        {
            foreach (var ctl in _audioCtls)
            {
                if (ctl.AudioUrl == name)
                {
                    ctl.UnPause();
                    break;
                }
            }
        }
        /// <summary>
        /// Measures from the last child in the display list. With y 500 and height 80 the bottom is
        /// 580, under a _maxHeight of 600, so the view becomes 595; a bottom at or above the cap
        /// gives exactly _maxHeight.
        /// </summary>
        private void UpdateHeight()
        {
            if (!EnableUpdateHeight)
                return;
            var controls = View.GetChildren();
            var count = controls.Length - 1;
            if (count >= 0)
            {
                var bottomItem = View.GetChildAt(count);

                var newHeight = bottomItem.y + bottomItem.height;
                if (newHeight < _maxHeight)
                {
                    View.height = newHeight + 15;
                }
                else
                {
                    View.height = _maxHeight;
                }
            }
        }

        /// <summary>
        /// Marks the shared audioController as playing and tells the owner through
        /// audioPlayCallback.
        /// </summary>
        private void AudioPlayCallback(string audioUrl)
        {
            audioController?.SetSelectedIndex(1);
            audioPlayCallback?.Invoke();
        }

        private void AudioStopCallback(string audioUrl)
        {
            audioController?.SetSelectedIndex(0);
        }

        /// <summary>
        /// The flag is set first so image callbacks still in flight return early. Audio and video
        /// controls are disposed, then all children are removed from index 0 to the end (-1), and
        /// they are disposed too when isDiposable is true.
        /// </summary>
        public void Dispose(bool isDiposable)
        {
            _disposed = true;
            foreach (var ctl in _audioCtls)
            {
                ctl.Dispose();
            }
            foreach (var ctl in _videoCtls)
            {
                ctl.Dispose();
            }
            View.RemoveChildren(0, -1, isDiposable);
        }


        /// <summary>
        /// Sends the learning_class_video_click analytics event with the common track properties
        /// plus the url, then opens the video popup with the url and autoClose.
        /// </summary>
        public static void OnTaskVedioClick(string url, bool autoClose = false)
        {
            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            var properties = appProxy.BuildCommonTrackProperties(true);
            properties["url"] = url;
            SensorsDataAPI.Track("learning_class_video_click", properties);
            VeryFacade.Instance.ShowWindowAsync("PopupVideoFeedback.Morton", new object[] { url, autoClose }, true);
        }

        #region INotificationHandler
        /// <summary>
        /// Lists only APP_PAUSE; HandleNotification also reacts to three audio event names.
        /// </summary>
        public static readonly string[] ListNotificationInterests = new[] { "APP_PAUSE" };

        /// <summary>
        /// Each handled notification pauses all videos: on app pause, and when audio starts
        /// elsewhere, so a video doesn't keep playing under it.
        /// </summary>
        public void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", TAG, notification.Name);

            switch (notification.Name)
            {
                case "APP_PAUSE":
                    foreach (var videoControl in _videoCtls)
                        videoControl.Pause();
                    break;
                case "EVT_AUDIO_PLAYED":
                case "EVT_BROADCAST_AUDIO":
                case "EVT_ON_IM_AUDIO_PLAY":
                    //暂停视频播放
                    foreach (var videoControl in _videoCtls)
                        videoControl.Pause();
                    break;
            }
        }
        #endregion
    }
}
