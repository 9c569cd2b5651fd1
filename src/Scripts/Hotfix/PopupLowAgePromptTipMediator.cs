/*
 * Drives a popup that pages through the prompts recorded in the app proxy's prompt data, showing
 * each one as mixed text, images and audio, as an image gallery, or as a video. OnCreate finds the
 * widgets, sets up the grow-from-a-point show and hide animations and builds the embedded video
 * player. OnRegister then reads the prompt data, chooses which prompt to open on and renders it.
 * Clicks on the number list, the prev/next buttons and the image arrows all share one one-second
 * throttle tween. RefreshTipContent turns the selected prompt into a list of mix elements and
 * hands them to UpdateContent, which picks the gallery or mixed page and sets the read/unread OK
 * style. OnRemove undoes every subscription and writes the current index back so the next open
 * resumes there.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using DG.Tweening;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    [View("PopupLowAgePromptTip.Morton")]
    public class PopupLowAgePromptTipMediator : VeryMediator
    {
        /// <summary>
        /// Handled in HandleNotification: the audio, broadcast, walkie-talkie and app-pause
        /// messages pause the video only while it is visible, and the lock-screen message goes
        /// through HandleLockScreen.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            EventMessageName.EVT_AUDIO_PLAYED,
            EventMessageName.EVT_ADDBROADCAST_AUDIO,
            EventMessageName.APP_PAUSE,
            EventMessageName.CMD_LOCK_SCREEN,
            EventMessageName.EVT_WALKIETALKIE_PLAY,
        };

        public override string MediatorName => "PopupLowAgePromptTipMediator";

        /// <summary>
        /// The `as` cast gives null if the view component is not a PopupWindow, and every use below
        /// dereferences it without a check.
        /// </summary>
        private VeryFS.Framework.Runtime.PopupWindow Window => ViewComponent as VeryFS.Framework.Runtime.PopupWindow;
        private AppProxy _appProxy;
        private CourseProxy _courseProxy;


        private PromptData _promptData;


        GComponent _mixPanel;
        GComponent _imagesPanel;
        private GList _tipList;
        private GButton _btnPrevious;
        private GButton _btnNext;
        private GButton _btnListPre;
        private GButton _btnListNext;
        private GButton _btnImgPre;
        private GButton _btnImgNext;
        private Controller _contentTypeCtrl;
        private Controller _okStyleCtrl;
        /// <summary>
        /// Stays -1 until OnRegister copies lastLookUpPromptIndex into it; it indexes both
        /// promptsTriggered and the number list.
        /// </summary>
        int _currentTipIndex = -1;
        /// <summary>
        /// URLs for the gallery page. UpdateContent refills this same list and passes it to
        /// SetImages, which assigns the reference back to itself.
        /// </summary>
        List<string> _images = new List<string>();
        int _currentImgIndex = 0;
        AudioPlayerControl _audioPlayer;
        /// <summary>
        /// One content view is shared by the mixed page and the gallery page, so every rebuild
        /// disposes the previous one first.
        /// </summary>
        private ImgTxtMixViewControlV2 _mixContentView;
        /// <summary>
        /// Cap on the mixed view's height, and the fixed height each gallery image is given.
        /// </summary>
        private const int MaxContentHeight = 1000;
        /// <summary>
        /// Shared click throttle. While it is non-null, list clicks, prev/next clicks and
        /// image-arrow clicks are ignored, and its delayed callback clears it after one second.
        /// </summary>
        private Sequence delayClickTween;

        private GComponent _videoView;
        private GComponent _comboSwitchVP;
        private GObject _videoMask;
        private UINewVideoPlayer _videoPlayer;
        private Controller _stateCtrl;
        private Controller _videoStateCtrl;
        private Controller _showMenuCtrl;
        private Controller _topBarCtrl;
        private Controller _completeCtrl;
        private VideoModeSwitch _videoModeSwitch;
        private GTextField _videoName;
        private GButton _minMaxBtn;
        private GButton _videoCloseBtn;
        /// <summary>
        /// Taken from a PromptTipsView passed to OnRegister, and invoked with the prompt's isAnswer
        /// flag after every content refresh.
        /// </summary>
        protected Action<bool> _clickTipCallback;
        /// <summary>
        /// The content pane grows out of this point and shrinks back into it. It stays at zero when
        /// OnRegister gets no args.
        /// </summary>
        private Vector2 _tipEntryPoint;

        public override async void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.MakeFullScreen();
            Window.bringToFontOnClick = false;
            // The pane starts at the entry point at 5% scale and fully transparent. Over 0.3s it
            // moves to the centre, fades in and grows to 30%, and when the move ends it grows to
            // full size over 0.5s. The modal layer fades in from 0 over 0.25s.
            Window.onShowAnimation = (pop) =>
            {
                var modalParent = Window.anchorParent ?? GRoot.inst;
                var center = new Vector2(modalParent.width / 2, modalParent.height / 2);
                Window.contentPane.SetXY(_tipEntryPoint.x, _tipEntryPoint.y);
                Window.contentPane.SetScale(0.05f, 0.05f);
                Window.contentPane.alpha = 0;
                Window.contentPane.TweenMove(center, 0.3f).OnComplete(() => { Window.contentPane.TweenScale(Vector2.one, 0.5f); });
                Window.contentPane.TweenFade(1, 0.2f);
                Window.contentPane.TweenScale(Vector2.one * 0.3f, 0.3f);

                var modleLayer = GRoot.inst.GetModleLayer(ViewComponent as GObject);
                if (modleLayer != null)
                {
                    modleLayer.alpha = 0;
                    modleLayer.TweenFade(1f, 0.25f);
                }
            };
            // Reverse of the show animation: shrink to 30% over 0.3s, then move back to the entry
            // point, fade out and shrink to 5% over 0.25s, and only then hide.
            Window.onHideAnimation = (pop) =>
            {
                var modleLayer = GRoot.inst.GetModleLayer(ViewComponent as GObject);

                GTweener fadeTweener = null;
                if (modleLayer != null)
                {
                     // This 0.75s fade outlasts the 0.55s pane sequence, so it is killed below
                     // when the pane finishes.
                     fadeTweener=modleLayer.TweenFade(0, 0.75f);
                }

                Window.contentPane.TweenScale(Vector2.one * 0.3f, 0.3f).OnComplete(() =>
                {
                    Window.contentPane.TweenMove(_tipEntryPoint, 0.25f);
                    Window.contentPane.TweenFade(0, 0.25f);
                    Window.contentPane.TweenScale(Vector2.one * 0.05f, 0.25f).OnComplete(() =>
                    {
                        Window.HideImmediately();
                        fadeTweener?.Kill();
                        // Restores the modal layer's alpha so the next show animation fades it in
                        // from a known value.
                        if (modleLayer != null) modleLayer.alpha = 1;
                    });
                });
            };
            Window.LinkButtonResult("btn_close", -1);
            _contentTypeCtrl = Window.contentPane.GetController("content");
            _okStyleCtrl= Window.contentPane.GetController("okStyle");
            _mixPanel = Window.contentPane.GetChild("mixPanel").asCom;
            _imagesPanel = Window.contentPane.GetChild("imagesPanel").asCom;
            _tipList = Window.contentPane.GetChild("numberList").asList;
            _btnPrevious = Window.contentPane.GetChild("btnPre").asButton;
            _btnNext = Window.contentPane.GetChild("btnNext").asButton;
            var btnOk1 = Window.contentPane.GetChild("btnOk1").asButton;
            var btnOk2 = Window.contentPane.GetChild("btnOk2").asButton;
            btnOk1.onClick.Add(() =>
            {
                Window.Hide();
            });
            btnOk2.onClick.Add(() =>
            {
                Window.Hide();
            });
            _btnListPre = Window.contentPane.GetChild("btnListPre").asButton;
            _btnListNext = Window.contentPane.GetChild("btnListNext").asButton;
            _btnImgPre = _imagesPanel.GetChild("btnPre").asButton;
            _btnImgNext = _imagesPanel.GetChild("btnNext").asButton;

            _tipList.itemRenderer = RenderListItem;
            _tipList.onClickItem.Add(OnClickTipListItem);

            _btnPrevious.onClick.Add(OnNavigationButtonClicked);
            _btnNext.onClick.Add(OnNavigationButtonClicked);
            _btnListPre.onClick.Add(OnNavigationButtonClicked);
            _btnListNext.onClick.Add(OnNavigationButtonClicked);
            _btnImgPre.onClick.Add(OnImgNavButtonClicked);
            _btnImgNext.onClick.Add(OnImgNavButtonClicked);
            // Both OK buttons are shrunk to zero scale, so they do not show although their click
            // handlers stay attached.
            btnOk1.scale = Vector2.zero;
            btnOk2.scale = Vector2.zero;

            //add video player
            var videoView = Window.contentPane.GetChild("video").asCom;
            var videoGraph = videoView.GetChild("video");
            
            // The video area is fitted to 16:9 without moving its top-left corner. A 1200x600 area
            // (ratio 2) becomes 1066.7x600, and a 900x600 area (ratio 1.5) becomes 900x506.25.
            var videoPlace = Window.contentPane.GetChild("videoPlace");
            float targetWidth = videoPlace.width;
            float targetHeight = videoPlace.height;

            float currentAspectRatio = targetWidth / targetHeight;
            if (currentAspectRatio > 16f / 9f)
            {
                targetWidth = targetHeight * (16f / 9f);
            }
            else if (currentAspectRatio < 16f / 9f)
            {
                targetHeight = targetWidth / (16f / 9f);
            }
            videoPlace.size = new Vector2(targetWidth, targetHeight);
            

            // The video graph takes the fitted rect before the transitions and the player read its
            // size and position below, so this order matters.
            videoGraph.xy = videoPlace.xy;
            videoGraph.size = videoPlace.size;

            _videoView = videoView;
            _stateCtrl = videoView.GetController("state");
            _videoName = videoView.GetChild("videoName").asTextField;
            _videoName.visible = false;
            _videoMask = videoView.GetChild("videoMask");
            _completeCtrl = videoView.GetController("complete");
            // Going back to state 0 (small) restores the rounded mask, which the maxsize hook
            // removes.
            _stateCtrl.onChanged.Add(() =>
            {
                if (_stateCtrl.selectedIndex == 0)
                {
                    EnableRoundMask(true);
                }
            });
            var oh = videoGraph.height;
            var oy = videoGraph.y;
            // The combo box and the min/max button start 60px to the right. The maxsize hook moves
            // them left by 60 and the minsize hook moves them back, so they line up only while the
            // two hooks alternate.
            const float minMaxCloseBtnDis = 60;

            _comboSwitchVP = videoView.GetChild("comboSwitchVP").asComboBox;
            _comboSwitchVP.x += minMaxCloseBtnDis;
            _videoModeSwitch = new VideoModeSwitch(_comboSwitchVP.asComboBox,true);
            
            videoView.GetChild("btnReplay").onClick.Add(() =>
            {
                _videoPlayer.Replay();
            });

            _topBarCtrl = videoView.GetController("topBar");
            var t0Transition = videoView.GetTransition("t0");
            var t1Transition = videoView.GetTransition("t1");


            // Both transitions get the same full-view size, fitted graph size and start position.
            // Their hooks fire at t0's maxsize keyframe and at t1's minsize keyframe.
            t0Transition.SetValue("maxsize",videoView.width,videoView.height);
            t0Transition.SetValue("minsize",videoGraph.width,videoGraph.height);
            t1Transition.SetValue("maxsize",videoView.width,videoView.height);
            t1Transition.SetValue("minsize",videoGraph.width,videoGraph.height);
            
            t0Transition.SetValue("startxy",videoGraph.x,videoGraph.y);
            t1Transition.SetValue("startxy",videoGraph.x,videoGraph.y);
            
            t0Transition.SetHook("maxsize", () =>
            {
                EnableRoundMask(false);
                _minMaxBtn.x -= minMaxCloseBtnDis;
                _comboSwitchVP.x -= minMaxCloseBtnDis;
                // The min/max button and the combo were hidden when the toggle was clicked, and
                // they reappear once the resize keyframe is reached.
                _minMaxBtn.visible = true;
                _comboSwitchVP.visible = true;
            });
            t1Transition.SetHook("minsize", () =>
            {
                _minMaxBtn.x += minMaxCloseBtnDis;
                _comboSwitchVP.x += minMaxCloseBtnDis;
                _minMaxBtn.visible = true;
                _comboSwitchVP.visible = true;
            });
            
            // The player follows the graph's size and top-left through relations, so it tracks the
            // graph while the transitions resize it. Inserting it at the graph's child index puts
            // it just beneath the graph in drawing order.
            var videoPlayer = UIPackage.CreateObject("Morton", UINewVideoPlayer.FixResName("VideoPlayer"));
            videoPlayer.AddRelation(videoGraph, RelationType.Size);
            videoPlayer.AddRelation(videoGraph, RelationType.Top_Top);
            videoPlayer.AddRelation(videoGraph, RelationType.Left_Left);
            videoPlayer.position = videoGraph.position;
            videoPlayer.size = videoGraph.size;
            videoView.AddChildAt(videoPlayer, videoView.GetChildIndex(videoGraph));
            var btnClose = videoView.GetChild("closeButton");
            _videoCloseBtn = btnClose.asButton;
            // Resets to the small state before HideVideo, which also closes the whole popup.
            btnClose.onClick.Add(() =>
            {
                _stateCtrl.selectedIndex = 0;
                HideVideo();
            });
            _videoStateCtrl = videoPlayer.asCom.GetController("state");
            // The player's own state controller drives the top bar and the complete overlay
            // through UpdateTopBarState.
            _videoStateCtrl.onChanged.Add(() => { UpdateTopBarState(); });
            _videoPlayer = new UINewVideoPlayer(videoPlayer.asCom, false, true);
            _videoPlayer.Setup(true, false);
            _videoPlayer.DisableEndButtons();

            var btnMinMax = videoView.GetChild("btnMaxMin");
            // Toggles between state 0 and state 1, and shows the close button only in state 1. The
            // min/max button and the combo stay hidden until a transition hook shows them again.
            // _minMaxBtn is assigned just below, before this lambda can run.
            btnMinMax.onClick.Add(() =>
            {
                _stateCtrl.selectedIndex = _stateCtrl.selectedIndex != 0 ? 0 : 1;
                btnClose.visible = _stateCtrl.selectedIndex == 1;
                _minMaxBtn.visible = false;
                _comboSwitchVP.visible = false;
            });

            _minMaxBtn = btnMinMax.asButton;
            // Check mode makes the button keep a selected state, which ShowVideo resets to
            // unselected for each new video.
            _minMaxBtn.mode = ButtonMode.Check;
            _minMaxBtn.x += minMaxCloseBtnDis;

            var minMask = videoView.GetChild("minMask");
            // Clicking the mask around the small video hides the video and closes the popup.
            minMask.onClick.Add(() =>
            {
                HideVideo();
            });

            var controllerBar = videoPlayer.asCom.GetChild("controlBar").asCom;
            // If the player has no control bar, _showMenuCtrl stays null, and UpdateTopBarState
            // checks for that.
            if (controllerBar != null)
            {
                _showMenuCtrl = controllerBar.asCom.GetController("showMenu");
                _showMenuCtrl.onChanged.Add(() =>
                {
                    UpdateTopBarState();
                });
            }
        }
        public override async void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            _promptData = _appProxy.PromptDatas;

            _clickTipCallback = null;
            // Expected args are [0] an optional PromptTipsView (anything else leaves no callback)
            // and [1] the entry point as a Vector2.
            if (args != null && args.Length > 0)
            {
                PromptTipsView promptTipsView = args[0] as PromptTipsView;
                if (promptTipsView != null)
                {
                    _clickTipCallback = promptTipsView.ClickTipCallback;
                }

                _tipEntryPoint = (Vector2)args[1];
            }

            // Every subscription made here is removed in OnRemove.
            AppModule.onLateUpdate += HandleUpdate;
            _videoPlayer.AddToStage();
            _videoPlayer.OnCompleteAction += HandleVideoComplete;

            // Each open starts in the small video state, with the close button hidden and the
            // rounded mask on.
            _stateCtrl.selectedIndex = 0;
            var btnClose = _videoView.GetChild("closeButton");
            btnClose.visible = false;
            EnableRoundMask(true);
            UpdateTopBarState();

            _videoModeSwitch.Init(true);

            BroadcastVoice.avPlayingExtension += AVPlayingChecker;
            
            // On the first open (a negative index) the newest prompt is shown. After that, the
            // popup jumps to the newest prompt only when unread prompts exist and otherwise
            // resumes. For example, with 5 prompts and a saved index of 2 it reopens on #3, but on
            // #5 if any are unread. With no prompts the index becomes -1.
            if (_promptData.lastLookUpPromptIndex < 0)
            {
                _promptData.lastLookUpPromptIndex = _promptData.promptsTriggered.Count - 1;
            }
            else
            {
                var unReadedCnt = _promptData.GetNewPromptCount();
                if (unReadedCnt > 0)
                {
                    _promptData.lastLookUpPromptIndex = _promptData.promptsTriggered.Count - 1;
                }
            }
            
            _promptData.onPromptTriggered += OnPromptTriggered;
            // The list must have its items before AddSelection, and RefreshTipContent reads the
            // list's selectedIndex rather than _currentTipIndex, so the selection is set first.
            _tipList.numItems = _promptData.promptsTriggered.Count;
            _currentTipIndex = _promptData.lastLookUpPromptIndex;
            _tipList.AddSelection(_currentTipIndex, true);
            RefreshTipContent();
            UpdateNavigationButtonStates();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            _promptData.onPromptTriggered -= OnPromptTriggered;
            _videoPlayer.OnCompleteAction -= HandleVideoComplete;
            BroadcastVoice.avPlayingExtension -= AVPlayingChecker;
            AppModule.onLateUpdate -= HandleUpdate;
            // Saves the page the user ended on, so OnRegister's resume logic can use it next time.
            _promptData.lastLookUpPromptIndex = _currentTipIndex ;
            _videoModeSwitch.Uninit();
            _videoPlayer.RemoveFromStage();
            _videoPlayer.Dispose();
            _mixContentView?.Dispose();
        }

        /// <summary>
        /// A newly triggered prompt only extends the number list and the navigation buttons; the
        /// content on screen is left as it is.
        /// </summary>
        private void OnPromptTriggered(Prompt prompt)
        {
            _tipList.numItems = _promptData.promptsTriggered.Count;
            UpdateNavigationButtonStates();
        }

        private void RenderListItem(int index, GObject item)
        {
            GButton btn = item.asButton;
            // Labels are 1-based: item 0 shows "1".
            btn.title = (index + 1).ToString();
        }

        private void OnClickTipListItem()
        {
            // A click is ignored while the throttle runs or when it hits the prompt already shown.
            if (delayClickTween != null || _currentTipIndex==_tipList.selectedIndex)
            {
                //防止频繁切换标签
            }
            else
            {
                delayClickTween = UtilityHelper.DelayedCall(1f,()=>
                {
                    delayClickTween = null;
                    SetTipNumberClickable(true);
                });
                _currentTipIndex=_tipList.selectedIndex;
                UpdateNavigationButtonStates();
                RefreshTipContent();
                // Every number button stays untouchable until the one-second throttle callback
                // turns them back on.
                SetTipNumberClickable(false);
            }
        }
        
        private void SetTipNumberClickable(bool clickable)
        {
            for (int i = 0; i < _tipList.numItems; i++)
            {
                _tipList.GetChildAt(i).touchable = clickable;
            }
        }

        private void OnNavigationButtonClicked(EventContext context)
        {
            if (delayClickTween != null)
            {
                //防止快速点击翻页按钮麻烦
            }
            else
            {
                delayClickTween=UtilityHelper.DelayedCall(1f, () =>
                {
                    delayClickTween = null;
                });

                // Both button pairs step by one, and the result is clamped to the list. For
                // example, Next on index 2 of 3 items gives 3, which is clamped back to 2.
                if (_btnNext == context.sender || _btnListNext == context.sender)
                {
                    _currentTipIndex++;
                }
                else if (_btnPrevious == context.sender || _btnListPre == context.sender)
                {
                    _currentTipIndex--;
                }

                _currentTipIndex = Mathf.Max(0, _currentTipIndex);
                _currentTipIndex = Mathf.Min(_tipList.numItems - 1, _currentTipIndex);
                UpdateNavigationButtonStates();
                // Selection is updated before RefreshTipContent because that method reads the
                // list's selectedIndex.
                _tipList.AddSelection(_currentTipIndex, true);
                RefreshTipContent();
            }
        }

        private void UpdateNavigationButtonStates()
        {
            // The number list and the prev/next buttons appear only with two or more prompts, and
            // then each arrow hides at its end of the list.
            bool visible = _tipList.numItems > 1;
            _tipList.visible = visible;

            visible = _tipList.numItems > 1;
            _btnPrevious.visible = visible;
            _btnNext.visible = visible;
            if (visible)
            {
                _btnNext.visible = _currentTipIndex < _tipList.numItems - 1;
                _btnPrevious.visible = _currentTipIndex > 0;
            }

            // List-scroll buttons appear only with more than six prompts, and they are disabled at
            // the ends rather than hidden.
            visible = _tipList.numItems > 6;
            _btnListPre.visible = visible;
            _btnListNext.visible = visible;
            if (visible)
            {
                _btnListNext.enabled = _currentTipIndex < _tipList.numItems - 1;
                _btnListPre.enabled = _currentTipIndex > 0;
            }

            // Whatever visibility was chosen above, the number list and its scroll buttons end at
            // zero scale, so they do not show.
            _tipList.scale = Vector2.zero;
            _btnListPre.scale = Vector2.zero;
            _btnListNext.scale = Vector2.zero;
        }

        private void RefreshTipContent()
        {
            int index = _tipList.selectedIndex;
            Prompt tipData = _promptData.GetTriggeredPrompt(index);
            // The previous content view is disposed before the new prompt's elements are built.
            _mixContentView?.Dispose();


            var info = tipData.info;
            _audioPlayer?.Stop(false, false);
            List<MixElement> contentData = new List<MixElement>(); //最终得到的图文混排内容
            MixElement audioMixEle;
            // TEXT and IMG_TXT_MIX build elements in this order: main text, the trimmed
            // additionalState text if non-empty, then the image. Audio is inserted at the front,
            // so content, url and audioUrl render as [audio, text, image]. autoPlay defaults to
            // true.
            switch (tipData.contentType)
            {
                case ContentType.TEXT:
                case ContentType.IMG_TXT_MIX:
                    _videoPlayer?.Stop();
                    contentData.Clear();
                    if (info.ContainsKey("content"))
                    {
                        MixElementTxt txtMixEle = new MixElementTxt(EImgTxtElementType.Txt, 0, (string)info["content"], 30, 10);
                        contentData.Add(txtMixEle);
                    }

                    if (info.ContainsKey("additionalState"))
                    {
                        var extraInfo = (string)info["additionalState"];
                        extraInfo = extraInfo?.TrimEnd();
                        if (!string.IsNullOrEmpty(extraInfo))
                        {
                            MixElementTxt txtMixEle = new MixElementTxt(EImgTxtElementType.Txt, 0, extraInfo, 30, 10);
                            contentData.Add(txtMixEle);
                        }
                    }
                    if (info.ContainsKey("url"))
                    {
                        MixElement imgMixEle = new MixElement(EImgTxtElementType.Img, 0, (string)info["url"], false);
                        contentData.Add(imgMixEle);
                    }

                    if (info.ContainsKey("audioUrl"))
                    {
                        var autoPlay = info.ReadBool("autoPlay", true);
                        audioMixEle = new MixElement(EImgTxtElementType.Audio, 0, (string)info["audioUrl"], autoPlay);
                        contentData.Insert(0, audioMixEle);
                    }
                    
                    UpdateContent(contentData);
                    break;
                // For IMAGES, info is an array whose entries each carry a url, so the element list
                // is all images and UpdateContent shows the gallery.
                case ContentType.IMAGES:
                    _videoPlayer?.Stop();
                    contentData.Clear();
                    for (int i = 0; i < info.Count; i++)
                    {
                        var imgMixEle = new MixElement(EImgTxtElementType.Img, 0, (string)info[i]["url"], false);
                        contentData.Add(imgMixEle);
                    }
                    UpdateContent(contentData);
                    break;
                case ContentType.AUDIO:
                    _videoPlayer?.Stop();
                    contentData.Clear();
                    // Audio-only prompts always autoplay.
                    audioMixEle = new MixElement(EImgTxtElementType.Audio, 0, (string)info["url"], true);
                    contentData.Add(audioMixEle);
                    UpdateContent(contentData);
                    break;
                // Video goes to its own page and skips UpdateContent, so the OK style changes only
                // when HandleVideoComplete fires.
                case ContentType.VIDEO:
                    _contentTypeCtrl.SetSelectedPage("video");
                    _videoPlayer?.Stop();
                    ShowVideo((string)info["url"]);
                    break;
                default:
                    break;
            }

            _clickTipCallback?.Invoke(tipData.isAnswer);
        }

        private void UpdateContent(List<MixElement> elements)
        {
            // Elements are classified first: any non-image sends the prompt to the mixed page. An
            // empty list stays "all images" and shows an empty gallery with its arrows and counter
            // hidden.
            if (elements == null) return;
            bool isAllImgs = true;
            bool hasImg = false;
            bool hasAudio = false;
            bool hasVideo = false;
            foreach (var ele in elements)
            {
                if (ele.infoType != EImgTxtElementType.Img)
                {
                    isAllImgs = false;
                    if (ele.infoType == EImgTxtElementType.Audio) hasAudio = true;
                    else if (ele.infoType == EImgTxtElementType.Video) hasVideo = true;
                }
                else hasImg = true;
            }

            // Prompts without audio or video count as read straight away. Otherwise the prompt
            // data's read flag for the current prompt decides the OK style.
            bool hasRead = true;
            if (hasAudio || hasVideo)
            {
                Prompt tipData = _promptData.GetTriggeredPrompt(_currentTipIndex);
                hasRead = _promptData.IsReaded(tipData.id);
            }
            _okStyleCtrl.SetSelectedPage( hasRead ? "readed" : "unreaded");
            if (isAllImgs)
            {
                _images.Clear();
                for (int i = 0; i < elements.Count; i++)
                {
                    _images.Add(elements[i].info);
                }
                _contentTypeCtrl.SetSelectedPage("multiImages");
                SetImages(_images);
            }
            else
            {
                _contentTypeCtrl.SetSelectedPage("mix");
                _mixContentView?.Dispose();
                var container = _mixPanel.GetChild("container").asCom;
                // The mixed view starts at MaxContentHeight when it holds an image, and at 0
                // otherwise.
                var initH = hasImg ? MaxContentHeight : 0;
                _mixContentView = new ImgTxtMixViewControlV2(container,initH,MaxContentHeight,new AudioPlayer(),true);
                _mixContentView.AudioControllRes = "ui://Morton/AudioControll1";
                _mixContentView.TextFieldRes = "ui://Morton/PromptTipText1";
                _mixContentView.ImageRes = "ui://Morton/PromptTipImg1";
                _mixContentView.vSpacing = 20;
                _mixContentView.ImageAlignCenter = true;
                // Each image is pinned to the container's width, and its child "n10" is resized to
                // match the image.
                _mixContentView.ImgAddedCallback = (imgObj) =>
                {
                    imgObj.minWidth = (int)container.width;
                    imgObj.maxWidth = (int)container.width;
                    var icon = imgObj.asLabel.GetChild("icon").asLoader;
                    icon.fill = FillType.Scale;
                    icon.shrinkOnly = true;
                    var n10 = imgObj.asCom.GetChild("n10"); 
                    n10.width = imgObj.width;
                    n10.height = imgObj.height;
                };
                _mixContentView.SetData(elements);
                // Finishing any audio clip switches the OK style to "readed". Here that changes
                // only the page; nothing is written to the prompt data.
                foreach (var player in _mixContentView.AudioCtls)
                {
                    player.OnPlayFinish += url =>
                    {
                        _okStyleCtrl.SetSelectedPage("readed");
                    };
                }
            }
        }

        private void SetImages(List<string> images)
        {
            // The gallery always opens on the first image and shows nothing when the list is
            // empty.
            _currentImgIndex = 0;
            _images = images;
            if (images.Count > 0)
            {
                SetImage(images[_currentImgIndex]);
            }

            UpdateImageNavButtonStates();
        }

        private void OnImgNavButtonClicked(EventContext context)
        {
            if (delayClickTween != null)
            {
                //防止快速点击翻页按钮麻烦
            }
            else
            {
                delayClickTween=UtilityHelper.DelayedCall(1f, () =>
                {
                    delayClickTween = null;
                });
                // Uses the same throttle as prompt navigation. The step is clamped to the image
                // list, so Next on the last image shows that image again.
                if (_btnImgNext == context.sender)
                {
                    _currentImgIndex++;
                }
                else if (_btnImgPre == context.sender)
                {
                    _currentImgIndex--;
                }

                _currentImgIndex = Mathf.Max(0, _currentImgIndex);
                _currentImgIndex = Mathf.Min(_images.Count - 1, _currentImgIndex);
                UpdateImageNavButtonStates();
                SetImage(_images[_currentImgIndex]);
            }
        }

        private void UpdateImageNavButtonStates()
        {
            _btnImgNext.enabled = _currentImgIndex < _images.Count - 1;
            _btnImgPre.enabled = _currentImgIndex > 0;
            var cnt = _imagesPanel.GetChild("cnt").asTextField;
            // The counter is 1-based, for example "2/5". The arrows and counter are shown only
            // when there is more than one image.
            cnt.text = $"{_currentImgIndex + 1}/{_images.Count}";
            _btnImgPre.visible = _btnImgNext.visible = cnt.visible = _images.Count > 1;
        }

        /// <summary>
        /// Each gallery image is shown by rebuilding the shared content view with a single element
        /// inside the gallery container, with its height fixed at MaxContentHeight.
        /// </summary>
        private void SetImage(string url)
        {
            List<MixElement> imgCmps = new List<MixElement>()
            {
                new MixElement(EImgTxtElementType.Img, 0, url, false)
            };
            _mixContentView?.Dispose();
            var container = _imagesPanel.GetChild("container").asCom;
            _mixContentView = new ImgTxtMixViewControlV2(container, 0, MaxContentHeight,new AudioPlayer(),false);
            _mixContentView.ImageRes = "ui://Morton/PromptTipImg1";
            _mixContentView.ImgAddedCallback = (imgObj) =>
            {
                imgObj.width = container.width;
                imgObj.height = MaxContentHeight;
                imgObj.minHeight = MaxContentHeight;
                
                imgObj.minWidth = (int)container.width;
                var icon = imgObj.asLabel.GetChild("icon").asLoader;
                icon.fill = FillType.Scale;
                icon.shrinkOnly = true;
                var n10 = imgObj.asCom.GetChild("n10");
                n10.width = imgObj.width;
                n10.height = imgObj.height;
            };
            
            _mixContentView.ImageAlignCenter = true;
            _mixContentView?.SetData(imgCmps);
        }
        
        /// <summary>
        /// Reaching the end of the video switches the OK style to read.
        /// </summary>
        private void HandleVideoComplete(string str)
        {
             _okStyleCtrl.SetSelectedPage("readed");
        }

        #region videoFunc
        
        void ShowVideo(string url)
        {
             _videoView.visible = true;
             _videoPlayer.Play(url, false);
             _minMaxBtn.selected = false;
        }

        private void HideVideo()
        {
            _videoPlayer.Stop();
            _videoView.visible = false;
            _stateCtrl.selectedIndex = 0;
            // Hiding the video also closes the popup, not just the video view.
            Window.Hide();
        }

        /// <summary>
        /// Runs on every late update, but only while the video page is selected and the video view
        /// is visible. It advances the player and pauses it under the lock screen once playback has
        /// passed 0.1s.
        /// </summary>
        void HandleUpdate()
        {
            if (_contentTypeCtrl.selectedPage == "video")
            {
                if (_videoView.visible)
                {
                    _videoPlayer.UpdateVideoPlayer();
                    if (_courseProxy.lockScreenData.LockScreen && _videoPlayer.IsPlaying && _videoPlayer.TimeNow > 0.1f)
                    {
                        _videoPlayer.Paused = true;
                    }
                }
            }
        }
        #endregion

        void UpdateTopBarState()
        {
            // Top bar page 0 is chosen when the player state is 1, 2 or 4, or in mobile mode while
            // the control-bar menu is showing. Otherwise it is page 1, and the mode-switch popup
            // is closed.
            _topBarCtrl.selectedIndex = (_videoStateCtrl.selectedIndex == 1 || _videoStateCtrl.selectedIndex == 2 ||
           _videoStateCtrl.selectedIndex == 4 || (UINewVideoPlayer.MobileMode && _showMenuCtrl != null && _showMenuCtrl.selectedIndex != 0)) ? 0 : 1;
            if (_topBarCtrl.selectedIndex != 0)
            {
                _videoModeSwitch.HidePopup();
            }

            // The complete overlay is on only in player state 2.
            _completeCtrl.selectedIndex = _videoStateCtrl.selectedIndex == 2 ? 1 : 0;
        }

        /// <summary>
        /// Registered with BroadcastVoice and true only while the video view is visible and the
        /// player is playing.
        /// </summary>
        bool AVPlayingChecker()
        {
            return _videoView != null && _videoView.visible && _videoPlayer.playing;
        }

        /// <summary>
        /// The rounded mask is the video mask child's display object, and it is removed while the
        /// video is maximised.
        /// </summary>
        private void EnableRoundMask(bool enable)
        {
            if (enable)
            {
                _videoView.mask = _videoMask.displayObject;
            }
            else
            {
                _videoView.mask = null;
            }
        }
        
        /// <summary>
        /// Pauses the player only when the course proxy reports the screen as locked. Unlocking
        /// does not resume it.
        /// </summary>
        private void HandleLockScreen()
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
            {
                if (_videoPlayer != null)
                {
                    _videoPlayer.Paused = true;
                }
            }
        }
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Audio, broadcast, walkie-talkie and app-pause messages pause the player only while the
        /// video view is visible.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case EventMessageName.EVT_AUDIO_PLAYED:
                case EventMessageName.EVT_ADDBROADCAST_AUDIO:
                case EventMessageName.EVT_WALKIETALKIE_PLAY:
                    if(_videoView.visible)
                    {
                        if (_videoPlayer != null) _videoPlayer.Paused = true;
                    }
                    break;
                case EventMessageName.APP_PAUSE:
                    if (_videoView.visible)
                    {
                        if (_videoPlayer != null) _videoPlayer.Paused = true;
                    }
                    break;
                case EventMessageName.CMD_LOCK_SCREEN:
                    HandleLockScreen();
                    break;
            }
        }
    }
}
