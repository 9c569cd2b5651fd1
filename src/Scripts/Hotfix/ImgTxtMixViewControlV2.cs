/*
 * Builds a vertically stacked FairyGUI view from a list of MixElement records: plain and styled
 * text, code blocks with a copy button, images downloaded in the background, audio players and
 * videos. Init creates one child per record in list order, places each below the previous one with
 * vSpacing, chains them with Top_Bottom relations, and clamps the view height to _maxHeight. Image
 * downloads finish later and call back into UpdateHeight and ResetHeight, because the image size
 * is only known then. Dispose sets _disposed so late callbacks return early and tears everything
 * down, and SetData clears the flag and builds again. HandleNotification pauses the created video
 * players.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using PureMVC.Interfaces;
using SensorsAnalytics;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using UnityEngine;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Owns the children it adds to View plus the audio and video controllers created for them; the
    /// public lists expose those same objects to callers.
    /// </summary>
    public class ImgTxtMixViewControlV2
    {
        private const string TAG = "ImgTxtMixViewControlV2";
        public GComponent View { get; set; }
        /// <summary>
        /// One entry per created child in creation order; ResetHeight measures the content height
        /// from this list.
        /// </summary>
        public List<GComponent> Elements = new List<GComponent>();
        public bool EnableUpdateHeight = true;
        /// <summary>
        /// Offset applied to the "title" child of each plain text element; other element kinds
        /// ignore it.
        /// </summary>
        public Vector2 txtOffset = Vector2.zero;
        public string AudioControllRes = "ui://Common/AudioControl";
        public string TextFieldRes = "ui://Common/TaskInfo_Text";
        public string ImageRes = "ui://Common/TaskInfo_Img";
        public bool ImageAlignCenter = false;
        /// <summary>
        /// Vertical gap in pixels inserted between consecutive elements and used again when
        /// ResetHeight measures the total.
        /// </summary>
        public int vSpacing = 10;
        /// <summary>
        /// A text element whose final markup equals this string exactly is shrunk to 10 pixels
        /// tall, so it works as a small spacer.
        /// </summary>
        public static string HtmlWhiteConst = "[size=24][color=#000000]&nbsp; &nbsp;&nbsp;\n[/color][/size]";
        private int _minHeight;
        private int _maxHeight;
        private List<MixElement> _elementsData;
        private List<AudioPlayerControl> _audioCtls = new List<AudioPlayerControl>();
        private List<VideoPlayerControl> _videoCtls = new List<VideoPlayerControl>();
        public List<AudioPlayerControl> AudioCtls => _audioCtls;
        public List<GObject> TaskVideoControls => _taskVideoCtls;

        private AudioPlayer _audioPlayer;

        /// <summary>
        /// Holds the clickable task-video placeholders themselves; no player controller is created
        /// for them.
        /// </summary>
        private List<GObject> _taskVideoCtls = new List<GObject>();
        public Func<bool> IsImgShowMax;
        public Func<bool> IsClickZoomImg;
        public Action<GObject> ImgAddedCallback;
        private bool _isTask;
        private bool _disposed = false;
        private bool _resetHeight;
        public Action TaskVideoClick;

        /// <summary>
        /// Names only APP_PAUSE, while HandleNotification also reacts to four other names when they
        /// are passed to it.
        /// </summary>
        public static readonly string[] ListNotificationInterests = new[]
        {
            "APP_PAUSE"
        };

        /// <summary>
        /// Stores the data without building anything; Init (or SetData) must be called to create
        /// the elements.
        /// </summary>
        public ImgTxtMixViewControlV2(GComponent view, int minH, int maxH, List<MixElement> elementsData,
            AudioPlayer audioPlayer = null, bool isTask = false, bool resetHeight = true)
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
        /// Leaves _elementsData null and _isTask false, so SetData has to supply the data before
        /// anything is shown; autoHeight fills the same role as resetHeight.
        /// </summary>
        public ImgTxtMixViewControlV2(GComponent view, int minH, int maxH, AudioPlayer audioPlayer = null,
            bool autoHeight = true)
        {
            View = view;
            _minHeight = minH;
            _maxHeight = maxH;
            _resetHeight = autoHeight;
            _audioPlayer = audioPlayer;
        }

        /// <summary>
        /// Clearing the disposed flag lets an instance be refilled after Dispose. Old children are
        /// not removed here, so Dispose is what empties the view beforehand.
        /// </summary>
        public void SetData(List<MixElement> elementsData)
        {
            _disposed = false;
            _elementsData = elementsData;
            Init();
        }

        /// <summary>
        /// View must have a scroll pane, since it is dereferenced before anything else; scrolling
        /// resets to the top on every rebuild.
        /// </summary>
        public void Init()
        {
            View.scrollPane.posY = 0;

            float currentY = 0;
            GObject preObj = null;
            if (_resetHeight)
            {
                View.minHeight = _minHeight;
            }

            // All image URLs are gathered up front so that tapping any image can open the viewer
            // with the full set and the tapped URL.
            var images = new List<string>();
            foreach (var element in _elementsData)
            {
                if (element.infoType == EImgTxtElementType.Img)
                {
                    images.Add(element.info);
                }
            }

            foreach (var oneInfo in _elementsData)
            {
                GObject item = null;
                switch (oneInfo.infoType)
                {
                    case EImgTxtElementType.Txt:
                        MixElementTxt txtInfo = (MixElementTxt)oneInfo;
                        item = UIPackage.CreateObjectFromURL(TextFieldRes);
                        View.AddChild(item);
                        item.asCom.GetChild("title").SetXY(txtOffset.x, txtOffset.y);
                        item.width = View.width;
                        // The size tag goes on first and the color tag wraps it, so the color tag
                        // ends up outermost when a color is given.
                        item.asLabel.title = string.Format("[size={0}]", txtInfo.fontSize) + txtInfo.info + "[/size]";
                        if (txtInfo.showBg)
                        {
                            item.asCom.GetChild("bg").visible = true;
                        }

                        if (!string.IsNullOrEmpty(txtInfo.fontColor))
                            item.asLabel.title = "[color=" + txtInfo.fontColor + "]" + item.asLabel.title + "[/color]";

                        // The format is changed and then written back through the property rather
                        // than only edited on the copy that was read.
                        var tf = item.asLabel.GetTextField().textFormat;
                        tf.lineSpacing = txtInfo.lineSpacing;
                        item.asLabel.GetTextField().textFormat = tf;
                        // Matches only when no color was added and the size tag is 24; for example
                        // fontSize 24 with info "[color=#000000]&nbsp; &nbsp;&nbsp;\n[/color]"
                        // produces exactly the constant.
                        if (item.asLabel.title == HtmlWhiteConst)
                        {
                            item.height = 10f;
                        }

                        break;
                    case EImgTxtElementType.PythonMultiText:
                        MixElementMultiTypeText mtxtInfo = (MixElementMultiTypeText)oneInfo;

                        // Both color variants share one template; the background graph is shown
                        // and tinted only for BackgroundColorText, and the title width is capped
                        // at the view width so long text wraps.
                        switch (mtxtInfo.eMultiTxtElementType)
                        {
                            case EMultiTxtElementType.HightLight:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_HightLight");
                                break;
                            case EMultiTxtElementType.BackgroundColorText:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_BgColor_item");
                                item.asCom.GetChild("bg").asGraph.visible = true;
                                item.asCom.GetChild("bg").asGraph.color = mtxtInfo.txtBgColor;
                                item.asCom.GetChild("title").maxWidth = (int)View.width;
                                break;
                            case EMultiTxtElementType.ColorText:
                                item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_multiType_Text_BgColor_item");
                                item.asCom.GetChild("bg").asGraph.visible = false;
                                item.asCom.GetChild("title").maxWidth = (int)View.width;
                                break;
                        }

                        View.AddChild(item);
                        item.width = View.width;
                        // A fontSize of 0 means no size tag, leaving the template's own font size.
                        if (mtxtInfo.fontSize != 0)
                        {
                            item.asLabel.title = string.Format("[size={0}]", mtxtInfo.fontSize) + mtxtInfo.info +
                                                 "[/size]";
                        }
                        else
                        {
                            item.asLabel.title = mtxtInfo.info;
                        }

                        if (!string.IsNullOrEmpty(mtxtInfo.fontColor))
                            item.asLabel.title = "[color=" + mtxtInfo.fontColor + "]" + item.asLabel.title + "[/color]";

                        var ttf = item.asLabel.GetTextField().textFormat;
                        // Styled text always gets a line spacing of 5, whatever the element data
                        // says.
                        ttf.lineSpacing = 5;
                        item.asLabel.GetTextField().textFormat = ttf;
                        if (item.asLabel.title == HtmlWhiteConst)
                        {
                            item.height = 10f;
                        }

                        break;
                    case EImgTxtElementType.Code:
                        MixElementCode codeInfo = (MixElementCode)oneInfo;
                        item = UIPackage.CreateObjectFromURL("ui://Common/Element_Code");
                        View.AddChild(item);
                        item.width = View.width;
                        item.asLabel.title = string.Format("[size={0}]", codeInfo.fontSize) + codeInfo.info + "[/size]";
                        if (!string.IsNullOrEmpty(codeInfo.fontColor))
                            item.asLabel.title = "[color=" + codeInfo.fontColor + "]" + item.asLabel.title + "[/color]";
                        // The "copy" controller page decides whether the copy button is shown.
                        item.asCom.GetController("copy").SetSelectedPage(codeInfo.showCopy ? "true" : "false");
                        item.asCom.GetChild("btn_copy").onClick.Set(() =>
                        {
                            // Copies the raw info string, without the size and color markup added
                            // to the label.
                            GUIUtility.systemCopyBuffer = codeInfo.info;
                            VeryFacade.Instance.ShowHint(I18NEx.Str("CopySuccess"));
                        });
                        break;
                    case EImgTxtElementType.Img:
                        item = UIPackage.CreateObjectFromURL(ImageRes);
                        View.AddChild(item);
                        // Runs right after the child is added, before its width and state are set.
                        ImgAddedCallback?.Invoke(item);
                        item.width = View.width;
                        var stateCtl = item.asCom.GetController("state");
                        // The item stays in the loading state until the download callback picks
                        // success or failed.
                        stateCtl.SetSelectedPage("loading");
                        var loader = item.asLabel.GetChild("icon").asLoader as CustomGLoader;
                        // Assigned before the url is set below, so it is already in place when the
                        // download completes.
                        loader.DownloadCallback = (isOk, texture) =>
                        {
                            // The loader is released on failure before the disposed check, so the
                            // release still happens after Dispose.
                            if (!isOk)
                                loader.ReleaseImmediate();

                            if (_disposed)
                                return;

                            if (texture != null)
                            {
                                var viewWidth = View.width;
                                // Images are only ever scaled down to fit: a 1200x800 texture in a
                                // 600-wide view gets scale 0.5 and becomes 600x400, while a
                                // 400-wide texture keeps scale 1 and its own size.
                                var scale = 1f;
                                if (viewWidth < texture.width)
                                    scale = viewWidth / texture.width;
                                // Resizing the item makes every later element, chained by
                                // Top_Bottom relations, move down with it.
                                loader.parent.SetSize(scale * texture.width, scale * texture.height);

                                stateCtl.SetSelectedPage("success");
                                var viewBg = item.asCom.GetChild("viewBig");
                                viewBg.visible = IsImgShowMax != null ? IsImgShowMax() : false;
                                var isClick = IsClickZoomImg != null ? IsClickZoomImg() : false; 
                                // A tap handler is attached when either the zoom icon is shown or
                                // IsClickZoomImg allows it; the handler still checks the state so
                                // only successfully loaded images open the viewer.
                                if (viewBg.visible || isClick)
                                {
                                    item.onClick.Set(() =>
                                    {
                                        Debug.Log(TAG + " click img item");
                                        if (stateCtl.selectedPage == "success")
                                        {
                                            CommonTrackData("learning_class_picture_click", loader.icon);
                                            VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common",
                                                new object[] { images.ToArray(), oneInfo.info });
                                        }
                                    });
                                }

                                // Task mode hides the zoom icon after the decision above, so a
                                // handler attached because of it stays active.
                                if (_isTask)
                                {
                                    viewBg.visible = false;
                                }

                                // UpdateHeight runs only on success, while ResetHeight below runs
                                // for both outcomes.
                                UpdateHeight();
                            }
                            else
                            {
                                stateCtl.SetSelectedPage("failed");
                            }

                            ResetHeight();
                        };
                        // Looks up the same "icon" child as above; setting the url is what starts
                        // the download.
                        var loaderTemp = item.asCom.GetChild("icon") as CustomGLoader;
                        if (loaderTemp != null)
                        {
                            loaderTemp.useMultiCDN = true;
                            loaderTemp.url = oneInfo.info;
                        }

                        break;
                    case EImgTxtElementType.Audio:
                        item = UIPackage.CreateObjectFromURL(AudioControllRes);
                        View.AddChild(item);
                        item.width = View.width;
                        // Every audio control shares the player passed to the constructor.
                        var ctrl = new AudioPlayerControl(item.asCom, _audioPlayer, oneInfo.info, oneInfo.autoPlay);
                        ctrl.PlayCallback = AudioPlayCallback;
                        ctrl.StopCallback = AudioStopCallback;
                        _audioCtls.Add(ctrl);
                        break;
                    case EImgTxtElementType.NewCppAudio:
                        item = UIPackage.CreateObjectFromURL("ui://CppNewIDE/TipAudioCom");
                        View.AddChild(item);
                        // This audio widget keeps its template width and is centred horizontally
                        // instead of being stretched.
                        item.x = (View.width - item.width) / 2;
                        // Always autoplays, and passes UpdateTime so the widget shows current and
                        // total time as mm:ss.
                        var ctrl2 = new AudioPlayerControl(item.asCom, _audioPlayer, oneInfo.info, true, true,
                            UpdateTime);
                        ctrl2.PlayCallback = AudioPlayCallback;
                        ctrl2.StopCallback = AudioStopCallback;
                        _audioCtls.Add(ctrl2);
                        break;
                    case EImgTxtElementType.Video:
                        if (_isTask)
                        {
                            // In task mode the video is only a placeholder whose tap opens the
                            // popup player, with the URL also kept in item.data.
                            item = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Video");
                            View.AddChild(item);
                            item.width = View.width;
                            // Height follows a 16:9 ratio, for example a 640-wide view gives a
                            // 360-tall item.
                            item.height = item.width * (9f / 16f);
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
                            item.width = View.width;
                            item.height = item.width * (9f / 16f);
                            string videoUrl = oneInfo.info;
                            // Swaps the last four characters for "-SD.mp4", for example
                            // "clip/a.mp4" becomes "clip/a-SD.mp4"; the URL must be at least four
                            // characters long.
                            videoUrl = videoUrl.Substring(0, videoUrl.Length - 4) + "-SD.mp4";
                            VideoPlayerControl vPlayer =
                                new VideoPlayerControl(item.asCom, videoUrl, oneInfo.autoPlay);
                            _videoCtls.Add(vPlayer);
                        }

                        break;
                }

                if (item != null)
                {
                    Elements.Add(item.asCom);
                    // The first item sits at 0 and later items sit vSpacing below the previous
                    // bottom. With heights 100 and 50 the second item lands at y 110 and currentY
                    // becomes 160. While currentY is still 0, for example after a zero-height
                    // first item, no gap is added.
                    item.y = currentY > 0 ? currentY + vSpacing : 0;
                    currentY = item.y + item.height;
                    if (preObj != null)
                    {
                        // Binding each item's top to the previous item's bottom keeps the stack
                        // intact when earlier items change height after their images load.
                        item.relations.Add(preObj, RelationType.Top_Bottom);
                    }

                    preObj = item;

                    if (_resetHeight)
                    {
                        // The view grows with the content but never past _maxHeight; the scroll
                        // pane covers the rest.
                        if (currentY < _maxHeight)
                            View.height = currentY;
                        else
                            View.height = _maxHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the largest bottom edge over Elements, counting vSpacing after every item except
        /// the last. Items at y 0 and 110 with heights 100 and 50 give max(110, 160) = 160. With no
        /// elements the height becomes 0, and it is still capped at _maxHeight.
        /// </summary>
        public void ResetHeight()
        {
            if (_resetHeight)
            {
                var totalHeight = 0f;
                for (int i = 0; i < Elements.Count; i++)
                {
                    var ele = Elements[i];
                    var eleH = ele.y + ele.height + vSpacing;
                    if (i == Elements.Count - 1)
                    {
                        eleH = eleH - vSpacing;
                    }

                    if (eleH > totalHeight)
                        totalHeight = eleH;
                }

                if (totalHeight < _maxHeight)
                    View.height = totalHeight;
                else
                    View.height = _maxHeight;
            }
        }

        /// <summary>
        /// Adds the URL to the common properties built by AppProxy and sends the named event to
        /// Sensors Analytics; it relies on an AppProxy being registered.
        /// </summary>
        public static void CommonTrackData(string eventName, string url)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var properties = appProxy.BuildCommonTrackProperties();
            properties["url"] = url;
            SensorsDataAPI.Track(eventName, properties);
        }

        /// <summary>
        /// Records the video click event first, then opens the popup video window with the URL and
        /// the autoClose flag.
        /// </summary>
        public static void OnTaskVedioClick(string url, bool autoClose = false)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var properties = appProxy.BuildCommonTrackProperties();
            properties["url"] = url;
            SensorsDataAPI.Track("learning_class_video_click", properties);
            VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { url, autoClose });
        }

        /// <summary>
        /// Uses the bottom of View's last child rather than the Elements list, and does nothing
        /// when EnableUpdateHeight is off, height resetting is off, or the view has no children.
        /// </summary>
        void UpdateHeight()
        {
            if (EnableUpdateHeight && _resetHeight)
            {
                GObject[] children = View.GetChildren();
                int lastIndex = children.Length - 1;
                if (lastIndex >= 0)
                {
                    var lastItem = View.GetChildAt(lastIndex);
                    float totalHeight = lastItem.y + lastItem.height;
                    if (totalHeight < _maxHeight)
                    {
                        View.height = totalHeight;
                    }
                    else
                    {
                        View.height = _maxHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the flag first so image downloads still in flight stop touching the view. Removes
        /// and disposes every child; Elements and the controller lists are emptied.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
            
            // Controllers are disposed before the children they drive are removed from the view.
            foreach (var ctrl in _audioCtls)
            {
                ctrl.Dispose();
            }

            foreach (var ctrl in _videoCtls)
            {
                ctrl.Dispose();
            }

            // Passing true to RemoveChildren disposes the removed children as well.
            View.RemoveChildren(0, -1, true);
            Elements.Clear();
            _audioCtls.Clear();
            _videoCtls.Clear();
            _taskVideoCtls.Clear();
        }

        void AudioPlayCallback(string audioUrl)
        {
        }

        void AudioStopCallback(string audioUrl)
        {
        }

        /// <summary>
        /// Only video players are paused for these names; audio controls are left alone.
        /// </summary>
        public void HandleNotification(INotification notification)
        {
            HotLog.Trace($"{TAG}.HandleNotification() {notification.Name}");

            switch (notification.Name)
            {
                case "APP_PAUSE":
                case "EVT_AUDIO_PLAYED":
                case "EVT_BROADCAST_AUDIO":
                case "EVT_ON_IM_AUDIO_PLAY":
                case "CMD_LOCK_SCREEN":
                    foreach (var ctrl in _videoCtls)
                        ctrl.Pause();
                    break;
            }
        }

        /// <summary>
        /// Truncates both times to whole seconds before formatting.
        /// </summary>
        void UpdateTime(GTextField timeLabel, float currentTime, float totalLength)
        {
            timeLabel.text = FormatTime((int)currentTime, (int)totalLength);
        }
        
        /// <summary>
        /// Formats as mm:ss/mm:ss using only the minutes and seconds parts of the TimeSpan, so 65
        /// and 200 give "01:05/03:20", while 3725 seconds shows as "02:05" with the hour dropped.
        /// </summary>
        static string FormatTime(int current, int total)
        {
            TimeSpan tsCurrent = TimeSpan.FromSeconds(current);
            TimeSpan tsTotal = TimeSpan.FromSeconds(total);
            string formattedCurrent = tsCurrent.ToString(@"mm\:ss");
            string formattedTotal = tsTotal.ToString(@"mm\:ss");
            return $"{formattedCurrent}/{formattedTotal}";
        }
    }
}
