/*
 * Holds the UI and state helpers for video playback. VideoPlayRecords keeps playback position and
 * progress per URL in PlayerPrefs and pools ended records for reuse. VideoQualityFallbacks steps
 * through a fixed ring of quality levels and reports when it has come back to its start.
 * VideoModeSwitch drives a FairyGUI combo box of player types with a side list of lines, sends the
 * user's picks to VideoPlayerType and follows that class's change events. VideoIssueTips wraps a
 * tooltip view with a text field and an optional action button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using FairyGUI;
using UnityEngine.UI;
using Scripts.Application;
using System.Diagnostics;
using DG.Tweening;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One saved playback state; time is in seconds in memory and whole milliseconds in JSON, and
    /// progress is a percentage.
    /// </summary>
    internal class VideoPlayRecord
    {
        public string url;
        public float time;
        public int progress;

        /// <summary>
        /// Reused by every ToJson call, so each call overwrites and returns the same JsonData
        /// instance.
        /// </summary>
        private LitJson.JsonData mCachedData;

        public VideoPlayRecord()
        {
            mCachedData = new LitJson.JsonData();
        }

        public void Reset()
        {
            url = string.Empty;
            time = 0;
            progress = 0;
        }

        private int FloatToInt(float val)
        {
            // Seconds to milliseconds, truncated; e.g. 12.3456 becomes 12345.
            return (int)(val * 1000);
        }

        private float IntToFloat(int val)
        {
            return val / 1000f;
        }

        /// <summary>
        /// Any missing key falls back to an empty URL or zero, so partial entries still load.
        /// </summary>
        public void FromJson(LitJson.JsonData json)
        {
            url = json.ContainsKey("url") ? (string)json["url"] : string.Empty;
            time = json.ContainsKey("time") ? IntToFloat((int)json["time"]) : 0;
            progress = json.ContainsKey("progress") ? (int)json["progress"] : 0;
        }

        public LitJson.JsonData ToJson()
        {
            mCachedData["url"] = url;
            mCachedData["time"] = FloatToInt(time);
            mCachedData["progress"] = progress;
            return mCachedData;
        }
    }

    /// <summary>
    /// Per-URL playback records created lazily as a single instance, loaded from PlayerPrefs on
    /// creation and saved back there.
    /// </summary>
    internal class VideoPlayRecords
    {
        private VideoPlayRecord current;
        private float lastSaveTime;
        private LitJson.JsonData cachedData;
        private static VideoPlayRecords _inst;
        public static VideoPlayRecords inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new VideoPlayRecords();
                }
                return _inst;
            }
        }

        public VideoPlayRecord Current => current;
        private List<VideoPlayRecord> records = new List<VideoPlayRecord>();
        /// <summary>
        /// Pool of ended records that GetOrCreate reuses; they no longer appear in the saved list.
        /// </summary>
        private List<VideoPlayRecord> cachedRecords = new List<VideoPlayRecord>();

        public VideoPlayRecords()
        {
            cachedData = new LitJson.JsonData();
            // The stored value is a JSON array of records; a parse or read error is logged, and
            // entries read before it are kept.
            string json = UnityEngine.PlayerPrefs.GetString("videoplayrecords", string.Empty);
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(json);
                    for (int i = 0; i < jsonData.Count; ++i)
                    {
                        var item = GetOrCreate();
                        item.FromJson(jsonData[i]);
                        records.Add(item);
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log("[VideoPlayRecords] Load from storage failed!error=" + e);
                }
            }
        }

        /// <summary>
        /// Calling it again for the current URL changes nothing; a different URL first ends the
        /// current record, then reuses a stored entry for the new URL or takes one from the pool.
        /// </summary>
        public void BeginRecord(string url)
        {
            if (current != null && current.url == url)
            {
                return;
            }

            if (current != null)
            {
                EndRecord(current.url);
            }

            var item = records.Find(x => x.url == url);
            if (item == null)
            {
                item = GetOrCreate();
                records.Add(item);
            }
            current = item;
            item.url = url;
        }

        /// <summary>
        /// progress is taken as a fraction; e.g. 0.42 is stored as 42. Without a current record
        /// nothing happens.
        /// </summary>
        public void UpdateRecord(float time, float progress, bool saveNow)
        {
            if (current != null)
            {
                current.time = time;
                current.progress = (int)(progress * 100);
                SaveRecords(saveNow);
            }
        }

        /// <summary>
        /// Moves the current record into the pool and saves at once, so the ended URL is removed
        /// from storage; other URLs do nothing.
        /// </summary>
        public void EndRecord(string url)
        {
            if (current!= null && current.url == url)
            {
                cachedRecords.Add(current);
                records.Remove(current);
                current = null;
                SaveRecords(true);
            }
        }

        private void SaveRecords(bool saveNow)
        {
            // Unless saveNow is set, writes happen at most once per realtime second; lastSaveTime
            // starts at 0, so the first save after startup may already pass.
            if (saveNow || (UnityEngine.Time.realtimeSinceStartup - lastSaveTime) >= 1)
            {
                lastSaveTime = UnityEngine.Time.realtimeSinceStartup;
                // The array is rebuilt from records on every write, since each record's ToJson
                // returns its own shared object.
                cachedData.Clear();
                for (int i = 0; i < records.Count; ++i)
                {
                    cachedData.Add(records[i].ToJson());
                }
                UnityEngine.PlayerPrefs.SetString("videoplayrecords", cachedData.ToJson());
                UnityEngine.PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Takes the oldest pooled record and resets it, or makes a new one when the pool is empty.
        /// </summary>
        private VideoPlayRecord GetOrCreate()
        {
            if (cachedRecords.Count > 0)
            {
                VideoPlayRecord record = cachedRecords[0];
                record.Reset();
                cachedRecords.RemoveAt(0);
                return record;
            }
            else
            {
                return new VideoPlayRecord();
            }
        }
    }

    /// <summary>
    /// Ring of quality choices, 0, 1 and 2, then -1 with ignoreQuality set, that Next walks through
    /// and IsEnd checks against the starting entry. When not allowed, every change is ignored and
    /// IsEnd reports true.
    /// </summary>
    internal class VideoQualityFallbacks
    {
        class Fallback
        {
            public int quality;
            public bool ignoreQuality;
        }

        private const string TAG = "[VideoQualityFallbacks]";
        private List<Fallback> fallbacks = new List<Fallback>();
        private Fallback fallback;
        private Fallback startFallback;
        private bool isAllowed;
        private bool _isEnabled;
        public int quality => fallback.quality;
        public bool ignoreQuality => fallback.ignoreQuality;
        /// <summary>
        /// True only when the constructor allowed fallbacks and SetEnabled turned them on.
        /// </summary>
        public bool isEnabled => _isEnabled && isAllowed;

        public VideoQualityFallbacks(bool allowed)
        {
            isAllowed = allowed;
            fallbacks.Add(new Fallback() { quality = 0 });
            fallbacks.Add(new Fallback() { quality = 1 });
            fallbacks.Add(new Fallback() { quality = 2 });
            fallbacks.Add(new Fallback() { quality = -1, ignoreQuality = true });

            fallback = fallbacks[0];
            startFallback = fallback;
        }

        public void SetEnabled(bool enabled)
        {
            if (!isAllowed)
            {
                return;
            }
            _isEnabled = enabled;
            UnityEngine.Debug.Log($"{TAG}SetEnabled={enabled}");
        }

        public void Reset(int quality)
        {
            if (!isAllowed)
            {
                return;
            }
            UnityEngine.Debug.Log($"{TAG}Reset to quality={quality}");
            // An unknown quality falls back to the first entry; whatever is picked becomes the new
            // start that IsEnd compares with.
            fallback = fallbacks.Find(x => x.quality == quality);
            if (fallback == null)
            {
                fallback = fallbacks[0];
            }
            startFallback = fallback;
        }

        public void Next()
        {
            if (!isAllowed)
            {
                return;
            }
            int idx = fallbacks.IndexOf(fallback);
            // Wraps from the last entry back to the first; e.g. after Reset(1), Next gives 2, then
            // -1, then 0, then 1.
            idx = (idx + 1) % fallbacks.Count;
            fallback = fallbacks[idx];
            UnityEngine.Debug.Log($"{TAG}Next to quality={fallback.quality}, ignore={fallback.ignoreQuality}");
        }

        public bool IsEnd()
        {
            if (!isAllowed)
            {
                return true;
            }
            // Also true right after Reset, before any Next, because the current entry is still the
            // start.
            return startFallback == fallback;
        }
    }

    /// <summary>
    /// Result of handling a request header; the one-argument constructor sets processError to true.
    /// </summary>
    internal struct RequestHeaderResult
    {
        public bool success;
        public bool processError;

        public RequestHeaderResult(bool success) : this(success, true)
        {
        }

        public RequestHeaderResult(bool success, bool processError)
        {
            this.success = success;
            this.processError = processError;
        }
    }

    /// <summary>
    /// Player-type combo box whose dropdown also holds a list of lines placed beside the hovered or
    /// tapped entry. A line pick sets both the line and the player in VideoPlayerType. Init and
    /// Uninit must be paired, since Init subscribes to that class's static events.
    /// </summary>
    public class VideoModeSwitch
    {
        private GComboBox comboBox;
        private Action onTouchBegin;
        private GComponent videoLine;
        private GList popupList;
        private GList lineList;
        private GObject lineSource;
        private bool existLines;
        /// <summary>
        /// Mobile platforms have no hover, so the code removes hover pages and opens the line list
        /// on tap instead of rollover.
        /// </summary>
        private bool UseTouchMode => UnityEngine.Application.isMobilePlatform;
        /// <summary>
        /// Static and shared across instances; set by the rollover and touch handlers and cleared
        /// on rollout or when the dropdown leaves the stage.
        /// </summary>
        public static bool IsRollOver { get; private set; }
        public GComboBox root => comboBox;

        public VideoModeSwitch(GComboBox comboBox, bool existLines = true)
        {
            this.comboBox = comboBox;
            this.existLines = existLines;

            // ui
            videoLine = comboBox.dropdown.GetChild("videoline").asCom;
            videoLine.visible = false;
            popupList = comboBox.dropdown.GetChild("list") as GList;
            // Existing click handlers on the shared popup list are cleared first, so only this
            // instance's handler runs.
            popupList.onClickItem.Clear();
            popupList.onClickItem.Add(OnClickModeItem);

            lineList = videoLine.GetChild("lines").asList;
            lineList.RemoveChildrenToPool();
            lineList.itemRenderer = OnRenderLine;
            lineList.onClickItem.Add(OnVideoLineClicked);
            // Runs on each press before the dropdown opens: hides the line list, drops the
            // previous line source and syncs each popup item's controllers with the current
            // selection.
            comboBox.onTouchBegin.Add(() =>
            {
                videoLine.visible = false;
                lineList.selectedIndex = -1;
                IsRollOver = true;
                lineSource = null;
                if (popupList != null)
                {
                    popupList.selectedIndex = comboBox.selectedIndex;
                    for (int i = 0; i < popupList.numChildren; ++i)
                    {
                        var item = popupList.GetChildAt(i).asCom;
                        item.GetController("activate").SetSelectedPage("no");
                        // Page 0 means lines exist and page 1 means they do not.
                        item.GetController("existLines").selectedIndex = existLines ? 0 : 1;
                        // Removed before it is added because this handler runs on every press;
                        // without it the rollover handler would stack up.
                        item.onRollOver.Remove(OnComboBoxRollOver);
                        item.onRollOver.Add(OnComboBoxRollOver);
                        if (UseTouchMode)
                        {
                            var btnCtrl = item.GetController("button");
                            btnCtrl.RemovePage("over");
                            btnCtrl.RemovePage("selectedOver");
                            item.GetController("activate").SetSelectedPage(i == comboBox.selectedIndex ? "yes" : "no");
                        }
                    }

                    // With touch input there is no rollover to open the lines, so the lines for
                    // the selected player are shown right away.
                    if (UseTouchMode)
                    {
                        int selectedIndex = comboBox.selectedIndex;
                        if (selectedIndex >= 0 && selectedIndex < popupList.numChildren)
                        {
                            ShowLineMode(popupList.GetChildAt(selectedIndex));
                        }
                    }
                }

                onTouchBegin?.Invoke();
            });
            comboBox.onRollOver.Add(HandleRollover);
            comboBox.onRollOut.Add(HandleRollout);
            comboBox.dropdown.onRollOver.Add(HandleRollover);
            comboBox.dropdown.onRollOut.Add(HandleRollout);
            comboBox.dropdown.onRemovedFromStage.Add(HandleRollout);
            // The line count is checked each time the dropdown appears on stage, so changes to
            // VideoPlayerType.videoLines show up.
            comboBox.dropdown.onAddedToStage.Add(OnLineDropDown);
        }

        public void RefreshLineUI()
        {
            // Only changes the list when the count differs; setting numItems calls OnRenderLine
            // for each entry.
            if (lineList.numItems != VideoPlayerType.videoLines.Count)
            {
                lineList.numItems = VideoPlayerType.videoLines.Count;
                lineList.ResizeToFit();
            }
        }

        private void OnRenderLine(int index, GObject obj)
        {
            obj.text = VideoPlayerType.videoLines[index].name;
            if (UseTouchMode)
            {
                var btnCtrl = obj.asCom.GetController("button");
                btnCtrl.RemovePage("over");
                btnCtrl.RemovePage("selectedOver");
            }
        }

        public void Init(bool visible = true)
        {
            VideoPlayerType.OnPlayerTypeChanged += OnVideoPlayerChanged;
            VideoPlayerType.OnLineChanged += OnVideoLineChanged;
            // Items and values use the same names, so the combo box value can be set straight from
            // VideoPlayerType.CurrentName.
            comboBox.items = comboBox.values = VideoPlayerType.Names;
            comboBox.value = VideoPlayerType.CurrentName;
            comboBox.visible = visible;
            videoLine.visible = false;
        }

        public void Uninit()
        {
            VideoPlayerType.OnLineChanged -= OnVideoLineChanged;
            VideoPlayerType.OnPlayerTypeChanged -= OnVideoPlayerChanged;
        }

        public void SetTouchBeginCallback(Action callback)
        {
            onTouchBegin = callback;
        }

        public void SetEnabled(bool enable)
        {
            comboBox.enabled = enable;
        }

        public void SetVisible(bool visible)
        {
            comboBox.visible = visible;
        }

        public void HidePopup()
        {
            GRoot.inst.HidePopup(comboBox.dropdown);
        }

        private void OnVideoPlayerChanged()
        {
            comboBox.value = VideoPlayerType.CurrentName;
        }

        private void OnVideoLineChanged()
        {
            HidePopup();
        }

        private void OnVideoLineClicked(EventContext context)
        {
            // The popup item that opened the lines maps by its index to the VideoPlayers value;
            // without a source the click is ignored.
            int sourceIndex = popupList.GetChildIndex(lineSource);
            if (-1 == sourceIndex)
            {
                return;
            }

            var videoPlayer = (VideoPlayers)sourceIndex;

            // 点击当前项
            if (VideoPlayerType.selectedLineIndex == lineList.selectedIndex && VideoPlayerType.VideoPlayer == videoPlayer)
            {
                return;
            }

            // The line is changed before the player is set.
            VideoPlayerType.ChangeLine(lineList.selectedIndex);
            VideoPlayerType.VideoPlayer = videoPlayer;
        }

        /// <summary>
        /// Desktop only: marks the hovered item as active, clears the others and opens its line
        /// list.
        /// </summary>
        private void OnComboBoxRollOver(EventContext context)
        {
            if (UseTouchMode)
            {
                return;
            }

            GObject item = context.sender as GObject;
            for (int i = 0; i < popupList.numChildren; ++i)
            {
                var child = popupList.GetChildAt(i);
                child.asCom.GetController("activate").SetSelectedPage(child == item ? "yes" : "no");
            }

            ShowLineMode(item);
        }

        private void OnClickModeItem(EventContext context)
        {
            GObject item = context.data as GObject;
            popupList.selectedIndex = comboBox.selectedIndex;
            if (UseTouchMode)
            {
                for (int i = 0; i < popupList.numChildren; ++i)
                {
                    var child = popupList.GetChildAt(i);
                    child.asCom.GetController("activate").SetSelectedPage(child == item ? "yes" : "no");
                }
            }

            // With lines, a click opens the line list; without lines, it sets the player from the
            // item's index and closes the popup.
            if (existLines)
            {
                ShowLineMode(item);
            }
            else
            {
                int itemIndex = popupList.GetChildIndex(item);
                if (-1 != itemIndex)
                {
                    VideoPlayerType.VideoPlayer = (VideoPlayers)itemIndex;
                }
                HidePopup();
            }
        }

        private void ShowLineMode(GObject target)
        {
            if (!existLines)
            {
                return;
            }

            // Aligns the line list's top with the middle of the target's right edge, 30 units
            // higher, converted into the list's parent coordinates.
            Vector2 pos = target.LocalToGlobal(new Vector2(target.width, target.height * 0.5f));
            pos = videoLine.parent.GlobalToLocal(pos);
            videoLine.y = pos.y - 30;
            videoLine.visible = true;

            lineSource = target;
            int targetIndex = popupList.GetChildIndex(lineSource);
            // Shows the current line as selected only when the target is the active player;
            // otherwise no line is highlighted.
            if ((int)VideoPlayerType.VideoPlayer == targetIndex)
            {
                lineList.selectedIndex = VideoPlayerType.selectedLineIndex;
            }
            else
            {
                lineList.selectedIndex = -1;
            }
        }

        private void HandleRollover()
        {
            IsRollOver = true;
        }

        private void HandleRollout()
        {
            IsRollOver = false;
        }

        private void OnLineDropDown()
        {
            RefreshLineUI();
        }
    }

    /// <summary>
    /// Tooltip view with a message text and an optional action button; a null component leaves
    /// every field unset, so the setters do nothing.
    /// </summary>
    public class VideoIssueTips : Tooltip.IView
    {
        private GComponent _root;
        private GTextField _issueText;
        private GButton _issueInteraction;

        private Controller _typeCtrl;

        public Action OnInteraction;

        public VideoIssueTips(GComponent component)
        {
            if (component != null)
            {
                _root = component;

                _typeCtrl = component.GetController("type");
                _issueText = component.GetChild("IssueText").asTextField;
                _issueInteraction = component.GetChild("InteractionButton").asButton;
                _issueInteraction.onClick.Add(OnInteractionClicked);
            }
        }

        public void SetTips(string tips)
        {
            if (_issueText != null)
            {
                _issueText.text = tips;
            }
        }

        public void SetInteractionMessage(string message)
        {
            if (_issueInteraction != null)
            {
                // Page 0 shows the button and page 1 is chosen when the message is empty.
                _typeCtrl.selectedIndex = string.IsNullOrEmpty(message) ? 1 : 0;
                _issueInteraction.text = message;
            }
        }

        public void SetVisible(bool visible)
        {
            if (_root != null)
            {
                _root.visible = visible;
            }
        }

        private void OnInteractionClicked()
        {
            OnInteraction?.Invoke();
        }
    }
}
