/*
 * Mediates a FairyGUI popup that shows a learner's submitted homework by course unit. It holds a
 * unit list, the submissions of the chosen unit, and a viewer that either runs the project in an
 * IDEPlayer or shows a static card. A virtual list shows the teacher's remarks as text, voice or
 * image. OnCreate must run first to bind widgets and controllers. OnRegister then either takes a
 * prepared work dictionary or fetches the latest homework and calls LevelChange. From there,
 * simulated clicks walk from a unit (UpdateUnitList) to its submissions (RenderAnalyzeList) to one
 * submission, which ClickAnalyzeItem stores in myWorkShowData and renders.
 */
using FairyGUI;
using IDEGUI;
using QRCodeTool;
using ScratchIDE.Proxy;
using System;
using System.Collections.Generic;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using Spine.Unity;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Base mediator whose virtual members let a derived popup change layout resources, start
    /// states and selection rules while keeping the same data flow: Root, RemarkPrefix,
    /// StartLoadState, ChatBgBottomGap, InitUnitList, UpdateWorkList, UpdateUnitList,
    /// SpecialProcessOneUnit and the render hooks.
    /// </summary>
    public class PopupMyWorksBase : VeryMediator
    {
        protected const string AudioDir = "/mywork/audio/";
        protected GButton _btnChangeLevel;
        protected GList unit_list;
        protected GList analyze_list;
        private GObject firstUnitItem;
        private GButton btnScanProj;
        private GButton btnShare;
        protected GButton btn_last;
        protected GButton btn_next;
        private Controller unitStateController;
        private Controller contentTypeController;
        private Controller mModeCtrl;
        private Controller mModePosCtrl;
        private Controller sb3StateController;
        protected Controller sb3ButtonPosController;
        private Controller sb3PlayStateController;
        private Controller isSingleUnitController;
        private Controller isSingleUnitControllerChild;
        private GComponent gContentCom;
        protected GComponent gQRCom;
        private Controller sb3loadStateController;
        private GButton btn_Retry_loadSb3;
        protected GComponent myWorkContent;
        protected GComponent sb3window;
        protected GList remark_list;
        private GGraph big_bg;
        private GButton btn_show_more;
        private GLoader m_qrcode_loader;
        private GButton btn_go_finish;
        protected GImage arrow_down;
        private GTextField course_title;
        private GTextField course_desc;
        private GLoader hardware_icon;
        private GImage hardware_content;
        /// <summary>
        /// Voice remark now playing, or null. OnUpdate polls it every frame to detect the natural
        /// end. StopSound, and a second tap on a playing row, clear it directly, so those stops
        /// send no end event.
        /// </summary>
        private ISoundInstance curSound;
        /// <summary>
        /// State controller of the voice row that last started playing: index 1 marks it playing
        /// and 0 idle. Both OnUpdate and StopSound reset it to 0.
        /// </summary>
        private Controller curSoundController;
        /// <summary>
        /// onlyVoiceId of the last voice remark started in OnVoiceBtnClicked, used to tell a repeat
        /// tap on the same row from a tap on a different row.
        /// </summary>
        private string lastVoice;
        private int analyzeIndex = 0;
        private int CurUnitId = 0;
        private int CurWorkId = 0;
        private int CurChapterId = 0;
        private int CurHomeWorkId = 0;
        private int CurTemplateId = 0;
        /// <summary>
        /// Unit whose works are shown. It is set by SetDataByUnitId or by args[1] in OnRegister,
        /// and read for navigation, tracking and the fallback title and avatar on the static
        /// content card.
        /// </summary>
        protected UnitItemMoton curUnitData = null;
        /// <summary>
        /// Static, so it is shared by every instance; RefreshWorkContent holds it true while an
        /// IDEPlayer is being created and loaded.
        /// </summary>
        public static bool isFreshingContent = false;

        protected AppProxy _appProxy;
        private List<MyWorkShowData> myWorkShowDatas;
        protected MyWorkShowData myWorkShowData;

        /// <summary>
        /// URL of the last project passed to a successful iPlayer.Load; the retry button reloads
        /// this URL into the existing player.
        /// </summary>
        private string lastIdeUrl = string.Empty;
        private IDEPlayer iPlayer;

        /// <summary>
        /// Voice remark last started, kept so OnUpdate can fill the end-of-playback tracking event
        /// with its count, index, content and length.
        /// </summary>
        private MyWorkRemarkData myWorkRemarkDataVoice;
        private MyWorkRemarkData myWorkRemarkDataImage;

        /// <summary>
        /// One-shot selections. targetUnitId is consumed and zeroed by UpdateUnitList,
        /// targetHomeworkId by RenderAnalyzeList, so each steers only the next list build.
        /// </summary>
        protected int targetUnitId;
        protected int targetHomeworkId;

        public override string MediatorName => "PopupMyWorks";

        protected virtual GComponent Root => ViewComponent as GComponent;
        protected virtual string RemarkPrefix => "ui://Main/remark";

        /// <summary>
        /// Index put on the idePlayer isNetError controller at the start of each RefreshWorkContent
        /// load, before OnLoadSb3Result sets the outcome.
        /// </summary>
        protected virtual int StartLoadState => 1;

        protected GComponent no_lesson;

        /// <summary>
        /// Padding for text remark bubbles: x is added above and below the text, y is extra room
        /// added only when a fold or look-more button shows.
        /// </summary>
        protected virtual Vector2Int ChatBgBottomGap => new Vector2Int(18, 30);

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            // Every tracking call, data query and navigation below goes through this proxy, so it
            // is fetched once here, before any handler can fire.
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // Hidden until UpdateLearningLevel or GetLatestHomework finds no course level to show.
            no_lesson = Root.GetChild("no_lesson").asCom;
            no_lesson.visible = false;

            _btnChangeLevel = Root.GetChild("btn_changeLevel").asButton;
            arrow_down = _btnChangeLevel.GetChild("down_arrow").asImage;

            // Switching level first pauses any running project and marks the play state paused
            // (1), so the project is not left running behind the level picker.
            _btnChangeLevel.onClick.Add(() =>
            {
                if (iPlayer != null)
                {
                    iPlayer.Pause();
                    sb3PlayStateController.selectedIndex = 1;
                }

                _appProxy.TrackSensorsEvent("u3d_hwSys_selectBox_cilck", null);
                // arrow_down is shown only when CheckLevelCount counted more than one level in
                // total, so with a single level a tap only pauses and tracks.
                if (arrow_down.visible)
                {
                    StopSound();
                    ShowSelectLevel();
                }
            });
            GObject backBtn = Root.GetChild("btn_back");
            // The back button and big_bg are optional in the layout, hence the null-conditional
            // access; UpdateUnitList checks big_bg for null again.
            backBtn?.onClick.Add(OnCloseClick);
            big_bg = Root.GetChild("big_bg")?.asGraph;
            InitUnitList();
            myWorkContent = Root.GetChild("mywork_content").asCom;
            analyze_list = myWorkContent.GetChild("analyze_list").asList;
            analyze_list.onClickItem.Add(ClickAnalyzeItem);
            // Each scroll of the submission strip re-evaluates which of the previous and next
            // arrows to show.
            if (analyze_list.scrollPane != null)
            {
                analyze_list.scrollPane.onScroll.Add(() =>
                {
                    RefreshAnalyzeState();
                });
            }
            btn_last = myWorkContent.GetChild("btn_last").asButton;
            btn_last.onClick.Add(OnClickLast);
            btn_next = myWorkContent.GetChild("btn_next").asButton;
            btn_next.onClick.Add(OnClickNext);

            btn_go_finish = Root.GetChild("btn_go_finish").asButton;
            btn_go_finish.onClick.Add(() =>
            {
                OnGoFinishClick();
            });


            sb3window = myWorkContent.GetChild("sb3window").asCom;
            btnScanProj = sb3window.GetChild("btn_sacn").asButton;
            btnShare = sb3window.GetChild("btn_share").asButton;
            GComponent idePlayer = sb3window.GetChild("idePlayer").asCom;
            gContentCom = idePlayer.GetChild("content").asCom;
            btn_Retry_loadSb3 = idePlayer.GetChild("btn_retry").asButton;
            sb3loadStateController = idePlayer.GetController("isNetError");
            // Retry reloads the last URL into the current player and then re-attaches the stage
            // gesture callback, as RefreshWorkContent does after each load.
            btn_Retry_loadSb3.onClick.Add(async () =>
            {
                if (iPlayer != null)
                {
                    await iPlayer.Load(lastIdeUrl, false);
                    iPlayer.ideContext.stageGesture.HasBuffleFunc = HasStageBuffle;
                }
            });
            gQRCom = sb3window.GetChild("mywork_qr").asCom;
            // The QR panel stays hidden until the share button gains focus (OnFocusIn) and hides
            // again on focus loss (OnFocusOut).
            gQRCom.visible = false;

            m_qrcode_loader = gQRCom.GetChild("qrcode").asLoader;

            btnScanProj.onClick.Add(OnScanProjClick);
            btnShare.onFocusIn.Add(OnFocusIn);
            btnShare.onFocusOut.Add(OnFocusOut);

            unitStateController = Root.GetController("unitState");
            contentTypeController = Root.GetController("contentType");
            // Index 2 is the neutral content state; OnRegister and OnRemove set the same value,
            // and RefreshUnitState and RenderAnalyzeList's callers switch it to 0, 1 or 3.
            contentTypeController.selectedIndex = 2;

            mModeCtrl = Root.GetController("mode");

            mModePosCtrl = Root.GetController("content_pos_state");
            GButton btnPlay = sb3window.GetChild("btn_play").asButton;
            btnPlay.onClick.Add(OnPlayClick);
            GButton btnPause = sb3window.GetChild("btn_pause").asButton;
            btnPause.onClick.Add(OnPauseClick);

            course_title = sb3window.GetChild("course_title").asTextField;
            course_desc = sb3window.GetChild("course_desc").asTextField;

            GComponent hardwareShow = sb3window.GetChild("hardwareShow").asCom;
            hardware_icon = hardwareShow.GetChild("icon").asLoader;
            hardware_content = hardwareShow.GetChild("content_hardware").asImage;

            sb3StateController = sb3window.GetController("sb3State");
            sb3PlayStateController = sb3window.GetController("playState");
            sb3ButtonPosController = sb3window.GetController("button_pos");

            isSingleUnitController = Root.GetController("isSingleUnit");
            isSingleUnitControllerChild = myWorkContent.GetController("isSingleUnit");

            btn_show_more = myWorkContent.GetChild("btn_show_more").asButton;

            // Runs last because it looks up remark_com inside myWorkContent, which is bound a few
            // steps above.
            InitRemarkWindow();
        }

        /// <summary>
        /// Pages the submission strip one item width to the right, with the item width taken as an
        /// average. Example: contentWidth 1000 and 4 items give a width of 250. posX 600 moves to
        /// 850; posX 800 would reach 1050, so it is clamped to 1000. The float is truncated before
        /// the integer division, so 1000.7 with 3 items gives 333.
        /// </summary>
        private void OnClickNext()
        {
            int width = (int)analyze_list.scrollPane.contentWidth / analyze_list.numItems;
            float x = analyze_list.scrollPane.posX;
            if (x + width <= analyze_list.scrollPane.contentWidth)
            {
                analyze_list.scrollPane.posX = x + width;
            }
            else
            {
                analyze_list.scrollPane.posX = analyze_list.scrollPane.contentWidth;
            }
            RefreshAnalyzeState();
        }

        /// <summary>
        /// Mirror of OnClickNext with a floor of 0. Example: width 250 and posX 300 moves to 50;
        /// posX 200 would reach -50, so it becomes 0.
        /// </summary>
        private void OnClickLast()
        {
            int width = (int)analyze_list.scrollPane.contentWidth / analyze_list.numItems;
            float x = analyze_list.scrollPane.posX;
            if (x - width > 0)
            {
                analyze_list.scrollPane.posX = x - width;
            }
            else
            {
                analyze_list.scrollPane.posX = 0;
            }
            RefreshAnalyzeState();
        }

        /// <summary>
        /// Picks the isShowModify page from myWorkShowData (0 when correctedStatus is Correct,
        /// otherwise 1). The guide page shows (index 0) only if the data asks for it and the button
        /// layout is not 3, 4 or 5. For example, isShowGuide true with button_pos 4 still selects
        /// page 1.
        /// </summary>
        public void SetModifyAndGuideShow()
        {
            if (myWorkShowData == null) return;

            sb3window.GetController("isShowModify").SetSelectedIndex(myWorkShowData.correctedStatus == CorrectedStatus.Correct ? 0 : 1);
            int pos = sb3window.GetController("button_pos").selectedIndex;
            bool baseCondition = pos != 3 && pos != 4 && pos != 5;
            bool showGuide = myWorkShowData.isShowGuide && baseCondition;

            sb3window.GetController("isShowGuide").SetSelectedIndex(showGuide ? 0 : 1);
        }

        protected virtual void InitUnitList()
        {
            unit_list = Root.GetChild("unit_list").asList;
            // The lambda parameter is the EventContext, so the EventContext overload of ClickItem
            // runs and takes the clicked item from context.data.
            unit_list.onClickItem.Add(async (item) =>
             {
                 await ClickItem(item);
             });
        }

        protected virtual void ShowSelectLevel()
        {
            Facade.ShowWindowAsync("PopupMyWorksSelectLevel.Main");
        }

        /// <summary>
        /// Shows the arrows only when the strip overflows its view. percX 0 shows only next, percX
        /// 1 shows only last, and anything between shows both. When the content fits, both are
        /// hidden.
        /// </summary>
        protected virtual void RefreshAnalyzeState()
        {

            if (analyze_list.scrollPane.contentWidth > analyze_list.scrollPane.viewWidth)
            {
                float posPer = analyze_list.scrollPane.percX;
                btn_last.visible = posPer > 0;
                btn_next.visible = posPer < 1;
            }
            else
            {
                btn_last.visible = false;
                btn_next.visible = false;
            }
        }

        /// <summary>
        /// Sends the learner to the lesson of curUnitData. isShow is true only when OnScanProjClick
        /// calls this, and that caller has already sent its own tracking event. With no
        /// curUnitData, nothing happens.
        /// </summary>
        private void OnGoFinishClick(bool isShow = false)
        {
            if (curUnitData != null)
            {
                if (!isShow)
                {
                    _appProxy.TrackSensorsEvent("u3d_hwSys_learnThisLesson_click", new JsonData
                {
                    ["subjectId"] = curUnitData.subjectId,
                    ["templateId"] = curUnitData.templateId,
                    ["unitId"] = curUnitData.unitId,
                });
                }

                LocationUnitData unitData = new LocationUnitData();
                unitData.subjectId = curUnitData.subjectId;
                unitData.templateId = curUnitData.templateId;
                unitData.levelId = curUnitData.levelId;
                unitData.unitId = curUnitData.unitId;
                // The target lesson is located but not entered automatically.
                unitData.autoEnter = false;
                // In the universal build the location is put on the LessonProxy model with isHere
                // set, and the popup navigates back. Otherwise it goes to AppProxy.LocationUnit
                // and the ClassCenter2 view opens.
                if (GlobalDefine.UseUniversal)
                {
                    unitData.courseCategoryId = curUnitData.categoryId;
                    LessonProxy aProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                    unitData.isHere = true;
                    aProxy.model.locationUnit = unitData;
                    Facade.NavigateBack();
                }
                else
                {
                    _appProxy.LocationUnit = unitData;
                    Facade.NavigateView("ClassCenter2.Main");
                }


            }
        }

        protected virtual void OnFocusIn()
        {
            // Tracks the share tap, then encodes the submission's mpurl with a fixed from
            // parameter appended into a 160-size QR texture.
            _appProxy.TrackSensorsEvent("u3d_hwSys_share_click", new JsonData
            {
                ["subjectId"] = myWorkShowData.subjectId,
                ["templateId"] = myWorkShowData.templateId,
                ["unitId"] = myWorkShowData.unitId,
                ["homeworkID"] = myWorkShowData.id,
            });
            Texture2D myQrBmp = QRCodeTool.QRCode.Encode(myWorkShowData.mpurl + "&from=u3d-qrcode", 160);
            // The loader's NTexture is created on first share and reloaded with the new bitmap
            // afterwards, so repeated shares reuse one texture object.
            if (m_qrcode_loader.texture == null)
                m_qrcode_loader.texture = new NTexture(myQrBmp);
            else
                m_qrcode_loader.texture.Reload(myQrBmp, null);
            gQRCom.visible = true;
        }

        private void OnFocusOut()
        {
            gQRCom.visible = false;
        }

        private void OnPlayClick()
        {
            // Play is tracked even when no player exists; with a player, play state 0 marks it
            // running, which makes HasStageBuffle return false.
            _appProxy.TrackSensorsEvent("u3d_viewHomework_playerRun_click", new JsonData
            {
                ["subjectId"] = myWorkShowData.subjectId,
                ["templateId"] = myWorkShowData.templateId,
                ["unitId"] = myWorkShowData.unitId,
                ["homeworkID"] = myWorkShowData.id,
                ["page"] = "myHomeworkPage"
            });
            if (iPlayer != null)
            {
                iPlayer.Play();
                sb3PlayStateController.selectedIndex = 0;
            }
        }

        private void OnPauseClick()
        {
            if (iPlayer != null)
            {
                // Unlike OnPlayClick, the pause event is tracked only when a player exists; the
                // state then becomes 1 (paused).
                _appProxy.TrackSensorsEvent("u3d_viewHomework_playerReset_click", new JsonData
                {
                    ["subjectId"] = myWorkShowData.subjectId,
                    ["templateId"] = myWorkShowData.templateId,
                    ["unitId"] = myWorkShowData.unitId,
                    ["homeworkID"] = myWorkShowData.id,
                    ["page"] = "myHomeworkPage"
                });

                iPlayer.Pause();
                sb3PlayStateController.selectedIndex = 1;
            }
        }

        private void OnScanProjClick()
        {
            _appProxy.TrackSensorsEvent("u3d_hwSys_reviewThisLesson_click", new JsonData
            {
                ["subjectId"] = myWorkShowData.subjectId,
                ["templateId"] = myWorkShowData.templateId,
                ["unitId"] = myWorkShowData.unitId,
                ["homeworkID"] = myWorkShowData.id,
            });

            // Passing true skips the learn-this-lesson tracking event in OnGoFinishClick, since
            // the review event was just sent.
            OnGoFinishClick(true);
        }

        protected void OnCloseClick()
        {
            // The universal build returns to the previous view; otherwise the Main view opens.
            if (GlobalDefine.UseUniversal)
            {
                Facade.NavigateBack();
            }
            else
                Facade.NavigateView("Main.Main");
        }

        private void SetModeCtr()
        {
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            // Marks the app as being in the works view, then resets the controllers, hides the
            // level button until UpdateLearningLevel shows it, and clears both one-shot targets.
            _appProxy.Status = AppStatus.MyWorksView;

            isSingleUnitController.selectedIndex = 2;
            isSingleUnitControllerChild.selectedIndex = 0;

            _btnChangeLevel.visible = false;
            targetUnitId = targetHomeworkId = 0;
            contentTypeController.selectedIndex = 2;

            // Cached works data is dropped unless an edit context is pending, because
            // GetLatestHomework consumes that context and reloads works for it.
            if (_appProxy.editHomeworkContext == null)
            {
                _appProxy.ClearMyWorksData();
            }
            // With args, the caller supplies everything. args[0] is the work dictionary by unit,
            // optional args[1] is the unit and optional args[2] a homework id to select, and no
            // unit list is fetched. Without args, GetLatestHomework fetches the data.
            if (args != null)
            {
                mModeCtrl?.SetSelectedIndex(1);
                mModePosCtrl.selectedIndex = 2;
                isSingleUnitControllerChild.selectedIndex = 2;
                contentTypeController.SetSelectedIndex(1);
                Dictionary<int, List<MyWorkShowData>> itemDataDic = (Dictionary<int, List<MyWorkShowData>>)args[0];
                if (args.Length > 1)
                {
                    curUnitData = (UnitItemMoton)args[1];
                }
                if (args.Length > 2)
                {
                    targetHomeworkId = (int)args[2];
                }


                // Subject 11 takes button layout 2 and every other subject layout 1. This reads
                // curUnitData, so args[1] is needed on this path.
                bool isSelfStudy = curUnitData.subjectId == 11;
                sb3ButtonPosController.SetSelectedIndex(isSelfStudy ? 2 : 1);
                UpdateWorkList(itemDataDic);

                // myWorkShowData must be non-null by now. In this class it is assigned only in
                // ClickAnalyzeItem, so UpdateWorkList has to lead to a submission being selected.
                sb3window.GetController("isShowModify").SetSelectedIndex(myWorkShowData.correctedStatus == CorrectedStatus.Correct ? 0 : 1);
                sb3window.GetController("isShowGuide").SetSelectedIndex(myWorkShowData.isShowGuide ? 0 : 1);
                // Re-applies the guide page with the button-layout rule, overriding the plain
                // isShowGuide choice just made.
                SetModifyAndGuideShow();

                LessonUnitInfo unitInfo = curUnitData.lessonLevelUnitData?.unitInfo;
                // Subject 22 whose unit content is tagged 11 hides the viewer buttons via the
                // no_button page. This runs after SetModifyAndGuideShow, so the guide rule used
                // the earlier layout index.
                if (curUnitData.subjectId == 22 && unitInfo != null && unitInfo.unitContentSubjectIdTag == 11)
                {
                    sb3ButtonPosController.SetSelectedPage("no_button");
                }
            }
            else
            {
                sb3ButtonPosController.SetSelectedIndex(0);
                mModeCtrl?.SetSelectedIndex(0);
                mModePosCtrl.selectedIndex = 0;
                GetLatestHomework();
            }
            // In audit mode the share button, and with it the QR panel, is hidden.
            if (AppModule.IsAudit)
            {
                btnShare.visible = false;
            }


            // Hooked here and unhooked in OnRemove; registering twice without a remove in between
            // would run OnUpdate twice per frame.
            AppModule.onUpdate += OnUpdate;
        }

        private async void GetWaitCorrectHomework()
        {
            LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            SubjectStatistics statistics = lessonProxy.model.CurrentSubject.statistics;
            if (statistics != null && statistics.homeworkPendingCorrection)
            {
            }
        }

        /// <summary>
        /// Loads the works of the learner's latest homework and then calls LevelChange. The source
        /// is one of three: a pending edit context, the current learning level (or the homework
        /// red-dot unit in the universal build), or a plain latest-homework query. When nothing is
        /// found, content state 3 is selected and the method returns before LevelChange.
        /// </summary>
        private async void GetLatestHomework()
        {
            MyWorkLatestInfo latestInfo;
            if (_appProxy.editHomeworkContext != null)
            {
                MyWorkEditContext editContext = _appProxy.editHomeworkContext;
                // The context is cleared before any await, so it is consumed exactly once even
                // though the request that follows is asynchronous.
                _appProxy.ClearEditHomework();
                // The edited unit and homework become the one-shot targets that UpdateUnitList and
                // RenderAnalyzeList select.
                targetUnitId = editContext.homeworkInfo.unitId;
                targetHomeworkId = editContext.targetHomeworkId;
                latestInfo = new MyWorkLatestInfo()
                {
                    subjectId = editContext.homeworkInfo.subjectId
                };
                await _appProxy.GetMyWorks(editContext.homeworkInfo.subjectId, _appProxy.GetUnitsData());
            }
            else if (_appProxy.isNeedLatestLevel())
            {
                // This branch resolves subject and course category itself, then loads the level's
                // units and works before the shared checks below.
                int subjectId = 0;
                int courseCategoryId = 0;
                if (GlobalDefine.UseUniversal == false)
                {
                    CourseLevel lastCourseLevel = _appProxy.GetLearningLevel();
                    // With no learning level, the no-lesson panel shows and LevelChange is
                    // skipped.
                    if (lastCourseLevel == null)
                    {
                        no_lesson.visible = true;
                        return;
                    }
                    subjectId = lastCourseLevel.subjectId;
                    courseCategoryId = lastCourseLevel.courseCategoryId;
                }
                else
                {
                    LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                    UnitItemMoton unitData = lessonProxy.model.BuildFromHomeworkReddot();
                    subjectId = unitData.subjectId;
                    courseCategoryId = unitData.categoryId;
                }
                latestInfo = await _appProxy.GetLatestHomework(subjectId, courseCategoryId);
                if (latestInfo == null)
                {
                    // Index 3 is the empty-content state, also used at the shared check below.
                    contentTypeController.selectedIndex = 3;
                    return;
                }
                LessonLevel levelData = await _appProxy.GetCourseUnitsV5(_appProxy.UserId, latestInfo.subjectId, latestInfo.courseId);
                // The learning subject comes from the resolved subjectId, while template and level
                // come from the latest-homework reply.
                _appProxy.SetLearningSubjectId(subjectId);
                _appProxy.SetLearningTemplateId(latestInfo.templateId);
                _appProxy.SetLearningLevelId(latestInfo.courseId);
                List<UnitItemMoton> unitItemMotons = new List<UnitItemMoton>();
                if (levelData != null)
                {
                    _appProxy.AddLessonLevel(levelData.id, levelData);
                    // Each unit of the fetched level is converted into a list item model by
                    // HomepageProxy and passed to GetMyWorks.
                    foreach (LessonLevelUnitData unit in levelData.unitsData)
                    {
                        HomepageProxy homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                        unitItemMotons.Add(homeProxy.BuildItemMorton(unit));
                    }
                }
                await _appProxy.GetMyWorks(subjectId, unitItemMotons);
            }
            else
            {
                // This branch only asks for the latest homework; the recommended-data block below
                // loads units and works when a homework id comes back.
                if (GlobalDefine.UseUniversal == false)
                {
                    latestInfo = await _appProxy.GetLatestHomework(0, 0);
                }
                else
                {
                    LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                    UnitItemMoton unitData = lessonProxy.model.BuildFromHomeworkReddot();
                    latestInfo = await _appProxy.GetLatestHomework(unitData.subjectId, unitData.categoryId);
                }
            }
            // A null reply or subject 0 means there is no homework to show.
            if (latestInfo == null || latestInfo.subjectId == 0)
            {
                contentTypeController.selectedIndex = 3;
                return;
            }



            if (latestInfo.homeworkId != 0)
            {
                SubjectItemDefine selectSubject = null;
                // The loop has no break, so if several entries share the id, the last one is used.
                for (int i = 0; i < SubjectsDefine.Subjects.Count; i++)
                {
                    if (SubjectsDefine.Subjects[i].id == latestInfo.subjectId)
                    {
                        selectSubject = SubjectsDefine.Subjects[i];
                    }
                }
                SubjectData recommendData = await _appProxy.GetRecommendedSubjectData(selectSubject, latestInfo.templateId
                    , latestInfo.courseId);
                LessonLevel levelData = await _appProxy.GetCourseUnitsV5(_appProxy.UserId, latestInfo.subjectId, latestInfo.courseId);

                // Only with recommended data are the learning subject, template, level and the
                // subject's selected unit updated, the learning unit reset to 0, and the works
                // loaded.
                if (recommendData != null)
                {
                    _appProxy.SetLearningSubjectId(recommendData.SubjectId);
                    _appProxy.SetLearningTemplateId(recommendData.SelectedTemplateId);
                    _appProxy.SetLearningLevelId(recommendData.SelectedLevelId);
                    SubjectData subject = _appProxy.GetSubjectData(latestInfo.subjectId);
                    subject.SelectedUnitId = recommendData.SelectedUnitId;
                    _appProxy.SetLearningUnitId(0);
                    List<UnitItemMoton> unitItemMotons = new List<UnitItemMoton>();
                    if (levelData != null)
                    {
                        _appProxy.AddLessonLevel(levelData.id, levelData);
                        foreach (LessonLevelUnitData unit in levelData.unitsData)
                        {
                            HomepageProxy homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                            unitItemMotons.Add(homeProxy.BuildItemMorton(unit));
                        }
                    }
                    await _appProxy.GetMyWorks(latestInfo.subjectId, unitItemMotons);
                }
            }
            // Not awaited: LevelChange runs UpdateUnitList and then UpdateLearningLevel on its
            // own.
            LevelChange();
        }

        /// <summary>
        /// Runs every frame while registered. When the current voice stops by itself, it sends the
        /// end event for myWorkRemarkDataVoice, returns the row to idle and clears curSound, so the
        /// event fires once per clip.
        /// </summary>
        private void OnUpdate()
        {
            if (curSound != null && curSound.IsPlaying == false)
            {
                _appProxy.TrackSensorsEvent("u3d_viewHomework_commentVoice_end", new JsonData
                {
                    ["totalNum"] = myWorkRemarkDataVoice.resCount,
                    ["thisNum"] = myWorkRemarkDataVoice.resIndex,
                    ["content"] = myWorkRemarkDataVoice.content,
                    ["length"] = myWorkRemarkDataVoice.length,
                    ["page"] = "myHomeworkPage",
                    ["homeworkID"] = myWorkShowData.id,
                }
                );

                if (curSoundController != null)
                {
                    curSoundController.selectedIndex = 0;
                }
                curSound = null;
            }
        }

        /// <summary>
        /// Rebuilding the unit list must finish before the level title and level count are
        /// refreshed; this also serves the EVT_MYWORKS_LEVEL_CHANGED notification.
        /// </summary>
        private async void LevelChange()
        {
            await UpdateUnitList();
            UpdateLearningLevel();
        }

        /// <summary>
        /// Shows the level button. If the learning level id has no cached LessonLevel, the title is
        /// blanked and no_lesson shown; otherwise the title and level count are refreshed.
        /// </summary>
        private void UpdateLearningLevel()
        {
            _btnChangeLevel.visible = true;
            no_lesson.visible = false;

            LessonLevel level = _appProxy.GetLessonLevel(_appProxy.GetLearingLevelId());
            if (level == null)
            {
                _btnChangeLevel.text = "";
                no_lesson.visible = true;
            }
            else
            {
                UpdateLevelTitle();
                CheckLevelCount();
            }
        }

        /// <summary>
        /// Sizes the level button from the title's natural size, with 208 as the threshold. A
        /// single line wider than 208, e.g. 250, gives a button of 290 (40 padding). A text of 208
        /// or less gets fixed sizing and the button's minimum width. A wrapped text wider than 208
        /// is clamped to its max width and min height with an ellipsis, and the button takes its
        /// max width.
        /// </summary>
        protected virtual void UpdateLevelTitle()
        {
            CourseLevel curCourseLevel = _appProxy.GetLearningLevel();
            GTextField textField = _btnChangeLevel.GetChild("title").asTextField;
            textField.autoSize = AutoSizeType.Both;
            _btnChangeLevel.text = curCourseLevel.name;

            if (textField.width > 208 && textField.height <= textField.minHeight)
            {
                textField.autoSize = AutoSizeType.Both;
                _btnChangeLevel.width = textField.width + 40;
            }
            else if (textField.width <= 208)
            {
                textField.autoSize = AutoSizeType.None;
                _btnChangeLevel.width = _btnChangeLevel.minWidth;
            }
            else if (textField.width > 208 && textField.height > textField.minHeight)
            {
                textField.width = textField.maxWidth;
                textField.height = textField.minHeight;
                textField.autoSize = AutoSizeType.Ellipsis;
                _btnChangeLevel.width = _btnChangeLevel.maxWidth;
            }
        }

        /// <summary>
        /// Counts levels over all subjects and their course templates, awaiting one level-list
        /// request per template. The change-level arrow and the button's touch only turn on when
        /// the total is above 1, e.g. two templates with 1 and 0 levels give 1, so both stay off.
        /// </summary>
        protected async void CheckLevelCount()
        {
            int levelCount = 0;
            for (var i = 0; i < SubjectsDefine.Subjects.Count; i++)
            {
                SubjectData subjectData = _appProxy.GetSubjectData(SubjectsDefine.Subjects[i].id);
                for (int j = 0; j < subjectData.CourseTemplateList.Count; j++)
                {
                    CourseTemplate templateData = subjectData.CourseTemplateList[j];
                    List<CourseLevel> levelListData = await _appProxy.GetCourseLevelList(templateData.subjectId, templateData.templateId);
                    levelCount += levelListData.Count;
                }
            }
            arrow_down.visible = levelCount > 1;
            _btnChangeLevel.touchable = levelCount > 1;
        }

        protected async FSTask ClickItem(GObject obj)
        {
            StopSound();
            GObject unitItem = obj;
            // The item's data is the UnitItemMoton that UpdateUnitList stored on each row.
            UnitItemMoton data = (UnitItemMoton)unitItem.data;
            _appProxy.TrackSensorsEvent("u3d_hwSys_selectUnit_click", new JsonData
            {
                ["subjectId"] = data.subjectId,
                ["templateId"] = data.templateId,
                ["levelSequence"] = data.courseLevel,
                ["unitId"] = data.unitId,
            });
            SetDataByUnitId(data);
        }

        protected async FSTask ClickItem(EventContext context)
        {
            await ClickItem(context.data as GObject);
        }

        /// <summary>
        /// The optional callback runs after curUnitData and CurUnitId are updated but before the
        /// unit's state is rendered.
        /// </summary>
        private void SetDataByUnitId(UnitItemMoton data, Action callback = null)
        {
            curUnitData = data;
            CurUnitId = data.unitId;

            if (callback != null)
            {
                callback();
            }
            MyWorkUnitData unitData = _appProxy.GetUnitData(CurUnitId);
            RefreshUnitState(unitData);
        }

        /// <summary>
        /// Maps a unit's state onto the controllers. Content starts at 0. A locked unit gets
        /// unitState 0 and a paused player. Homework never committed (commit time 0) gets unitState
        /// 2 and a paused player. Committed homework switches content to 1 and passes the unit's
        /// work dictionary to UpdateWorkList. A missing dictionary, or no homework at all, falls
        /// back to unitState 1.
        /// </summary>
        private void RefreshUnitState(MyWorkUnitData unitData)
        {
            contentTypeController.selectedIndex = 0;
            if (unitData.isLocked)
            {
                unitStateController.selectedIndex = 0;
                iPlayer?.Pause();
                sb3PlayStateController.selectedIndex = 1;
            }
            else
            {
                if (unitData.haveHomework)
                {
                    //未提交
                    if (unitData.homeworkCommitTime == 0)
                    {
                        unitStateController.selectedIndex = 2;
                        iPlayer?.Pause();
                        sb3PlayStateController.selectedIndex = 1;
                    }
                    else
                    {
                        contentTypeController.selectedIndex = 1;
                        Dictionary<int, List<MyWorkShowData>> itemDataDic = _appProxy.GetHomeWorkItemDic(CurUnitId);
                        if (itemDataDic == null)
                        {
                            contentTypeController.selectedIndex = 0;
                            unitStateController.selectedIndex = 1;
                            HotLog.Debug(string.Format("GetHomeWorkItemDic with unit id={0} return null", CurUnitId));
                        }
                        else
                        {
                            UpdateWorkList(itemDataDic);
                        }
                    }
                }
                else
                {
                    unitStateController.selectedIndex = 1;
                }
            }
        }

        protected virtual string GetListItemResource(int index)
        {
            if (myWorkShowData == null || myWorkShowData.myWorkRemarkDatas == null || myWorkShowData.myWorkRemarkDatas.Count == 0)
            {
                return null;
            }

            if (index < 0 || index >= myWorkShowData.myWorkRemarkDatas.Count)
            {
                return null;
            }
            else
            {
                MyWorkRemarkInfoType commentType = myWorkShowData.myWorkRemarkDatas[index].type;
                string itemRes = RemarkPrefix;
                switch (commentType)
                {
                    case MyWorkRemarkInfoType.Image:
                        itemRes = itemRes + "_image";
                        break;
                    case MyWorkRemarkInfoType.Voice:
                        itemRes = itemRes + "_voice";
                        break;
                    case MyWorkRemarkInfoType.Text:
                        itemRes = itemRes + "_text";
                        break;
                    case MyWorkRemarkInfoType.Score:
                        itemRes = itemRes + "_text";
                        break;
                }
                return itemRes;
            }
        }

        /// <summary>
        /// Fills a row according to its remark type; the row object was created from the resource
        /// chosen by GetListItemResource for the same index.
        /// </summary>
        protected virtual void RenderListItem(int index, GObject obj)
        {
            MyWorkRemarkData data = myWorkShowData.myWorkRemarkDatas[index];
            switch (data.type)
            {
                case MyWorkRemarkInfoType.Image:
                    RenderImage(obj, data);
                    break;
                case MyWorkRemarkInfoType.Voice:
                    RenderVoice(obj, data);
                    break;
                case MyWorkRemarkInfoType.Text:
                    RenderText(obj, data);
                    break;
            }
        }

        /// <summary>
        /// A null, empty or whitespace avatar URL shows the default head; otherwise the loader
        /// shows and takes the URL.
        /// </summary>
        protected virtual void LoadHead(GComponent gc)
        {
            GComponent headCom = gc.GetChild("head_com").asCom;
            string avatarUrl = _appProxy.GetTeacherAvatar();
            bool isUrlIsInvalid = string.IsNullOrWhiteSpace(avatarUrl);

            headCom.GetChild("default_head").visible = isUrlIsInvalid;
            headCom.GetChild("head_loader").visible = !isUrlIsInvalid;

            if (!isUrlIsInvalid)
            {
                headCom.GetChild("head_loader").icon = avatarUrl;
            }
        }

        /// <summary>
        /// Renders a text bubble whose fold state lives on the remark data, not on the row, so it
        /// survives the row being recycled by the virtual list.
        /// </summary>
        protected virtual void RenderText(GObject obj, MyWorkRemarkData data)
        {
            GComponent item = (GComponent)obj;
            LoadHead(item);
          
            item.data = data;
            GRichTextField contentText = item.GetChild("msg").asRichTextField;
            contentText.autoSize = AutoSizeType.Both;
            contentText.text = data.content;

            GButton btnMore = item.GetChild("btn_look_more").asButton;
            GButton btnFold = item.GetChild("btn_fold").asButton;
            btnMore.visible = false;
            btnFold.visible = false;

            // Set replaces earlier handlers instead of adding to them, which matters because
            // virtual list rows are reused for other remarks.
            btnMore.onClick.Set(() =>
            {
                _appProxy.TrackSensorsEvent("u3d_viewHomework_commentWords_click", new JsonData
                {
                    ["totalNum"] = data.resCount,
                    ["thisNum"] = data.resIndex,
                    ["content"] = data.content,
                    ["page"] = "myHomeworkPage",
                    ["homeworkID"] = myWorkShowData.id,
                }
               );
                // Toggling isFold and refreshing the virtual list re-runs this renderer with the
                // new state.
                data.isFold = !data.isFold;
                remark_list.RefreshVirtualList();
            });

            btnFold.onClick.Set(() =>
            {
                data.isFold = !data.isFold;
                remark_list.RefreshVirtualList();
            });

            GImage bg = item.GetChild("chat_bg").asImage;
            // Text measured at 130 or more is clipped to 130 while folded. Unfolded text keeps its
            // natural height and shows the fold button, even when it is short.
            int maxHeight = 130;
            bool beyoundHeight = contentText.height >= maxHeight;
            if (data.isFold)
            {
                if (beyoundHeight)
                {
                    contentText.autoSize = AutoSizeType.None;
                    contentText.height = maxHeight;

                    btnMore.visible = true;
                }
                else
                {

                }
            }
            else
            {
                btnFold.visible = true;
                contentText.autoSize = AutoSizeType.Both;
            }

            // Bubble height with the default gap (18, 30): with neither button shown it is the
            // text height plus 36, e.g. 100 gives 136; with a button shown it is plus 66, e.g. a
            // folded text clipped to 130 gives 196.
            if (btnMore.visible == false && btnFold.visible == false)
            {
                bg.height = contentText.height + ChatBgBottomGap.x * 2;
            }
            else
            {
                bg.height = contentText.height + ChatBgBottomGap.x * 2 + ChatBgBottomGap.y;
            }
        }

        protected void RenderVoice(GObject obj, MyWorkRemarkData data)
        {
            GComponent item = (GComponent)obj;
            LoadHead(item);
           
            item.data = data;

            if (data.length > 0)
            {
                // Duration rounded to one decimal and followed by a double-quote mark, e.g. 3.46
                // shows as 3.5". The unheard dot shows until UtilityHelper holds a key for
                // onlyVoiceId, which OnVoiceBtnClicked writes.
                item.GetChild("text").text = Math.Round(data.length, 1) + "\"";
                item.GetChild("redhot").visible = !(UtilityHelper.HasKey(data.onlyVoiceId));
            }

            GButton voiceBtn = item.GetChild("click_bg").asButton;
            voiceBtn.data = data;
            // Set, not Add, so a recycled row keeps a single handler; the remark travels on the
            // button's data as well as on the row.
            voiceBtn.onClick.Set(OnVoiceBtnClicked);
        }

        /// <summary>
        /// Stops playback and returns the active row to idle without sending the end event, because
        /// curSound is cleared before OnUpdate can see it stop.
        /// </summary>
        protected void StopSound()
        {
            if (curSound != null)
            {
                curSound.Stop();
                curSound = null;
            }

            if (curSoundController != null)
            {
                curSoundController.selectedIndex = 0;
            }
        }

        private async void OnVoiceBtnClicked(EventContext context)
        {

            // The sender is the click_bg button; its parent is the remark row, whose data is the
            // remark.
            GComponent voiceItem = (((GButton)(context.sender)).parent.asCom);
            MyWorkRemarkData data = (MyWorkRemarkData)voiceItem.data;
            voiceItem.GetChild("redhot").visible = false;
            //下载文件名
            string url = data.content;
            // The cached audio path uses the last URL segment, e.g. a URL ending in /a/b.mp3 plays
            // webmywork/Audios/b.mp3.
            string[] strs = url.Split("/");
            string fileName = strs[strs.Length - 1];
            string AudioCacheDir = "webmywork/Audios/";
            //下载的文件地址
            string file = AudioCacheDir + fileName;
            string voiceId = data.onlyVoiceId;
            // A tap on the voice that is currently playing stops it and returns; a tap on that
            // voice after it ended falls through and plays it again.
            if (voiceId.Equals(lastVoice))
            {
                if (curSound != null)
                {
                    if (curSound.IsPlaying)
                    {
                        curSound.Stop();
                        curSound = null;
                        voiceItem.GetController("state").selectedIndex = 0;
                        return;
                    }
                }
            }
            else
            {
                // A tap on another voice first stops the current one and resets its row.
                if (curSound != null && curSoundController != null)
                {
                    curSound.Stop();
                    curSound = null;
                    curSoundController.selectedIndex = 0;
                }
            }

            _appProxy.TrackSensorsEvent("u3d_viewHomework_commentVoice_click", new JsonData
            {
                ["totalNum"] = data.resCount,
                ["thisNum"] = data.resIndex,
                ["content"] = data.content,
                ["length"] = data.length,
                ["page"] = "myHomeworkPage",
                ["homeworkID"] = myWorkShowData.id,
            }
            );
            // The row is marked playing only after PlaySound completes, and the voice id is stored
            // as listened, so its red dot stays hidden on later renders.
            curSound = await AudioUtil.PlaySound(file);//播放文件
            myWorkRemarkDataVoice = data;
            lastVoice = voiceId;
            curSoundController = voiceItem.GetController("state");
            curSoundController.selectedIndex = 1;
            UtilityHelper.SetInt(voiceId, 1);
        }

        /// <summary>
        /// Loads the thumbnail from the persistent data folder's webmywork/Images/thumb directory
        /// through a file URL. Both the button and the image open the full picture through
        /// ShowImage.
        /// </summary>
        protected void RenderImage(GObject obj, MyWorkRemarkData data)
        {
            GComponent item = (GComponent)obj;
            LoadHead(item);
            item.data = data;
            GLoader loader = item.GetChild("image_loader").asLoader;
            string thumFile = UtilityHelper.GetOssUrlFileName(data.content);
            string aaa = UnityEngine.Application.persistentDataPath + "/webmywork/Images/thumb/";
            string fileName = aaa + thumFile;
            fileName = "file://" + fileName;
            // The texture arrives in a callback, so a recycled row may briefly show its previous
            // image.
            WebRequestUtil.LoadTexture2D(fileName, (Texture2D texture) =>
            {
                loader.texture = new NTexture(texture);

            });

            GButton btnMore = item.GetChild("btn_get_more_image").asButton;
            btnMore.onClick.Set(OnImageTextBtnClicked);
            loader.onClick.Set(OnImageBtnClicked);
        }

        private void OnImageTextBtnClicked(EventContext context)
        {
            var item = ((GButton)(context.sender)).parent.asCom;
            ShowImage(item);
        }

        /// <summary>
        /// Opens the image viewer on the full-size file in webmywork/Images, named like the
        /// thumbnail, after tracking the tap.
        /// </summary>
        private void ShowImage(GComponent item)
        {
            MyWorkRemarkData data = (MyWorkRemarkData)item.data;
            string thumFile = UtilityHelper.GetOssUrlFileName(data.content);
            string fileName = UnityEngine.Application.persistentDataPath + "/webmywork/Images/" + thumFile;
            _appProxy.TrackSensorsEvent("u3d_viewHomework_commentImage_click", new JsonData
            {
                ["totalNum"] = data.resCount,
                ["thisNum"] = data.resIndex,
                ["content"] = data.content,
                ["length"] = data.length,
                ["page"] = "myHomeworkPage",
                ["homeworkID"] = myWorkShowData.id,
            }
               );
            ImageMsgBody imageData = new ImageMsgBody();
            imageData.localUrl = fileName;
            Facade.ShowWindowAsync("PopupViewImageView.Common", new object[] { imageData });
        }

        private void OnImageBtnClicked(EventContext context)
        {
            var item = ((GLoader)(context.sender)).parent.asCom;
            ShowImage(item);
        }

        /// <summary>
        /// Turns the remark list into a virtual list, so rows are built only for visible indices
        /// from the provider and renderer; RefreshRemarkList starts a render by setting numItems.
        /// </summary>
        protected virtual void InitRemarkWindow()
        {
            GComponent remark_com = myWorkContent.GetChild("remark_com").asCom;
            remark_list = remark_com.GetChild("List").asList;
            remark_list.SetVirtual();
            remark_list.itemProvider = GetListItemResource;
            remark_list.itemRenderer = RenderListItem;
            if (remark_list.scrollPane != null)
            {
                remark_list.scrollPane.onScroll.Add(() =>
                {
                    RefreshRemarkShowMore();
                });
            }
        }

        /// <summary>
        /// The show-more button appears only when remarks overflow and the list is not at the
        /// bottom, e.g. content 800, view 500 and percY 0.4 show it while percY 1 hides it. Touch
        /// scrolling is turned off when the content fits.
        /// </summary>
        private void RefreshRemarkShowMore()
        {
            bool isCanScroll = false;
            if (remark_list.scrollPane.contentHeight > remark_list.scrollPane.viewHeight)
            {
                isCanScroll = remark_list.scrollPane.percY < 1f;
            }

            remark_list.scrollPane.touchEffect = remark_list.scrollPane.contentHeight > remark_list.scrollPane.viewHeight;
            btn_show_more.visible = isCanScroll;
        }

        /// <summary>
        /// Stops any voice, tracks the chosen position and rebuilds the submission strip for the
        /// given works.
        /// </summary>
        protected void ClickWorkItem(int index, List<MyWorkShowData> data)
        {
            StopSound();
            _appProxy.TrackSensorsEvent("u3d_hwSys_selectChapter_click"
               , new JsonData
               {
                   ["homeworkSequence"] = index,
               });

            RenderAnalyzeList(data);
        }

        /// <summary>
        /// Rebuilds the submission strip and selects one item. Every entry is first marked
        /// Corrected. If no entry has status 0 (pending), the first entry is re-evaluated and the
        /// guide flag set. The first item, or the item matching targetHomeworkId, is then clicked.
        /// </summary>
        protected virtual void RenderAnalyzeList(List<MyWorkShowData> data)
        {
            analyzeIndex = 0;
            analyze_list.RemoveChildrenToPool();
            GObject firstItem = null;
            bool pendingCorrect = false;
            int lowScoreCount = 0;
            for (var i = 0; i < data.Count; i++)
            {
                // Pending entries set the flag; among the other entries, a score below 5 counts as
                // low.
                if (data[i].homeworkCorrectStatus == 0) { pendingCorrect = true; }
                else { if (data[i].score < 5) { lowScoreCount++; } }
                data[i].correctedStatus = CorrectedStatus.Corrected;
            }
            if (!pendingCorrect)
            {
                MyWorkShowData firstResult = data[0];
                bool isSetCorrect = firstResult != null && firstResult.score < 5;
                // The first entry becomes Correct only if its score is below 5 and its
                // questionVersion differs from CppNewConstDefine.Version; SetModifyAndGuideShow
                // maps Correct to isShowModify page 0.
                firstResult.correctedStatus = isSetCorrect && firstResult.questionVersion != CppNewConstDefine.Version ? CorrectedStatus.Correct : CorrectedStatus.Corrected;
                // Guide shows when at most two scored entries are low, e.g. scores 3, 8 and 4 give
                // a count of 2 and the guide shows.
                firstResult.isShowGuide = lowScoreCount <= 2;


            }
            for (var i = 0; i < data.Count; i++)
            {
                GObject item = analyze_list.AddItemFromPool();
                MyWorkShowData itemData = data[i];
                OnBindAnalyzeItem(item, itemData);

                GComponent itemCom = (GComponent)item;
                // Page 0 for pending entries and 1 for all others.
                itemCom.GetController("stateController").selectedIndex = itemData.homeworkCorrectStatus == 0 ? 0 : 1;

                // commitTime is in Unix milliseconds and is shown in local time as year-month-day
                // hour:minute.
                DateTime dateTimeNewDay =
                 DateTimeOffset.FromUnixTimeMilliseconds(itemData.commitTime).LocalDateTime;
                string formattedTime =
                    dateTimeNewDay.ToString("yyyy-MM-dd HH:mm");
                itemCom.GetChild("time").text = formattedTime;
                // Index 0 is chosen first and a later item whose id equals targetHomeworkId
                // overrides it, so the target wins when it is present.
                if (i == 0 || (targetHomeworkId > 0 && targetHomeworkId == itemData.id))
                {
                    firstItem = item;
                }
            }

            targetHomeworkId = 0;

            if (firstItem != null)
            {
                // Invoking the item's click runs the list's item click path, so ClickAnalyzeItem
                // selects it as a tap would.
                firstItem.onClick.Call();
            }

            RefreshAnalyzeState();
        }

        /// <summary>
        /// Stores the submission on the item; ClickAnalyzeItem reads it back from item.data.
        /// </summary>
        protected virtual void OnBindAnalyzeItem(GObject obj, MyWorkShowData data)
        {
            MyWorkShowData itemData = data;
            obj.data = itemData;
        }

        /// <summary>
        /// Tracks the tap, ignores a repeat of the current submission, stores it in myWorkShowData,
        /// then picks the viewer by questionType. sb3State 0 shows the static card, 1 loads the
        /// project into the player. Without a questionType, subjectId picks the viewer instead.
        /// </summary>
        protected virtual void ClickAnalyzeItem(EventContext context)
        {
            GObject item = (GObject)context.data;
            MyWorkShowData itemData = (MyWorkShowData)item.data;
            _appProxy.TrackSensorsEvent("u3d_hwSys_selectHomework_click", new JsonData
            {
                ["homeworkStatus"] = itemData.homeworkCorrectStatus == 0 ? "pending" : "completed",
            }
            );
            // Comparison is by reference, so re-tapping the selected item does not reload the
            // project or reset remarks.
            if (myWorkShowData == itemData)
            {
                return;
            }

            myWorkShowData = itemData;

            if (!string.IsNullOrWhiteSpace(myWorkShowData.questionType))
            {
                if (itemData.questionType == "hardwareScratchDravilix")
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }
                else if (itemData.questionType == "scratch2DDravilix")
                {
                    sb3StateController.selectedIndex = 1;
                    // RefreshWorkContent is not awaited, so sound stop and remark refresh below
                    // run while the project is still loading.
                    RefreshWorkContent(myWorkShowData.url);
                }
                else if (itemData.questionType == "hardware-python")
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }
                else if (itemData.questionType == "PYTHON")
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }
                else if (itemData.questionType == "SCRATCH3D")
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshCreation3DWorkContent();
                }
                else if (itemData.questionType == "CPP")
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }
                else if (itemData.questionType == "hardware-cplusplus")
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }

            }
            else//兼容老接口
            {
                // Subjects 11, 19 and 21 use the static card and 17 uses the player; other
                // subjects leave the viewer unchanged.
                if (itemData.subjectId == 11)
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }
                else if (itemData.subjectId == 17)
                {
                    sb3StateController.selectedIndex = 1;
                    RefreshWorkContent(myWorkShowData.url);
                }
                else if (itemData.subjectId == 19)
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }
                else if (itemData.subjectId == 21)
                {
                    sb3StateController.selectedIndex = 0;
                    RefreshHardwareWorkContent();
                }
            }
            // Remarks are refreshed after the viewer so the remark list and show-more button
            // reflect the newly selected submission.
            StopSound();
            RefreshRemarkList();
            RefreshRemarkShowMore();
        }

        protected virtual void RefreshRemarkList()
        {
            // Setting numItems makes the virtual list ask GetListItemResource and RenderListItem
            // for each visible row.
            remark_list.numItems = myWorkShowData.myWorkRemarkDatas.Count;
        }

        /// <summary>
        /// Fills the static card: the title prefers the cached unit name, then curUnitData's name,
        /// and the description is the question name. The icon is the unit avatar resized to 360 by
        /// 264, or a package icon when there is no avatar, sized to the hidden content image.
        /// </summary>
        private void RefreshHardwareWorkContent()
        {
            MyWorkUnitData unitData = _appProxy.GetUnitData(myWorkShowData.unitId);
            string unitName = "";
            if (unitData != null)
            {
                unitName = unitData.unitName;
            }
            else if (curUnitData != null)
            {
                unitName = curUnitData.name;
            }

            course_title.text = unitName;
            course_desc.text = myWorkShowData.unitHardwareQuestionName;
            hardware_content.visible = false;
            if (!string.IsNullOrEmpty(curUnitData.avatar))
            {
                hardware_icon.icon = "ui://klwyar8vneiq88894t";
                hardware_icon.icon = WebAPI.AddHttpPrefixWithResize(curUnitData.avatar, 360, 264);
            }
            else
            {
                hardware_icon.icon = "ui://klwyar8vneiq88894u";
            }
            hardware_icon.SetSize(hardware_content.width, hardware_content.height);
            // Closes any modal wait that a previous project load left open.
            UIModule.CloseModalWait();
        }

        /// <summary>
        /// Same card filling as RefreshHardwareWorkContent, used for the SCRATCH3D question type.
        /// </summary>
        private void RefreshCreation3DWorkContent()
        {
            MyWorkUnitData unitData = _appProxy.GetUnitData(myWorkShowData.unitId);
            string unitName = "";
            if (unitData != null)
            {
                unitName = unitData.unitName;
            }
            else if (curUnitData != null)
            {
                unitName = curUnitData.name;
            }

            course_title.text = unitName;
            course_desc.text = myWorkShowData.unitHardwareQuestionName;
            hardware_content.visible = false;
            if (!string.IsNullOrEmpty(curUnitData.avatar))
            {
                hardware_icon.icon = "ui://klwyar8vneiq88894t";
                hardware_icon.icon = WebAPI.AddHttpPrefixWithResize(curUnitData.avatar, 360, 264);
            }
            else
            {
                hardware_icon.icon = "ui://klwyar8vneiq88894u";
            }
            hardware_icon.SetSize(hardware_content.width, hardware_content.height);
            UIModule.CloseModalWait();
        }

        /// <summary>
        /// Load callback of the player: result 0 sets play state 1 (paused) and isNetError 1; any
        /// other result sets play state 2 and isNetError 0.
        /// </summary>
        private void OnLoadSb3Result(int result)
        {
            sb3PlayStateController.selectedIndex = result == 0 ? 1 : 2;
            sb3loadStateController.selectedIndex = result == 0 ? 1 : 0;
        }

        /// <summary>
        /// Replaces the project player: disposes the old one, builds a new IDEPlayer sized to the
        /// content area, loads the URL and then hooks the stage gesture. The modal wait opened here
        /// closes on every path, because exceptions are logged and swallowed.
        /// </summary>
        private async FSTask RefreshWorkContent(string url)
        {
            UIModule.ShowModalWait();
            isFreshingContent = true;
            try
            {
                if (iPlayer != null)
                {
                    iPlayer.Dispose();
                }
                sb3loadStateController.selectedIndex = StartLoadState;
                // Points IDEProxy.AiDog at the shared AIDogProxy instance and calls ClearTtsCache
                // before the new player is created.
                IDEProxy.AiDog = AIDogProxy.Instance;
                AIDogProxy.Instance.ClearTtsCache();
                iPlayer = new IDEPlayer(false);
                iPlayer.enableMonitor = true;
                iPlayer.SetCancelModalWaitOnlyOnMsgBox(true);
                gContentCom.AddChild(iPlayer.component);
                iPlayer.component.x = 0;
                iPlayer.component.y = 0;
                iPlayer.component.SetSize(gContentCom.width, gContentCom.height);
                // The result callback is attached before Load so OnLoadSb3Result can set the load
                // outcome.
                iPlayer.OnResult = OnLoadSb3Result;
                sb3PlayStateController.selectedIndex = 1;
                await iPlayer.Load(url, false);
                // Recorded only after Load returns without throwing, so the retry button reuses
                // the last URL that loaded.
                lastIdeUrl = url;
                iPlayer.ideContext.stageGesture.HasBuffleFunc = HasStageBuffle;
            }
            catch (Exception e)
            {
                // On failure the flag drops and the error is logged; lastIdeUrl keeps its earlier
                // value.
                isFreshingContent = false;
                HotLog.Error(e);
            }
            isFreshingContent = false;
            UIModule.CloseModalWait();
        }

        /// <summary>
        /// Receives a unit's works grouped by integer key from RefreshUnitState and OnRegister; the
        /// body here is empty, so displaying them depends on an override.
        /// </summary>
        protected virtual void UpdateWorkList(Dictionary<int, List<MyWorkShowData>> dataDic)
        {
        }

        /// <summary>
        /// Rebuilds the unit list and selects one unit. The list and background show only for more
        /// than one unit. The first unit's level data is awaited before any unit state is read.
        /// </summary>
        protected virtual async FSTask UpdateUnitList()
        {
            unit_list.RemoveChildrenToPool();
            List<UnitItemMoton> unitsData = _appProxy.GetUnitsData();
            if (big_bg != null)
            {
                big_bg.visible = unitsData.Count > 1;
            }
            unit_list.visible = unitsData.Count > 1;
            if (unitsData.Count >= 1)
            {
                await _appProxy.GetUnitDataById(unitsData[0].levelId, unitsData[0].subjectId, unitsData[0].templateId);
            }
            // By default a single unit is selected directly, without building list rows.
            if (SpecialProcessOneUnit(unitsData))
            {
                int latestUnitId = _appProxy.GetLatestUnitId();
                CurUnitId = unitsData[0].unitId;
                SetDataByUnitId(unitsData[0]);
                isSingleUnitController.selectedIndex = unitsData.Count > 1 ? 1 : 0;
                isSingleUnitControllerChild.selectedIndex = unitsData.Count > 1 ? 1 : 0;
                SetModeCtr();
            }
            else if (unitsData.Count > 0)
            {
                // Target order: a one-shot targetUnitId, else the latest unit id; a negative
                // result falls back to the latest unit with works.
                int targetUnit = targetUnitId > 0 ? targetUnitId : _appProxy.GetLatestUnitId();
                targetUnitId = 0;
                if (targetUnit < 0)
                {
                    targetUnit = _appProxy.GetLatestWorkUnitId();
                }

                firstUnitItem = null;

                GObject targetItem = null;
                long firstCheckTime = 0;
                if (unitsData != null && unitsData.Count > 0)
                {
                    for (int i = 0; i < unitsData.Count; i++)
                    {
                        GObject item = unit_list.AddItemFromPool();
                        UpdateUnitName(item, unitsData[i].unitShowName.homework);
                        bool isNeedCheckReddot = _appProxy.CheckRedPoint(unitsData[i].unitId);
                        item.asCom.GetController("isShowRedPot").selectedIndex = isNeedCheckReddot ? 0 : 1;

                        item.data = unitsData[i];
                        // firstUnitItem is index 0 unless a later unit matches the target, which
                        // then overrides it.
                        if (i == 0 || (targetUnit > 0 && unitsData[i].unitId == targetUnit))
                        {
                            firstUnitItem = item;
                        }

                        // Among units that need a red dot, the one with the newest last-correct
                        // time wins. For example, A at 100 and C at 250 choose C; ties keep the
                        // earlier unit.
                        if (isNeedCheckReddot)
                        {
                            if (targetItem == null)
                            {
                                targetItem = item;
                                firstCheckTime = _appProxy.GetLastCorrectTime(unitsData[i].unitId);
                            }
                            else
                            {
                                long time = _appProxy.GetLastCorrectTime(unitsData[i].unitId);
                                if (firstCheckTime < time)
                                {
                                    targetItem = item;
                                    firstCheckTime = time;
                                }
                            }
                        }
                    }
                }

                // A red-dot unit takes priority over the target or first unit; the chosen row is
                // clicked so ClickItem runs as on a tap.
                if (targetItem != null)
                {
                    targetItem.onClick.Call();
                }
                else if (firstUnitItem != null)
                {
                    firstUnitItem.onClick.Call();
                }

                isSingleUnitController.selectedIndex = unitsData.Count > 1 ? 1 : 0;
                SetModeCtr();
                isSingleUnitControllerChild.selectedIndex = unitsData.Count > 1 ? 1 : 0;
                targetItem = null;
            }
        }

        /// <summary>
        /// Tears down what OnRegister and the viewer set up: disposes the player, unhooks OnUpdate,
        /// zeroes the ids, empties both lists, restores content state 2 and stops any voice.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            if (iPlayer != null)
            {
                iPlayer.Dispose();
                iPlayer = null;
            }

            AppModule.onUpdate -= OnUpdate;

            no_lesson.visible = false;
            CurUnitId = 0;
            CurWorkId = 0;
            CurChapterId = 0;
            CurHomeWorkId = 0;
            lastIdeUrl = null;
            unit_list.RemoveChildrenToPool();
            analyze_list.numItems = 0;
            contentTypeController.selectedIndex = 2;
            StopSound();
        }

        /// <summary>
        /// Only these two notifications reach HandleNotification.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVT_MYWORKS_LEVEL_CHANGED",
            "EVT_ENTER_LIVE_ROOM_VIEW"
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_MYWORKS_LEVEL_CHANGED":
                    object[] worksdata = (object[])notification.Body;
                    // A level change reruns LevelChange, rebuilding the unit list and the level
                    // title.
                    LevelChange();
                    break;
                case "EVT_ENTER_LIVE_ROOM_VIEW":
                    HandleEnterLiveRoomView();
                    break;
            }
        }

        /// <summary>
        /// Receives the live-room notification; the body here is empty.
        /// </summary>
        protected virtual void HandleEnterLiveRoomView()
        { }

        /// <summary>
        /// Sets the row's label; the text comes from the homework field of unitShowName.
        /// </summary>
        protected virtual void UpdateUnitName(GObject target, string text)
        {
            target.text = text;
        }

        /// <summary>
        /// Decides whether UpdateUnitList takes the direct single-unit path; by default this is
        /// true only for exactly one unit.
        /// </summary>
        protected virtual bool SpecialProcessOneUnit(List<UnitItemMoton> unitsData)
        {
            return unitsData.Count == 1;
        }

        private bool HasStageBuffle()
        {
            // True when the play state is not 0, i.e. paused (1) or failed (2); the player's stage
            // gesture reads it through HasBuffleFunc.
            return sb3PlayStateController.selectedIndex != 0;
        }
    }
}
