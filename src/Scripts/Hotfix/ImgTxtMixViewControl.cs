/*
 * Builds a vertical mixed-content panel inside a scrollable FairyGUI component from a list of
 * MixElement records. Text, multi-style text, code, image, audio and video elements each become a
 * UI package object, stacked top to bottom. Init walks the element list once: it adds each object
 * to View, records it in Elements and ties it to the previous one with a Top_Bottom relation, so
 * later size changes push the following items down. Image downloads finish later, then resize
 * their item and recompute View's height, capped at the maximum height. Audio and video
 * controllers are kept so Dispose can release them and HandleNotification can pause video, and
 * Dispose marks the control so late download callbacks stop early.
 */
using DG.Tweening;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using SensorsAnalytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Either construct with element data and call Init, or construct without data and call
    /// SetData. Init appends to whatever View already holds, so Dispose should run before a second
    /// SetData on the same View.
    /// </summary>
    public class ImgTxtMixViewControl
    {
        public GComponent View { get; set; }
        /// <summary>
        /// When false, each image loader gets a FitImageContent built with the single-image flag;
        /// when true that step is skipped.
        /// </summary>
        public bool CoverHorizontal = false;
        /// <summary>
        /// Only gates UpdateHeight after an image loads; ResetHeight and the per-item sizing in
        /// Init ignore it.
        /// </summary>
        public bool EnableUpdateHeight = true;
        /// <summary>
        /// _minHeight goes to View.minHeight at the start of Init, and _maxHeight caps every height
        /// View is given; both apply only when _resetHeight is true.
        /// </summary>
        int _minHeight;
        int _maxHeight;
        static string TAG = "ImgTxtMixViewControl";
        /// <summary>
        /// Every created item in creation order; ResetHeight measures from these and Dispose clears
        /// the list.
        /// </summary>
        public List<GComponent> Elements = new List<GComponent>();
        List<MixElement> _elementsData;
        List<AudioPlayerControl> _audioCtls = new();
        List<VideoPlayerControl> _videoCtls = new();
        /// <summary>
        /// Task-mode video items; a click on one opens a popup player instead of driving an inline
        /// VideoPlayerControl.
        /// </summary>
        List<GObject> _taskVideoCtls = new();
        AudioPlayer _audioPlayer;
        /// <summary>
        /// Both delegates are read when an image finishes loading, and a null delegate counts as
        /// false.
        /// </summary>
        public Func<bool> IsImgShowMax;
        public Func<bool> IsClickZoomImg;
        public Action<GObject> ImgAddedCallback;
        bool _isTask;
        /// <summary>
        /// Gates every change this class makes to View's height and minHeight.
        /// </summary>
        bool _resetHeight;
        public Action TaskVideoClick;
        public List<GObject> TaskVideoControls => _taskVideoCtls;
        public Vector2 txtOffset = Vector2.zero;

        /// <summary>
        /// Set by Dispose and cleared by SetData; pending image download callbacks check it and
        /// return before touching the view.
        /// </summary>
        bool _disposed = false;

        /// <summary>
        /// Init compares each finished text title to this string and shrinks matching items to 10
        /// pixels high; the match is on the whole wrapped title, size and color tags included.
        /// </summary>
        public static string HtmlWhiteConst = "[size=24][color=#000000]&nbsp; &nbsp;&nbsp;\n[/color][/size]";

        /// <summary>
        /// Stores the data but builds nothing; Init must be called afterwards.
        /// </summary>
        public ImgTxtMixViewControl(GComponent view, int minH, int maxH, List<MixElement> elementsData, AudioPlayer audioPlayer = null, bool isTask = false, bool resetHeight = true)
        {
            View = view;
            _minHeight = minH;
            _maxHeight = maxH;
            _elementsData = elementsData;
            _audioPlayer = audioPlayer;
            _isTask = isTask;
            _resetHeight = resetHeight;
        }

        /// <summary>
        /// Leaves the element list unset, so SetData is the entry point; isTask stays false here,
        /// so videos use the inline player.
        /// </summary>
        public ImgTxtMixViewControl(GComponent view, int minH, int maxH, AudioPlayer audioPlayer = null, bool autoHeight = true)
        {
            View = view;
            _minHeight = minH;
            _maxHeight = maxH;
            _resetHeight = autoHeight;
            _audioPlayer = audioPlayer;
        }

        public void SetData(List<MixElement> elementsData)
        {
            // Cleared first so images loaded from the new data are not dropped by their callbacks.
            _disposed = false;
            _elementsData = elementsData;
            Init();
        }

        public void Init()
        {
            // Scrolls back to the top before stacking items.
            View.scrollPane.posY = 0;
            // Items start 10 pixels down, and each next one starts 15 below the bottom of the
            // last: a 100-high first item at y=10 puts the second at y=125.
            float lastPosY = 10;
            GObject lastItem = null;
            if (_resetHeight)
            {
                View.minHeight = _minHeight;
            }
            List<string> images = new();
            foreach (var one in _elementsData)
            {
                if (one.infoType == EImgTxtElementType.Img)
                {
                    images.Add(one.info);
                }
            }
            // True when every element is an image, which also holds for an empty list; it is
            // passed to FitImageContent.
            bool isSingleImg = images.Count == _elementsData.Count;
            foreach (var oneInfo in _elementsData)
            {
                GObject item = null;
                switch (oneInfo.infoType)
                {
                    case EImgTxtElementType.Txt:
                        MixElementTxt txtInfo = (MixElementTxt)oneInfo;
                        item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Text");
                        View.AddChild(item);
                        item.asCom.GetChild("title").SetXY(txtOffset.x, txtOffset.y);
                        item.width = View.width - 10;
                        // The title becomes [size=N]text[/size], and with a color set it is
                        // wrapped again in [color=...] outside the size tags.
                        item.asLabel.title = $"[size={txtInfo.fontSize}]" + txtInfo.info + "[/size]";
                        if (txtInfo.showBg)
                        {
                            item.asCom.GetChild("bg").visible = true;
                        }
                        if (!string.IsNullOrEmpty(txtInfo.fontColor))
                            item.asLabel.title = "[color=" + txtInfo.fontColor + "]" + item.asLabel.title + "[/color]";

                        TextFormat format = item.asLabel.GetTextField().textFormat;
                        format.lineSpacing = 5;
                        item.asLabel.GetTextField().textFormat = format;

                        if (item.asLabel.title == HtmlWhiteConst)
                        {
                            item.height = 10;
                        }
                        break;
                    case EImgTxtElementType.PythonMultiText:
                        MixElementMultiTypeText multiTxtInfo = (MixElementMultiTypeText)oneInfo;
                        // BackgroundColorText and ColorText share one prefab and differ only in
                        // whether its bg graph is shown and tinted.
                        switch (multiTxtInfo.eMultiTxtElementType)
                        {
                            case EMultiTxtElementType.HightLight:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_HightLight");
                                break;
                            case EMultiTxtElementType.BackgroundColorText:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_BgColor_item");
                                item.asCom.GetChild("bg").asGraph.visible = true;
                                item.asCom.GetChild("bg").asGraph.color = multiTxtInfo.txtBgColor;
                                item.asCom.GetChild("title").maxWidth = (int)View.width - 10;
                                break;
                            case EMultiTxtElementType.ColorText:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_BgColor_item");
                                item.asCom.GetChild("bg").asGraph.visible = false;
                                item.asCom.GetChild("title").maxWidth = (int)View.width - 10;
                                break;
                        }
                        View.AddChild(item);
                        item.width = View.width - 10;
                        // A zero font size keeps the prefab's own size instead of adding a size
                        // tag.
                        if (multiTxtInfo.fontSize != 0)
                        {
                            item.asLabel.title = $"[size={multiTxtInfo.fontSize}]" + multiTxtInfo.info + "[/size]";
                        }
                        else
                        {
                            item.asLabel.title = multiTxtInfo.info;
                        }
                        if (!string.IsNullOrEmpty(multiTxtInfo.fontColor))
                            item.asLabel.title = "[color=" + multiTxtInfo.fontColor + "]" + item.asLabel.title + "[/color]";

                        TextFormat format2 = item.asLabel.GetTextField().textFormat;
                        format2.lineSpacing = 5;
                        item.asLabel.GetTextField().textFormat = format2;

                        if (item.asLabel.title == HtmlWhiteConst)
                        {
                            item.height = 10;
                        }
                        break;

                    case EImgTxtElementType.Code:
                        MixElementCode codeInfo = (MixElementCode)oneInfo;
                        item = UIPackage.CreateObjectFromURL("ui://Common/Element_Code");
                        View.AddChild(item);
                        item.width = View.width - 10;
                        item.asLabel.title = $"[size={codeInfo.fontSize}]" + codeInfo.info + "[/size]";
                        if (!string.IsNullOrEmpty(codeInfo.fontColor))
                            item.asLabel.title = "[color=" + codeInfo.fontColor + "]" + item.asLabel.title + "[/color]";
                        // The copy controller page shows or hides the copy button; the button puts
                        // the raw code text, without size or color tags, on the system clipboard.
                        item.asCom.GetController("copy").SetSelectedPage(codeInfo.showCopy ? "true" : "false");
                        item.asCom.GetChild("btn_copy").onClick.Set(() =>
                        {
                            GUIUtility.systemCopyBuffer = codeInfo.info;
                            VeryFacade.Instance.ShowHint(I18NEx.Str("CopySuccess"));
                        });
                        break;

                    case EImgTxtElementType.Img:
                        item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Img");
                        View.AddChild(item);
                        // Invoked before the item is sized, so the callback receives the freshly
                        // added object.
                        ImgAddedCallback?.Invoke(item);
                        item.width = View.width - 10;
                        var stateCtl = item.asCom.GetController("state");
                        // The item shows its loading page until the download callback switches it
                        // to success or failed.
                        stateCtl.SetSelectedPage("loading");
                        var loader = item.asLabel.GetChild("icon").asLoader as CustomGLoader;
                        if (!CoverHorizontal)
                        {
                            var content = new FitImageContent(loader, isSingleImg);
                        }
                        // Runs when the loader's download ends; a failed download releases the
                        // loader, and if Dispose ran in the meantime nothing else is touched.
                        loader.DownloadCallback = (isOk, texture) =>
                        {
                            if (!isOk) loader.ReleaseImmediate();
                            if (_disposed)
                                return;
                            if (texture != null)
                            {
                                var width = View.width - 10;
                                float scaleRate = 1;
                                // Scales the texture to the item width: a 400x300 texture in an
                                // 810-wide View gives width 800, rate 2 and an 800x600 container.
                                scaleRate = width / texture.width;
                                loader.parent.SetSize(scaleRate * texture.width, scaleRate * texture.height);
                                stateCtl.SetSelectedPage("success");
                                var viewBig = item.asCom.GetChild("viewBig");
                                viewBig.visible = IsImgShowMax?.Invoke() ?? false;
                                var isClickZoomImg = IsClickZoomImg?.Invoke() ?? false;
                                // A click handler is attached when the enlarge badge is shown or
                                // click-zoom is on; it opens the image popup with every image URL
                                // of this list plus the clicked one.
                                if (viewBig.visible || isClickZoomImg)
                                {
                                    item.onClick.Set(() =>
                                    {
                                        Debug.Log(TAG + " click img item");
                                        if (stateCtl.selectedPage == "success")
                                        {
                                            CommonTrackData("learning_class_picture_click", loader.icon);
                                            VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { images.ToArray(), oneInfo.info });
                                        }
                                    });
                                }
                                // In task mode the badge is hidden after the click decision, so a
                                // handler set because of it stays active.
                                if (_isTask)
                                {
                                    viewBig.visible = false;
                                }
                                // UpdateHeight measures from View's last child; ResetHeight then
                                // runs in both outcomes and measures across all Elements, so it
                                // sets the final height.
                                UpdateHeight();
                            }
                            else
                            {
                                stateCtl.SetSelectedPage("failed");
                            }
                            ResetHeight();
                        };
                        // The icon URL is assigned only after DownloadCallback is set, so the
                        // download result has a handler.
                        item.asLabel.icon = oneInfo.info;
                        break;
                    case EImgTxtElementType.Audio:
                        item = UIPackage.CreateObjectFromURL("ui://Common/AudioControl");
                        View.AddChild(item);
                        item.width = View.width - 15;
                        var audioControl = new AudioPlayerControl(item.asCom, _audioPlayer, oneInfo.info, oneInfo.autoPlay);
                        audioControl.PlayCallback = AudioPlayCallback;
                        audioControl.StopCallback = AudioStopCallback;
                        _audioCtls.Add(audioControl);
                        break;
                    case EImgTxtElementType.NewCppAudio:
                        item = UIPackage.CreateObjectFromURL("ui://CppNewIDE/TipAudioCom");
                        View.AddChild(item);
                        // Centered horizontally at the prefab's own width rather than stretched;
                        // it autoplays and reports progress through UpdateTime.
                        item.x = (View.width - item.width) / 2;
                        var audioControl2 = new AudioPlayerControl(item.asCom, _audioPlayer, oneInfo.info, true, true, UpdateTime);
                        audioControl2.PlayCallback = AudioPlayCallback;
                        audioControl2.StopCallback = AudioStopCallback;
                        _audioCtls.Add(audioControl2);
                        break;
                    case EImgTxtElementType.Video:
                        // Task mode shows a click-to-open item that tracks the click and opens a
                        // popup player; otherwise an inline player is built.
                        if (_isTask)
                        {
                            item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Video");
                            View.AddChild(item);
                            item.width = View.width - 10;
                            // 0.5625 is 9/16, so an 800-wide item is 450 high.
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
                            var url = oneInfo.info;
                            // Replaces the last four characters with the SD suffix: "a/b.mp4"
                            // becomes "a/b-SD.mp4"; the URL needs at least four characters for
                            // Substring.
                            url = url.Substring(0, url.Length - 4) + "-SD.mp4";
                            var videoControl = new VideoPlayerControl(item.asCom, url, oneInfo.autoPlay);
                            _videoCtls.Add(videoControl);
                        }

                        break;
                }
                // Each created item sits at the running offset and is tied to the previous item's
                // bottom, so it moves when that item resizes.
                if (item != null)
                {
                    Elements.Add(item.asCom);
                    item.y = lastPosY;
                    lastPosY = item.y + item.height + 15;
                    if (lastItem != null)
                    {
                        item.relations.Add(lastItem, RelationType.Top_Bottom);
                    }
                    lastItem = item;
                    // View grows with the content but never beyond _maxHeight; for example, max
                    // 600 and offset 725 give 600.
                    if (_resetHeight)
                    {
                        if (lastPosY < _maxHeight)
                            View.height = lastPosY;
                        else
                            View.height = _maxHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes View's height from the lowest bottom among Elements plus 15, capped at
        /// _maxHeight; unlike UpdateHeight it ignores EnableUpdateHeight.
        /// </summary>
        public void ResetHeight()
        {
            if (_resetHeight)
            {
                float maxY = 0;
                foreach (var ele in Elements)
                {
                    var y = ele.y + ele.height + 15;
                    if (y > maxY) maxY = y;
                }
                if (maxY < _maxHeight)
                    View.height = maxY;
                else
                    View.height = _maxHeight;
            }
        }

        /// <summary>
        /// Sends one analytics event built from AppProxy's common properties plus the given URL
        /// under the key "url".
        /// </summary>
        public static void CommonTrackData(string eventName, string url)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties();
            properties["url"] = url;
            SensorsDataAPI.Track(eventName, properties);
        }

        /// <summary>
        /// Tracks the video click, then opens the popup video window with the URL and autoClose
        /// flag; it is static, so it needs no instance.
        /// </summary>
        public static void OnTaskVedioClick(string url, bool autoClose = false)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties();
            properties["url"] = url;
            SensorsDataAPI.Track("learning_class_video_click", properties);
            VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { url, autoClose });
        }

        /// <summary>
        /// Treats View's last child as the bottom of the content: a 300-high child at y=200 gives
        /// height 515 when that is below _maxHeight.
        /// </summary>
        void UpdateHeight()
        {
            if (!EnableUpdateHeight || !_resetHeight) return;
            var allChild = View.GetChildren();
            int index = allChild.Length - 1;
            if (index >= 0)
            {
                var element = View.GetChildAt(index);
                var height = element.y + element.height;
                if (height < _maxHeight)
                {
                    View.height = height + 15;
                }
                else
                {
                    View.height = _maxHeight;
                }
            }
        }

        public void Dispose()
        {
            // Set first so image callbacks still in flight return early; then the controllers are
            // disposed and every child of View is removed and disposed.
            _disposed = true;
            foreach (var audioCtl in _audioCtls)
            {
                audioCtl.Dispose();
            }
            foreach (var videoCtl in _videoCtls)
            {
                videoCtl.Dispose();
            }
            View.RemoveChildren(0, -1, true);
            Elements.Clear();
            _audioCtls.Clear();
            _videoCtls.Clear();
        }

        void AudioPlayCallback(string audioUrl)
        {

        }

        void AudioStopCallback(string audioUrl)
        {
        }

        /// <summary>
        /// Only APP_PAUSE is listed here, though HandleNotification also reacts to other names if
        /// they are delivered.
        /// </summary>
        public static readonly string[] ListNotificationInterests = new string[]
        {
            "APP_PAUSE",
        };

        //处理消息
        public void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", TAG, notification.Name);
            // Each of these names pauses every inline video; audio controllers are left as they
            // are.
            switch (notification.Name)
            {
                case "APP_PAUSE":
                case "EVT_AUDIO_PLAYED":
                case "EVT_BROADCAST_AUDIO":
                case "EVT_ON_IM_AUDIO_PLAY":
                case "CMD_LOCK_SCREEN":
                    foreach (var videoCtl in _videoCtls)
                        videoCtl.Pause();
                    break;
            }
        }

        void UpdateTime(GTextField timeLabel, float currentTime, float totalLength)
        {
            // Seconds are truncated to whole numbers before formatting.
            timeLabel.text = FormatTime((int)currentTime, (int)totalLength);
        }

        /// <summary>
        /// Formats as mm:ss/mm:ss, so 65 and 200 give "01:05/03:20"; the mm pattern shows only the
        /// minutes part, so 3725 seconds prints as 02:05.
        /// </summary>
        private static string FormatTime(int current, int total)
        {
            TimeSpan currentTime = TimeSpan.FromSeconds(current);
            TimeSpan totalTime = TimeSpan.FromSeconds(total);
            string currentTimeStr = currentTime.ToString(@"mm\:ss");
            string totalTimeStr = totalTime.ToString(@"mm\:ss");
            return $"{currentTimeStr}/{totalTimeStr}";
        }

    }
}
