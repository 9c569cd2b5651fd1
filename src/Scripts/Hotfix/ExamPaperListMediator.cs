/*
 * Drives the exam paper list screen. On register it loads the label sort order and the
 * subject/paper-type groups, picks which subject and paper type to show, then fetches that paper
 * list and its answer history through AppProxy and renders it. A subject change refills the paper
 * types and refetches. A paper-type change refetches. The answer-state and tag filters only re-run
 * FilterPaperList over the already fetched mAppProxy.examPaperDataList. currentSubjectId and
 * mCurrentPaperType are static, so they carry over to the next visit, and the retry button re-runs
 * whichever request last set onErrorRetryAction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using SensorsAnalytics;
using UnityEngine;
using Spine.Unity;
using QRCodeTool;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Scripts.Hotfix;
using DG.Tweening;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
	[ViewAttribute("PaperList.Exam", 0)]
	public class ExamPaperListMediator : VeryMediator
	{
		/// <summary>
		/// Filter choices for the answer-state combo box. Their names are stored as combo values
		/// and parsed back by the string switch in OnAnswerStateComboxChange, so renaming a member
		/// means updating that switch too.
		/// </summary>
		protected enum AnswerState
		{
			All,
			UnAnswer,
			Answering,
			Answered
		}

		/// <summary>
		/// Each member name must match a page name of the ui_state controller, because the
		/// CurrentUIState setter selects the page by ToString().
		/// </summary>
		protected enum UIState
		{
			loading,
			normal,
			empty,
			error
		}

		/// <summary>
		/// Always the first entry of the tag list. While it is the current tag, FilterPaperList
		/// applies no tag filtering.
		/// </summary>
		private const string ALL_TAG = "全部";

		// 0基础习题、1测区 | 17数理逻辑思维、19、21
		private int[] limitSubjects = { 17, 19 };
		// 试卷标签分类排序
		private List<string> labelSortOrder = new List<string>();
		
		// 做题状态字典
		private Dictionary<AnswerState, string> AnswerStateDic = new Dictionary<AnswerState, string>
		{
			{ AnswerState.All, "全部试卷" },
			{ AnswerState.UnAnswer, "未作答" },
			{ AnswerState.Answering, "作答中" },
			{ AnswerState.Answered, "已作答" },
		};
		// 试卷数据
		private List<ExamPaperData> mFilteredPaperList = new List<ExamPaperData>();
		// 试卷标签列表
		private List<string> mTagList;
		private List<string> mReddotTagList = new List<string>();
		public override string MediatorName { get { return "ExamPaperListMediator"; } }
		// 当前分类
		private Dictionary<int, ExamCategoryData> categoryDic = new Dictionary<int, ExamCategoryData>();

		// 当前科目
		private static int currentSubjectId;
		// 当前做题状态
		
		private AnswerState mCurrentAnswerState = AnswerState.All;

		// 当前界面状态
		private UIState mCurrentUIState = UIState.loading;
		/// <summary>
		/// Setting this stores the state and switches the ui_state controller page together, so
		/// assign through the property rather than the field to keep the view in step.
		/// </summary>
		private UIState CurrentUIState
		{
			get
			{
				return mCurrentUIState;
			}
			set
			{
				mCurrentUIState = value;
				mUIStateController.SetSelectedPage(mCurrentUIState.ToString());
			}
		}

		// 错误时,重制
		private Action onErrorRetryAction;
		/// <summary>
		/// Name passed as the first register argument. NavigateToPaper only jumps to a latest or
		/// newly commented paper when this equals "HomepageView.Universal".
		/// </summary>
		private string fromViewName;

		// 当前标签
		private string mCurrenTag;
		// 当前试卷类型
		private static string mCurrentPaperType;
		/// <summary>
		/// Snapshot of NeedShowNewCommentTag taken at the start of RequestPaperList. The toolset
		/// renderer reads it to decide whether to show the new-comment badge.
		/// </summary>
		private bool bShowNewComment = false;
		// 跳转到指定试卷
		private int navigateToUnitId;
		// OJ上报
		private Dictionary<int, int> ojEventDict = new Dictionary<int, int>();

		// 组件
		private GList mPaperList;
		private GList mTagRadioList;
		private GComboBox mSubjectCombox;
		private GComboBox mPaperTypeCombox;
		private GComboBox mAnswerStateCombox;
		private GLoader mClose;
		// state 控制器
		private Controller mUIStateController;
		private Controller mJustEnter;
		private Controller showEmptyController;
		// Error界面
		private GButton mBtnRetry;
		// 错题 按钮
		private GButton mBtnMistake;
		// 检测赛考
		private GButton mBtnContest;
		// OJ
		private GButton mBtnOJ;

		private GComponent mCenterContent;

		/// <summary>
		/// Set once in OnCreate: page 1 on mobile platforms, page 0 otherwise.
		/// </summary>
		private Controller mPlatformController;
		///加载
		private GLoader3D loading3d;
		// 二维码
		private GComponent qrContent;
		// proxy
		private AppProxy mAppProxy;

		/// <summary>
		/// Handle for the looping loading animation, created in OnRegister and disposed in
		/// OnRemove.
		/// </summary>
		private UISpineLoader loadingEffect;

		/// <summary>
		/// Looks up components and attaches handlers once; per-visit state is reset in OnRegister
		/// and OnRemove instead. Each dropdown stores its combo box in data so the shared
		/// OnHighlightDropDown handler can tell which combo opened it.
		/// </summary>
		public override void OnCreate()
		{
			HotLog.LogTrack(MediatorName, "OnCreate");
			mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

			mCenterContent = ViewComponent.GetChild("center_content").asCom;
			mPaperList = mCenterContent.GetChild("item_list").asList;
			mTagRadioList = mCenterContent.GetChild("label_list").asList;
			mSubjectCombox = ViewComponent.GetChild("combox_subject").asComboBox;
			mPaperTypeCombox = ViewComponent.GetChild("combox_category").asComboBox;
			mAnswerStateCombox = mCenterContent.GetChild("combox_answer_state").asComboBox;
			mClose = ViewComponent.GetChild("close").asLoader;
			mUIStateController = ViewComponent.GetController("ui_state");
			mJustEnter = ViewComponent.GetController("just_enter");
			showEmptyController = ViewComponent.GetController("show_empty");
			mBtnRetry = ViewComponent.GetChild("btn_retry").asButton;
			mBtnMistake = ViewComponent.GetChild("btn_mistake").asButton;
			mBtnContest = ViewComponent.GetChild("btn_contest").asButton;
			mBtnOJ = ViewComponent.GetChild("btn_oj").asButton;
			mPlatformController = ViewComponent.GetController("platform");
			loading3d = ViewComponent.GetChild("loading3d").asLoader3D;
			qrContent = mCenterContent.asCom.GetChild("qr_content").asCom;

			mPlatformController.SetSelectedIndex(UnityEngine.Application.isMobilePlatform ? 1 : 0);
			mBtnRetry.onClick.Set(() =>
			{
				if (onErrorRetryAction != null)
				{
					onErrorRetryAction();
				}
			});
			// Same rule as RefreshOJVisible: desktop editor or player only, and only for subject
			// 19. At this point currentSubjectId still holds whatever the previous visit left in
			// the static field.
			mBtnOJ.visible = (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == RuntimePlatform.OSXEditor || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer) &&  currentSubjectId == 19;
			mBtnOJ.onClick.Set(() =>
			{
				EnterOJ();
			});
			// Opens the mistake view for the current subject with course category 2;
			// GlobalDefine.UseUniversal picks which view.
			mBtnMistake.onClick.Set(() =>
			{
				MistakeLatestInfo data = new MistakeLatestInfo
				{
					courseCategoryId = 2,
					subjectId = currentSubjectId
				};

				// v1.11.0: 路由到选择科目或批阅
				string mistakeViewName = GlobalDefine.UseUniversal ? "Mistakes.Universal" : "Mistake.Morton";
				Facade.NavigateView(mistakeViewName, false, data, MistakeSourceType.ExamPaper);
				mAppProxy.SendErrBookClickEvent(currentSubjectId, mCurrentPaperType);
			});
			mBtnContest.onClick.Set(() =>
			{
				JsonData uiObject = new JsonData();
				uiObject["title"] = "星河赛考专区";
				uiObject["url"] = "https://cdn.math-thinking.welvenex.com/u3d/competitionv2/index.html";
				uiObject["uiStyle"] = 2;
                // With no network a message box is shown instead of the web popup, and no click
                // event is sent.
                if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                {
                    UIModule.MsgBox(I18NEx.Str("NetworkError").Value, I18NEx.Str("NetworkErrorMsg").Value, MsgBoxType.Ok, "networkError");
                }
                else
                {
                    Facade.ShowWindowAsync("PopupWebView.Common", new object[] { uiObject }, false);
                    mAppProxy.SendInformationClickEvent(currentSubjectId, mCurrentPaperType);
                }
			});

			// The answer-state combo shows the Chinese labels and stores the enum names as values,
			// e.g. "作答中" with value "Answering".
			List<string> values = new List<string>();
			var items = new List<string>();
			var iter = AnswerStateDic.GetEnumerator();
			while (iter.MoveNext())
			{
				items.Add(iter.Current.Value);
				values.Add(iter.Current.Key.ToString());
			}
			mAnswerStateCombox.items = items.ToArray();
			mAnswerStateCombox.values = values.ToArray();
			mAnswerStateCombox.dropdown.data = mAnswerStateCombox;
			mAnswerStateCombox.dropdown.onAddedToStage.Add(OnHighlightDropDown);
			mAnswerStateCombox.onChanged.Add(OnAnswerStateComboxChange);
			mAnswerStateCombox.onClick.Add(() => { TrackClickAnswerState(); });

			// Setting numItems on these lists calls the renderers below once per index.
			mPaperList.itemRenderer = OnRenderPaperItem;
			mClose.onClick.Set(OnBackClick);
			mSubjectCombox.dropdown.data = mSubjectCombox;
			mSubjectCombox.dropdown.onAddedToStage.Add(OnHighlightDropDown);
			mSubjectCombox.dropdown.onAddedToStage.Add(ReSizeSubjectComboxDropdown);
			mSubjectCombox.onChanged.Add(OnSubjectComboxChange);
			mSubjectCombox.onClick.Add(() => { TrackOnClickSubjectCombox(); });
			mPaperTypeCombox.dropdown.data = mPaperTypeCombox;
			mPaperTypeCombox.dropdown.onAddedToStage.Add(OnHighlightDropDown);
			mPaperTypeCombox.onChanged.Add(OnCategoryComboxChange);
			mPaperTypeCombox.onClick.Add(() => { TrackClickPaperType(); });
			mTagRadioList.onClickItem.Add(OnLabelRadioClick);
			mTagRadioList.itemRenderer = OnRenderTagRadio;

			ViewComponent.onTouchEnd.Add(OnScreenTouchEnd);
		}


		/// <summary>
		/// Resets per-visit state, reads the source view name from args[0] and starts the category
		/// request, which goes on to navigate and load the paper list. The mistake-count request
		/// runs alongside it. ojEventDict is cleared so the OJ show event is sent again, once per
		/// subject, on this visit.
		/// </summary>
		public override void OnRegister(params object[] args)
		{
			HotLog.LogTrack(MediatorName, "OnRegister");
			base.OnRegister(args);
			ojEventDict.Clear();
			fromViewName = "";
			if (args != null && args.Length > 0)
			{
				fromViewName = args[0].ToString();
			}
			// Stays on page 1 until a paper list loads or the groups come back empty; both of
			// those set it back to 0.
			mJustEnter.selectedIndex = 1;
			mBtnContest.visible = false;
			RequestCategory();
			RequestUnCorrectMistakeCount();
			LoadSpine();
			qrContent.visible = false;
		}

		/// <summary>
		/// Empties the list and categories and resets the answer-state and tag filters. Clearing
		/// categoryDic lets RequestCategory's Dictionary.Add start from no keys next visit. The
		/// static subject and paper type are left as they are.
		/// </summary>
		public override void OnRemove()
		{
			HotLog.LogTrack(MediatorName, "OnRemove");
			base.OnRemove();
			// 释放list
			mPaperList.numItems = 0;
			categoryDic.Clear();
			mAnswerStateCombox.value = "All";
			mCurrentAnswerState = AnswerState.All;
			mCurrenTag = ALL_TAG;
			UnLoadSpine();
		}

		/// <summary>
		/// Fetches uncorrected mistake counts for limitSubjects, then shows the count for
		/// currentSubjectId on the mistake button. Counts above 999 show "999+" (e.g. 1200 →
		/// "999+"), and a subject missing from the dictionary shows "0". An exception is logged and
		/// leaves the text unchanged.
		/// </summary>
		public async void RequestUnCorrectMistakeCount()
		{
			try
			{
				await mAppProxy.GetExamPaperMistakeCount(limitSubjects);
				bool result = mAppProxy.unCorrectMistakeCountDic.TryGetValue(currentSubjectId, out var unCorrectMistakeCount);
				if(result)
				{
					if (unCorrectMistakeCount > 999)
					{
						mBtnMistake.GetChild("titleNum").asRichTextField.text = "999+";
						mBtnMistake.title = "错题";
					}
					else
					{
						mBtnMistake.GetChild("titleNum").asRichTextField.text = string.Format("{0}", unCorrectMistakeCount);
						mBtnMistake.title = "错题";
					}
				}
				else
				{
					mBtnMistake.GetChild("titleNum").asRichTextField.text = "0";
					mBtnMistake.title = "错题";
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		/// <summary>
		/// Chooses the subject and paper type in priority order: first a paper with a new comment,
		/// then a newer latest paper, then the previous static selection if the combos still offer
		/// it. Both special cases require arriving from "HomepageView.Universal". Every branch
		/// indexes categoryDic[currentSubjectId], so the chosen subject must be one of the loaded
		/// groups. It then starts the list load, mistake count, entry tracking and OJ refresh.
		/// </summary>
		private async FSTask NavigateToPaper()
		{
            // Cleared first so a jump target exists only when one of the two special branches sets
            // it.
            navigateToUnitId = -1;
            // 刷新
            bool refreshLatestPaper = mAppProxy.GetLastCheckPaperCreateTime() < mAppProxy.ExamLatestPaper.createTime && fromViewName == "HomepageView.Universal";
			bool refreshNewCommentData = false;
			if (mAppProxy.NeedShowNewCommentTag() && fromViewName == "HomepageView.Universal")
			{
				bool success = await mAppProxy.GetExamPaperListInfo(mAppProxy.ExamNewCommentData.subjectId, mAppProxy.ExamNewCommentData.examPaperType);	
				if(success){
					// The comment jump is taken only if the commented unit is in this fetched list
					// and has been submitted.
					foreach (ExamPaperData paperData in mAppProxy.examPaperDataList)
					{
						if (paperData.unitInfo.unitId == mAppProxy.ExamNewCommentData.unitId)
						{
							// 存在点评
							refreshNewCommentData = paperData.examPaperProgress.hasSubmitted;
						}
					}
				}
			}

			Debug.Log($"[ExamPaper] NavigateToPaper:fromViewName={fromViewName} " +
					  $"needShowComment={refreshNewCommentData} " +
					  $"showNewPaper={refreshLatestPaper}");
            if (refreshNewCommentData)
            {
                currentSubjectId = mAppProxy.ExamNewCommentData.subjectId;
                mCurrentPaperType = mAppProxy.ExamNewCommentData.examPaperType;
                navigateToUnitId = mAppProxy.ExamNewCommentData.unitId;
                mSubjectCombox.value = currentSubjectId.ToString();
                var items = categoryDic[currentSubjectId].paperTypes;
                mPaperTypeCombox.items = items;
                mPaperTypeCombox.values = items;
                mPaperTypeCombox.value = mCurrentPaperType;
            }
            else if (refreshLatestPaper)
            {
                currentSubjectId = mAppProxy.ExamLatestPaper.subjectId;
                mCurrentPaperType = mAppProxy.ExamLatestPaper.examPaperType;
                navigateToUnitId = mAppProxy.ExamLatestPaper.unitId;
                mSubjectCombox.value = currentSubjectId.ToString();
                var items = categoryDic[currentSubjectId].paperTypes;
                mPaperTypeCombox.items = items;
                mPaperTypeCombox.values = items;
                mPaperTypeCombox.value = mCurrentPaperType;
            }
            else
            {
                // Keeps the static subject when the combo still offers it. Otherwise the combo's
                // current value becomes the new static subject.
                if (mSubjectCombox.valueList.Contains(currentSubjectId.ToString()))
                {
                    mSubjectCombox.value = currentSubjectId.ToString();
                }
                else
                {
                    currentSubjectId = int.Parse(mSubjectCombox.value);
                }

                var items = categoryDic[currentSubjectId].paperTypes;
                mPaperTypeCombox.items = items;
                mPaperTypeCombox.values = items;
                // Same rule for the paper type: keep the stored one if offered, otherwise take the
                // combo's selection.
                if (mPaperTypeCombox.valueList.Contains(mCurrentPaperType))
                {
                    mPaperTypeCombox.value = mCurrentPaperType;
                }
                else
                {
                    mCurrentPaperType = mPaperTypeCombox.value;
                }
            }
            ReSizePaperTypeCombox();

			Debug.Log($"[ExamPaper] NavigateToPaper:fromViewName={fromViewName} currentSubjectId={currentSubjectId} mCurrentPaperType={mCurrentPaperType}");

            // RequestPaperList is async void, so it runs without being awaited; the tracking and
            // OJ refresh below happen before the list arrives.
            RequestPaperList();
			RequestUnCorrectMistakeCount();
			TrackOnEnterPaperList();
			RefreshOJVisible();
		}

		/// <summary>
		/// Writes the longest paper-type option into title_align, starting from the selected value.
		/// Ties keep the earlier string because the comparison is strict: options "AB", "CDE",
		/// "FGH" with "AB" selected give "CDE".
		/// </summary>
		private void ReSizePaperTypeCombox()
		{
			GTextField alignText = mPaperTypeCombox.GetChild("title_align").asTextField;
			string longestValue = mPaperTypeCombox.value;
			foreach (var str in mPaperTypeCombox.values)
			{
				if (str.Length > longestValue.Length)
				{
					longestValue = str;
				}
			}

			alignText.text = longestValue;
		}

		/// <summary>
		/// Runs each time the subject dropdown is added to the stage. It compares the combo values,
		/// which are subject ids as strings rather than the shown names, writes the longest into
		/// title_align, then sets the dropdown width to the align_width graph's width.
		/// </summary>
		private void ReSizeSubjectComboxDropdown(EventContext context)
		{
			var list = context.sender as GComponent;
			GTextField alignText = list.GetChild("title_align").asTextField;
			GGraph alignWidth = list.GetChild("align_width").asGraph;
			string longestValue = mSubjectCombox.value;
			foreach (var str in mSubjectCombox.values)
			{
				if (str.Length > longestValue.Length)
				{
					longestValue = str;
				}
			}

			alignText.text = longestValue;
			list.width = alignWidth.width;
		}

		/// <summary>
		/// Shows loading, then fetches the label sort order only while labelSortOrder is empty. A
		/// successful load is reused on later visits of this instance; an empty one is fetched
		/// again. Next it loads subject groups for limitSubjects, fills categoryDic and the subject
		/// combo, and hands over to NavigateToPaper. A non-zero error code shows the error page,
		/// and missing data shows the empty page.
		/// </summary>
		public async void RequestCategory()
		{
			try
			{
				CurrentUIState = UIState.loading;
				// 试卷分类排序请求
				if (labelSortOrder.Count <= 0)
				{
					await WebAPI.Instance.GetLabelSortOrder(mAppProxy.UserId);
					if (WebAPI.Instance.errorCode == 0)
					{
						if (WebAPI.Instance.requestedData.ContainsKey("data") && WebAPI.Instance.requestedData["data"] != null)
						{
							JsonData data = WebAPI.Instance.requestedData["data"];
							foreach (JsonData label in data)
							{
								labelSortOrder.Add(label.ToString());
							}
							// Putting ALL_TAG in front means SortTag keeps it first.
							labelSortOrder.Insert(0, ALL_TAG);
						}
					}
				}

				// 科目和动态考卷分类数据请求
				await WebAPI.Instance.GetExamPapaerGroups(mAppProxy.UserId,limitSubjects);
				if (WebAPI.Instance.errorCode == 0)
				{
					if (WebAPI.Instance.requestedData.ContainsKey("data") && WebAPI.Instance.requestedData["data"] != null)
					{
						JsonData data = WebAPI.Instance.requestedData["data"];
						foreach (JsonData subjectData in data)
						{
							var examCategory = new ExamCategoryData();
							examCategory.Parse(subjectData);
							// Dictionary.Add throws on a subjectId already present, and the catch
							// below would only log it.
							categoryDic.Add(examCategory.subjectId, examCategory);
						}

						// 科目combox数据填充
						List<string> comboxValues = new List<string>();
						List<string> comboxItems = new List<string>();
						// Items are subject names and values are subject ids as strings;
						// NavigateToPaper and RenderPapaerTypeCombox parse the value back with
						// int.Parse.
						var iter = categoryDic.GetEnumerator();
						while (iter.MoveNext())
						{
							comboxItems.Add(iter.Current.Value.subjectName);
							comboxValues.Add(iter.Current.Key.ToString());
						}

						mSubjectCombox.items = comboxItems.ToArray();
						mSubjectCombox.values = comboxValues.ToArray();

						// 导航到指定试卷
						if (categoryDic.Count > 0)
						{
							await NavigateToPaper();
						}
						else
						{
							CurrentUIState = UIState.empty;
						}
					}
					else
					{
						// 没有任何试卷
						CurrentUIState = UIState.empty;
						// Reset here because no paper list will load to reset it.
						mJustEnter.selectedIndex = 0;
					}
				}
				else
				{
					// Retry re-runs the whole category load, including the groups request.
					onErrorRetryAction = RequestCategory;
					CurrentUIState = UIState.error;
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		/// <summary>
		/// Clears the list, shows loading and resets the answer-state filter to All, then fetches
		/// new-comment data and the paper list for the current subject and type. The tag list is
		/// rebuilt as ALL_TAG followed by each distinct non-empty examPaperTypeTag. Answer history
		/// is queried only when at least one unit exists. Tags are rendered before papers because
		/// RenderTagRaido sets mCurrenTag, which FilterPaperList reads.
		/// </summary>
		private async void RequestPaperList()
		{
			try
			{
				mPaperList.numItems = 0;
				CurrentUIState = UIState.loading;
				// 刷新筛选器状态
				mAnswerStateCombox.value = "All";
				mCurrentAnswerState = AnswerState.All;
				// 最新点评数据
				bShowNewComment = mAppProxy.NeedShowNewCommentTag();
				// 试卷标签数据
				mTagList = new List<string> { ALL_TAG };
				await mAppProxy.GetExamNewCommentData();
				bool success = await mAppProxy.GetExamPaperListInfo(currentSubjectId, mCurrentPaperType);
				if(success)
				{
					List<int> unitIds = new List<int>();
					foreach (ExamPaperData data in mAppProxy.examPaperDataList)
					{
						unitIds.Add(data.unitInfo.unitId);
						string tag = data.unitInfo.examPaperTypeTag;
						if (!string.IsNullOrEmpty(tag) && !mTagList.Contains(tag))
						{
							mTagList.Add(tag);
						}
					}

					// 初始化历史作答数据
					if (unitIds.Count > 0)
					{
						await mAppProxy.QueryAllExamHistory(unitIds, currentSubjectId);
					}

					RenderTagRaido();
					RenderPaperList();
					mJustEnter.selectedIndex = 0;
					CurrentUIState = UIState.normal;
				}
				else
				{
					// Retry repeats only this list request for the same subject and type.
					onErrorRetryAction = RequestPaperList;
					CurrentUIState = UIState.error;
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		// 检查出是否存在ready却未提交答题的量表题目
		private bool ExistUnfinishScaleQuestion1()
		{
			foreach (ExamPaperData data in mFilteredPaperList)
			{
				if (data.unitInfo.examSequence == 1 && !data.examPaperProgress.hasSubmitted)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Sorts the tags, sizes the radio list and selects the first entry, so each list load
		/// resets the tag filter to ALL_TAG.
		/// </summary>
		private void RenderTagRaido()
		{
			SortTag();
			mTagRadioList.numItems = mTagList.Count;
			if (mTagList.Count > 0)
			{
				mTagRadioList.selectedIndex = 0;
				mCurrenTag = mTagList[0];
			}
		}

		private bool IsAssessment(ExamPaperData paperData)
		{
			return paperData.unitInfo.unitType == UnitTypeDefine.Assessment;
		}

		/// <summary>
		/// Reorders mTagList by labelSortOrder, then appends tags the sort order doesn't contain in
		/// their existing order. Example: tags [全部, X, B] with order [全部, A, B] become [全部, B, X];
		/// tags [全部, B] become [全部] after the removal below.
		/// </summary>
		private void SortTag()
		{
			List<string> tempTagList = new List<string>(mTagList);
			mTagList.Clear();
			for (int i = 0; i < labelSortOrder.Count; i++)
			{
				if (tempTagList.Contains(labelSortOrder[i]))
				{
					mTagList.Add(labelSortOrder[i]);
				}
			}
			for (int i = 0; i < tempTagList.Count; i++)
			{
				if (!mTagList.Contains(tempTagList[i]))
				{
					mTagList.Add(tempTagList[i]);
				}
			}

			if (mTagList.Count == 2)
			{
				// 全部和动态标签时，去掉动态标签
				mTagList.RemoveAt(1);
			}
		}

		/// <summary>
		/// Re-filters, then sets numItems to 0 before the new count so the items are rendered
		/// afresh. show_empty goes to page 1 when the filters leave nothing.
		/// </summary>
		private void RenderPaperList()
		{
			FilterPaperList();

			mPaperList.numItems = 0;
			mPaperList.numItems = mFilteredPaperList.Count;
			showEmptyController.SetSelectedIndex(mFilteredPaperList.Count == 0 ? 1 : 0);
			// A pending jump target scrolls to its paper, or to index 0 if the filtered list lacks
			// it. It is then cleared so later filter changes don't scroll again.
			if (navigateToUnitId > 0)
			{
				int index = 0;
				for (int i = 0; i < mFilteredPaperList.Count; i++)
				{
					if (mFilteredPaperList[i].unitInfo.unitId == navigateToUnitId)
					{
						index = i;
						break;
					}
				}
				mPaperList.ScrollToView(index);
                navigateToUnitId = -1;
			}
		}

		/// <summary>
		/// Rebuilds mFilteredPaperList from mAppProxy.examPaperDataList by answer state and current
		/// tag. Answering means IsBtnContinue is true, Answered means submitted, and UnAnswer means
		/// neither.
		/// </summary>
		private void FilterPaperList()
		{
			mFilteredPaperList.Clear();
			var allPaper = mAppProxy.examPaperDataList;
			foreach (var paperData in allPaper)
			{
				bool isValid = false;
				switch (mCurrentAnswerState)
				{
					case AnswerState.All:
						isValid = true;
						break;
					case AnswerState.Answered:
						isValid = paperData.examPaperProgress.hasSubmitted;
						break;
					case AnswerState.Answering:
						isValid = mAppProxy.IsBtnContinue(paperData);
						break;
					case AnswerState.UnAnswer:
						isValid = !mAppProxy.IsBtnContinue(paperData) && !paperData.examPaperProgress.hasSubmitted;
						break;
				}

				// Tag matching uses string.Equals on examPaperTypeTag. A paper with a null tag
				// matches only ALL_TAG.
				if (isValid && (mCurrenTag == ALL_TAG || string.Equals(paperData.unitInfo.examPaperTypeTag, mCurrenTag)))
				{
					mFilteredPaperList.Add(paperData);
				}
			}
		}
		
		/// <summary>
		/// Handles a subject change: parses the new subject id, refills the paper types from
		/// categoryDic, selects the first type, resizes, then reloads the list by calling
		/// OnCategoryComboxChange with a null context.
		/// </summary>
		private void RenderPapaerTypeCombox()
		{
			currentSubjectId = int.Parse(mSubjectCombox.value);
			var items = categoryDic[currentSubjectId].paperTypes;
			mPaperTypeCombox.items = items;
			mPaperTypeCombox.values = items;
			mPaperTypeCombox.selectedIndex = 0;
			ReSizePaperTypeCombox();
			OnCategoryComboxChange(null);
			RequestUnCorrectMistakeCount();
			RefreshOJVisible();
		}

		/// <summary>
		/// The OJ button shows only on a desktop editor or player and only for subject 19. The
		/// first time it shows for a subject in a visit, a show event is sent and the subject is
		/// recorded, so switching 19 → 17 → 19 sends it once.
		/// </summary>
		private void RefreshOJVisible()
		{
			mBtnOJ.visible = (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == RuntimePlatform.OSXEditor || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer) &&  currentSubjectId == 19;
			if (mBtnOJ.visible && !ojEventDict.ContainsKey(currentSubjectId))
			{
				mAppProxy.SendQuestionBankOJButtonShowEvent(currentSubjectId, mCurrentPaperType);
				ojEventDict.Add(currentSubjectId, 1);
			}
		}

		/// <summary>
		/// Binds one filtered paper to a reused list item. Handlers use Set so earlier bindings are
		/// replaced rather than stacked. Labels and toolset entries are rebuilt on each render from
		/// the paper's data.
		/// </summary>
		private void OnRenderPaperItem(int index, GObject obj)
		{
			GTextField titleText = obj.asCom.GetChild("title").asTextField;
			GTextField titleAlign = obj.asCom.GetChild("title_align").asTextField;
			GComponent rateContent = obj.asCom.GetChild("right_rate").asCom;

			GGroup newTag = obj.asCom.GetChild("group_new").asGroup;
			GButton btnStart = obj.asCom.GetChild("btn_start").asButton;
			GButton btnContinue = obj.asCom.GetChild("btn_continue").asButton;
			GButton btnRedo = obj.asCom.GetChild("btn_redo").asButton;
			GButton btnAssessReport = obj.asCom.GetChild("btn_report").asButton;
			GList labelList = obj.asCom.GetChild("list_label").asList;
			GList toolsetList = obj.asCom.GetChild("list_toolset").asList;
			Controller newController = obj.asCom.GetController("is_new");

			ExamPaperData paperData = mFilteredPaperList[index];
			titleText.text = paperData.unitInfo.name;
			titleAlign.text = titleText.text;

			// CAT-3629: 如果只有全是定性的题目则不显示自测结果
			bool hasNonProgram = paperData.HasNoneProgram();

			string titleValue = IsAssessment(paperData) ? "正确率" : "最高正确率";
			(rateContent.GetChild("title").asTextField).text = $"{titleValue}：{paperData.examPaperAnswerList.bestScore}%";
			// Needs at least one recorded answer and at least one non-program question.
			rateContent.visible = paperData.examPaperAnswerList.hasAnswer && hasNonProgram;
			btnRedo.visible = paperData.examPaperProgress.hasSubmitted && !IsAssessment(paperData);

			btnAssessReport.visible = paperData.examPaperProgress.hasSubmitted && IsAssessment(paperData);

			btnContinue.visible = mAppProxy.IsBtnContinue(paperData);
			// Start shows only when continue, redo and report are all hidden.
			btnStart.visible = !btnContinue.visible  && !btnRedo.visible && !btnAssessReport.visible;

			string continueString = IsAssessment(paperData) ? "继续测评" : "继续答题";
			// Appends answered/total in smaller text, e.g. "继续答题 [size=19]3/10[/size]".
			btnContinue.title = $"{continueString} [size=19]{paperData.examPaperProgress.answeredCount}/{paperData.examPaperProgress.totalCount}[/size]";

			// Marks the item new when its unitUser createTime is later than the stored last-check
			// time.
			bool isLastCheckPagerNew = mAppProxy.GetLastCheckPaperCreateTime() < paperData.unitUser.createTime;
			newController.SetSelectedIndex(isLastCheckPagerNew ? 1 : 0);


			var startString = IsAssessment(paperData) ? "开始测评" : "答题";
			btnStart.title = startString;
			btnStart.onClick.Set(() =>
			{
				// 第一支测评的开始按钮置灰时，点击给出提示
				if (btnStart.grayed)
				{
					Facade.ShowHint("请先完成【逻辑思维】初测~");
					return;
				}

				OnStartAnwserClick(paperData);
				TrackStartAnswer("立即答题", paperData);
			});
			btnAssessReport.onClick.Set(() =>
			{
				//分享报告
				qrContent.visible = true;
				// 根据测评次数判断 谁的报告
				int aSequence = paperData.unitInfo.examSequence == 2? 2:1;
				string env = WebAPI.IsTesting ? ".testing" : "";
				// examSequence 2 selects the second-test report; any other value is treated as
				// sequence 1.
				string stat = aSequence == 2? "second_test" : "test";
				string url = $"https://record{env}.solvonor.com/learning_report/bsd/{stat}?sequence={aSequence}&userId={mAppProxy.UserId}&subjectId={paperData.unitInfo.subjectId}&classId=0&unitId={paperData.unitInfo.unitId}&templateId=0";
				// Encodes the report address into a 160-size QR texture shown in the panel's
				// loader.
				Texture2D tex = QRCode.Encode(url, 160);
				qrContent.GetChild("loader").asLoader.texture = new NTexture(tex);
				// 标题Y轴 + 分享面板X轴
				Vector2 point = qrContent.LocalToGlobal(Vector2.zero);
				point = new Vector2( point.x,  btnAssessReport.LocalToGlobal(Vector2.zero).y);
                // 遮罩Y轴 + 分享面板Y轴
                Vector2 realPoint = qrContent.parent.GlobalToLocal(point);
				qrContent.position = realPoint;
				

			});
			btnRedo.onClick.Set(() =>
			{
				OnStartAnwserClick(paperData);
				TrackStartAnswer("重新答题", paperData);
			});
			btnContinue.onClick.Set(() =>
			{
				OnStartAnwserClick(paperData);
				TrackStartAnswer("继续答题", paperData);
			});

			// 标签
			mReddotTagList.Clear();
			var labelDataList = new List<Tuple<int, string>>();
			// Difficulty label selects type page difficulty − 1, e.g. difficulty 3 → page 2. Its
			// title is never set, since only pages above 4 get text.
			var tupleDiff = new Tuple<int, string>((int)paperData.unitInfo.difficulty - 1, "");
			labelDataList.Add(tupleDiff);
			if (!string.IsNullOrEmpty(paperData.unitInfo.examPaperTypeTag))
			{
				// 动态标签
				var tuple = new Tuple<int, string>(5, paperData.unitInfo.examPaperTypeTag);
				labelDataList.Add(tuple);
			}
			// At most three knowledge labels. Names longer than 8 characters are cut to 7 plus
			// "...", so a 10-character name keeps 7 characters while an 8-character one stays
			// whole.
			for (int i = 0; i < paperData.unitInfo.examPaperKnowledge.Length && i < 3; i++)
			{
				string tag = paperData.unitInfo.examPaperKnowledge[i];
				if (tag.Length > 8)
				{
					tag = tag.Remove(7);
					tag += "...";
				}
				var tuple = new Tuple<int, string>(6, tag);
				labelDataList.Add(tuple);
			}

			labelList.itemRenderer = (i1, obj1) =>
			{
				Tuple<int, string> itemData = labelDataList[i1];
				Controller typeController = obj1.asCom.GetController("type");
				typeController.SetSelectedIndex(itemData.Item1);
				if (itemData.Item1 > 4)
				{
					obj1.asCom.GetChild("title").asTextField.text = itemData.Item2;
				}
			};
			labelList.numItems = labelDataList.Count;

			// 底部工具栏
			var toolSetDataList = new List<Tuple<string, Action<GObject>>>();
			// Listed only when local answer history exists for the unit; when present it is index
			// 0, the only slot that can carry the new-comment badge.
			var viewRecordItem = new Tuple<string, Action<GObject>>(hasNonProgram? "查看解析" : "题目作品", toolsetItem =>
			{
				OnAnalyzeClick(paperData, toolsetItem);
				TrackAnalyzeClick(hasNonProgram ? "查看解析" : "查看作品", paperData);
			});
			if (mAppProxy.historyAnswerDic.ContainsKey(paperData.unitInfo.unitId))
			{
				toolSetDataList.Add(viewRecordItem);
			}
			var historyItem = new Tuple<string, Action<GObject>>("作答记录", toolsetItem =>
			{
				OnHistoryAnswerClick(paperData, toolsetItem);
			});
			if (paperData.examPaperAnswerList.hasAnswer && hasNonProgram)
			{
				toolSetDataList.Add(historyItem);
			}
			toolsetList.itemRenderer = (i1, obj1) =>
			{
				Controller typeController = obj1.asCom.GetController("type");
				Controller commentController = obj1.asCom.GetController("comment");
				commentController.selectedIndex = 0;
				// The badge shows only on entry 0 of a submitted paper matching the stored
				// new-comment subject and unit, and only while bShowNewComment is set.
				// OnAnalyzeClick reads this page to pick its use type.
				if (paperData.examPaperProgress.hasSubmitted && i1 == 0 && bShowNewComment
													  && paperData.unitInfo.subjectId == mAppProxy.ExamNewCommentData.subjectId
													  && paperData.unitInfo.unitId == mAppProxy.ExamNewCommentData.unitId)
				{
					commentController.selectedIndex = 1;
				}

				var data = toolSetDataList[i1];
				// Type page 1 styles the analysis/works entry; page 0 styles the history entry.
				if (data.Item1 == "查看解析" || data.Item1 == "题目作品")
				{
					typeController.SetSelectedIndex(1);
				}
				else
				{
					typeController.SetSelectedIndex(0);
				}
				obj1.asCom.GetChild("title").asTextField.text = data.Item1;
				obj1.asCom.onClick.Set(() =>
				{
					data.Item2(obj1);
				});
			};
			toolsetList.numItems = toolSetDataList.Count;
		}

		private void OnRenderTagRadio(int index, GObject obj)
		{
			obj.asCom.GetChild("title").text = mTagList[index];
		}


		/// <summary>
		/// Hides the QR panel on any touch end outside it; touching the panel or its children keeps
		/// it open.
		/// </summary>
		private void OnScreenTouchEnd(EventContext context)
		{
			if (qrContent.IsAncestorOf(GRoot.inst.touchTarget) || GRoot.inst.touchTarget == qrContent)
			{
				return;
			}

			// 关闭面板
			qrContent.visible = false;
		}

		private void LoadSpine()
		{
			// Loads the loading prefab into loading3d at 0.65 scale and loops its "animation" clip
			// on track 0. The null-conditional calls skip a load with no object or no
			// SkeletonAnimation.
			loadingEffect = UISpineLoader.LoadSpine(loading3d, "prefab/eff_loading_common.prefab", 0.65f, spine =>
			{
				var spineAnimation = spine?.GetComponent<SkeletonAnimation>();
				spineAnimation?.AnimationState.ClearTrack(0);
				spineAnimation?.AnimationState.SetAnimation(0, "animation", true);
			});
		}
		
		private void UnLoadSpine()
		{
			loadingEffect?.Dispose();
			loadingEffect = null;
		}

		private Sequence delayClickTween;
		/// <summary>
		/// Ignores clicks while delayClickTween is pending; the delayed call clears it after 1
		/// unit, throttling repeat requests. After sending the click event it fetches an OJ code
		/// and stops on an empty code. The page is chosen by subject 19 or 21 and by
		/// WebAPI.IsTesting, then opened with Application.OpenURL.
		/// </summary>
		private async void EnterOJ()
		{
			if (delayClickTween != null) return;
			mAppProxy.SendQuestionBankOJButtonClickEvent(currentSubjectId, mCurrentPaperType);
			delayClickTween = UtilityHelper.DelayedCall(1, () => { delayClickTween = null; });
			string code = await mAppProxy.GetOJCode();
			if (code == "")
			{
				return;
			}
			string OJURL = "";
			if (currentSubjectId == 19)
			{
				
				if(WebAPI.IsTesting)
				{
					OJURL = $"https://testing.ralvarix.com.cn/python/callback/code/?code={code}&userId={mAppProxy.UserId}";
				}else{
					OJURL = $"https://ralvarix.com.cn/python/callback/code/?code={code}&userId={mAppProxy.UserId}";
				}
			}
			else if (currentSubjectId == 21)
			{
				
				if(WebAPI.IsTesting)
				{
					OJURL = $"https://testing.ralvarix.com.cn/cpp/callback/code/?code={code}&userId={mAppProxy.UserId}";
				}else{
					OJURL = $"https://ralvarix.com.cn/cpp/callback/code/?code={code}&userId={mAppProxy.UserId}";
				}
			}

			UnityEngine.Application.OpenURL(OJURL);
		}

		/// <summary>
		/// Turns analyze mode off, then sends the download command with only the paper.
		/// </summary>
		private void OnStartAnwserClick(ExamPaperData paperData)
		{
			mAppProxy.isExamAnalyzeMode = false;
			Facade.SendNotification("CMD_DOWNLOAD_EXAM_MORTON", new object[] { paperData });
		}

		/// <summary>
		/// When the clicked entry shows the new-comment badge, use type becomes 0 and the comment
		/// finish time is saved under NewCommentKey; otherwise -1 is passed. Analyze mode is
		/// switched on before the shared download command.
		/// </summary>
		private void OnAnalyzeClick(ExamPaperData paperData, GObject obj)
		{
			int useType = -1;
			Controller controller = obj.asCom.GetController("comment");
			if (controller.selectedIndex == 1)
			{
				useType = 0;
				mAppProxy.SaveLocalData(mAppProxy.NewCommentKey, mAppProxy.ExamNewCommentData.finishTime.ToString());
			}

			mAppProxy.isExamAnalyzeMode = true;
			Facade.SendNotification("CMD_DOWNLOAD_EXAM_MORTON", new object[] { paperData, useType });
		}

		private void OnHistoryAnswerClick(ExamPaperData paperData, GObject obj)
		{
			// Passes the paper and current paper type to the history popup.
			Facade.ShowWindowAsync("PopupExamPaperHistoryRecord.Exam", new object[] { paperData, mCurrentPaperType }, true);
		}

		private void OnSubjectComboxChange(EventContext context)
		{
			RenderPapaerTypeCombox();
			TrackSubjectComboxChange();
		}

		private void OnCategoryComboxChange(EventContext context)
		{
			// Called by the combo and directly by RenderPapaerTypeCombox; either way the type is
			// read from the combo before refetching.
			mCurrentPaperType = mPaperTypeCombox.value;
			RequestPaperList();
			TrackPaperTypeChange();
		}

		private void OnAnswerStateComboxChange(EventContext context)
		{
			// Maps the stored enum name back to AnswerState, with All for any unknown value. Only
			// the loaded list is re-filtered; nothing is requested.
			switch (mAnswerStateCombox.value)
			{
				case "All":
					mCurrentAnswerState = AnswerState.All;
					break;
				case "UnAnswer":
					mCurrentAnswerState = AnswerState.UnAnswer;
					break;
				case "Answering":
					mCurrentAnswerState = AnswerState.Answering;
					break;
				case "Answered":
					mCurrentAnswerState = AnswerState.Answered;
					break;
				default:
					mCurrentAnswerState = AnswerState.All;
					break;
			}
			RenderPaperList();
			TrackAnswerStateChange();
		}

		private void OnLabelRadioClick(EventContext context)
		{
			// Radio indexes line up with mTagList because the radio list's numItems was set from
			// mTagList.Count.
			mCurrenTag = mTagList[mTagRadioList.selectedIndex];
			RenderPaperList();
			TrackQuestionTypeTagChange(mCurrenTag);
		}

		private void OnBackClick()
		{
			// Clears the proxy's learning unit before navigating back.
			mAppProxy.SetLearningUnit(null);
			Facade.NavigateBack();
		}

		/// <summary>
		/// Shared by all three dropdowns: when one is shown, marks the button of its combo's
		/// selected item as selected. It is skipped when the list has no children or nothing is
		/// selected.
		/// </summary>
		private void OnHighlightDropDown(EventContext context)
		{
			var list = context.sender as GComponent;
			var combox = list.data as GComboBox;
			var listNode = list.GetChild("list") as GList;
			if (listNode.numChildren > 0 && combox.selectedIndex >= 0)
			{
				var item = listNode.GetChildAt(combox.selectedIndex);
				item.asButton.selected = true;
			}
		}
		
		#region Track
		/// <summary>
		/// Common tracking properties plus subject id and paper type, used by most list events
		/// below.
		/// </summary>
		private Dictionary<string, object> FillListCommon()
		{
			var commonProperty = mAppProxy.BuildCommonTrackProperties(false);
			commonProperty["subjectId"] = currentSubjectId;
			commonProperty["examPaperType"] = mCurrentPaperType;
			return commonProperty;
		}

		// coding_questionBank_page_show
		private void TrackOnEnterPaperList()
		{
			var commonProperty = FillListCommon();
			SensorsDataAPI.Track("coding_questionBank_Page_show", commonProperty);
		}

		private void TrackOnClickSubjectCombox()
		{
			var commonProperty = FillListCommon();
			SensorsDataAPI.Track("coding_questionBank_subjectList_click", commonProperty);
		}

		// coding_questionBank_subjectList_change
		private void TrackSubjectComboxChange()
		{
			// Only the subject id is added here; the paper type is left out.
			var commonProperty = mAppProxy.BuildCommonTrackProperties(false);
			commonProperty["subjectId"] = currentSubjectId;
			SensorsDataAPI.Track("coding_questionBank_subjectList_change", commonProperty);
		}

		// coding_questionBank_directionLabelList_click
		private void TrackClickPaperType()
		{
			var commonProperty = FillListCommon();
			SensorsDataAPI.Track("coding_questionBank_directionLabelList_click", commonProperty);
		}

		// coding_questionBank_directionLabelList_change
		private void TrackPaperTypeChange()
		{
			var commonProperty = FillListCommon();
			SensorsDataAPI.Track("coding_questionBank_directionLabelList_change", commonProperty);
		}

		private void TrackQuestionTypeTagChange(string tag)
		{
			var commonProperty = FillListCommon();
			commonProperty["examPaperTypeTag"] = tag;
			SensorsDataAPI.Track("coding_questionBank_examPaperTypeTag_click", commonProperty);
		}

		private void TrackClickAnswerState()
		{
			var commonProperty = FillListCommon();
			SensorsDataAPI.Track("coding_questionBank_Status_click", commonProperty);
		}

		private void TrackAnswerStateChange()
		{
			var commonProperty = FillListCommon();
			// buttonName carries the chosen state's Chinese label, e.g. "已作答" for Answered.
			commonProperty["buttonName"] = AnswerStateDic[mCurrentAnswerState];
			SensorsDataAPI.Track("coding_questionBank_Status_change", commonProperty);
		}

		private void TrackStartAnswer(string buttonName, ExamPaperData paperData)
		{
			// Paper-level events start from FillPaperCommonTrackInfo instead and add the clicked
			// button's label.
			var commonProperty = mAppProxy.FillPaperCommonTrackInfo(paperData);
			commonProperty["buttonName"] = buttonName;
			SensorsDataAPI.Track("coding_questionBank_unit_answerButton_click", commonProperty);
		}

		private void TrackAnalyzeClick(string buttonName, ExamPaperData paperData)
		{
			var commonProperty = mAppProxy.FillPaperCommonTrackInfo(paperData);
			commonProperty["buttonName"] = buttonName;
			SensorsDataAPI.Track("coding_questionBank_viewAnalysis_button_click", commonProperty);
		}
		#endregion
	}
}
