/*
 * Shows the current course level's units as a horizontally scrolling carousel. Around it sit a
 * numbered index strip, arrow buttons, a parent-guide overlay, and live-class and extended-lesson
 * bubbles. OnCreate wires the widgets once. OnRegister resets per-visit state, may jump to a unit
 * handed over through AppProxy.LocationUnit, then hooks Update so timers can refresh lock state
 * and related lessons from the server. UpdateContent and UpdateUnitList rebuild the lists from
 * AppProxy's learning level, and RenderUnitListItem and InitLiveState fill each card. Scroll
 * callbacks and DoSpecialEffect keep the highlighted unit, index strip and guide in step, and
 * OnRemove undoes the Update and popup subscriptions.
 */
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The unit list is padded with two hidden items at each end, so throughout this class a list
    /// item index equals the unit index plus 2.
    /// </summary>
    [View("ClassCenter2.Main")]
    public class ClassCenterMediator2 : BaseViewMediator
    {

        #region 属性

        private const bool useVirtualList = true;
        /// <summary>
        /// Names handled in HandleNotification; ListNotificationInterests appends the live entry
        /// widget's own list to these.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
        {
             NotifyDefine.EVT_COURSE_LEVEL_CHANGED,
             NotifyDefine.EVT_NETWORK_ERROR_VIEW_SHOW,
             NotifyDefine.ESCAPEKEYDOWN,
             NotifyDefine.EVENT_LIVE_CLASSES_UPDATED,
             NotifyDefine.EVT_LIVE_UNIT_LIST_UPDATED,
             NotifyDefine.EVT_POPUP_LIVE_REPLAY_CLOSED,
             NotifyDefine.EVT_RELATED_EXTENDED_LESSON_UPDATED,
             NotifyDefine.EVENT_QUESTION_SHOW
        };

        private const string PrepareLessonTipFinishedKey = "PrepareLessonTipFinished";

        /// <summary>
        /// Zero-based index of the unit treated as centered and selected, counted without the
        /// padding items; the arrows, index strip, parent guide and live bubble all read it.
        /// </summary>
        private int _highLightedUnitIndex = 0;

        /// <summary>
        /// Set while OnRandomSecondsTimer awaits a refresh, so a later tick that arrives before the
        /// request finishes does not start a second one.
        /// </summary>
        private bool _requestingUnitsData = false;

        private Controller _loadingCtl;
        protected AppProxy _appProxy;
        private GLabel _templateLabel;
        private GList _unitList;
        private GList _unitSerialNumList;
        private GButton _btnLeftArrow;
        private GButton _btnRightArrow;
        private GButton _btnChangeLevel;
        // 家长引导
        private GComponent _parentGuideView;
        private Controller _parentGuideCtl;

        private Controller _contnentController;
        private float _oneSecondTimer;
        /// <summary>
        /// Seconds accumulated toward _randomSecond; when exceeded, the excess carries over and
        /// OnRandomSecondsTimer runs.
        /// </summary>
        private float _randomSecondTimer;
        private float _randomSecond;
        /// <summary>
        /// Counts toward 60 seconds between On60sTimer refreshes; it is reset to zero rather than
        /// carrying the excess over.
        /// </summary>
        private float _60sTimer;
        /// <summary>
        /// Unit ids whose extended-lesson bubble has already been tracked; cleared in OnRegister,
        /// so each unit is reported at most once per visit.
        /// </summary>
        private List<int> _prepareTrackedList = new List<int>();
        /// <summary>
        /// Becomes true once a related-extended-lesson update with at least one lesson arrives;
        /// show tracking in InitLiveState waits for it.
        /// </summary>
        private bool _relatedExtendLessonReceived = false;
        private Transition _parentGuideTransition;
        /// <summary>
        /// Last unit index passed to OnHighlightChanged during scrolling, used to skip repeated
        /// parent-guide checks for the same unit.
        /// </summary>
        private int _highLightedIndexScrolling;

        protected GButton _btnLive;

        #endregion


        #region 厅外直播状态

        private LiveEntryWidget _liveEntryWidget;
        #endregion


        public override string MediatorName => "ClassCenterMediator2";

        #region Mediator Lifestyle

        /// <summary>
        /// Unit to jump to, taken from AppProxy.LocationUnit at registration. AppProxy's copy is
        /// cleared so the jump happens once. UpdateUnitList prefers this unit's id over the
        /// remembered selection until OnRemove clears it.
        /// </summary>
        private LocationUnitData _locationUnit;

        /// <summary>
        /// Handlers attached with Set replace any earlier handler, while those attached with Add
        /// accumulate, so this method relies on running once per view.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            base.OnCreate();
            var viewRoot = ViewComponent.GetChild("base").asLabel;
            viewRoot.icon = AppModule.GetClassCenterBackgroundUrl();

            var btnNavBack = viewRoot.GetChild("btnNavBack").asCom.asButton;
            btnNavBack.onClick.Set(delegate ()
            {
                VeryFacade.Instance.NavigateView("Main.Main");
            });
            _appProxy = Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            _templateLabel = ViewComponent.GetChild("title").asLabel;

            // 右上角切换等级按钮 
            _btnChangeLevel = ViewComponent.GetChild("btn_changeLevel").asButton;
            _btnChangeLevel.onClick.Add(delegate ()
            {
                SensorsDataAPI.Track("u3d_major_selectBox_click", mProxy.BuildCommonTrackProperties(true));
                Facade.ShowWindowAsync("PopupSelectLevel.Main", null);
            });

            _contnentController = ViewComponent.GetController("c1");
            // Page 1 of this controller is the loading state; UpdateContent switches to page 0
            // only once a level exists.
            _contnentController.selectedIndex = 1;
            _unitList = ViewComponent.GetChild("unitList").asList;
            _unitList.itemRenderer = RenderUnitListItem;

            bool useVirtualList = true;
            // Virtual mode recycles item objects, so a child index differs from an item index; the
            // scroll-end handler converts with ChildIndexToItemIndex.
            _unitList.SetVirtual();
            // 单元列表的滑动匀速
            #region 水平滑动
            _unitList.scrollPane.onScroll.Add(delegate ()
            {
                DoSpecialEffect();
            });
            // When scrolling stops, the first rendered child whose center is within 50 pixels of
            // the view center becomes the highlight, minus 2 for the padding. For example, posX
            // 800 and view width 1200 give center 1400, and a child at x 1180 and width 416 is
            // centered at 1388, only 12 away. If no child is that close, the previous highlight is
            // kept.
            _unitList.scrollPane.onScrollEnd.Add(delegate ()
            {
                float center_y = _unitList.scrollPane.posX + _unitList.viewWidth / 2;
                for (int i = 0; i < _unitList.numChildren; i++)
                {
                    GObject item = _unitList.GetChildAt(i);
                    float item_center_y = item.x + item.width / 2;
                    float dof = Mathf.Abs(center_y - item_center_y);
                    if (dof < 50)
                    {
                        _highLightedUnitIndex = _unitList.ChildIndexToItemIndex(i) - 2;
                        break;
                    }
                }
                // Brings the index strip, arrow buttons and parent guide in line with the new
                // highlight.
                _unitSerialNumList.selectedIndex = _highLightedUnitIndex;
                _unitSerialNumList.ScrollToView(_highLightedUnitIndex, true);
                UpdateSerialNumArrowBtnVisible();

                CheckParentGuide(_highLightedUnitIndex);

                // 执行滚动的最后操作
                var all = _unitList.GetChildren();
                // Refreshes bubbles on visible cards, because InitLiveState shows the live bubble
                // only on the highlighted unit.
                foreach (var child in all)
                {
                    if (child.visible)
                    {
                        InitLiveState(child.asCom, child.data as UnitItemMoton);
                    }
                }
            });
            #endregion
            _unitSerialNumList = ViewComponent.GetChild("serialNumList").asList;
            _unitSerialNumList.itemRenderer = RenderUnitSerialNumItem;
            _unitSerialNumList.onClickItem.Add(OnClickUnitSerialNumBtn);

            _btnLeftArrow = ViewComponent.GetChild("btn_left").asButton;
            _btnLeftArrow.onClick.Add(OnClickBtnLeft);
            _btnRightArrow = ViewComponent.GetChild("btn_right").asButton;
            _btnRightArrow.onClick.Add(OnClickBtnRight);

            _loadingCtl = ViewComponent.GetController("loading");

            // 设置
            GButton settingButton = ViewComponent.GetChild("btn_settings").asButton;
            settingButton.onClick.Set(delegate()
            {
                HotLog.LogTrack(MediatorName, "btnSetting clicked!");
                Dictionary<string, object> prop = mProxy.BuildCommonTrackProperties(true);
                prop["page"] = "major";
                SensorsDataAPI.Track("u3d_settings_click", prop);
                UIUtil.ShowSettingPanel();
            });

            // Setting parentGuide
            _parentGuideView = ViewComponent.GetChild("parentGuide").asCom;
            _parentGuideCtl = ViewComponent.GetController("parentGuide");
            _parentGuideTransition = _parentGuideView.GetTransition("t0");

            // 厅外直播
            _btnLive = ViewComponent.GetChild("btn_live").asButton;
        }

        /// <summary>
        /// 滑动匀速中左右的特殊偏移
        /// </summary>
        private void DoSpecialEffect(bool fromAnim = true)
        {
            float centerPosX = 0;
            // During scrolling the animated scrollingPosX is used; UpdateUnitList passes false to
            // use the settled posX right after a jump.
            if(fromAnim)
                centerPosX = _unitList.scrollPane.scrollingPosX + _unitList.viewWidth / 2;
            else
                centerPosX = _unitList.scrollPane.posX + _unitList.viewWidth / 2;
            float gap = _unitList.columnGap;
            float bottom_offset = 90;
            for (int i = 0; i < _unitList.numChildren; i++)
            {
                GObject item = _unitList.GetChildAt(i);
                float item_center_x = item.x + item.width / 2;
                float dof = Mathf.Abs(centerPosX - item_center_x);
                var item_body = item.asCom.GetChild("body").asCom;
                GObject progress = item_body.GetChild("progressWidget");
                GObject avatarCom = item_body.GetChild("avatarCom");
                GGroup decoGroup = item_body.GetChild("decoration").asGroup;
                GComponent prepareLessonTip = item.asCom.GetChild("prepareLessonTip").asCom;

                GObject btn = item_body.GetChild("btn_study");

                // Cards within one slot (item width plus column gap) of the center scale with
                // closeness, which runs from 0 at one slot away to 1 at the center. With slot 450
                // and distance 90 it is 0.8: the avatar rises 72, widens to 452 and is about 337
                // high, progress alpha is 0.512, and the background grows to 495.
                if (dof <= item.width + gap)
                {
                    var offsetvalue = (item.width + gap - dof) / (item.width + gap);
                    var offsetValueAbs = Mathf.Abs(offsetvalue);
                    avatarCom.y = -offsetvalue * bottom_offset;
                    avatarCom.width = 416 + 45 * offsetValueAbs;
                    // Height follows the base 416 by 310 aspect ratio.
                    avatarCom.height = avatarCom.width / (416.0f / 310.0f);
                    progress.alpha = Mathf.Abs(offsetvalue * offsetvalue * offsetvalue);

                    item_body.GetChild("bg").height = 375 + 150 * offsetValueAbs;

                    // Only cards closer than 0.75 show the study button and decoration, and they
                    // are reported to OnHighlightChanged. At 0.8 the alpha is 0.2 and the tip
                    // scale 0.88, both reaching full value at the exact center.
                    if (offsetValueAbs > 0.75f)
                    {
                        btn.alpha = (offsetValueAbs - 0.75f) / 0.25f;
                        OnHighlightChanged(i - 2);
                        decoGroup.alpha = btn.alpha;
                        prepareLessonTip.scale = Vector2.one * (0.85f + 0.15f * btn.alpha);
                    }
                    else
                    {
                        btn.alpha = 0;
                        decoGroup.alpha = 0;
                        prepareLessonTip.scale = Vector2.one * 0.85f;
                    }
                }
                else
                {
                    // Distant cards return to base sizes, so recycled items carry no leftover
                    // scaling.
                    avatarCom.y = 0;
                    avatarCom.width = 416;
                    avatarCom.height = 310;
                    progress.alpha = 0;

                    item_body.GetChild("bg").height = 375;

                    btn.alpha = 0;
                    decoGroup.alpha = 0;
                    prepareLessonTip.scale = Vector2.one * 0.85f;
                }
            }
        }

        /// <summary>
        /// Fills one card for a list item index; any exception is logged and swallowed, which can
        /// leave the card partly filled.
        /// </summary>
        private void RenderUnitListItem(int index, GObject item)
        {
            try
            {
                var item_body = item.asCom.GetChild("body").asCom;
                var avatarCom = item_body.GetChild("avatarCom").asCom;
                var liveBububle = item.asCom.GetChild("liveBubble").asCom;
                var prepareLessonTip = item.asCom.GetChild("prepareLessonTip").asCom;
                // Keeps the live bubble and prepare tip pinned above the avatar.
                liveBububle.AddRelation(avatarCom, RelationType.Bottom_Top);
                prepareLessonTip.AddRelation(avatarCom, RelationType.Bottom_Top);

                item.visible = true;
                // The two first and two last items stay invisible padding so the first and last
                // units can reach the center; they return before any data is bound.
                if (index == 0 || index == 1 || index == _unitList.numItems - 1 || index == _unitList.numItems - 2)
                {
                    item.visible = false;
                    return;
                }

                var curLevel = _appProxy.GetLearningLevel();
                if (curLevel == null) return;

                // Converts the item index to a unit index; item 5 shows unit 3 and writes 3 into
                // clientSequence.
                int unitIndex = index - 2;
                var unitData = curLevel.GetUnitByIndex(unitIndex);
                if (unitData == null)
                {
                    return;
                }
                unitData.clientSequence = unitIndex;

                var avatarCtrl = avatarCom.GetController("state");
                var btnStudy = item_body.GetChild("btn_study").asButton;
                var btnCtrl = btnStudy.GetController("state");
                var progressBar = item_body.GetChild("progressWidget").asCom;
                var lockCtl = progressBar.GetController("locked");
                var newCtrl = item_body.GetController("new");
                var studyHereCtrl = avatarCom.GetController("studyHere");
                newCtrl.SetSelectedPage("false");
                studyHereCtrl.SetSelectedPage(unitData.studyHere ? "true" : "false");

                // 是否是硬件项目: 则使用独立的 unitIcon
                string contentTypeCtrlPageName = "software";
                // Subject 11 selects page "false", hardware projects select "hardware", and every
                // other unit selects "software".
                if (11 == unitData.subjectId) //机器人课特殊
                {
                    contentTypeCtrlPageName = "false";
                }
                else if (unitData.unitContentType == "HARDWARE_PROJECT")
                {
                    contentTypeCtrlPageName = "hardware";
                }
                avatarCom.GetController("unitContentType").SetSelectedPage(contentTypeCtrlPageName);

                GLabel avatar = avatarCom.GetChildByPath("avatar").asLabel;

                // The scroll-end handler reads item.data back to refresh live state.
                item.data = unitData;
                item.name = unitIndex.ToString();

                InitLiveState(item.asCom, unitData);

                // StopPropagation keeps a bubble tap from also firing the card body handler.
                item.asCom.GetChildByPath("liveBubble.btnEnter").asButton.onClick.Set((context) =>
                {
                    context.StopPropagation();
                    OnClickLiveBubbleBtnEnter(unitData);
                });

                try
                {
                    // An empty icon first gets a packaged placeholder so something shows while the
                    // remote image loads. A unit without an avatar, or any failure, uses the other
                    // packaged image.
                    if (!string.IsNullOrEmpty(unitData.avatar))
                    {
                        if (string.IsNullOrEmpty(avatar.icon))
                            avatar.icon = "ui://klwyar8vneiq88894t";
                        avatar.icon = WebAPI.AddHttpPrefix(unitData.avatar) + "_mistake";
                    }
                    else
                    {
                        avatar.icon = "ui://klwyar8vneiq88894u";
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("[ClassCenterMediator2]Set icon error=>" + e);
                    avatar.icon = "ui://klwyar8vneiq88894u";
                }

                // Locked units show an unlock date when beginTime, in milliseconds since the
                // epoch, is positive, and a plain locked state otherwise. Unlocked units choose
                // the finish, new (no firstAttendTime) or in-progress pages, in that priority. The
                // new badge is suppressed for Parent and CePing units.
                if (unitData.locked)
                {
                    btnCtrl.SetSelectedPage("locked");
                    lockCtl.SetSelectedPage("true");
                    if (unitData.beginTime > 0)
                    {
                        avatarCtrl.SetSelectedPage("lockedHaveTime");
                        Debug.LogFormat("unit unlock time : {0}, {1}", unitData.unitId, unitData.beginTime);

                        DateTime time = TimeUtil.TimeStampMillisecondsToDateTime(unitData.beginTime);
                        avatarCom.GetChild("lab_unlockTime").asTextField.text = time.ToString("yyyy年MM月dd日 HH:mm 解锁");
                    }
                    else
                    {
                        avatarCtrl.SetSelectedPage("lockedNoTime");
                    }
                }
                else
                {
                    lockCtl.SetSelectedPage("false");
                    progressBar.GetChild("progress").asProgress.value = unitData.CompletePercent;
                    if (unitData.finishFlag)
                    {
                        avatarCtrl.SetSelectedPage("finish");
                        btnCtrl.SetSelectedPage("finish");
                    }
                    else if (unitData.firstAttendTime <= 0)//第一次进入的单元
                    {
                        avatarCtrl.SetSelectedPage("notLearned");
                        btnCtrl.SetSelectedPage("notLearned");
                        if ((unitData.unitType != UnitTypeDefine.Parent) && (unitData.unitType != UnitTypeDefine.CePing))
                            newCtrl.SetSelectedPage("true");
                    }
                    else
                    {
                        avatarCtrl.SetSelectedPage("learn");
                        btnCtrl.SetSelectedPage("learn");
                    }
                }

                var lab_unitName = item_body.GetChild("lab_unitName");
                lab_unitName.asTextField.text = unitData.ClassCenterName;

                // Tapping a card more than 100 pixels from the view center scrolls by that
                // distance instead of opening it. For example, center 1000 and card center 1450
                // move the scroll position by +450. Since the distance exceeds 100, the 10
                // threshold only sets the sign.
                item_body.onClick.Set(()=>
                {
                    float centerPosX = _unitList.scrollPane.scrollingPosX + _unitList.viewWidth / 2;
                    float posX = item.x + item.width / 2;
                    if(Mathf.Abs(posX - centerPosX) > 100)
                    {
                        var currposX = _unitList.scrollPane.scrollingPosX;
                        var dir = posX - centerPosX < 10 ? -1f : 1f;
                        _unitList.scrollPane.SetPosX(currposX + Mathf.Abs(posX - centerPosX) * dir, true);
                    }
                    else
                        OnUnitItemClick(unitData);
                });

                // The study button acts only above alpha 0.8, which DoSpecialEffect reaches at
                // closeness above 0.95, so a faded button on an off-center card does nothing.
                btnStudy.onClick.Set((context) =>
                {
                    context.StopPropagation();
                    if (btnStudy.alpha > 0.8f) OnUnitItemClick(unitData);
                });

                var prepareLessonTip2 = item.asCom.GetChild("prepareLessonTip").asCom;
                // Tapping the prepare tip hands the unit to OnClickPrepareLessonTipGoTo, which
                // enters its related extended lesson.
                prepareLessonTip2.onClick.Set((context) =>
                {
                    OnClickPrepareLessonTipGoTo(unitData);
                });
            }
            catch(Exception e)
            {
                Debug.Log("[Test]error=>" + e);
            }
        }

        private async FSTask OnUnitItemClick(UnitItemMoton unitData)
        {
            try
            {
                // The course proxy's watcher is reset and its stopwatch started before the lock
                // check, so this runs for locked units too.
                var cProx = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
                cProx?.Wather.Reset();
                CourseProxy.Start_SW(true);
                HotLog.LogTrack(MediatorName, "OnUnitItemClick " + unitData.name + " unitId:" + unitData.unitId);
                // Locked units only get a hint; when the unlock time is known, it is formatted
                // with the localized string that "UnlockDateTip1" resolves to.
                if (unitData.locked)
                {
                    if (unitData.beginTime > 0)
                    {
                        DateTime time = TimeUtil.TimeStampMillisecondsToDateTime(unitData.beginTime);
                        Facade.ShowHint(time.ToString((string)"UnlockDateTip1".Str()));
                    }
                    else
                    {
                        Facade.ShowHint((string)"UnlockDateTip2".Str());
                    }
                }
                else
                {
                    // Hides the parent guide and shows a modal wait while class info loads; a
                    // canceled web request stops navigation here.
                    ShowParentGuide(false);
                    UIModule.ShowModalWait();
                    await _appProxy.GetClassInfo(unitData.classId, true);
                    if (WebAPI.Instance.IsRequestCanceled) return;
                    
                    // 清空老师和家长消息数据
                    IMHelper.Instance.MessagesData.Clear();
                    // Older Scratch courses set the unit and level on Scratch2DProxy before
                    // sending CMD_START_UNIT. Other courses send CMD_ENTER_MORTON_UNIT and then
                    // remove finished related extended lessons from the level.
                    if (mProxy.IsOldScratchCourse())
                    {
                        var wsProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
                        wsProxy.SelectedUnit = unitData;
                        wsProxy.SelectedCourse = mProxy.GetLearningLevel();
                        SendNotification(NotifyDefine.CMD_START_UNIT, wsProxy.SelectedUnit);
                    }
                    else
                    {
                        // 新版课程
                        SendNotification(NotifyDefine.CMD_ENTER_MORTON_UNIT, unitData);

                        var level = _appProxy.GetLearningLevel();
                        level.RemoveFinishedRelatedExtendedLesson();
                    }
                }
            }
            catch(Exception e)
            {
                Debug.Log("[ClassCenterMediator2]OnUnitItemClick Exception => " + e);
            }
        }

        private void RenderUnitSerialNumItem(int index, GObject item)
        {
            // Index buttons are labelled from 1, so item 0 shows "1".
            item.asButton.text = (index + 1).ToString();
        }

        private void OnClickUnitSerialNumBtn()
        {
            // Scrolls only when the picked number differs from the current highlight.
            if (_unitSerialNumList.selectedIndex != _highLightedUnitIndex)
            {
                UnitListScrollToView(_unitSerialNumList.selectedIndex, true);
            }
        }

        //可以视作从Application来创建Facade的
        public override async void OnRegister(object[] args)
        {
            // Per-visit state is reset before base registration and before any await. Everything
            // after the first await runs later, so Update is hooked only after the jump and the
            // related-lesson request complete.
            _appProxy.HasCheckBluetoothKeyboard = false;
            HotLog.LogTrack(MediatorName, "OnRegister");
            UIModule.CloseAllWindows(true);
            base.OnRegister(args);
            UIPopup.OnPopupShow += HandlePopupShow;
            _relatedExtendLessonReceived = false;
            _requestingUnitsData = false;
            _prepareTrackedList.Clear();

            // The previous status is saved before being overwritten; it decides below whether the
            // screen was entered from the lobby.
            _lastAppStatus = _appProxy.Status;
            _appProxy.Status = AppStatus.ClassCenter_Unit;
            _parentGuideCtl.SetSelectedPage("false");

            _60sTimer = 0;
            // The integer overload of Range excludes its maximum, so the refresh interval is a
            // whole number from 3 to 9 seconds.
            _randomSecond = UnityEngine.Random.Range(3, 10);
            _randomSecondTimer = 0;

            IMHelper.Instance.Ready = false;

            UpdateContent();
            
            (Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy)?.LearningProxy.ChangeActionObject(null);

            // LocationUnit is consumed here: read once, then cleared on AppProxy.
            _locationUnit = _appProxy.LocationUnit;
            _appProxy.LocationUnit = null;
            var courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
            // On return from a classroom with no jump target, asks whether a finished-unit
            // question should appear.
            if(courseProxy.EnteredClassroom)
            {
                if (_locationUnit == null)
                    _checkIsHasQuestion();
            }
            var toUnit = _locationUnit;
            if (toUnit != null)
            {
                EyeProtection.Instance.EyeProtectonStatus = EEyeProtectonStatus.None;
                await _appProxy.FillCourseData(toUnit.subjectId, toUnit.templateId, toUnit.levelId, toUnit.unitId);

                // FillCourseData 过程中会导致 CourseProxy 发生变化，这里要重新获取
                var curCourse = _appProxy.CourseData;
                
                var curLevel = curCourse.GetLearningLevel();
                var unitData = curLevel.GetUnitById(toUnit.unitId);
                if (unitData != null)
                {
                    // A jump marked unlocked forces the unit open locally before the list is
                    // rebuilt; autoEnter opens the unit only if it is not locked after that.
                    if (toUnit.unlocked)
                        unitData.locked = false;
                    UpdateContent();
                    if (toUnit.autoEnter && !unitData.locked)
                    {
                        await FSTask.Delay(100); // 如果不等待，进入场景时加载 unit list 会有 bug（需要等待调整界面大小相关）
                        await OnUnitItemClick(unitData);
                    }
                }
            }
            else
            {
                // Without a jump target, the current learning unit is cleared.
                _appProxy.SetLearningUnitId(0);
                _appProxy.SetLearningUnit(null);
            }

            // Each visit creates a fresh live entry widget; OnRemove disposes it.
            _liveEntryWidget = new LiveEntryWidget(_btnLive, ViewName);

            CourseLevel curLevel2 = _appProxy.GetLearningLevel();
            // Entering from the lobby requests related lessons; from anywhere else, an immediate
            // unit refresh runs instead of waiting 60 seconds.
            if (curLevel2 != null && _lastAppStatus == AppStatus.Lobby)
            {
                // 发送申请 下一课推荐 关联
                await _appProxy.RequestRelatedExtendLesson(_appProxy.UserId, curLevel2.subjectId, curLevel2.templateId, curLevel2.sequence);
            }

            if (_lastAppStatus != AppStatus.Lobby)
            {
                On60sTimer();
            }

            // On60sTimer reads the classroom flag before its first await, so clearing it here
            // limits the flag to this registration's refresh.
            courseProxy.EnteredClassroom = false;
            AppModule.onUpdate += Update;

            EyeProtection.Instance.EyeProtectonStatus = EEyeProtectonStatus.InTiming;
            
            SensorsDataAPI.Track("u3d_major_show", mProxy.BuildCommonTrackProperties(true));

            WebAPI.Instance.TrackU3D(mProxy.BuildTrackU3DData("u3d_major_show", ""));
        }

        private void Update()
        {
            _oneSecondTimer += Time.deltaTime;
            if (_oneSecondTimer > 1.0f)
            {
                _oneSecondTimer -= 1.0f;
            }

            // The random timer carries its excess over, so on average ticks keep the chosen
            // interval.
            _randomSecondTimer += Time.deltaTime;
            if (_randomSecondTimer > _randomSecond)
            {
                _randomSecondTimer -= _randomSecond;
                OnRandomSecondsTimer();
            }

            _60sTimer += Time.deltaTime;
            if (_60sTimer > 60)
            {
                _60sTimer = 0;
                On60sTimer();
            }

            // Live classes and the live entry widget are updated every frame.
            mProxy.UpdateLiveClasses();

            _liveEntryWidget?.Update();
        }

        private async void OnRandomSecondsTimer()
        {
            // Refreshes from the server at most once per tick, and only when some unit is still
            // locked although its beginTime has passed. For example, a locked unit with beginTime
            // 1000 ms before now triggers a forced refresh.
            var level = _appProxy.GetLearningLevel();
            if (level != null)
            {
                long timestampMills = TimeUtil.GetTimestampMillisecond();
                if (!_requestingUnitsData)
                {
                    _requestingUnitsData = true;
                    foreach (var unit in level.units)
                    {
                        if (unit.locked && unit.beginTime > 0 && timestampMills > unit.beginTime)
                        {
                            Debug.Log("[" + MediatorName + "] UpdateLevelUnitStatus in OnRandomSecondsTimer");
                            await UpdateLevelUnitStatus(level, true);
                            break;
                        }
                    }
                    // This reset is reached even on failure, because UpdateLevelUnitStatus catches
                    // its own exceptions.
                    _requestingUnitsData = false;
                }
            }
        }

        /// <summary>
        /// 更新单元列表开锁状态
        /// </summary>
        /// <param name="curLevel"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        private async FSTask UpdateLevelUnitStatus(CourseLevel curLevel = null, bool force = false)
        {
            try
            {
                // A null argument falls back to the learning level; if that is null too, the loop
                // throws into the catch and the failure is only logged.
                if (curLevel == null) curLevel = _appProxy.GetLearningLevel();
                // Snapshot of the units as they were before the request, used for merging.
                List<UnitItemMoton> curUnits = new List<UnitItemMoton>();
                foreach (UnitItemMoton unit in curLevel.units)
                {
                    curUnits.Add(unit);
                }

                var changedUnits = await _appProxy.GetCourseUnitList(_appProxy.UserId, curLevel.subjectId, curLevel.templateId, curLevel.id, force);

                // A null result, or a hidden view, leaves everything unchanged.
                if (changedUnits != null && ViewComponent.visible)
                {
                    foreach (var newUnit in changedUnits)
                    {
                        foreach (var curUnit in curUnits)
                        {
                            // Local progress wins: a locally finished unit stays finished, and a
                            // first-attend time the server reports as 0 keeps the local value.
                            if (curUnit.unitId == newUnit.unitId)
                            {
                                if (curUnit.finishFlag)
                                    newUnit.finishFlag = curUnit.finishFlag;
                                if (newUnit.firstAttendTime == 0 && curUnit.firstAttendTime > 0)
                                    newUnit.firstAttendTime = curUnit.firstAttendTime;
                            }
                        }
                    }
                    // Rebuilds while keeping the highlight and scroll position.
                    UpdateUnitList(true);
                }
            }
            catch (Exception e)
            {
                Debug.Log("[ " + MediatorName + "] UpdateLevelUnitStatus Exception:" + e + ",curLevel=" + curLevel);
            }
        }

        protected void UpdateContent()
        {
            // Clears the unit list and shows loading first; loading stays when there is no
            // template or no level.
            _unitList.numItems = 0;
            // 1----loading
            _contnentController.selectedIndex = 1;
            CourseTemplate curTemplate = _appProxy.GetLearningTemplate();
            if (curTemplate == null)
            {
                _templateLabel.text = "";
            }
            else
            {
                _templateLabel.text = curTemplate.TemplateNameForUser;

                var curLevel = _appProxy.GetLearningLevel();
                if (curLevel == null)
                {
                    _btnChangeLevel.text = "";
                }
                else
                {
                    var levelTxtField = _btnChangeLevel.GetChild("title").asTextField;
                    levelTxtField.autoSize = AutoSizeType.Both;
                    _btnChangeLevel.text = curLevel.name;
                    // Level names up to 208 wide use the minimum button width. Wider single-line
                    // names grow the button to text width plus 40. Wider names that wrapped are
                    // clamped to maximum width and one line, with an ellipsis.
                    if(levelTxtField.width > 208 && levelTxtField.height <= levelTxtField.minHeight)
                    {
                        levelTxtField.autoSize = AutoSizeType.Both;
                        _btnChangeLevel.width = levelTxtField.width + 40;
                    }
                    else if(levelTxtField.width <= 208)
                    {
                        levelTxtField.autoSize = AutoSizeType.None;
                        _btnChangeLevel.width = _btnChangeLevel.minWidth;
                    }
                    else if(levelTxtField.width > 208 && levelTxtField.height > levelTxtField.minHeight)
                    {
                        levelTxtField.width = levelTxtField.maxWidth;
                        levelTxtField.height = levelTxtField.minHeight;
                        levelTxtField.autoSize = AutoSizeType.Ellipsis;
                        _btnChangeLevel.width = _btnChangeLevel.maxWidth;
                    }
                    
                    _contnentController.selectedIndex = 0;

                    UpdateUnitList();
                }
            }
        }

        private AppStatus _lastAppStatus;

        private void UpdateUnitList(bool keepHighLight = false)
        {
            // Saves the scroll position and index selection, because setting numItems to 0 resets
            // them; they are restored only when keepHighLight is set.
            float posX = _unitList.scrollPane.posX;
            int serialNumSelIndex = _unitSerialNumList.selectedIndex;

            _unitList.numItems = 0;
            _unitSerialNumList.numItems = 0;

            var curLevel = _appProxy.GetLearningLevel();
            if (curLevel == null) return;

            // 找到要显示在前面的 unit
            int unitCount = curLevel.units.Count;
            if (unitCount > 0)
            {
                // studyHere is recomputed from scratch on each rebuild.
                foreach (var unit in curLevel.units)
                {
                    unit.studyHere = false;
                }

                // 默认要显示在前面的 unit 是上次选中的
                var subject = _appProxy.GetSubjectData(curLevel.subjectId);
                // Selection order is the location unit's id if set, then the subject's remembered
                // unit id. If the id is not in the level, the first unfinished unit is chosen, or
                // the last unit when all are finished; finish flags true, true, false give index
                // 2.
                var selectedUnitId = subject.SelectedUnitId;

                if(_locationUnit != null)
                {
                    // 返回大厅质疑回顾打开上次巡课到的单元
                    selectedUnitId = _locationUnit.unitId;
                }

                int selectedUnitIndex = -1;
                bool selectedUnitFound = false;
                foreach (var unit in curLevel.units)
                {
                    selectedUnitIndex++;
                    if (unit.unitId == selectedUnitId)
                    {
                        selectedUnitFound = true;
                        break;
                    }
                }
                if (!selectedUnitFound)
                {
                    // 如果上次选中的 unit 不可见（可能已经过时），则找到第一个不完成的 unit
                    selectedUnitIndex = -1;
                    foreach (var unit in curLevel.units)
                    {
                        selectedUnitIndex++;
                        if (!unit.finishFlag)
                        {
                            break;
                        }
                    }
                }
            
                var selectedUnit = curLevel.GetUnitByIndex(selectedUnitIndex);
                // studyHere marks the first unfinished non-Parent unit, but only when the selected
                // unit is not itself a Parent unit.
                if(selectedUnit.unitType != UnitTypeDefine.Parent)
                {
                    int studyHereIndex = -1;
                    foreach (var unit in curLevel.units)
                    {
                        studyHereIndex++;
                        if (unit.finishFlag == false && unit.unitType != UnitTypeDefine.Parent)
                        {
                            unit.studyHere = true;
                            break;
                        }
                    }
                }
                
                // With keepHighLight, the current highlight wins while it is still within the unit
                // count.
                if (keepHighLight && _highLightedUnitIndex < unitCount)
                    selectedUnitIndex = _highLightedUnitIndex;
                _highLightedUnitIndex = selectedUnitIndex;

                // The four extra items are the hidden padding.
                _unitList.numItems = unitCount + 4;
                _unitSerialNumList.numItems = unitCount;

                // Bounds are settled before scrolling. DoSpecialEffect(false) then applies card
                // scaling at the settled position without waiting for a scroll event.
                _unitList.EnsureBoundsCorrect();
                UnitListScrollToView(selectedUnitIndex);

                CheckParentGuide(selectedUnitIndex);
                DoSpecialEffect(false);
            }

            // The index strip shows at most 8 numbers and is hidden for a single unit.
            if(unitCount <= 8)
            {
                _unitSerialNumList.ResizeToFit();
            }
            else
            {
                _unitSerialNumList.ResizeToFit(8);
            }
            _unitSerialNumList.visible = unitCount > 1;

            // Restoring posX after the scroll above leaves the user's view where it was during a
            // background refresh.
            if (keepHighLight)
            {
                _unitList.scrollPane.posX = posX;
                _unitSerialNumList.selectedIndex = serialNumSelIndex;
            }
            UpdateSerialNumArrowBtnVisible();
        }

        /// <summary>
        /// 带序号右箭头的滚动条里面指定的元素居中
        /// </summary>
        /// <param name="unitDataIndex"></param>
        /// <param name="anim"></param>
        private void UnitListScrollToView(int unitDataIndex, bool anim = false)
        {
            // The index strip receives the unclamped index, while the unit list receives it
            // clamped to 0..count-1. The unit index is passed unshifted with setFirst true, so
            // that item is placed at the start of the view and the unit itself sits two slots
            // further in.
            if (_unitList.numItems < 1) return;
            var curLevel = _appProxy.GetLearningLevel();
            if (curLevel == null) return;

            _unitSerialNumList.selectedIndex = unitDataIndex;
            _unitSerialNumList.ScrollToView(unitDataIndex, true);

            unitDataIndex = Mathf.Clamp(unitDataIndex, 0, curLevel.units.Count - 1);
            bool useRowRelaceFirst = true;
            _unitList.ScrollToView(unitDataIndex, anim, useRowRelaceFirst);

            _highLightedUnitIndex = unitDataIndex;
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // Clears the jump target and removes the Update and popup handlers added in
            // OnRegister.
            _locationUnit = null;
            base.OnRemove();
            UIPopup.OnPopupShow -= HandlePopupShow;
            AppModule.onUpdate -= Update;
            _liveEntryWidget?.Dispose();
        }

        public override string[] ListNotificationInterests()
        {
            List<string> list = new List<string>();
            // The live entry widget's interests are merged in, so it gets its notifications
            // through this mediator.
            list.AddRange(notificationInterests);
            list.AddRange(LiveEntryWidget.notificationInterests);
            return list.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case NotifyDefine.EVT_COURSE_LEVEL_CHANGED:
                    UpdateContent();
                    break;
                
                case NotifyDefine.ESCAPEKEYDOWN:
                    // Escape goes back to the main view only when this view is current and
                    // UIUtil.IgionEvent returns false.
                    if (NavigateUICommand.CurrentViewName == ViewName)
                    {
                        if(!UIUtil.IgionEvent())
                            Facade.NavigateView("Main.Main");
                    }
                    break;
                case NotifyDefine.EVENT_LIVE_CLASSES_UPDATED:
                    _liveEntryWidget?.CheckState();
                    break;
                case NotifyDefine.EVT_LIVE_UNIT_LIST_UPDATED:
                    // A changed live unit list rebuilds the units while keeping the highlight.
                    UpdateUnitList(true);
                    break;
                case NotifyDefine.EVT_POPUP_LIVE_REPLAY_CLOSED:
                    HandleLiveReplayViewClosed();
                    break;
                case NotifyDefine.EVT_RELATED_EXTENDED_LESSON_UPDATED:
                    HandleRelatedExtendLessonUpdated();
                    break;
                case NotifyDefine.EVENT_QUESTION_SHOW:
                    JsonData data = notification.Body as JsonData;
                    Facade.ShowWindowAsync("PopupQuestion.Main", new object[] {data});
                    break;
            }
            // After the switch, the live entry widget sees every notification, including its own
            // interests.
            _liveEntryWidget?.HandleNotification(notification);
        }

        
        private async void On60sTimer()
        {
            var curLevel = _appProxy.GetLearningLevel();
            if (curLevel != null)
            {
                var courseProxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
                // Forces a server refresh when the level has locked units, or after a classroom
                // return while units are unfinished. Related lessons are requested again while any
                // unit is unattended.
                await UpdateLevelUnitStatus(curLevel, curLevel.HaveLockedUnit() || (courseProxy.EnteredClassroom && curLevel.HaveUnFinishedUnit()));
                if (curLevel.HaveUnAttendedUnit())
                    await _appProxy.RequestRelatedExtendLesson(_appProxy.UserId, curLevel.subjectId, curLevel.templateId, curLevel.sequence);
            }
        }
        
        private async void _checkIsHasQuestion()
        {
            // Question data is requested only when the current learning unit is finished, with
            // "unitFinish" as the trigger.
            var curLevel = _appProxy.GetLearningLevel();
            if (curLevel == null) return;

            var curUnit = _appProxy.GetLearningUnit();
            if (curUnit == null || !curUnit.finishFlag) return;
            await _appProxy.RequestQuestionData(_appProxy.UserId, "unitFinish", curUnit.unitId, curLevel.subjectId, curLevel.templateId, curUnit.classId, curUnit.courseLevel, curUnit.sequence, 0, curUnit.categoryId);
        }

        private async void HandlePopupShow(UIPopup popup, bool show)
        {
            // When the download popup hides, the status is set back to the unit class center after
            // a 10 ms delay.
            if (popup.ViewName == "PopupDownload.Main")
            {
                if (!show)
                {
                    await FSTask.Delay(10);
                    _appProxy.Status = AppStatus.ClassCenter_Unit;
                }
            }
        }

        #endregion

        #region 厅外直播
        private void HandleLiveReplayViewClosed()
        {
            // The replay popup closing recreates the live entry widget for this view.
            _liveEntryWidget = new LiveEntryWidget(_btnLive, ViewName);
        }

        private void HandleRelatedExtendLessonUpdated()
        {
            var level = _appProxy.GetLearningLevel();
            // Rebuilds only when the level has related lessons, and marks them received so show
            // tracking can start.
            if (level.relatedExtendLesson.Count > 0)
            {
                _relatedExtendLessonReceived = true;
                UpdateUnitList(true);
            }
        }

        private async void OnClickPrepareLessonTipGoTo(UnitItemMoton unitData)
        {
            HotLog.LogTrack(MediatorName, "OnClickPrepareLessonTipGoTo");
            var level = _appProxy.GetLearningLevel();
            LessonData extendLesson = level.GetRelatedExtendLesson(unitData.sequence);
            // Nothing happens without a related lesson or when it is already done. Otherwise the
            // lesson is entered as a unit, attendance is recorded, and the click is tracked with a
            // card status taken from the unit's lock state.
            if (extendLesson == null || extendLesson.cardStatus == LessonData.STATUS_DONE)
            {
                UnityEngine.Debug.Log("extend card status is done");
                return;
            }
            if (extendLesson != null)
            {
                var mortonUnit = extendLesson.ToUnitItemMoton();
                SendNotification(NotifyDefine.CMD_ENTER_MORTON_UNIT, mortonUnit);
                // 发送操作记录
                await WebAPI.Instance.OnAttendClass(_appProxy.UserId, mortonUnit.categoryId, extendLesson.id);
            }
            if (extendLesson != null)
            {
                Dictionary<string, object> prop = _appProxy.BuildCommonTrackProperties(true);
                prop["subjectId"] = level.subjectId;
                prop["templateId"] = level.templateId;
                prop["levelSequence"] = level.sequence;
                prop["unitId"] = unitData.unitId;
                prop["cardStatus"] = unitData.locked ? "LOCKED" : "NEW";
                prop["extendedLessonId"] = extendLesson.id;
                prop["guideStatus"] = extendLesson.cardStatus;
                SensorsDataAPI.Track("u3d_major_guide_extraLesson_click", prop);
            }
        }

        #endregion

        #region 左右按钮
        private void OnClickBtnLeft()
        {
            // Moves the highlight one unit; UnitListScrollToView clamps the list index, and the
            // arrow visibility is then refreshed.
            UnitListScrollToView(_highLightedUnitIndex - 1, true);
            UpdateSerialNumArrowBtnVisible();
        }


        private void OnClickBtnRight()
        {
            UnitListScrollToView(_highLightedUnitIndex + 1, true);
            UpdateSerialNumArrowBtnVisible();
        }

        private void UpdateSerialNumArrowBtnVisible()
        {
            // The left arrow hides on the first unit and the right arrow on the last.
            _btnLeftArrow.visible = _highLightedUnitIndex > 0;
            _btnRightArrow.visible = _highLightedUnitIndex < _unitSerialNumList.numItems - 1;
        }
        #endregion

        #region 家长指引

        private void ShowParentGuide(bool show)
        {
            _parentGuideCtl.SetSelectedPage(show ? "true" : "false");
            if (show)
            {
                // The transition repeats endlessly (-1 times), starting after 0.5 seconds.
                _parentGuideTransition.Play(-1, 0.5f);
            }
            else
            {
                _parentGuideTransition.Stop();
            }
        }

        private void CheckParentGuide(int unitIndex)
        {
            CourseLevel curLevel = _appProxy.GetLearningLevel();
            UnitItemMoton curUnit = curLevel.GetUnitByIndex(unitIndex);

            // The guide shows only for an unlocked, never-attended Parent unit, when every other
            // non-CePing unit is locked and none unlocks within an hour. A locked unit whose
            // beginTime has already passed also counts as within the hour, so another unit
            // unlocking in 30 minutes keeps the guide hidden.
            bool condition = curUnit != null && curUnit.unitType == UnitTypeDefine.Parent && curUnit.locked == false;
            if (!condition)
            {
                ShowParentGuide(false);
                return;
            }
            // An already attended Parent unit returns without changing the guide's current state.
            if (curUnit.firstAttendTime > 0) return;

            int i = -1;
            foreach (UnitItemMoton unit in curLevel.units)
            {
                ++i;
                if (i != unitIndex && unit.unitType != UnitTypeDefine.CePing)
                {
                    if (!unit.locked)
                    {
                        // 前面有人
                        return;
                    }
                    else if (unit.locked && unit.beginTime > 0 && unit.beginTime - TimeUtil.GetTimestampMillisecond() < 3600 * 1000)
                    {
                        // 距离开课时间小于 1 小时
                        return;
                    }
                }
            }

            ShowParentGuide(true);
        }

        private void OnHighlightChanged(int unitIndex)
        {
            // The same index reported repeatedly is ignored; negative indexes from padding items
            // skip the check.
            if (_highLightedIndexScrolling == unitIndex) return;
            _highLightedIndexScrolling = unitIndex;
            if (_highLightedIndexScrolling >= 0)
            {
                CheckParentGuide(unitIndex);
            }
        }

        #endregion

        #region SDK功能 聊天按钮和直播svg气泡

        private void InitLiveState(GComponent item, UnitItemMoton unitData)
        {
            var item_body = item.GetChild("body").asCom;
            var avatarCom = item_body.GetChild("avatarCom").asCom;
            var bubbleCtrl = item.GetController("bubble");
            var liveBubble = item.asCom.GetChild("liveBubble").asCom;
            var stateCtrl = liveBubble.GetController("state");
            var tip = avatarCom.GetChild("liveTip").asCom;
            var tipStateCtrl = tip.GetController("state");
            var studyHereCtrl = avatarCom.GetController("studyHere");
            // studyHere, the bubble and the tip are reset on every call, because cards are
            // recycled between units.
            studyHereCtrl.SetSelectedPage(unitData.studyHere ? "true" : "false");
            bubbleCtrl.SetSelectedPage("none");
            tip.visible = false;

            var curTemplate = _appProxy.GetLearningTemplate();
            var curLevel = _appProxy.GetLearningLevel();

            LessonData extendedLesson = curLevel.GetRelatedExtendLesson(unitData.sequence);
            // The prepare bubble is considered only for never-attended units with a related lesson
            // whose card is not locked. New, learning, and done or finished cards each pick a
            // page; showing the bubble hides studyHere.
            if (unitData.firstAttendTime == 0 && extendedLesson != null)
            {
                if(extendedLesson.cardStatus == LessonData.STATUS_LOCKED)
                {
                    // 没开课前不显示冲刺直播
                }
                else
                {
                    bool bShowPrepareLessonTip = false;

                    var item_prepareLessonTip = item.asCom.GetChild("prepareLessonTip").asCom;
                    var prepareTipStateCtrl = item_prepareLessonTip.GetController("state");
                    if (extendedLesson.cardStatus == LessonData.STATUS_NEW)
                    {
                        //有新卡片, 还没学过, 解锁状态下
                        prepareTipStateCtrl.SetSelectedPage("notlearned");
                        bShowPrepareLessonTip = true;
                    }
                    else if (extendedLesson.cardStatus == LessonData.STATUS_LEARNING)
                    {
                        prepareTipStateCtrl.SetSelectedPage("learning");
                        bShowPrepareLessonTip = true;
                    }
                    else if (extendedLesson.cardStatus == LessonData.STATUS_DONE || extendedLesson.finishTime > 0)
                    {
                        prepareTipStateCtrl.SetSelectedPage(unitData.locked ? "finishlocked" : "finishunlocked");
                        bShowPrepareLessonTip = true;
                    }

                    if(bShowPrepareLessonTip)
                    {
                        studyHereCtrl.SetSelectedPage("false");
                        bubbleCtrl.SetSelectedPage("prepareLesson");
                    }
                }
            }
            
            // liveInfo 不为空表示：1.当前已上线；2.已下线但录播还没生成（显示为绿色）
            LiveClassInfo liveInfo = curLevel.GetLiveClassInfo(unitData.unitId);
            // Small-class lives count only while they are live.
            if(liveInfo != null && liveInfo.isSmallClassLive)
            {
                if (liveInfo.status != eLiveStatus.Living)
                    liveInfo = null;
            }
            if (liveInfo != null)
            {
                // Missing course info is filled from the level and unit on the LiveClassInfo
                // object that the level returns.
                if (liveInfo.courseInfo == null)
                {
                    LiveCourseInfo liveCourseInfo = new LiveCourseInfo();
                    liveCourseInfo.subject = curLevel.subjectId;
                    liveCourseInfo.courseCategoryId = curLevel.courseCategoryId;
                    liveCourseInfo.courseLevel = curLevel.sequence;
                    liveCourseInfo.templateId = curLevel.templateId;
                    liveCourseInfo.unitSequence = unitData.sequence;
                    liveInfo.courseInfo = liveCourseInfo;
                }
                
                // Waiting maps to "locked", Living to "live", and Finish to "uploading" without a
                // recordUrl or "review" with one. Any other status leaves the string empty and
                // shows no tip.
                string ctlState = "";
                switch (liveInfo.status)
                {
                    case eLiveStatus.Waiting:
                        ctlState = "locked";
                        break;
                    case eLiveStatus.Living:
                        ctlState = "live";
                        break;
                    case eLiveStatus.Finish:
                        if (string.IsNullOrEmpty(liveInfo.recordUrl))
                            ctlState = "uploading";
                        else
                            ctlState = "review";
                        break;
                }
                if (ctlState.Length > 0)
                {
                    studyHereCtrl.SetSelectedPage("false");
                    // A live class clears any prepare bubble. On the highlighted unit, an empty
                    // bubble slot is then filled with the live bubble in place of the tip.
                    if (liveInfo.status == eLiveStatus.Living)
                        bubbleCtrl.SetSelectedPage("none");
                    stateCtrl.SetSelectedPage(ctlState);
                    tipStateCtrl.SetSelectedPage(ctlState);
                    tip.visible = true;

                    var curUnit = _appProxy.GetLearningLevel().GetUnitByIndex(_highLightedUnitIndex);
                    if (curUnit.unitId == unitData.unitId)
                    {
                        if(bubbleCtrl.selectedPage == "none")
                        {
                            tip.visible = false;
                            bubbleCtrl.SetSelectedPage("live");
                        }
                    }
                }
            }

            // Show tracking fires once per unit per visit, and only after related lessons have
            // been received.
            if (bubbleCtrl.selectedPage == "prepareLesson" && extendedLesson != null)
            {
                if (!_prepareTrackedList.Contains(unitData.unitId) && _relatedExtendLessonReceived)
                {
                    _prepareTrackedList.Add(unitData.unitId);
                    Dictionary<string, object> prop = _appProxy.BuildCommonTrackProperties(true);
                    prop["subjectId"] = curLevel.subjectId;
                    prop["templateId"] = curLevel.templateId;
                    prop["levelSequence"] = curLevel.sequence;
                    prop["unitId"] = unitData.unitId;
                    prop["cardStatus"] = unitData.locked ? "LOCKED" : "NEW";
                    prop["extendedLessonId"] = extendedLesson.id;
                    prop["guideStatus"] = extendedLesson.cardStatus;
                    SensorsDataAPI.Track("u3d_major_guide_extraLesson_show", prop);
                }
            }
        }

        private void OnClickLiveBubbleBtnEnter(UnitItemMoton unitData)
        {
            var curLevel = _appProxy.GetLearningLevel();
            LiveClassInfo liveInfo = curLevel.GetLiveClassInfo(unitData.unitId);
            if (liveInfo == null) return;

            // Waiting opens the live class list for the class's btype. Living sets EnterLiveMode
            // to 2 and opens the prepare room for Morton or pre-small-class lives, and the live
            // room otherwise. Finish sets the same mode and opens the replay popup.
            switch (liveInfo.status)
            {
                case eLiveStatus.Waiting:
                    Facade.NavigateView("LiveClassList.Main", new object[] { liveInfo.btype });
                    break;
                case eLiveStatus.Living:
                    ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).EnterLiveMode = 2;
                    if (liveInfo.isMortonLive || liveInfo.isPreSmallClassLive)
                    {
                        Facade.NavigateView("LiveRoomPrepare.Main", new object[] { liveInfo });
                    }
                    else
                        Facade.NavigateView("LiveRoom.Main", new object[] { liveInfo });
                    break;
                case eLiveStatus.Finish:
                    ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).EnterLiveMode = 2;
                    Facade.ShowWindowAsync("PopupLiveReplay.Morton", new object[] { liveInfo }, false);
                    break;
            }
            
        }
        #endregion
    }
}
