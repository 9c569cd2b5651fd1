/*
 * Shows the prompts triggered in AppProxy.PromptDatas and the content of the selected one. Up to
 * MaxTipCntH prompts fill the main list in reverse data order, so the last triggered prompt is
 * item 0; older ones go to a popup list opened by the more button. Both lists convert a UI index
 * to a data index counted back from the end of promptsTriggered. Selecting an item marks it read,
 * tracks it, and rebuilds the content area as text, a paged image gallery, audio playback or a
 * video button. Update is meant to be polled: it refreshes the more button's unread badge and
 * rebuilds the lists when the prompt count changes.
 */
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

namespace Scripts.Hotfix {
    public class IMPrompTipsView {
        private AppProxy _appProxy;
        public int ProjectId { get; set; }

        private FairyGUI.GComponent _view; // 组件：
        private GComponent _moreTipsPopup; // 组件：更多消息框
        private GComponent _contentCom; // 组件：消息内容
        private GList _tipList; // 列表：提示消息列表
        private GTextField _labelPage; // 文本：页码信息
        private GButton _btnMoreTip; // 按钮: 更多消息
        private GButton _btnPrevious; // 按钮: 上一页
        private GButton _btnNext; // 按钮: 下一页
        private GButton _btnVideoPlay; // 按钮: 视频播放
        private GList _moreTipList; // 列表： 更多消息列表

        /// <summary>
        /// Id of the prompt whose content is on screen. RenderListItem uses it to keep that button
        /// selected, and UpdatePromptList auto-selects the first item only while it is null or
        /// empty.
        /// </summary>
        private string _selectedPromptId; // 正在展示的消息

        // 控制器：
        private Controller _showMoreBtnCtrl; // 控制器：是否可见 查看更多消息
        private Controller _showPageCtrl; // 控制器：是否显示页码
        private Controller _contentTypeCtrl; // 控制器：切换消息类型

        // 数据
        private const int MaxTipCntH = 6; // list最多显示的条数   
        private int _contentComHeight;
        /// <summary>
        /// Zero-based position in _images. The navigation buttons keep it within 0 to Count-1 by
        /// disabling themselves at the ends.
        /// </summary>
        private int _currentImgIndex;
        private ImgTxtMixViewControl _mixContentView;
        private List<string> _images = new List<string>();
        private string _videoUrl;
        private AudioPlayerControl _audioPlayer;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="view"></param>
        public IMPrompTipsView(GComponent view) {
            this._view = view;
            Init();
        }

        /// <summary>
        /// Called from the constructor. Every child, controller and handler is looked up by name
        /// here, so this must run before UpdatePromptList or Update.
        /// </summary>
        public void Init() {
            _appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;

            // 界面
            _tipList = _view.GetChild("tipList").asList;
            _btnMoreTip = _view.GetChild("btnMore").asButton;
            _moreTipsPopup = _view.GetChild("moreTips").asCom;
            _moreTipList = _moreTipsPopup.GetChild("list").asList;
            _labelPage = _view.GetChild("page").asTextField;
            _btnPrevious = _view.GetChild("btnPre").asButton;
            _btnNext = _view.GetChild("btnNext").asButton;
            _btnVideoPlay = _view.GetChild("btnVideo").asButton;

            // Both navigation buttons share one handler, which tells them apart by the event
            // sender.
            _btnNext.onClick.Add(OnNavigationButtonClicked);
            _btnPrevious.onClick.Add(OnNavigationButtonClicked);
            _btnVideoPlay.onClick.Add(OnVideoBtnClicked);

            // 控制器
            this._showMoreBtnCtrl = _view.GetController("showMoreBtn");
            this._showPageCtrl = _view.GetController("showPage");
            this._contentTypeCtrl = _view.GetController("contentType");

            this._tipList.itemRenderer = RenderTipListItem;
            this._moreTipList.itemRenderer = RenderMoreTipListItem;
            this._tipList.onClickItem.Add(OnClickTipListItem);
            this._moreTipList.onClickItem.Add(OnClickMoreTipListItem);
            this._btnMoreTip.onClick.Add(OnClickBtnMore);
            // The popup is detached right after it is wired and is only shown through
            // GRoot.ShowPopup. The removed-from-stage handler clears the more button's selected
            // state whenever the popup closes.
            this._moreTipsPopup.onRemovedFromStage.Add(OnRemoveMoreTipPopup);
            this._moreTipsPopup.RemoveFromParent();

            // 内容界面：混合文本展示控件
            this._contentCom = this._view.GetChild("content").asCom;
            // The content area's initial height is passed as both height arguments of the mixed
            // text and image control.
            this._contentComHeight = (int)this._contentCom.height;
            this._mixContentView = new ImgTxtMixViewControl(this._contentCom, this._contentComHeight, this._contentComHeight, new AudioPlayer());
            _mixContentView.CoverHorizontal = true;
            _mixContentView.IsClickZoomImg = () => { return true; };
            _mixContentView.ImgAddedCallback += OnImgAdded;

            GComponent audioView = this._view.GetChild("audioPlayer").asCom;
            // The audio control writes its time label through UpdateAudioTime.
            _audioPlayer = new AudioPlayerControl(audioView, new AudioPlayer(), null, false, false, UpdateAudioTime);

            // The more button and the page indicator both start hidden, until UpdatePromptList or
            // SetImages select otherwise.
            this._showMoreBtnCtrl.SetSelectedPage("false");
            this._showPageCtrl.SetSelectedPage("false");
        }

        /// <summary>
        /// 移除更多提示包时
        /// </summary>
        private void OnRemoveMoreTipPopup() {
            this._btnMoreTip.selected = false;
        }

        /// <summary>
        /// 点击更多按钮
        /// </summary>
        private void OnClickBtnMore() {
            this._moreTipsPopup.visible = true;
            // Anchors the popup below the more button. When FairyGUI closes the popup on an
            // outside click, it leaves the stage and OnRemoveMoreTipPopup runs.
            GRoot.inst.ShowPopup(this._moreTipsPopup, this._btnMoreTip, PopupDirection.Down);
        }


        /// <summary>
        /// 点击提示tipList列表项
        /// </summary>
        private void OnClickTipListItem() {
            // Clearing the other list's selection leaves only one highlighted item across the two
            // lists.
            this._moreTipList.ClearSelection();
            int index = this._tipList.selectedIndex; // ui提示index
            Dictionary<string, PromptTriggered> promptsTriggered = this._appProxy.PromptDatas.promptsTriggered;
            // The main list is reversed relative to the data: with 8 prompts, UI index 0 maps to
            // data index 7 and UI index 5 maps to data index 2.
            int promptsTriggeredIndex = promptsTriggered.Count - (index + 1); // 提示数据index
            Prompt prompt = this._appProxy.PromptDatas.GetTriggeredPrompt(promptsTriggeredIndex);
            // The prompt is marked read, and UpdateContent sets _selectedPromptId, before the item
            // is redrawn; the re-render then shows it as selected and without the new badge.
            this._appProxy.PromptDatas.ReadPrompt(prompt.id);
            this.UpdateContent(prompt);

            GObject item = this._tipList.GetChildAt(index);
            this.RenderTipListItem(index, item);

            PromptTipTrack.TrackReadPrompt(prompt.id);
        }

        /// <summary>
        /// 点击更多提示列表
        /// </summary>
        private void OnClickMoreTipListItem() {
            this._tipList.ClearSelection();
            // The popup closes as soon as an entry is chosen.
            GRoot.inst.HidePopup(this._moreTipsPopup);
            int index = this._moreTipList.selectedIndex; // ui提示index
            Dictionary<string, PromptTriggered> promptsTriggered = this._appProxy.PromptDatas.promptsTriggered;
            // Popup items continue after the main list's six. With 8 prompts, popup index 0 maps
            // to data index 8 - 6 - 1 = 1, and popup index 1 maps to data index 0.
            int promptsTriggeredIndex = promptsTriggered.Count - IMPrompTipsView.MaxTipCntH - (index + 1); // 提示数据index
            Prompt prompt = this._appProxy.PromptDatas.GetTriggeredPrompt(promptsTriggeredIndex);
            this._appProxy.PromptDatas.ReadPrompt(prompt.id);
            this.UpdateContent(prompt);

            GObject item = this._moreTipList.GetChildAt(index);
            this.RenderMoreTipListItem(index, item);

            PromptTipTrack.TrackReadPrompt(prompt.id);
        }


        /// <summary>
        /// 更新消息内容
        /// </summary>
        private void UpdateContent(Prompt prompt) {
            // The page indicator is hidden first; only the image branch turns it back on, and only
            // for two or more pictures.
            this._showPageCtrl.SetSelectedPage("false");

            // The mixed view is disposed and audio is stopped before each switch, so content and
            // sound from the previous prompt do not remain.
            this._mixContentView.Dispose();
            JsonData info = prompt.info;
            this._selectedPromptId = prompt.id;
            this._audioPlayer?.Stop(false, false);

            // Each branch selects the matching page of the contentType controller. A content type
            // outside these four leaves the controller unchanged, apart from the resets above.
            switch (prompt.contentType) {
                case ContentType.TEXT: {
                    _contentTypeCtrl.SetSelectedPage("txt");
                    List<MixElement> mixElements = new List<MixElement>();
                    // The main text and the optional additionalState line are added in that order,
                    // with the state line at font size 20. If neither key is present, the view is
                    // set with an empty list.
                    if (info.ContainsKey("content")) {
                        MixElementTxt mixElementTxt = new MixElementTxt(EImgTxtElementType.Txt, 0, (string)info["content"], 26, 5);
                        mixElements.Add(mixElementTxt);
                    }

                    if (info.ContainsKey("additionalState")) {
                        MixElementTxt mixElementTxt = new MixElementTxt(EImgTxtElementType.Txt, 0, (string)info["additionalState"], 26, 5);
                        mixElementTxt.fontSize = 20;
                        mixElements.Add(mixElementTxt);
                    }

                    this._mixContentView.txtOffset = new Vector2(-3f, 0);
                    this._mixContentView.SetData(mixElements);
                    break;
                }
                case ContentType.IMAGES: {
                    _contentTypeCtrl.SetSelectedPage("img");
                    this._images.Clear();
                    // info is read as a JSON array of objects, each with a url field, and the URLs
                    // are collected in array order.
                    for (int i = 0; i < info.Count; i++) {
                        this._images.Add((string)info[i]["url"]);
                    }

                    this.SetImages(this._images);
                    break;
                }
                case ContentType.AUDIO: {
                    _contentTypeCtrl.SetSelectedPage("audio");
                    // Playback starts as soon as an audio prompt is selected.
                    _audioPlayer.Play((string)info["url"]);
                    break;
                }
                case ContentType.VIDEO: {
                    _contentTypeCtrl.SetSelectedPage("video");
                    // Video is not played here; the URL is only stored, and OnVideoBtnClicked
                    // opens it in a popup window.
                    _videoUrl = (string)prompt.info["url"];
                    break;
                }
            }
        }

        /// <summary>
        /// 渲染tipList
        /// </summary>
        private void RenderTipListItem(int index, GObject item) {
            Dictionary<string, PromptTriggered> promptsTriggered = this._appProxy.PromptDatas.promptsTriggered;
            // Same reversed mapping as OnClickTipListItem; the list's itemRenderer uses it on
            // every refresh.
            int dataItemIndex = promptsTriggered.Count - (index + 1);
            this.RenderListItem(item, dataItemIndex);
        }

        /// <summary>
        /// 渲染moreTipList
        /// </summary>
        private void RenderMoreTipListItem(int index, GObject item) {
            Dictionary<string, PromptTriggered> promptsTriggered = this._appProxy.PromptDatas.promptsTriggered;
            int dataItemIndex = promptsTriggered.Count - IMPrompTipsView.MaxTipCntH - (index + 1);
            this.RenderListItem(item, dataItemIndex);
        }

        private void RenderListItem(GObject item, int dataIndex) {
            GButton button = item.asButton;
            // Titles use the one-based data position, so with 8 prompts the first item shown is
            // numbered 8.
            button.title = $"提示{dataIndex + 1}";
            // selected is reset first because the renderer reuses list items; only the item for
            // _selectedPromptId is turned back on.
            button.selected = false;

            Prompt prompt = this._appProxy.PromptDatas.GetTriggeredPrompt(dataIndex);
            // If no prompt exists at this index, the title is still set but the new badge keeps
            // whatever state the reused item had.
            if (prompt != null) {
                bool isReaded = this._appProxy.PromptDatas.IsReaded(prompt.id);
                button.GetController("new").SetSelectedPage(isReaded ? "false" : "true");

                if (this._selectedPromptId == prompt.id) {
                    button.selected = true;
                }
            }
        }

        /// <summary>
        /// 更新提示列表
        /// </summary>
        public void UpdatePromptList() {
            // If PromptDatas or its dictionary is null, nothing is refreshed.
            Dictionary<string, PromptTriggered> promptsTriggered = this._appProxy.PromptDatas?.promptsTriggered;
            if (promptsTriggered == null) return;

            this._showMoreBtnCtrl.SetSelectedPage((promptsTriggered.Count > IMPrompTipsView.MaxTipCntH) ? "true" : "false");
            // The main list shows at most six items and the popup list shows the rest: 9 prompts
            // give 6 and 3, and 4 prompts give 4 and 0.
            this._tipList.numItems = promptsTriggered.Count > IMPrompTipsView.MaxTipCntH ? IMPrompTipsView.MaxTipCntH : promptsTriggered.Count;
            this._moreTipList.numItems = (promptsTriggered.Count > IMPrompTipsView.MaxTipCntH) ? (promptsTriggered.Count - IMPrompTipsView.MaxTipCntH) : 0;
            this._moreTipList.ResizeToFit();

            // After ResizeToFit, the popup list's height is capped at 200.
            if (this._moreTipList.height > 200) {
                this._moreTipList.height = 200;
            }

            // 更新选中项
            if (!string.IsNullOrEmpty(this._selectedPromptId)) {
                return;
            }
            GObject firstItem = this._tipList.GetChildAt(0);
            // Simulates a click on the first item; the null-conditionals skip this when the main
            // list has no children.
            firstItem?.asButton?.onClick.Call();
        }



        /// <summary>
        /// 设置图片 和 图片滚动列表
        /// </summary>
        private void SetImages(List<string> images) {
            // The page indicator appears only with two or more images.
            this._showPageCtrl.SetSelectedPage((images.Count > 1) ? "true" : "false");
            this._currentImgIndex = 0;
            this._images = images;
            // images[0] is read directly, so callers must supply at least one image.
            this.SetImage(images[this._currentImgIndex]);
            this.UpdateNavigationButtonStates();
        }

        private void SetImage(string url) {
            List<MixElement> mixElements = new List<MixElement>();
            mixElements.Add(new MixElement(EImgTxtElementType.Img, 0, url, false));
            _mixContentView?.Dispose();
            _mixContentView?.SetData(mixElements);
        }

        /// <summary>
        /// 导航点击
        /// </summary>
        private void OnNavigationButtonClicked(EventContext context) {
            // The sender decides the direction. The enabled states set by
            // UpdateNavigationButtonStates are what keep the index inside the list.
            if (this._btnNext == context.sender) {
                this._currentImgIndex += 1;
            } else if (this._btnPrevious == context.sender) {
                this._currentImgIndex -= 1;
            }
            this.SetImage(this._images[this._currentImgIndex]);
            this.UpdateNavigationButtonStates();
            // Stops the click from being passed on to parent objects.
            context.StopPropagation();
        }

        /// <summary>
        /// 导航按钮状态
        /// </summary>
        private void UpdateNavigationButtonStates() {
            // With zero or one image nothing is changed here; in that case SetImages has already
            // set showPage to "false".
            bool cntGT_1 = (this._images != null) && this._images.Count > 1;

            if (cntGT_1) {
                this._btnNext.enabled = (this._currentImgIndex < this._images.Count - 1);
                this._btnNext.alpha = 1;
                this._btnPrevious.enabled = (this._currentImgIndex > 0);
                this._btnPrevious.alpha = 1;
                // Shows a one-based position: index 1 of 3 images gives "2/3".
                this._labelPage.text = string.Format("{0}/{1}", (object)(this._currentImgIndex + 1), (object)this._images.Count);
            }
        }

        /// <summary>
        /// 播放视频按钮点击
        /// </summary>
        private void OnVideoBtnClicked() {
            // Opens the video window with the URL stored by the last video prompt; _videoUrl is
            // null until a video prompt has been shown.
            VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { _videoUrl }, true);
        }


        public void Update() {
            // Returns early until prompt data exists.
            if (this._appProxy.PromptDatas == null) return;

            // 右下角新消息
            if (this._showMoreBtnCtrl.selectedIndex == 1) {
                // Popup items are data indices 0 to Count-7, so the loop scans exactly those. With
                // 9 prompts it checks 0, 1 and 2 and stops at the first unread one.
                int moreTipListCnt = this._appProxy.PromptDatas.promptsTriggered.Count - IMPrompTipsView.MaxTipCntH;
                bool hasNewPrompt = false;
                for (int i = 0; i < moreTipListCnt; i++) {
                    Prompt prompt = this._appProxy.PromptDatas.GetTriggeredPrompt(i);
                    if (prompt != null) {
                        hasNewPrompt = !this._appProxy.PromptDatas.IsReaded(prompt.id);
                        if (hasNewPrompt) break;
                    }
                }
                this._btnMoreTip.GetController("new").SetSelectedPage(hasNewPrompt ? "true" : "false");
            }

            // The lists are rebuilt only when their combined item count differs from the number of
            // triggered prompts. A change in read state alone does not cause a rebuild here.
            if (this._tipList.numItems + this._moreTipList.numItems == this._appProxy.PromptDatas.promptsTriggered.Count) {
                return;
            }
            this.UpdatePromptList();
        }


        private void UpdateAudioTime(GTextField tf, float currentTime, float totalLength) {
            try {
                // Splits the formatted time on '/' and greys the current-time part with UBB color
                // markup. Any exception, such as text without a '/', is swallowed and leaves the
                // label unchanged.
                string timeText = TimeUtil.FormatTime((int)currentTime, (int)totalLength);
                var arr = timeText.Split('/');
                tf.text = timeText = "[color=#666666]" + arr[0] + "[/color]/" + arr[1];
            } catch (Exception) {
            }
        }

        public void Clear() {
            // Resetting the id lets the next UpdatePromptList auto-select the first item again.
            this._selectedPromptId = string.Empty;
        }

        private void OnImgAdded(GObject imgObj) {
            // Every added image gets a fixed 520 by 288 size, and its child n10 is stretched to
            // the same size.
            imgObj.width = 520;
            imgObj.height = 288;
            var inner = imgObj.asCom.GetChild("n10");
            inner.width = imgObj.width;
            inner.height = imgObj.height;
        }
    }

}
