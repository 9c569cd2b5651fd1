/*
 * Drives a two-tab mistake-review popup. On the uncorrected tab the learner re-answers each
 * question not yet fixed and submits it; on the all tab every mistake of a chosen level and unit
 * can be paged through, with answer and analysis views. OnRegister reads the launch arguments,
 * builds the subject combo boxes and calls GetClassDataAsync, which registers OnComboxChange as
 * the combo box's change handler; that handler fetches the uncorrected list and the level
 * catalogue, and picking a unit on the catalogue board fetches the all-tab list. Each fetch ends
 * in a callback that wraps the proxy's question lists in local QuestionItem entries and calls
 * RefreshQuestion, which rebuilds the content for CurQuestion. OnRemove unhooks the per-frame
 * update, disposes the owned helpers and resets the shared indices and lists.
 */
using FairyGUI;
using FairyGUI.Utils;
using PureMVC.Interfaces;
using System.Collections.Generic;
using System;
using UnityEngine;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using System.Linq;
using LitJson;

namespace Scripts.Hotfix
{
    [View("Mistake.Morton")]
    public class PopupMortonMistake : VeryMediator
    {
        /// <summary>
        /// HandleNotification reacts only to this name, routing it to ShowNetError.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVT_MISTAKE_SHOW_NET_ERROR",
        };
        /// <summary>
        /// Both page indices stay at 1 in this class, so each list request asks for the first page
        /// of up to 100 questions.
        /// </summary>
        private int unCorrectPageIndex = 1;
        private int allPageIndex = 1;
        private const int UNCORRECT_PAGE_SIZE = 100;
        private const int ALL_PAGE_SIZE = 100;

        /// <summary>
        /// Holds the global input caret size found at registration so it can be restored on
        /// removal.
        /// </summary>
        private float oldCaretSize = 0;
        /// <summary>
        /// Tracks the tab; PageChange derives it from the page_type controller and CurQuestion
        /// reads it to choose which list to index.
        /// </summary>
        private MistakePageType pageType = MistakePageType.unCorrect;
        /// <summary>
        /// The two scroll indices bound a window about ten numbers wide over the top number list;
        /// ClickPageItem shifts the window only when a clicked number comes within a few places of
        /// either edge.
        /// </summary>
        private int leftScrollIndex = 0;
        private int rightScrollIndex = 10;
        protected ExamQuestionContent questionContent = null;
        /// <summary>
        /// Local wrappers around the proxy's question lists; they are rebuilt from scratch on every
        /// fetch, so isModify flags do not survive a refetch.
        /// </summary>
        private List<QuestionItem> unCorrectQuestions = new List<QuestionItem>();
        private List<QuestionItem> allQuestions = new List<QuestionItem>();
        /// <summary>
        /// Maps each one-based page-button number to its list item so ClickLastPage and
        /// ClickNextPage can trigger a button by question position.
        /// </summary>
        private Dictionary<int, GObject> dicBtns = new Dictionary<int, GObject>();

        /// <summary>
        /// Zero-based position in unCorrectQuestions; the CurQuestion getter may move it forward to
        /// skip questions already fixed.
        /// </summary>
        private int curUnCorrectQuestionIndex = 0;

        private int _curAllQuestionIndex = 0;
        /// <summary>
        /// Zero-based index into allQuestions; the matching top-list button is keyed by this value
        /// plus one.
        /// </summary>
        public int curAllQuestionIndex
        {
            get 
            {
                return _curAllQuestionIndex;
            }
            set
            {
                _curAllQuestionIndex = value;
            }
        }

        /// <summary>
        /// One-based number of the last page button handled; -1 means none, so the next click
        /// always goes through.
        /// </summary>
        private int lastItemClickIndex = -1;
        protected MistakeSourceType curSourceType = MistakeSourceType.Default;
        /// <summary>
        /// True while the analysis view is shown. It selects the answer content mode when a
        /// question is built and keeps the commit button disabled.
        /// </summary>
        private bool isAnswerMode = false;

        protected AppProxy mProxy;
        private LessonProxy mLessonProxy;
        protected GComponent questionContentRoot;
        protected GComboBox courseComboBox;
        protected GComponent leftCombox;
        private GComponent isEmptyImage;
        private GButton btn_all_next;
        protected GComponent leftNumCom;
        private GButton btn_un_next;
        private GButton btn_re_modify;
        public GButton btn_all_show_answer;
        public GButton btn_all_show_analyze;
        public GButton btn_all_back_exam;
        private GButton btn_un_show_analyze;
        public GButton btn_un_back_exam;
        private GButton btn_commit;
        private Controller allShowAnalyzeState;
        protected Controller pageController;
        private Controller answerController;
        private Controller showScrollDown;
        private GButton topNumLastPageBtn;
        private GButton topNumNextPageBtn;
        private GComponent allTopNumCom;
        protected GList allTopNumList;
        private GProgressBar gProgressBar_leftNum;
        private GTextField gText_leftNum;
        private GTextField gText_topNum;
        private GGraph btn_wait;
        private GObject firstItem;
        private GComponent isNetError;
        private GButton netErrorRetry;
        private List<string> mComboxCategories = new List<string>();
        private GComponent no_lesson;
        private GLoader questionBgLoader;
        protected MistakeCombox mMistakeCombox;
        protected MistakeLeftComboxEx mMistakeLeftCombox;
        private Vector2I backgroundSize;
        private int mCurrentSubjectId;
        private int mCurrentCategoryId;
        protected int mCurrentLevelId;
        protected int mCurrentUnitId;

        /// <summary>
        /// Combo box values, one subject id string per entry, kept parallel to mComboxCategories.
        /// </summary>
        private List<string> values;

        public override string MediatorName => "PopupMortonMistake";

        private PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// Returns the question to show and, on the uncorrected tab, may advance the index past
        /// questions already marked isModify. Example with four items where items 1 and 2 are
        /// modified: index 1 scans forward and settles on 3; index 3 when item 3 is also modified
        /// wraps to 0. When every item is modified, or the list is empty, it returns null, which
        /// the empty-state logic treats as nothing to show.
        /// </summary>
        private QuestionItem CurQuestion
        {
            get
            {
                if (pageType == MistakePageType.unCorrect)
                {
                    // An index pushed past the end, for instance by ShowNextExam after the last
                    // question, starts again from the first question.
                    if (curUnCorrectQuestionIndex >= unCorrectQuestions.Count)
                    {
                        curUnCorrectQuestionIndex = 0;
                    }
                    if (curUnCorrectQuestionIndex >= 0 && curUnCorrectQuestionIndex < unCorrectQuestions.Count)
                    {
                        if(!unCorrectQuestions[curUnCorrectQuestionIndex].isModify)
                        {
                            return unCorrectQuestions[curUnCorrectQuestionIndex];
                        }
                        // Looks for the next unfixed question after the current one before
                        // wrapping around.
                        for(var i = curUnCorrectQuestionIndex + 1; i < unCorrectQuestions.Count; i ++)
                        {
                            if (unCorrectQuestions[i].isModify == false)
                            {
                                curUnCorrectQuestionIndex = i;
                                return unCorrectQuestions[curUnCorrectQuestionIndex];
                            }
                        }
                        // Wrap-around scan from the start; if it also finds nothing, control falls
                        // through to return null.
                        for (var i = 0; i < unCorrectQuestions.Count; i++)
                        {
                            if (unCorrectQuestions[i].isModify == false)
                            {
                                curUnCorrectQuestionIndex = i;
                                return unCorrectQuestions[curUnCorrectQuestionIndex];
                            }
                        }
                    }
                }
                else
                {
                    // The all tab has no modified-skipping: any in-range index is returned as is.
                    if (curAllQuestionIndex >= 0 && curAllQuestionIndex < allQuestions.Count)
                    {
                        return allQuestions[curAllQuestionIndex];
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Looks up every named child of the view once and wires its handlers; later methods assume
        /// these fields are set. The proxies are fetched here and AppProxy is fetched again in
        /// OnRegister.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            // 判断是否为低端机，低端机加载低画质背景图
            var bgLoader = ViewComponent.GetChild("bgLoader")?.asLoader;
            if (bgLoader != null)
            {
                if (DeviceInfo.LowMemoryDevice)
                    bgLoader.url = "texture/background/10_low.png";
                else
                    bgLoader.url = "texture/background/10.png";
            }

            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mLessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

            // The no-lesson panel starts hidden; OnRegister shows it when the first launch
            // argument says the student has no lesson.
            no_lesson = ViewComponent.GetChild("no_lesson").asCom;
            var icon = no_lesson.GetChild("icon")?.asLoader;
            if (icon != null)
            {
                icon.icon = AppModule.GetClassCenterBackgroundUrl();
            }
            no_lesson.visible = false;

            var closeBtn = ViewComponent.GetChild("btn_back").asButton;
            closeBtn.onClick.Add(OnCloseClick);

            pageController = ViewComponent.GetController("page_type");
            pageController.onChanged.Add(PageChange);

            answerController = ViewComponent.GetController("unCorrectMode");

            allShowAnalyzeState = ViewComponent.GetController("allShowAnalyzeState");
            allShowAnalyzeState.onChanged.Add(allShowAnalyzeStateChange);

            btn_all_next = ViewComponent.GetChild("btn_all_next").asButton;
            // The tracking event reads the current question's id before ClickNextPage moves the
            // index, so it records the question being left.
            btn_all_next.onClick.Add(() =>
            {
                mProxy.TrackSensorsEvent("u3d_errBook_allErrTab_next_click", new JsonData()
                {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "questionId", CurQuestion.question.id },
                 { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
                });
                ClickNextPage();
            });

            btn_all_show_answer = ViewComponent.GetChild("btn_all_show_answer").asButton;
            btn_all_show_answer.onClick.Add(() =>
            {
                mProxy.TrackSensorsEvent("u3d_errBook_allErrTab_checkAnswer_click", new JsonData()
                {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "questionId", CurQuestion.question.id },
                { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
                });
                OnClickShowAnswer();
            });

            btn_all_show_analyze = ViewComponent.GetChild("btn_all_show_analyze").asButton;
            btn_all_show_analyze.onClick.Add(() =>
            {
                
                OnClickShowAnalyze();
            });

            btn_commit = ViewComponent.GetChild("btn_commit").asButton;
            btn_commit.onClick.Add(ModifyAnswerClick);

            btn_un_show_analyze = ViewComponent.GetChild("btn_un_show_analyze").asButton;
            // After showing the analysis on the uncorrected tab, the back-to-question button takes
            // the place of the re-modify button so the learner can return to the question.
            btn_un_show_analyze.onClick.Add(() =>
            {
                mProxy.TrackSensorsEvent("u3d_errBook_unrevisedTab_checkAnalysis_click", new JsonData()
                {
    { "subjectId", mCurrentSubjectId },
    { "ccid", mCurrentCategoryId },
    { "questionId", CurQuestion.question.id },
        { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
                });
                OnClickShowAnalyze();
                answerController.selectedIndex = 0;
                if (pageType == MistakePageType.unCorrect)
                {
                    btn_un_back_exam.visible = true;
                    btn_re_modify.visible = false;
                }
                
            });


            btn_all_back_exam = ViewComponent.GetChild("btn_all_back_exam").asButton;
            btn_all_back_exam.onClick.Add(OnClickBackExam);

            btn_un_back_exam = ViewComponent.GetChild("btn_un_back_exam").asButton;
            btn_un_back_exam.visible = false;
            // Returning from analysis rebuilds the question, then puts the answer controller on
            // page 1.
            btn_un_back_exam.onClick.Add(() =>
            {
                OnClickBackExam();
                answerController.selectedIndex = 1;
            });

            courseComboBox = ViewComponent.GetChild("course_combox").asComboBox;
            courseComboBox.dropdown.onAddedToStage.Add((context) =>
            {
            });

            allTopNumCom = ViewComponent.GetChild("all_top_num").asCom;
            // Tapping a numbered item runs ClickPageItem, which drives all-tab navigation.
            allTopNumList = allTopNumCom.GetChild("topList").asList;
            allTopNumList.onClickItem.Add(ClickPageItem);
            topNumLastPageBtn = allTopNumCom.GetChild("btn_last").asButton;
            topNumLastPageBtn.onClick.Add(ClickLastPage);
            topNumNextPageBtn = allTopNumCom.GetChild("btn_next").asButton;
            topNumNextPageBtn.onClick.Add(ClickNextPage);
            gText_topNum = allTopNumCom.GetChild("top_num_title").asTextField;

            leftCombox = ViewComponent.GetChild("mistakeLeftCombox").asCom;

            btn_wait = ViewComponent.GetChild("waitClick").asGraph;
            btn_wait.onClick.Add(() =>
            {

            });

            btn_un_next = ViewComponent.GetChild("btn_next").asButton;
            btn_un_next.onClick.Add(ShowNextExam);

            btn_re_modify = ViewComponent.GetChild("btn_re_modify").asButton;
            btn_re_modify.onClick.Add(OnRemodifyClick);

            leftNumCom = ViewComponent.GetChild("left_num").asCom;
            gProgressBar_leftNum = leftNumCom.GetChild("left_num_progress").asProgress;
            gText_leftNum = leftNumCom.GetChild("left_txt").asTextField;

            GObject canvas = ViewComponent.GetChild("canvas_ex");
            questionContentRoot = ViewComponent.GetChild("content").asCom;
            showScrollDown = ViewComponent.GetController("showScrollDown");
            questionBgLoader = questionContentRoot.GetChild("questionBgLoader").asLoader;
            isEmptyImage = ViewComponent.GetChild("isEmpty").asCom;

            isNetError = ViewComponent.GetChild("isNetError").asCom;
            isNetError.visible = false;
            netErrorRetry = isNetError.GetChild("btn_retry").asButton;
            // The retry handler awaits OnClickRetry so the reload runs after the error panel is
            // hidden.
            netErrorRetry.onClick.Add(async () =>
            {
                await OnClickRetry();
            });

            GButton scrollDownBtn = ViewComponent.GetChild("btnScrollDown").asButton;
            // Scrolls the question content further down when tapped; does nothing while no content
            // exists.
            scrollDownBtn.onClick.Add(() =>
            {
                if (questionContent != null)
                    questionContent.ScroolDown(20, true);
            });
            // Wires the unit board, all-tab counters and unit-switch buttons; it must run after
            // the fields above are set, because its handlers use mProxy and the shared ids.
            NewUIOnCreate();

        }

        /// <summary>
        /// Hides the error panel and reloads. When a subject and category are already chosen it
        /// refetches the uncorrected list and the catalogue without awaiting them; otherwise, for
        /// example after a failure before any combo box selection with both ids still 0, it repeats
        /// the whole class-data load.
        /// </summary>
        private async FSTask OnClickRetry()
        {
            isNetError.visible = false;
            if (mCurrentSubjectId != 0 && mCurrentCategoryId != 0)
            {
                GetUnCorrectMistake();
                GetLevelCatalogueAsync();
                return;
            }
            await GetClassDataAsync();
        }

        /// <summary>
        /// Leaves analysis mode and rebuilds the current question so the learner can answer it
        /// again.
        /// </summary>
        private void OnRemodifyClick()
        {
            isAnswerMode = false;
            RefreshQuestion();
        }

        private void allShowAnalyzeStateChange()
        {
        }
        /// <summary>
        /// Handles switching between the two tabs: controller page 0 is the uncorrected tab and any
        /// other page is the all tab. Clearing lastItemClickIndex makes the next page-button click
        /// go through even if it repeats the old number.
        /// </summary>
        private void PageChange()
        {
            isNetError.visible = false;
            pageType = (MistakePageType)(pageController.selectedIndex == 0 ? 0 : 1);
            isAnswerMode = false;
            lastItemClickIndex = -1;
            if (pageType == MistakePageType.all)
            {
                // An empty all list is fetched; SetAllMistakeData then builds the page buttons and
                // selects the first question.
                if (allQuestions == null || allQuestions.Count == 0)
                {
                    GetAllMistake();
                }
                else
                {
                    // firstItem is left pending when RefreshTopNum ran while the uncorrected tab
                    // was showing; clicking it now selects question 1. Clearing it keeps this to
                    // once, and the early return skips the tab-click tracking event.
                    if (firstItem != null)
                    {
                        firstItem.onClick.Call();
                        gText_topNum.text = "共" + mProxy.curLevelAndUnitMistakeCount.ToString() + "题";
                        firstItem = null;
                        return;
                    }
                    else
                        RefreshQuestion();
                }
                mProxy.TrackSensorsEvent("u3d_errBook_allErrTab_click", new JsonData()
                {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "questionCnt", mProxy.curLevelAndUnitMistakeCount },
                 { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
                });
                // Puts the analysis-state controller on page 2, the same page ClickPageItem
                // selects for each newly shown question.
                allShowAnalyzeState.SetSelectedIndex(2);
            }
            else
            {
                
                // With no uncorrected questions loaded, the empty image is kept hidden while the
                // fetch runs; SetUnCorrectMistakeData refreshes the view when data arrives.
                if (unCorrectQuestions == null || unCorrectQuestions.Count == 0)
                {
                    SetEmptyState(false);
                    GetUnCorrectMistake();
                }
                else
                {
                    mProxy.TrackSensorsEvent("u3d_errBook_unrevisedTab_click", new JsonData()
                    {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "questionCnt", mProxy.CurAllUnCorrectMistakeCount },
                { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
                    });
                    // Clears any partial answer left on the question before it is rendered again.
                    if (CurQuestion != null && CurQuestion.question != null)
                    {
                        CurQuestion.question.ResetAll();
                    }
                    RefreshQuestion();
                }
            }
        }

        /// <summary>
        /// Steps back one question and triggers the button numbered curAllQuestionIndex plus one,
        /// so the same path as a tap on it runs. Example: index 3 becomes 2 and button "3" is
        /// clicked, which sets the index to 3 minus 1, the same value. At index 0 nothing happens.
        /// </summary>
        private void ClickLastPage()
        {
            isAnswerMode = false;
            if(curAllQuestionIndex > 0)
            {
                curAllQuestionIndex--;
                if (dicBtns.ContainsKey(curAllQuestionIndex + 1))
                {
                    dicBtns[curAllQuestionIndex + 1].onClick.Call();
                }
            }
        }

        /// <summary>
        /// Steps forward in the same way, stopping at the last loaded question. Example: with 10
        /// questions, index 9 stays put.
        /// </summary>
        private void ClickNextPage()
        {
            isAnswerMode = false;
            if(curAllQuestionIndex < allQuestions.Count - 1)
            {
                curAllQuestionIndex++;
                if (dicBtns.ContainsKey(curAllQuestionIndex + 1))
                {
                    dicBtns[curAllQuestionIndex + 1].onClick.Call();
                }
            }
        }

        /// <summary>
        /// Switches the existing content to answer mode and draws the answer in place, without
        /// rebuilding the content.
        /// </summary>
        private void OnClickShowAnswer()
        {
            if (questionContent != null)
            {
                questionContent.contentMode = EQuestionContentMode.ExamAnswer;
                questionContent.RenderAnswer();
            }
        }

        private void OnClickBackExam()
        {
            RefreshQuestion();
        }

        /// <summary>
        /// Rebuilds the current question in answer mode to show its analysis. Because isAnswerMode
        /// is set first, the analysis counter is bumped on every call that has a question.
        /// </summary>
        private void OnClickShowAnalyze()
        {
            isAnswerMode = true;
            if(questionContent != null)
            {
                questionContent.Dispose(false);
                questionContent = null;
            }
            if (CurQuestion != null)
            {
                SetQuestionStyle();
                if (isAnswerMode)
                {
                    CurQuestion.question.AnalyzeClickCount++;
                }
            }
            

            if (questionContent != null)
            {
                questionContent.OnAnswerReady = OnAnswerReady;
                questionContent.OnShowScrollDown = OnShowScrollDown;
                
                // Scrolls to the top before rendering so the analysis starts at the beginning.
                questionContentRoot.scrollPane.ScrollTop();
                questionContent.Render();
            }
            // Next is enabled while the corrected count is below the list length minus one;
            // otherwise re-modify replaces it. Example with 5 items: 3 corrected gives 3 < 4, so
            // Next is enabled; 4 corrected disables it and shows re-modify.
            btn_un_next.enabled = mProxy.CurCorrectMistakeCount < unCorrectQuestions.Count- 1;
            btn_re_modify.visible = !btn_un_next.enabled;
            btn_un_show_analyze.visible = false;
        }

        /// <summary>
        /// Advances one position and rebuilds; the CurQuestion getter then skips fixed questions or
        /// wraps to the start.
        /// </summary>
        private void ShowNextExam()
        {
            btn_commit.visible = true;
            curUnCorrectQuestionIndex ++;
            answerController.selectedIndex = 1;
            RefreshQuestion();
        }

        /// <summary>
        /// Does nothing while no subject is chosen. Otherwise it clears the local list and fetches
        /// uncorrected questions from the source that matches curSourceType, delivering them
        /// through SetUnCorrectMistakeData.
        /// </summary>
        private async FSTask GetUnCorrectMistake()
        {
            if (mCurrentSubjectId != 0)
            {
                unCorrectQuestions.Clear();
                curUnCorrectQuestionIndex = 0;
                if (curSourceType == MistakeSourceType.Default)
                {
                    await mProxy.GetMistakeList
                    (
                       mCurrentSubjectId,
                       mCurrentCategoryId,
                        "unCorrect",
                        unCorrectPageIndex,
                        UNCORRECT_PAGE_SIZE,
                        SetUnCorrectMistakeData
                    );
                }
                else if(curSourceType == MistakeSourceType.WeeklyQuest)
                {
                    // Weekly-quest lookups use the quest context's own subject, category and
                    // template position rather than the combo box ids.
                    var context = mProxy.QuestManager.QuestMistakeContext;
                    var latestQuesInfo = new Dictionary<string, int>();
                    latestQuesInfo["templateId"] = context.templateId;
                    latestQuesInfo["level_sequence"] = context.levelSeq;
                    latestQuesInfo["unit_sequence"] = context.unitSeq;

                    // num_change, which OnRegister points at ShowLeftMistakeCount, is cleared for
                    // this extra "all" request and restored in the finally block even if the
                    // request throws.
                    var tempNumChange = mProxy.num_change;
                    mProxy.num_change = null;
                    try
                    {
                        await mProxy.GetMistakeList
                        (
                            context.subjectId,
                            context.categoryId,
                            "all",
                            unCorrectPageIndex,
                            UNCORRECT_PAGE_SIZE,
                            () =>
                            {
                                // This callback only records the quest's total mistake count and
                                // latest modify time in the context; it does not touch the view.
                                context.totalMistakeCount = mProxy._allQuestions.Count;
                                context.latestModifyTime = mProxy.lastModifyTime;
                            },
                            latestQuesInfo
                        );
                    }finally
                    {
                        mProxy.num_change = tempNumChange;
                    }
                  
                    // A second request then loads the uncorrected questions the view shows.
                    await mProxy.GetMistakeList
                    (
                        context.subjectId,
                        context.categoryId,
                        "unCorrect",
                        unCorrectPageIndex,
                        UNCORRECT_PAGE_SIZE,
                        SetUnCorrectMistakeData,
                        latestQuesInfo
                    );
                }
                else
                {
                    await mProxy.GetExamPaperMistakeList
                    (
                       mCurrentSubjectId,
                       mCurrentCategoryId,
                        "unCorrect",
                        unCorrectPageIndex,
                        UNCORRECT_PAGE_SIZE,
                        SetUnCorrectMistakeData
                    );
                }
              
                // For every source type, an empty uncorrected list from the proxy after the fetch
                // tells the quest manager to finish the mistake quest.
                if(mProxy._unCorrectQuestions.Count == 0)
                {
                    mProxy.QuestManager.FinishMistakeQuest();
                }
            }
        }


        /// <summary>
        /// Shows the network error panel and empties both lists, so CurQuestion becomes null and
        /// the refresh shows no question. Passing false keeps the empty image hidden so only the
        /// error panel appears. While the panel is up, both data callbacks ignore incoming results.
        /// </summary>
        private void ShowNetError()
        {
            isNetError.visible = true;

            allQuestions.Clear();
            unCorrectQuestions.Clear();
            
            RefreshQuestion();
            SetEmptyState(false);
        }

        /// <summary>
        /// Clears the all list and requests the current level and unit's mistakes. These calls pass
        /// the category id before the subject id, the reverse of GetMistakeList's calls; keep each
        /// call's order when editing.
        /// </summary>
        private void GetAllMistake()
        {
            allQuestions.Clear();
            curAllQuestionIndex = 0;
            if (curSourceType == MistakeSourceType.Default)
            {
                mProxy.GetMistakeListExx
                (
                    mCurrentCategoryId,
                    mCurrentSubjectId,
                    "all",
                    allPageIndex,
                    ALL_PAGE_SIZE,
                    SetAllMistakeData,
                    mCurrentLevelId,
                    mCurrentUnitId
                );
            }
            else if(curSourceType == MistakeSourceType.WeeklyQuest)
            {
                // The weekly-quest source fetches no all-tab list, so the list stays empty.
                return;
            }
            else
            {
                mProxy.GetExamPaperMistakeListEx
                (
                    mCurrentCategoryId,
                    mCurrentSubjectId,
                    "all",
                    allPageIndex,
                    ALL_PAGE_SIZE,
                    SetAllMistakeData,
                    mCurrentLevelId,
                    mCurrentUnitId
                );
            }
        }
        /// <summary>
        /// Callback for uncorrected fetches. It is ignored while the error panel shows; otherwise
        /// it wraps each proxy question in a new QuestionItem with isModify false and redraws only
        /// if the uncorrected tab is active.
        /// </summary>
        private void SetUnCorrectMistakeData()
        {
            if(isNetError.visible)
            {
                return;
            }
            unCorrectQuestions.Clear();
            for (int i = 0; i < mProxy._unCorrectQuestions.Count; i++)
            {
                var item = new QuestionItem()
                {
                    question = mProxy._unCorrectQuestions[i]
                };
                unCorrectQuestions.Add(item);
            }
            if (pageType == MistakePageType.unCorrect)
            {
                RefreshQuestion();
            }
        }

        /// <summary>
        /// Callback for all-tab fetches. It rebuilds the wrappers, resets to the first question and
        /// builds one page button per question.
        /// </summary>
        private void SetAllMistakeData()
        {
            if (isNetError.visible)
            {
                return;
            }
            allQuestions.Clear();
            for (int i = 0; i < mProxy._allQuestions.Count; i++)
            {
                var item = new QuestionItem()
                {
                    question = mProxy._allQuestions[i]
                };
                allQuestions.Add(item);
            }
            curAllQuestionIndex = 0;
            RefreshTopNum(allQuestions.Count);
        }

        /// <summary>
        /// Handles a tap on a numbered top-list button, whose text is the one-based number. Example
        /// with 20 questions and a window of 0..10: tapping 15 gives a right edge of 18 &gt; 10,
        /// capped at 19, so the window becomes 8..18 and scrolls to 18. Tapping 5 next gives a left
        /// edge of -1 &lt; 8, clamped to 0, so the window becomes 0..10.
        /// </summary>
        private void ClickPageItem(EventContext context)
        {
            GObject btn = (GObject)context.data;
            var curClickIndex = int.Parse(btn.text);
            // A repeated tap on the same number is ignored, so a tap does not rebuild the question
            // already shown.
            if (curClickIndex == lastItemClickIndex)
                return;
            lastItemClickIndex = curClickIndex;
            allShowAnalyzeState.selectedIndex = 2;
            // Example: with 20 questions, tapping 20 disables Next because 20 is not below 20.
            btn_all_next.enabled = curClickIndex < mProxy.curLevelAndUnitMistakeCount;
            curAllQuestionIndex = curClickIndex - 1;


            int firstLeftIndex = curClickIndex - 6;
            int firstRightIndex = curClickIndex + 3;

            if (firstLeftIndex < leftScrollIndex)
            {
                if (firstLeftIndex < 0)
                {
                    firstLeftIndex = 0;
                }
                leftScrollIndex = firstLeftIndex;
                rightScrollIndex = leftScrollIndex + 10;
                allTopNumList.ScrollToView(leftScrollIndex, true);
            }
            else if (firstRightIndex > rightScrollIndex)
            {
                if (firstRightIndex > mProxy.curLevelAndUnitMistakeCount - 1)
                {
                    firstRightIndex = mProxy.curLevelAndUnitMistakeCount - 1;
                }
                rightScrollIndex = firstRightIndex;
                leftScrollIndex = rightScrollIndex - 10;
                allTopNumList.ScrollToView(rightScrollIndex, true);
            }
            // Each arrow's isEnable controller mirrors its enabled flag: page 0 when enabled, page
            // 1 when disabled.
            topNumLastPageBtn.enabled = curAllQuestionIndex > 0;
            topNumLastPageBtn.GetController("isEnable").selectedIndex = topNumLastPageBtn.enabled ? 0 : 1;
            topNumNextPageBtn.enabled = curAllQuestionIndex < mProxy.curLevelAndUnitMistakeCount - 1;
            topNumNextPageBtn.GetController("isEnable").selectedIndex = topNumNextPageBtn.enabled ? 0 : 1;

            if (pageType == MistakePageType.all)
            {
                RefreshQuestion();
            }
        }

        /// <summary>
        /// Rebuilds the numbered buttons for curCount questions and resets the scroll window and
        /// click memory. On the all tab it selects the first button at once; on the uncorrected tab
        /// it leaves firstItem pending for PageChange.
        /// </summary>
        protected virtual void RefreshTopNum(int curCount)
        {
            dicBtns.Clear();
            leftScrollIndex = 0;
            rightScrollIndex = 10;
            allTopNumList.RemoveChildrenToPool();
            lastItemClickIndex = -1;
            firstItem = null;

            isAnswerMode = false;

            // The number switch uses page 0 when the level and unit have more than 11 mistakes,
            // page 1 otherwise.
            allTopNumCom.GetController("isShowSwitch").selectedIndex = mProxy.curLevelAndUnitMistakeCount > 11 ? 0: 1;
            topNumLastPageBtn.enabled = curUnCorrectQuestionIndex > 1;
            topNumLastPageBtn.GetController("isEnable").selectedIndex = topNumLastPageBtn.enabled ? 0 : 1;
            topNumNextPageBtn.enabled = curUnCorrectQuestionIndex < mProxy.curLevelAndUnitMistakeCount;
            topNumNextPageBtn.GetController("isEnable").selectedIndex = topNumNextPageBtn.enabled ? 0 : 1;

            for (int i = 0; i < curCount; i++)
            {
                var btn = allTopNumList.AddItemFromPool();
                btn.text = (i + 1).ToString();
                // Keys are 1..curCount; dicBtns is cleared first, so Add meets no duplicate key.
                dicBtns.Add(int.Parse(btn.text), btn);
                if (i == 0)
                {
                    firstItem = btn;
                }
            }
            if (pageType != MistakePageType.unCorrect)
            {
                if (firstItem != null)
                {
                    
                    firstItem.onClick.Call();
                    gText_topNum.text = "共" + mProxy.curLevelAndUnitMistakeCount.ToString() + "题";
                }
                else
                    SetEmptyState(true);

                RefreshAllNum();
            }
        }

        /// <summary>
        /// Count callback set as num_change. It shows progress as corrected over total, for example
        /// 3 of 12 gives 25. When every mistake is corrected it empties the local list and redraws
        /// to the empty view. The remaining count is also written back to the proxy's per-key
        /// counters and reported to the quest manager.
        /// </summary>
        private async void ShowLeftMistakeCount()
        {
            float percent = (float)mProxy.CurCorrectMistakeCount / (float)mProxy.CurAllUnCorrectMistakeCount;

            gProgressBar_leftNum.value = percent * 100;
            if (mProxy.CurAllUnCorrectMistakeCount == mProxy.CurCorrectMistakeCount)
            {
                unCorrectQuestions.Clear();
                btn_commit.visible = false;
                RefreshQuestion();
            }
            var leftUnCorrectCount = mProxy.CurAllUnCorrectMistakeCount - mProxy.CurCorrectMistakeCount;
            gText_leftNum.text = "剩余" + leftUnCorrectCount.ToString() + "个";
            // The combo box's current value keys the category's remaining count; the same
            // difference is applied to the subject's total. Example: stored 8, now 5, gives a
            // change of -3, and a subject total of 20 becomes 17.
            if (mProxy.unCorrectMistakeCountDic.ContainsKey(mMistakeCombox.currentValue))
            {
                int originalValue = mProxy.unCorrectMistakeCountDic[mMistakeCombox.currentValue];
                mProxy.unCorrectMistakeCountDic[mMistakeCombox.currentValue] = leftUnCorrectCount;
                // 修改全部正确的显示
                int changeValue = leftUnCorrectCount - originalValue;
                mProxy.unCorrectMistakeCountDic[mCurrentSubjectId] = mProxy.unCorrectMistakeCountDic[mCurrentSubjectId] + changeValue;
            }
            await mProxy.QuestManager.ReportUncorrectMistakes(leftUnCorrectCount);
        }

        /// <summary>
        /// Submits a re-answer. Without a complete answer it only shows the content's hint.
        /// Otherwise it ends answering, starts checking, and only then reads the graded result,
        /// which it sends to the proxy.
        /// </summary>
        private void ModifyAnswerClick()
        {
            if (!questionContent.IsAnswerReady)
            {
                Facade.ShowHint(questionContent.NoAnswerHintText);
                return;
            }
            questionContent.OnAnswer(Dravilix.Morton3D.Player.EventBuilder.EventType.None);
            questionContent.EndAnswer(false);
            questionContent.BeginCheckAnswer();
            var result = questionContent.GetAnswerEx();

            btn_un_show_analyze.visible = false;
            btn_commit.visible = false;
            mProxy.ModityMistake(CurQuestion.question.id, result.IsRight, result.ToEventAnswerJson().ToJson());
            if(mProxy.QuestManager.QuestMistakeContext != null)
            {
                // Stamps the quest context with the submit time in milliseconds so the quest side
                // sees a new modification.
                mProxy.QuestManager.QuestMistakeContext.latestModifyTime = TimeUtil.GetTimestampMillisecond();
            }
            mProxy.TrackSensorsEvent("u3d_errBook_unrevisedTab_submit_click", new JsonData()
            {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "questionId", CurQuestion.question.id },
                { "isRight", result.IsRight == 1 ? "True" : "False" },
                 { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
            });
            // Only a right answer (IsRight equal to 1) marks the item fixed, so CurQuestion skips
            // it from now on; a wrong answer keeps it in rotation.
            if (CurQuestion != null)
            {
                CurQuestion.isModify = result.IsRight == 1;
            }

            WaitGotoNextExam(result.IsRight == 1);
        }

        /// <summary>
        /// Shows the wait graph for 2000 ms, then moves on. A right answer, or a wrong one whose
        /// question has no audio, text or images in its analysis, goes to the next question. A
        /// wrong answer with analysis opens the analysis instead.
        /// </summary>
        private async FSTask WaitGotoNextExam(bool isShowNext)
        {
            btn_wait.visible = true;
            await FSTask.Delay(2000);
            answerController.selectedIndex = isShowNext ? 1 : 0;
            bool hasAnalyze = false;
            if (CurQuestion != null && CurQuestion.question.analyze != null)
            {
                if (CurQuestion.question.analyze.audioUrl != null || CurQuestion.question.analyze.contents.Length != 0 || CurQuestion.question.analyze.images.Length != 0)
                {

                    hasAnalyze = true;
                }
            }
            if (isShowNext || !hasAnalyze)
            {
                ShowNextExam();
            }
            else
            {
                OnClickShowAnalyze();
                answerController.selectedIndex = isShowNext ? 1 : 0;
            }
            btn_wait.visible = false;
        }

        /// <summary>
        /// In universal mode the view navigates back; otherwise it goes to the main view.
        /// </summary>
        protected virtual void OnCloseClick()
        {
            if (GlobalDefine.UseUniversal)
            {
                //一体机错题回退
                Facade.NavigateBack();
            }
            else
                Facade.NavigateView("Main.Main");
        }

        /// <summary>
        /// Per-frame hook, added in OnRegister and removed in OnRemove. It updates the question
        /// content and refits the background only when the loaded image's size changes. Example: a
        /// 2400x1080 image (ratio about 2.22) against a 1920x1080 design resolution (about 1.78) is
        /// wider, so it scales to match height.
        /// </summary>
        private void OnUpdate()
        {
            if (questionContent != null)
            {
                questionContent.Update();
            }
            if(CurQuestion != null)
            {
                if (CurQuestion.question.backgroundRes != null)
                {
                    if (backgroundSize.x != questionBgLoader.sourceWidth || backgroundSize.y != questionBgLoader.sourceHeight)
                    {
                        backgroundSize.x = questionBgLoader.sourceWidth;
                        backgroundSize.y = questionBgLoader.sourceHeight;

                        var caler = Stage.inst.gameObject.GetComponent<UIContentScaler>();
                        var backRatio = (float)backgroundSize.x / (float)backgroundSize.y;
                        var windowRatio = (float)caler.designResolutionX / (float)caler.designResolutionY;
                        if (backRatio > windowRatio)
                        {
                            questionBgLoader.fill = FillType.ScaleMatchHeight;
                        }
                        else
                        {
                            questionBgLoader.fill = FillType.ScaleMatchWidth;
                        }
                    }
                }
            }
            // Every 30th frame the scroll-down hint is switched off once the content is scrolled
            // to the bottom.
            if (questionContentRoot.visible && Time.frameCount % 30 == 0)
            {
                showScrollDown.SetSelectedPage(questionContentRoot.scrollPane.isBottomMost ? "false" : "true");
            }
        }

        /// <summary>
        /// Arguments: [0] is a bool meaning no lesson, [1] an optional MistakeLatestInfo, [2] the
        /// source type, where null means default. With no arguments curSourceType keeps its
        /// previous value. The no-lesson case returns before the update hook and combo boxes are
        /// set up.
        /// </summary>
        public override async void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
           
            base.OnRegister(args);

            // The caret size is saved and changed before the no-lesson return and before loading,
            // so OnRemove always puts back the value found here.
            oldCaretSize = UIConfig.inputCaretSize;
            UIConfig.inputCaretSize = 3;

            isNetError.visible = false;
         
            // Zeroing the stored size makes OnUpdate refit the first background it sees.
            backgroundSize = Vector2I.zero;

            mProxy.Status = AppStatus.WrongQuestionBook;
            no_lesson.visible = false;
            MistakeLatestInfo latestInfo = null;
            if (args != null && args.Length > 0)
            {
                bool isEmpty = (bool)args[0];
                if (isEmpty)
                {
                    // 学生下没有课程
                    no_lesson.visible = true;
                    return;
                }
                if (args.Length > 1)
                {
                    latestInfo = args[1] as MistakeLatestInfo;
                }

                if (args.Length > 2)
                {
                    curSourceType = args[2] == null ? MistakeSourceType.Default : (MistakeSourceType)args[2];
                }
                else
                {
                    curSourceType = MistakeSourceType.Default;
                }
            }

            AppModule.onUpdate += OnUpdate;
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            MortonMistakeUtil.isMistake = true;
            courseComboBox.visible = false;
            // Called while the lists are empty, so CurQuestion is null and every question control
            // is hidden; the empty image is then hidden again until data arrives.
            SetEmptyState(true);
        
            CreateMistakeComboBox();

            pageController.selectedIndex = 0;

            isEmptyImage.visible = false;

            // num_change must be set before loading, so count updates reach ShowLeftMistakeCount.
            mProxy.num_change = ShowLeftMistakeCount;
            await GetClassDataAsync(latestInfo);
        }

        /// <summary>
        /// Loads the subject list for the current source, requests mistake counts for its distinct
        /// course and category ids, and fills the subject combo box. A null list leaves the
        /// previous view as it is, and an empty list shows the empty state.
        /// </summary>
        private async FSTask GetClassDataAsync(MistakeLatestInfo latest = null)
        {

            List<UserMistakeExamData> userSubjectCategories = null;
            if (curSourceType == MistakeSourceType.Default)
            {
                if (GlobalDefine.UseUniversal)
                {
                    userSubjectCategories = mLessonProxy.model.Get<SubjectsModel>().BuildMistakeExamData();
                }
                else
                {
                    userSubjectCategories = await mProxy.GetUserSubjectsExam();
                }
            }
            else if(curSourceType == MistakeSourceType.WeeklyQuest)
            {
                userSubjectCategories = mProxy.QuestManager.QuestMistakeContext.examDatas;
                
            }
            else
            {
                userSubjectCategories = await mProxy.GetExamPaperUserSubjectExam();
            }


            if (userSubjectCategories != null && userSubjectCategories.Count > 0)
            {
                // 统计每一个courseCategoryId
                var allCourses = new List<int>();
                // List.Contains keeps the first occurrence of each id in order. Example: two
                // subjects both with category 5 yield categories [5].
                var allCourseCategoryIds = new List<int>();
                for (int i = 0; i < userSubjectCategories.Count; i++)
                {
                    var item = userSubjectCategories[i];
                    var courseId = item.id;
                    if (!allCourses.Contains(courseId))
                        allCourses.Add(courseId);
                    for (var j = 0; j < item.courseCategoryInfos.Count; j++)
                    {
                        var cate = item.courseCategoryInfos[j];
                        var courseCategoryId = cate.courseCategoryId;
                        if (!allCourseCategoryIds.Contains(courseCategoryId))
                            allCourseCategoryIds.Add(courseCategoryId);
                    }
                }
                if (curSourceType == MistakeSourceType.Default || curSourceType == MistakeSourceType.WeeklyQuest)
                {
                    await mProxy.GetMistakeCount(allCourses.ToArray(), allCourseCategoryIds.ToArray());
                }
                else
                {
                    await mProxy.GetExamPaperMistakeCount(allCourses.ToArray());
                }
               
            }

            MistakeLatestInfo latestMistakeSubject = latest;
            if(latestMistakeSubject == null)
            {
                // The server's latest-mistake subject is fetched only when the caller supplied
                // none.
                latestMistakeSubject = await mProxy.GetLatestMistakeSubject();
            }

            courseComboBox.visible = userSubjectCategories != null && userSubjectCategories.Count > 0;
            leftCombox.visible = userSubjectCategories != null;
            if (userSubjectCategories == null)
            {
                //不刷新,之前错题的不显示
            }
            else if (userSubjectCategories.Count == 0)
            {
                SetEmptyState(true);
            }
            else
            {
                values = new List<string>();
                mComboxCategories.Clear();
                values.Clear();
                foreach (var item in userSubjectCategories)
                {
                    mComboxCategories.Add(item.shortName);
                    values.Add(item.id.ToString());
                }

                mMistakeCombox.InitItems(mComboxCategories, values);
                mMistakeCombox.onChange = OnComboxChange;

                int subjectId = 0;
                int categoryId = 0;
                // A latest entry whose category id is 0 or 14 is ignored, and zeros are passed to
                // the combo box instead.
                if (latestMistakeSubject != null && latestMistakeSubject.courseCategoryId != 14 && latestMistakeSubject.courseCategoryId != 0)
                {
                    subjectId = latestMistakeSubject.subjectId;
                    categoryId = latestMistakeSubject.courseCategoryId;
                }

                mMistakeCombox.SetCategoryData(userSubjectCategories, subjectId, categoryId);
            }
        }

        /// <summary>
        /// Loads the level and unit catalogue for the current source. An empty catalogue clears
        /// both the local and proxy all lists and shows the empty state. Otherwise the board's
        /// callbacks are reassigned on every load before its items are built.
        /// </summary>
        public async void GetLevelCatalogueAsync()
        {
            List<MistakeTempCatalogue> userLevelCatalogueData;
            if (curSourceType == MistakeSourceType.Default )
            {
                userLevelCatalogueData = await mProxy.GetTempCatalogue(mCurrentSubjectId, mCurrentCategoryId);
            }
            else if(curSourceType == MistakeSourceType.WeeklyQuest)
            {
                var context = mProxy.QuestManager.QuestMistakeContext;
                userLevelCatalogueData = await mProxy.GetTempCatalogue(context.subjectId, context.categoryId);
            }
            else
            {
                userLevelCatalogueData = await mProxy.GetExamPaperTempCatalogue(mCurrentSubjectId, mCurrentCategoryId);
            }
            if (userLevelCatalogueData.Count == 0)
            {
                SetEmptyState(true);
                curAllQuestionIndex = 0;
                allQuestions.Clear();
                mProxy._allQuestions.Clear();
                RefreshQuestion();
                return;
            }
            leftCombox.visible = false;
            SelectUnitBoard.onChange = OnLeftComboxChange;
            SelectUnitBoard.onClickLevel = OnLeftComboxLevelClick;
            SelectUnitBoard.onClickLevelEx = OnLevelClick;
            SelectUnitBoard.onClickUnit = OnClickUnit;
            SelectUnitBoard.InitItemsEx(userLevelCatalogueData);
        }

        /// <summary>
        /// Only records which level was picked on the board.
        /// </summary>
        private void OnLeftComboxLevelClick(int templateId, int levelSequence)
        {
            mProxy.TrackSensorsEvent("u3d_errBook__allErrTab_selectLevel_click", new JsonData()
            {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "templateId", templateId },
    { "levelSequence", levelSequence },
     { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
            });
        }
        /// <summary>
        /// Stores the chosen level, unit and template, which the unit-switch tracking and
        /// GetAllMistake use, then fetches that unit's mistakes.
        /// </summary>
        private void OnLeftComboxChange(int levelId, int unitId, int templateId, int levelSequence)
        {
            mCurrentLevelId = levelId;
            mCurrentUnitId = unitId;
            mCurrentTemplateId = templateId;
            TrackUnitBoardClick("unit");
            mProxy.TrackSensorsEvent("u3d_errBook__allErrTab_selectUnit_click", new JsonData()
            {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "templateId", templateId },
     { "levelSequence", levelSequence },
    { "unitId", unitId },
     { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
            });
            isNetError.visible = false;
            GetAllMistake();
        }

        /// <summary>
        /// Subject or category change from the combo box. It drops the current content and all
        /// local lists before fetching the uncorrected list and the catalogue side by side, neither
        /// awaited.
        /// </summary>
        private void OnComboxChange(int subjectId, int ccid)
        {
            isNetError.visible = false;
            mCurrentSubjectId = subjectId;
            mCurrentCategoryId = ccid;
            mProxy.TrackSensorsEvent("u3d_errBook_selectCcid_cilck", new JsonData()
            {
    { "subjectId", subjectId },
    { "ccid", ccid },
        { "content_type", mProxy.BuildMistakeSourceString(curSourceType)}
            });
            if (questionContent != null)
            {
                questionContent.Dispose(false);
                questionContent = null;
            }
            unCorrectQuestions.Clear();
            allQuestions.Clear();
            dicBtns.Clear();
            leftCombox.visible = false;

            SetEmptyState(false);
            GetUnCorrectMistake();
            GetLevelCatalogueAsync();
        }
        

        /// <summary>
        /// Shows or hides question controls depending on whether CurQuestion has a question, so the
        /// result follows the active tab. The analysis buttons appear only when the analysis has
        /// audio, text or images. It ends by hiding all three content roots, so callers must build
        /// content after calling it.
        /// </summary>
        private void SetEmptyState(bool isNeedShowEmpty = true)
        {
            bool isEmpty = CurQuestion == null;
            if(isNeedShowEmpty)
            {
                isEmptyImage.visible = isEmpty;
            }
            else
            {
                isEmptyImage.visible = false;
            }

            leftCombox.visible = !isEmpty;

            questionContentRoot.visible = !isEmpty;
            leftNumCom.visible = !isEmpty;
            allTopNumCom.visible = !isEmpty;
            allTopNumCom.visible = false;
            // Reads btnAllNextUnit's visibility as it was last set, so the all-tab Next and
            // next-unit buttons never show together.
            btn_all_next.visible = !isEmpty && !btnAllNextUnit.visible;
            btn_un_next.visible = !isEmpty;
            btn_all_show_answer.visible = !isEmpty;
            btn_all_show_analyze.visible = !isEmpty;
            btn_all_back_exam.visible = !isEmpty;
            btn_re_modify.visible = !isEmpty;
            btn_commit.visible = !isEmpty;

            btn_un_show_analyze.visible = false;
            btn_all_show_analyze.visible = false;

            if (CurQuestion != null)
            {
                if (CurQuestion.question.analyze != null && !isEmpty)
                {
                    if (CurQuestion.question.analyze.audioUrl != null || CurQuestion.question.analyze.contents.Length != 0 || CurQuestion.question.analyze.images.Length != 0)
                    {
                        btn_un_show_analyze.visible = true;
                        btn_all_show_analyze.visible = true;
                    }
                }
            }
            SetEmptyStateForNew();
        }
        /// <summary>
        /// Disposes the old content, redraws the empty state and builds new content for
        /// CurQuestion. SetEmptyState must run before SetQuestionStyle, because it hides the
        /// content roots that SetQuestionStyle shows. The question is reset after content creation
        /// and before Render.
        /// </summary>
        protected virtual void RefreshQuestion()
        {
            isAnswerMode = false;
            showScrollDown.SetSelectedPage("false");
            if (questionContent != null)
            {
                questionContent.Dispose(false);
                questionContent = null;
            }
            SetEmptyState(true);
            if (CurQuestion != null)
            {
                SetQuestionStyle();

                if (isAnswerMode)
                {
                    CurQuestion.question.AnalyzeClickCount++;
                }
           

                CurQuestion.question.ResetAll();
            }
            

            if (questionContent != null)
            {
                questionContent.OnAnswerReady = OnAnswerReady;
                questionContent.OnShowScrollDown = OnShowScrollDown;
                questionContent.Render();
                // The background resource, when present, is shown behind the question; OnUpdate
                // fits it once its size is known.
                if (CurQuestion.question.backgroundRes != null)
                {
                    questionBgLoader.visible = true;
                    questionBgLoader.url = CurQuestion.question.backgroundRes.GetResourcePath();
                }
                else
                {
                    questionBgLoader.visible = false;
                }
            }
            else
            {
                questionBgLoader.visible = false;
            }
            btn_un_back_exam.visible = false;
            RefreshAllNum();
        }

        /// <summary>
        /// The answer controller shows page 1 when an answer is complete and page 2 when not;
        /// commit stays disabled during analysis.
        /// </summary>
        private void OnAnswerReady(bool ready)
        {
            answerController.selectedIndex = ready ? 1 : 2;
            btn_commit.enabled = ready && !isAnswerMode;
        }

        private void OnShowScrollDown(bool show)
        {
            showScrollDown.selectedIndex = show ? 1 : 0;
        }

        /// <summary>
        /// Undoes registration: it disposes the content and helper objects, zeroes the ids and
        /// indices, clears proxy and local data, unhooks the per-frame update and restores the
        /// caret size. With the lists empty, SetEmptyState then hides every question control.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
           
            MortonMistakeUtil.isMistake = false;
            if (questionContent != null)
            {
                questionContent.Dispose(false);
                questionContent = null;
            }
            curUnCorrectQuestionIndex = 0;
            curAllQuestionIndex = 0;
            mCurrentSubjectId = 0;
            mCurrentCategoryId = 0;
            mCurrentLevelId = 0;
            mCurrentUnitId = 0;
            mProxy.ClearData();
            if (mMistakeCombox != null)
            {
                mMistakeCombox.Dispose();
                mMistakeCombox = null;
            }
            pageType = MistakePageType.unCorrect;
            if (mMistakeLeftCombox != null)
            {
                mMistakeLeftCombox.Dispose();
                mMistakeLeftCombox = null;
            }

            if (SelectUnitBoard != null)
            {
                SelectUnitBoard.Dispose();
                SelectUnitBoard = null;
            }
            unCorrectQuestions.Clear();
            allQuestions.Clear();
            dicBtns.Clear();
            firstItem = null;
            AppModule.onUpdate -= OnUpdate;

            UIConfig.inputCaretSize = oldCaretSize;

            SetEmptyState(true);
            NewUIOnRemove();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_MISTAKE_SHOW_NET_ERROR":
                    {
                        ShowNetError();
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds new combo box helpers on each registration, since OnRemove disposes them.
        /// </summary>
        protected virtual void CreateMistakeComboBox()
        {
            mMistakeCombox = new MistakeCombox(courseComboBox, curSourceType);

            mMistakeLeftCombox = new MistakeLeftComboxEx(leftCombox, curSourceType);
        }
        /// <summary>
        /// Wrapper for a fetched question; isModify becomes true once it is answered right in this
        /// view.
        /// </summary>
        private class QuestionItem
        {
            public Dravilix.Morton3D.Player.Question question;
            public bool locked = false;
            public bool isModify = false;
        }
        public GButton btnCloseUnitSelect;
        public GButton btnOpenUnitSelect;
        public GComponent unitBoard;
        /// <summary>
        /// Catalogue board whose callbacks GetLevelCatalogueAsync sets; RefreshAllNum reads the
        /// current unit's position from it.
        /// </summary>
        public UnitSelectBoard SelectUnitBoard;
        public GComponent allNumCom;
        public GProgressBar gProgressBar_allNum;
        public GTextField gText_allNum;
        public GButton btnAllLast;
        public GButton btnAllLastUnit;
        public GButton btnAllNextUnit;
        public GGraph lineShow;

        /// <summary>
        /// Wires the newer controls: the unit board's open and close buttons, the all-tab counter,
        /// the back button and the previous- and next-unit buttons, each of which asks for
        /// confirmation before switching.
        /// </summary>
        public void NewUIOnCreate()
        {
            btnOpenUnitSelect = ViewComponent.GetChild("btn_open_unit_board")?.asButton;
            btnOpenUnitSelect.onClick.Add(() =>
            {
                unitBoard.visible = true;
                mProxy.TrackSensorsEvent("coding_errBook_selectUnit_popup_show", new JsonData()
                {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId }
                });
            });
            unitBoard = ViewComponent.GetChild("selectUnitBoard")?.asCom;
            btnCloseUnitSelect = unitBoard.GetChild("closeBtn")?.asButton;
            btnCloseUnitSelect.onClick.Add(() =>
            {
                unitBoard.visible = false;
                TrackUnitBoardClick("close");
            });

            allNumCom = ViewComponent.GetChild("all_num_index").asCom;
            gProgressBar_allNum = allNumCom.GetChild("left_num_progress").asProgress;
            gText_allNum = allNumCom.GetChild("left_txt").asTextField;

            btnAllLast = ViewComponent.GetChild("btn_all_last").asButton;
            btnAllLast.onClick.Add(() =>
            {
                ClickLastPage();
            });

            btnAllLastUnit = ViewComponent.GetChild("btn_all_last_unit").asButton;
            btnAllLastUnit.onClick.Add(async () =>
            {
                if (SelectUnitBoard != null)
                {
                    mProxy.TrackSensorsEvent("coding_errBook_switchUnit_popup_show", new JsonData()
                    {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId } ,
                { "templateId", mCurrentTemplateId },
    { "unitId", mCurrentUnitId }
                    });
                    // MsgBox returns 0 for the cancel choice, as the tracked button_name shows;
                    // only a confirm switches units.
                    var ret = await UIUtil.MsgBox("MsgBoxOkCancel_single.Common", "是否切换到上一个课程的错题", "", "好的", "不用了");
                    mProxy.TrackSensorsEvent("coding_errBook_switchUnit_popup_click", new JsonData()
                    {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId} ,
                { "templateId", mCurrentTemplateId },
    { "unitId", mCurrentUnitId },
                { "button_name", ret == 0 ? "cancel" : "confirm"}
                    });
                    if (ret == 0)
                        return;
                    SelectUnitBoard.SwitchSiblingUnit(false);
                }
            });

            btnAllNextUnit = ViewComponent.GetChild("btn_all_next_unit").asButton;
            btnAllNextUnit.onClick.Add(async() =>
            {
                if (SelectUnitBoard != null)
                {
                    mProxy.TrackSensorsEvent("coding_errBook_switchUnit_popup_show", new JsonData()
                    {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "templateId", mCurrentTemplateId },
    { "unitId", mCurrentUnitId }
                    });
                    var ret = await UIUtil.MsgBox("MsgBoxOkCancel_single.Common", "是否切换到下一个课程的错题", "", "好的", "不用了");
                    mProxy.TrackSensorsEvent("coding_errBook_switchUnit_popup_click", new JsonData()
                    {
    { "subjectId", mCurrentSubjectId },
                { "ccid", mCurrentCategoryId },
                { "templateId", mCurrentTemplateId },
    { "unitId", mCurrentUnitId },
                { "button_name", ret == 0 ? "cancel" : "confirm"}
                    });
                    if (ret == 0)
                        return;
                    SelectUnitBoard.SwitchSiblingUnit(true);
                }
            });

            // lineShow is shown by SetEmptyStateForNew only while an all-tab analysis or answer
            // button is visible.
            lineShow = ViewComponent.GetChild("n35").asGraph;
            leftRightContentRoot = ViewComponent.GetChild("leftright_content").asCom;
            upDownContentRoot = ViewComponent.GetChild("updown_content").asCom;
        }
        public void OnLevelClick()
        {
            TrackUnitBoardClick("level");
        }

        /// <summary>
        /// Closing the board after a unit pick; the data load runs through OnLeftComboxChange.
        /// </summary>
        public void OnClickUnit()
        {
            unitBoard.visible = false;
        }

        public void NewUIOnRegister()
        {

        }


        public void TrackUnitBoardClick(string btnName)
        {
            mProxy.TrackSensorsEvent("coding_errBook_selectUnit_popup_click", new JsonData()
            {
                { "subjectId", mCurrentSubjectId },
                            { "ccid", mCurrentCategoryId } ,
                            { "button_name",btnName }
            });
        }
        public void NewUIOnRemove()
        {
            mProxy.TrackSensorsEvent("coding_errBook_exit", null);
        }
        /// <summary>
        /// Layout taken from the current question's template; it stays Default when the template
        /// has no common config.
        /// </summary>
        public Dravilix.Morton3D.Player.Config.Question.LayOutType layOutType = Dravilix.Morton3D.Player.Config.Question.LayOutType.Default;

        /// <summary>
        /// Builds question content in the container that matches the template's layout and shows
        /// only that container. A horizontal layout puts the content on the right and the statement
        /// in its own container; a vertical layout uses the whole up-down root. Requires
        /// CurQuestion to be non-null, and uses isAnswerMode to pick the content mode.
        /// </summary>
        public void SetQuestionStyle()
        {
            layOutType = Dravilix.Morton3D.Player.Config.Question.LayOutType.Default;
            var qt = CurQuestion.question.template as QuestionTemplate;
            var cc = qt?.commonConfig;

            // Type修改:添加layOutType约束布局类型
            if (cc != null)
            {
                layOutType = cc.layOutType;
            }

            leftRightContentRoot.visible = false;
            upDownContentRoot.visible = false;
            questionContentRoot.visible = false;
            if (layOutType == Dravilix.Morton3D.Player.Config.Question.LayOutType.HORIZONTAL)
            {
                leftRightContentRoot.visible = true;
                RefreshLayoutLeftRight();
            }
            else if (layOutType == Dravilix.Morton3D.Player.Config.Question.LayOutType.VERTICAL)
            {
                upDownContentRoot.visible = true;
                RefreshLayoutUpDown();
            }
            else
            {
                questionContentRoot.visible = true;
 
                questionContent = (CurQuestion.question.template as QuestionTemplate).CreateExamQuestionContent(questionContentRoot, CurQuestion.question, isAnswerMode  ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion) ;
 

            }
        }
        /// <summary>
        /// Horizontal layout: the content goes in rightContainer and its statement detail in the
        /// statement container, and auto content sizing is enabled.
        /// </summary>
        private void RefreshLayoutLeftRight()
        {
            if (CurQuestion != null)
            {
                var contentMode = isAnswerMode ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion;


                var question = CurQuestion.question;
                var rightContainer = leftRightContentRoot.GetChild("rightContainer").asCom;
                questionContent = (question.template as QuestionTemplate).CreateExamQuestionContent(rightContainer, question, contentMode);
               
                var stateMentContainer = leftRightContentRoot.GetChild("statement").asCom;
                questionContent.QuestionDetailRoot = stateMentContainer;
                questionContent.EnableAutoContentSize();
            }
        }

        /// <summary>
        /// Vertical layout: the content fills the up-down root directly, with auto content sizing
        /// enabled.
        /// </summary>
        private void RefreshLayoutUpDown()
        {
            if (CurQuestion != null)
            {
                var contentMode = isAnswerMode ? EQuestionContentMode.ExamAnswer : EQuestionContentMode.ExamQuestion;
                var question = CurQuestion.question;
                var topContainer = upDownContentRoot;
                questionContent = (question.template as QuestionTemplate).CreateExamQuestionContent(topContainer, question, contentMode);
                
                questionContent.EnableAutoContentSize();
            }
        }
        /// <summary>
        /// Updates the all-tab counter and unit buttons. Example with 12 questions at index 0:
        /// sequence 1, progress about 8.33 and text for question 1 of 12; the previous-unit button
        /// shows in place of Back. On question 12 the next-unit button replaces Next. Unit buttons
        /// are enabled by the unit's position among the board's leaf nodes: position 0 of 5
        /// disables previous and enables next.
        /// </summary>
        public void RefreshAllNum()
        {
            if (CurQuestion == null)
            {
                allNumCom.visible = false;
                btnAllLast.visible = false;
                return;
            }
            allNumCom.visible = true;
            int count = mProxy.curLevelAndUnitMistakeCount;
            int sequence = curAllQuestionIndex + 1;
            float percent = (float)sequence / (float)count;

            gProgressBar_allNum.value = percent * 100;
            gText_allNum.text = $"第{sequence}题/共{count}题";
            btnAllLastUnit.visible = curAllQuestionIndex == 0 && CurQuestion != null;
            btnAllNextUnit.visible = sequence == count;
            btn_all_next.visible = !btnAllNextUnit.visible;
            
            int currentIndex;
            int currentSetTotal;

            string levelName;
            string unitName;
            SelectUnitBoard.GetCurrentLeafNodeProgress(out currentIndex, out currentSetTotal, out levelName, out unitName);
            btnAllLastUnit.enabled = currentIndex > 0;
            btnAllNextUnit.enabled = currentIndex < currentSetTotal - 1;
            btnAllLast.visible = curAllQuestionIndex != 0 && !btnAllLastUnit.visible;

            // The board's level and unit names, joined by a dash and limited to 21, become the
            // open-board button's title.
            btnOpenUnitSelect.title = UniversalUtils.GetConstrainedString(levelName + "-" + unitName, 21);
        }
        /// <summary>
        /// Hides or shows the unit controls by whether there is a question, and hides all three
        /// content roots so SetQuestionStyle can show the right one.
        /// </summary>
        public void SetEmptyStateForNew()
        {
            bool isEmpty = CurQuestion == null;
            btnAllLastUnit.visible = !isEmpty;
            btnAllNextUnit.visible = !isEmpty;
            btnOpenUnitSelect.visible = !isEmpty;

            lineShow.visible = btn_all_show_analyze.visible || btn_all_show_answer.visible;

            leftRightContentRoot.visible = false;
            upDownContentRoot.visible = false;
            questionContentRoot.visible = false;
        }
        /// <summary>
        /// Template of the current unit, set by OnLeftComboxChange and sent with the unit-switch
        /// tracking events.
        /// </summary>
        public int mCurrentTemplateId = 0;
        public GComponent leftRightContentRoot;
        public GComponent upDownContentRoot;
    }

}
