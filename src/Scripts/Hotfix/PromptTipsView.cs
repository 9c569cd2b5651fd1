/*
 * Drives the lesson's prompt button list and a separate list of video tips, and opens a detail
 * window when a tip is clicked. Triggered prompts arrive through PromptDatas.onPromptTriggered. In
 * normal style each one plays a throttled sound, appends a button and sends a receive event. In
 * low-age style the ButtonLampTip handles triggers instead. A click opens a mix or audio window or
 * a video popup, marks the prompt read, re-renders it and broadcasts the total and unread counts
 * as EVT_PROMPT_TIP_COUNT. Owners forward the listed notifications to HandleNotification and call
 * OnRemove to unsubscribe.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using Newtonsoft.Json.Linq;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;
using PureMVC.Interfaces;
using Newtonsoft.Json;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    public class PromptTipsView
    {
        private const string TAG = "PromptTipsView";

        public const string TipAppearSound = "audio/tips.mp3";

        protected GComponent _viewCom;

        protected AppProxy _appProxy;
        GList _tipsList;
        protected GList _videoTipsList;
        protected System.Action<bool> _clickCallback;
        public System.Action<WindowPrompt,bool> OnPromptWindowShow;
        /// <summary>
        /// Anchor taken from "winAnchor" in view coordinates. Windows are placed so that their
        /// right edge sits at this x.
        /// </summary>
        protected Vector3 _winPos;
        /// <summary>
        /// The only detail window open at a time. It is disposed before another opens and set to
        /// null by its close callback.
        /// </summary>
        WindowPrompt _promptWindow;
        /// <summary>
        /// URL of the last video tip clicked. Its popup-closed notification clears the selection.
        /// </summary>
        protected string _videoUrl;
        /// <summary>
        /// Real time of the last tip sound, used to allow at most one sound per second.
        /// </summary>
        protected float _tipSoundTime;
        /// <summary>
        /// Entry animation for a newly added video tip. It is replaced on each such render.
        /// </summary>
        protected Sequence videoButtonShowSequence;
        private ButtonLampTip _btnLampTip;
        protected float _animTipCloseTime;
        /// <summary>
        /// Optional "lowAge" controller. When it is null the view always behaves in normal style.
        /// </summary>
        protected Controller _lowAgeCtrl;
        
        public GList VideoTipsList => _videoTipsList;

        public GList TipsList => _tipsList;

        public Action<bool> ClickTipCallback { get => _clickCallback; set => _clickCallback = value; }

        /// <summary>
        /// Height the tips list may reach before it stops growing and scrolls.
        /// </summary>
        float _maxHeight = 0;

        //已选择TIP
        protected int _selectIndex = -1;

        /// <summary>
        /// When true, the last video tip plays its entry animation as it renders. Set by
        /// UpdateVideoTipsList.
        /// </summary>
        protected bool doShowVideoAddEffect = false;
        public PromptTipsView()
        {

        }

        public PromptTipsView(GComponent view) : this(view, null)
        {
        }

        /// <summary>
        /// Default layout, where the video list is the child "video_tips_list" of the view.
        /// </summary>
        public PromptTipsView(GComponent view, System.Action<bool> clickCallback)
            : this(view, view.GetChild("video_tips_list").asList, clickCallback)
        {
        }

        /// <summary>
        /// As above, for layouts whose video tips list lies outside the tips view: the view must
        /// contain "tipList", "height" and "winAnchor".
        /// </summary>
        protected PromptTipsView(GComponent view, GList videoTipsList, System.Action<bool> clickCallback)
        {
            this._viewCom = view;
            this._tipsList = view.GetChild("tipList").asList;
            this._videoTipsList = videoTipsList;
            // In sub-window mode the height is fixed at 556 − 140 = 416 rather than read from the
            // "height" child.
            if(UIModule.IsSubWindowMode)
            {
                _maxHeight = 556 - 140;
            }
            else
            {
                _maxHeight = view.GetChild("height").height;
            }
            _winPos = view.GetChild("winAnchor").position;
            this._appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _clickCallback = clickCallback;
            // Created here so the field is non-null before the first video render.
            videoButtonShowSequence = DOTween.Sequence();
            Init();
        }

        /// <summary>
        /// Re-reads the "height" child after switching the "posY" page. The list is only shrunk
        /// here. Growth happens on the next ResizeToFit.
        /// </summary>
        public void UpdateTipsPosY(string pageName)
        {
            _viewCom.GetController("posY").SetSelectedPage(pageName);
            _maxHeight = _viewCom.GetChild("height").height;
            if (_tipsList.height > _maxHeight)
            {
                _tipsList.height = _maxHeight;
            }
        }


        public virtual void Init()
        {
            _tipsList.itemRenderer = RenderPromptItem;
            _viewCom.GetController("posY").SetSelectedPage("default");
            // Both lists start empty. Their contents come later from UpdatePromptList,
            // AddOneTipButton and UpdateVideoTipsList.
            _tipsList.numItems = 0;
            _tipsList.visible = _tipsList.numItems > 0;

            _videoTipsList.itemRenderer = RenderVideoTipItem;
            _videoTipsList.numItems = 0;
            _videoTipsList.visible = false;

            _lowAgeCtrl = _viewCom.GetController("lowAge");
            _lowAgeCtrl?.SetSelectedPage("false");

            if (_appProxy.PromptDatas != null)
            {
                // Removing before adding keeps a single subscription if Init runs more than once.
                _appProxy.PromptDatas.onPromptTriggered -= OnPromptTriggered;
                _appProxy.PromptDatas.onPromptTriggered += OnPromptTriggered;
            }
        }

        public void SetLowAgeStyle()
        {
            // Only layouts that have the lowAge controller get a lamp. With the page set to
            // "true", OnPromptTriggered ignores triggers and the lamp's own subscription reacts
            // instead.
            if (_lowAgeCtrl != null)
            {
                _lowAgeCtrl.SetSelectedPage("true");
                _btnLampTip = new ButtonLampTip(_viewCom.GetChild("lowAgeTip").asCom);
                _btnLampTip.promptTipsView = this;
            }
        }

        protected void OnPromptTriggered(Prompt prompt)
        {
            if (_lowAgeCtrl == null || _lowAgeCtrl.selectedPage == "false")
            {
                TriggerPrompt(prompt.id);
            }
        }

        public void CheckPrompt(float dt = 0f)
        {
            _appProxy.PromptDatas?.CheckPrompt();
        }
        
        public void CheckCrmPrompt(float dt = 0f)
        {
            _appProxy.PromptDatas?.CheckCrmPrompt();
        }
 
        /// <summary>
        /// The click handler reads tips[index] at click time, so it uses the current list. It plays
        /// the tip, removes it from mVideoTips and rebuilds the list.
        /// </summary>
        protected void RenderVideoTipItem(int index, GObject item)
        {
            List<PresetVideoItem> tips = _appProxy.mVideoTips;
            // Entry effect for the last item: it starts at scale 0. After a 0.2 s delay it turns
            // full size and slides 200 px in from the right over 0.2 s. After another 0.5 s it
            // scales from 1.1 to 1.0 over 0.5 s with a bounce.
            if (doShowVideoAddEffect && index == tips.Count - 1)
            {
                item.asCom.scale = Vector2.zero;
                videoButtonShowSequence = DOTween.Sequence();
                videoButtonShowSequence.Append(DOTween.To(
                        (float v) =>
                        {
                            item.asCom.position = new Vector2(v, item.asCom.position.y);
                        },
                        item.asCom.position.x + 200f,
                        item.asCom.position.x,
                        0.2f)
                    .SetEase(Ease.Linear)
                    .OnStart(() =>
                    {
                        item.asCom.scale = Vector2.one;
                    }).SetDelay(0.2f));
                videoButtonShowSequence.Append(DOTween.To(
                        (float v) =>
                        {
                            item.asCom.scale = new Vector2(v, v);
                        },
                        1.1f,
                        1.0f,
                        0.5f)
                    .SetEase(Ease.InBounce).SetDelay(0.5f));
                videoButtonShowSequence.Play();
            }
            item.onClick.Set(() =>
            {
                PresetVideoItem data = tips[index];
                IMHelper.Instance.OnlineClassInstance.BroadcastVideoInstance.PlayTips(data);
                _appProxy.mVideoTips.Remove(data);
                UpdateVideoTipsList();
            });
        }

        private void RenderPromptItem(int index, GObject item)
        {
            PromptData promptsData = _appProxy.PromptDatas;
            if (promptsData == null) return;
            Prompt prompt = promptsData.GetTriggeredPrompt(index);
            if (prompt == null) return;
            // The item name stores the index for OnClickPromptItem to parse, and data holds the
            // Prompt for the window.
            item.name = index.ToString();
            item.data = prompt;
            bool readed = promptsData.IsReaded(prompt.id);
            GComponent body = item.asCom.GetChild("body").asCom;
            Controller readedCtrl = body.GetController("readed");
            readedCtrl.SetSelectedPage(readed ? "true" : "false");
            Controller answerCtrl = body.GetController("answer");
            answerCtrl.SetSelectedPage(prompt.isAnswer ? "true" : "false");
            item.asCom.GetController("new").SetSelectedPage("false");
            // The "new" badge is shown only for unread prompts.
            if (!readed)
            {
                item.asCom.GetController("new").SetSelectedPage("true");
            }
            item.onClick.Set(OnClickPromptItem);
            CourseProxy _indexCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // Same id parsing as in tracking: "12_3" gives 3. Every render sends this learning
            // event, so rebuilding the list sends it again for each item.
            long tipNum = long.Parse(prompt.id.Contains("_") ? prompt.id.Split('_')[1] : prompt.id);
            _indexCourseProxy.LearningProxy.TrackAssistTipsRecieveEvent(tipNum, GetTypeStr(prompt.contentType));
        }
        
        public void UpdateLowAgeTipEntry()
        {
            if (_btnLampTip == null)
            {
                return;
            }

            PromptData promptsData = _appProxy.PromptDatas;
            if (promptsData == null)
            {
                return;
            }

            // Nothing changes while no prompt has been triggered. Otherwise the unread count picks
            // the lamp state, without animation.
            int total = promptsData.promptsTriggered.Count;
            int unReaded = promptsData.GetNewPromptCount();
            if (total > 0)
            {
                if (unReaded > 0)
                    _btnLampTip.ChangeToUnreadState(false);
                else
                    _btnLampTip.ChangeToReadedState();
            }
        }

        //更新提示列表
        public virtual void UpdatePromptList()
        {
            PromptData promptsData = _appProxy.PromptDatas;
            if (promptsData == null) return;
            Dictionary<string, PromptTriggered> promptsTriggered = promptsData.promptsTriggered;
            // Setting numItems renders every triggered prompt. The list then fits its content and
            // is capped at _maxHeight.
            _tipsList.numItems = promptsTriggered.Count;
            _tipsList.visible = _tipsList.numItems > 0;
            _tipsList.touchable = _tipsList.numItems > 0;
            _tipsList.ResizeToFit();
            if (_tipsList.height > _maxHeight)
            {
                _tipsList.height = _maxHeight;
            }

            int idx = -1;
            int unReaded = 0;
            int firstUnReaded = -1;
            // Finds the first unread position: for read flags [true, false, false], firstUnReaded
            // is 1 and unReaded is 2.
            foreach (PromptTriggered prompt in promptsTriggered.Values)
            {
                idx++;
                if (!prompt.readed)
                {
                    unReaded++;
                    if (firstUnReaded < 0)
                        firstUnReaded = idx;
                }
            }
            if (firstUnReaded >= 0)
                _tipsList.ScrollToView(firstUnReaded, true);
            // Listeners of this notification receive the total and unread counts.
            TipCount tipCnt = default(TipCount);
            tipCnt.total = promptsTriggered.Count;
            tipCnt.unReaded = unReaded;
            VeryFacade.Instance.SendNotification("EVT_PROMPT_TIP_COUNT", tipCnt);
        }
        //新增提示列表,只执行当前需要新增的按钮,确定新按钮位置不变
        public virtual async void AddOneTipButton(int childIndex)
        {
            var py = _tipsList.scrollPane.posY;
            string url = "ui://Morton/BtnTipsWidget";
            GObject obj = UIPackage.CreateObjectFromURL(url);

            _tipsList.AddChildAt(obj, childIndex);

            RenderPromptItem(childIndex, obj);
            _tipsList.visible = _tipsList.numItems > 0;
            _tipsList.touchable = _tipsList.numItems > 0;
            _tipsList.ResizeToFit();
            if (_tipsList.height > _maxHeight)
            {
                _tipsList.height = _maxHeight;
            }
            _tipsList.scrollPane.SetPosY(py, false);
            await FSTask.Delay(1);
            _tipsList.ScrollToView(childIndex, true);
            int unReaded = 0;
            PromptData promptsData = _appProxy.PromptDatas;
            // The count notification is skipped when PromptDatas is null.
            if (promptsData == null) return;
            Dictionary<string, PromptTriggered> promptsTriggered = promptsData.promptsTriggered;
            foreach (PromptTriggered prompt in promptsTriggered.Values)
            {
                if (!prompt.readed)
                    unReaded++;
            }
            TipCount tipCnt = default(TipCount);
            tipCnt.total = promptsTriggered.Count;
            tipCnt.unReaded = unReaded;
            VeryFacade.Instance.SendNotification("EVT_PROMPT_TIP_COUNT", tipCnt);
        }

        public virtual void UpdateVideoTipsList(bool showAddEffect = false)
        {
            doShowVideoAddEffect = showAddEffect;
            // Dropping to zero first makes every item render again, so the entry effect reaches
            // the new last item.
            _videoTipsList.numItems = 0;
            _videoTipsList.numItems = _appProxy.mVideoTips.Count;
            _videoTipsList.visible = _videoTipsList.numItems > 0;
        }

        private void OnClickPromptItem(EventContext context)
        {
            // The index comes from the item name set in RenderPromptItem. Clicking the already
            // selected tip does nothing.
            int index = int.Parse((context.sender as GObject).name);
            if (index == _selectIndex) return;
            if (_promptWindow != null)
            {
                _promptWindow.Dispose();
                _promptWindow = null;
            }
            Select(index);
            GObject btn = _tipsList.GetChildAt(index);
            List<MixElement> data = new List<MixElement>();
            Prompt prompt = btn.data as Prompt;
            HotLog.LogTrack(TAG, "OnClickPromptItem", prompt.contentType.ToString());
            // The callback receives whether the prompt is an answer.
            _clickCallback?.Invoke(prompt != null ? prompt.isAnswer : false);
            Vector3 winPos = _winPos;
            switch (prompt.contentType)
            {
                case ContentType.TEXT:
                case ContentType.IMAGES:
                case ContentType.IMG_TXT_MIX:
                    // Mix windows are parented to the view's grandparent. The x is the anchor
                    // minus the window width, e.g. anchor 800 and width 300 give 500. That point
                    // is then converted from view space through global space into the window
                    // parent's space.
                    _promptWindow = new WindowPromptMix(prompt, _viewCom.parent.asCom.parent);
                    winPos.x = _winPos.x - _promptWindow.WindowView.width;
                    var nPos = _viewCom.LocalToGlobal(winPos);
                    var localP = _promptWindow.WindowView.parent.GlobalToLocal(nPos);
                    _promptWindow.Position = localP;
                    break;
                case ContentType.VIDEO:
                    string url = (string)prompt.info["url"];
                    _videoUrl = url;
                    Debug.LogFormat("[PromptTipsView] - click prompt video Url :{0}",_videoUrl);
                    // A video opens a popup and no _promptWindow, so the selection stays until
                    // EVT_POPUP_VIDEO_VIEW_CLOSED arrives with the same URL.
                    VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { _videoUrl });
                    break;
                case ContentType.AUDIO:
                    _promptWindow = new WindowPromptAudio(prompt);
                    winPos.x = _winPos.x - _promptWindow.WindowView.width;
                    var nPosAudio = _viewCom.LocalToGlobal(winPos);
                    var localPAudio = _promptWindow.WindowView.parent.GlobalToLocal(nPosAudio);
                    _promptWindow.Position = localPAudio;
                    break;
            }
            PromptData promptsData = _appProxy.PromptDatas;
            // Counts are recomputed and broadcast only when this click changes the read state.
            if (!promptsData.IsReaded(prompt.id))
            {
                promptsData.ReadPrompt(prompt.id);
                RenderPromptItem(index, btn);
                Dictionary<string, PromptTriggered> promptsTriggered = promptsData.promptsTriggered;
                int unReaded = 0;
                int total = 0;
                foreach (PromptTriggered p in promptsTriggered.Values)
                {
                    total++;
                    if (!p.readed)
                        unReaded++;
                }
                TipCount tipCnt = default(TipCount);
                tipCnt.total = total;
                tipCnt.unReaded = unReaded;
                VeryFacade.Instance.SendNotification("EVT_PROMPT_TIP_COUNT", tipCnt);
            }
            GComponent body = btn.asCom.GetChild("body").asCom;
            Controller readedCtrl = body.GetController("readed");
            readedCtrl.SetSelectedPage("true"); 
            if (_promptWindow != null)
            {
                OnPromptWindowShow?.Invoke(_promptWindow, true);
                // On close, the selection is cleared and listeners are told before the reference
                // is dropped.
                _promptWindow.CloseCallback = () =>
                {
                    HotLog.LogTrack(TAG, "promptWindow close");
                    Select(-1);
                    OnPromptWindowShow?.Invoke(_promptWindow, false);
                    _promptWindow = null;
                };
            }
            // The read event is sent on every click that gets this far, even for prompts already
            // read.
            ReadPromptSenSorAndLearningProxy(prompt);
        }

        protected void ReadPromptSenSorAndLearningProxy(Prompt prompt)
        {
            CourseProxy _indexCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (prompt != null)
            {
                Dictionary<string, object> properties = _appProxy.BuildCommonTrackProperties(true);
                long tipNum = long.Parse(prompt.id.Contains("_") ? prompt.id.Split('_')[1] : prompt.id);
                properties["context_tipNum"] = tipNum;
                properties["context_tipType"] = GetTypeStr(prompt.contentType);

                properties["chapter_id"] = _indexCourseProxy.LearningProxy.ChapterId;
                properties["arrangement_id"] = _indexCourseProxy.LearningProxy.CourseId;
                properties["node_id"] = _indexCourseProxy.LearningProxy.CurrentNodeId;
                properties["scene_id"] = _indexCourseProxy.LearningProxy.CurrentSceneId;
                properties["page"] = _indexCourseProxy.GetTrackPageName();

                SensorsDataAPI.Track("u3d_assist_tips_check", properties);
            }
        }

        //接收通知
        public void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                // Triggers are handled through the PromptData event, so this notification is a
                // no-op.
                case "EVT_TRIGGER_PROMPT_TIP":
                    break;
                case "EVT_IDE_SHOW_MSG_BOX": //对话框弹出，需要隐藏提示
                    HidePromptView();
                    break;
                case "EVT_POPUP_VIDEO_VIEW_CLOSED":
                    // The body is cast through object to a string URL.
                    HandlePopupVideoViewClosed((string)(object)notification.Body);
                    break;
                case "EVT_HIDE_PROMPT_VIEW": //外部通知，隐藏提示
                    HidePromptView();
                    break;
                case "EVT_AUDIO_STOPPED"://语音停止
                    HandleAudioStopped((string)notification.Body);
                    break;
                case "EVT_AUDIO_PLAYED"://语音开始播放
                    HandleAudioPlayed((string)notification.Body);
                    break;
                case "CMD_LOCK_SCREEN"://锁屏
                    HandleLockScreenCmd();
                    break;
            }
        }

        protected virtual void HidePromptView()
        {
            // Acts only on an open window that has not been disposed.
            if (_promptWindow != null && !_promptWindow.Disposed)
                _promptWindow.Dispose();
        }

        public virtual void HandlePopupVideoViewClosed(string videoUrl)
        {
            if (_videoUrl == videoUrl)
            {
                Select(-1);
            }
        }

       protected virtual void TriggerPrompt(string promptId)
       {
           // Throttles the sound: one played at 10.0 s silences a trigger at 10.6 s, and one at
           // 11.2 s plays again.
           if (Time.realtimeSinceStartup - _tipSoundTime > 1)
           {
               AudioUtil.PlaySound(TipAppearSound);
               _tipSoundTime = Time.realtimeSinceStartup;
           }

           // Appends at the end, since the index equals the current item count.
           AddOneTipButton(_tipsList.numItems);
           SendTriggerPromptSensor(promptId);
       }

        protected void SendTriggerPromptSensor(string promptId)
        {
            Prompt pt = _appProxy.PromptDatas.GetConfig(promptId);
            CourseProxy _indexCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (pt != null)
            {
                Dictionary<string, object> properties = _appProxy.BuildCommonTrackProperties(true);
                long tipNum = long.Parse(promptId.Contains("_") ? promptId.Split('_')[1] : promptId);
                properties["context_tipNum"] = tipNum;
                properties["context_tipType"] = GetTypeStr(pt.contentType);

                properties["chapter_id"] = _indexCourseProxy.LearningProxy.ChapterId;
                properties["arrangement_id"] = _indexCourseProxy.LearningProxy.CourseId;
                properties["node_id"] = _indexCourseProxy.LearningProxy.CurrentNodeId;
                properties["scene_id"] = _indexCourseProxy.LearningProxy.CurrentSceneId;
                properties["page"] = _indexCourseProxy.GetTrackPageName();

                SensorsDataAPI.Track("u3d_assist_tips_recieve", properties);
            }
        }

        /// <summary>
        /// Same label mapping as PromptTipTrack.GetTypeStr.
        /// </summary>
        public string GetTypeStr(ContentType contentType)
        {
            switch (contentType)
            {
                case ContentType.TEXT: return "word";
                case ContentType.AUDIO: return "record";
                case ContentType.VIDEO: return "video";
                case ContentType.IMAGES: return "picture";
                case ContentType.IMG_TXT_MIX: return "mix";
            }
            return "unknow";
        }

        public void SetPosition(Vector3 pos)
        {
            _viewCom.position = pos;
        }

        protected virtual void HandleAudioStopped(string audioUrl)
        {
            if (_promptWindow != null && !_promptWindow.Disposed)
                _promptWindow.HandleAudioStopped(audioUrl);
        }

        private void HandleLockScreenCmd()
        {
            if (_promptWindow != null && !_promptWindow.Disposed)
                _promptWindow.HandleLockScreenCmd();
        }
        
        protected virtual void HandleAudioPlayed(string audioUrl)
        {
            if (_promptWindow != null && !_promptWindow.Disposed)
                _promptWindow.HandleAudioPlayed(audioUrl);
        }

        /// <summary>
        /// Highlights only the body button at index. Passing −1 clears every highlight. Keeping
        /// _selectIndex lets a repeated click on the same tip be ignored.
        /// </summary>
        public virtual void Select(int index)
        {
            _selectIndex = index;
            for (int i = 0; i < _tipsList.numChildren; i++)
            {
                GObject btn = _tipsList.GetChildAt(i);
                btn.asCom.GetChild("body").asButton.selected = i == index;
            }
        }


        //获得提示按钮
        public virtual void SetBtnTips(GButton btn)
        {

        }

        public virtual void OnBtnTipsClick()
        {

        }

        /// <summary>
        /// Disposes the lamp, empties the list and drops the trigger subscription that Init added.
        /// </summary>
        public virtual void OnRemove()
        {
            _btnLampTip?.Dispose();
            _btnLampTip = null;
            _tipsList.numItems = 0;
            if (_appProxy.PromptDatas != null)
            {
                _appProxy.PromptDatas.onPromptTriggered -= OnPromptTriggered;
            }
        }

        /// <summary>
        /// 手机端收啊到课件切换消息时调用，将不存在的问号设置为已读
        /// </summary>
        /// <param name="id">问号的ID</param>
        public virtual void MobileReadPrompt(string id)
        {
            
        }
        /// <summary>
        /// The names HandleNotification handles; owners merge them into their own interests.
        /// </summary>
        public static readonly string[] ListNotificationInterests = new[]{
            "EVT_POPUP_VIDEO_VIEW_CLOSED",
            "EVT_IDE_SHOW_MSG_BOX", 
            "EVT_HIDE_PROMPT_VIEW",
            "EVT_AUDIO_STOPPED",
            "EVT_AUDIO_PLAYED",
            "CMD_LOCK_SCREEN"
        };
    }
}
