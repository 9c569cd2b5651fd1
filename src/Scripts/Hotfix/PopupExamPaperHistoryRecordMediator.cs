/*
 * Shows a full-screen popup that lists a user's past submissions of one exam paper next to the
 * answer detail of the selected submission. Both the list and the detail come from the app proxy.
 * OnRegister takes the paper data and the paper type, keeps the window hidden while loading, and
 * starts the list request through the shared loading popup. A successful list load fetches the
 * first record's detail and then reveals the window. Choosing another record, or retrying in the
 * detail panel, fetches that record's detail, and a serial counter lets only the latest response
 * fill the panel.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupExamPaperHistoryRecord.Exam")]
    public class PopupExamPaperHistoryRecordMediator : VeryMediator
    {
        public override string MediatorName => "PopupExamPaperHistoryRecordMediator";

        private PopupWindow Window => ViewComponent as PopupWindow;

        private GComponent mDetail;
        private GComponent mRecordList;

        private AppProxy mAppProxy;

        private int current = 1;
        private int pageSize = 100;

        private Controller mShowListController;

        private ExamPaperData mPaperData;

        private GGraph mMask;

        private ExamPaperSubmitRecordListInfo listInfo;

        ExamPaperSubmitRecordList mSubmitRecordList;
        ExamPaperSubmitDetail mSubmitRecordDetail;

        /// <summary>
        /// While this is loading, RefreshUI keeps the window invisible. RequestRecordListInfo
        /// switches it to normal only after a successful list load.
        /// </summary>
        private UIState mCurrentState = UIState.loading;

        private string mCurrentPaperType;

        /// <summary>
        /// True from registration until the first detail load succeeds. That load reports a
        /// popup-show event, and every later load reports a click event with the row position.
        /// </summary>
        private bool isEnterShow = false;

        /// <summary>
        /// Every detail request increments this before awaiting. A response whose serial no longer
        /// matches was overtaken by a later request and is dropped.
        /// </summary>
        private int mDetailRequestSerial = 0;

        public override void OnCreate()
        {
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mDetail = Window.contentPane.GetChild("Detail").asCom;
            mRecordList = Window.contentPane.GetChild("RecordList").asCom;
            mShowListController = Window.contentPane.GetController("show_list");

            mMask = Window.contentPane.GetChild("Mask").asGraph;

            // The list reports selections to OnSelectChange, and the detail panel's close and
            // question callbacks route back to this mediator.
            mSubmitRecordList = new ExamPaperSubmitRecordList(mRecordList, OnSelectChange);
            mSubmitRecordDetail = new ExamPaperSubmitDetail(mDetail, OnDetailClose, OnClickQuestion);

            listInfo = new ExamPaperSubmitRecordListInfo();
            Window.SetSize(GRoot.inst.width, GRoot.inst.height);

            // Clicking the mask outside the detail closes the whole popup, the same way the detail
            // close callback does.
            mMask.onClick.Set(() =>
            {
                OnDetailClose();
            });
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            base.OnRegister(args);

            // Expects args[0] as ExamPaperData and args[1] as the paper type string. With fewer
            // than two entries, registration fails with an exception.
            if (args == null || args.Length < 2)
            {
                throw new System.Exception("PopupExamPaperHistoryRecordMediator 参数不够");
            }

            this.mPaperData = (ExamPaperData)args[0];
            mCurrentPaperType = (string)args[1];
            mCurrentState = UIState.loading;
            // The selection is reset so RefreshUI falls back to the first record's id. RefreshUI
            // here only hides the window, because the state is still loading.
            mSubmitRecordList.ResetCurrentSelect();
            mSubmitRecordDetail.SetLoadingState(ExamPaperSubmitDetail.DetailLoadingState.Loading);
            isEnterShow = true;
            RefreshUI();
            RequestRecordListInfo();
            mSubmitRecordList.SetScollPosY(0);
        }

        private static readonly string[] notificationInterests = new string[]
        {
            "CMD_SUBMIT_RECORD_GET_NEW",
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "CMD_SUBMIT_RECORD_GET_NEW")
            {
                // These values are read before the async request starts.
                var subjectId = mPaperData.unitInfo.subjectId;
                var userId = mAppProxy.UserId;
                var unitId = mPaperData.unitInfo.unitId;
                System.Action action = async () =>
                {
                    var success = await listInfo.RequestNewRecordListInfo(userId, subjectId, unitId);
                    if (success)
                    {
                        RefreshUI();
                    }
                };

                // Reloads only when the server total is positive and fewer records are held than
                // it reports. For example, 4 loaded of 5 reloads, while 5 of 5 does nothing.
                if (listInfo.GetTotalCount() > 0 && listInfo.Count() < listInfo.GetTotalCount())
                {
                    action();
                }
            }
        }

        private async void RequestExamAnswerInfo(int id, int index)
        {
            // The request is wrapped so the detail panel can run it again as a retry. Each run
            // takes a fresh serial before it awaits the proxy.
            var requestAPI = new System.Action(async () =>
            {
                mSubmitRecordDetail.SetLoadingState(ExamPaperSubmitDetail.DetailLoadingState.Loading);
                var requestSerial = ++mDetailRequestSerial;
                var detailInfo = await mAppProxy.GetExamPaperAnswerInfo(id);
                // A newer selection or retry has started since this run began, so applying this
                // result would overwrite newer data.
                if (requestSerial != mDetailRequestSerial)
                {
                    return;
                }
                if (detailInfo == null)
                {
                    SendNotification("CMD_LOADING_COMMON_FAIL");
                    mSubmitRecordDetail.SetLoadingState(ExamPaperSubmitDetail.DetailLoadingState.Fail);
                }
                else
                {
                    SendNotification("CMD_LOADING_COMMON_SUCCESS");
                    mSubmitRecordDetail.SetData(detailInfo);
                    mSubmitRecordDetail.SetLoadingState(ExamPaperSubmitDetail.DetailLoadingState.Normal);

                    if (isEnterShow)
                    {
                        var prop = new Dictionary<string, object>();
                        FillAnswerRecordCommonData(detailInfo, prop);
                        mAppProxy.SendAnswerRecordPopupShowEvent(prop);
                    }
                    else
                    {
                        var prop = new Dictionary<string, object>();
                        FillAnswerRecordCommonData(detailInfo, prop);
                        // index is the 1-based row position from OnSelectChange, or 1 for the
                        // first record loaded with the list.
                        prop["index"] = index;
                        mAppProxy.SendAnswerRecordPopupClickEvent(prop);
                    }

                    isEnterShow = false;
                }
            });
            var closeAction = new System.Action(() =>
            {
            });
            // The retry is registered after a short delay, and the first request runs 100 ms
            // later.
            await FSTask.Delay(10);
            mSubmitRecordDetail.SetRetryRequest(requestAPI);
            await FSTask.Delay(100);
            requestAPI.Invoke();
        }

        void RefreshUI()
        {
            if (mCurrentState == UIState.loading)
            {
                Window.visible = false;
            }
            else
            {
                Window.visible = true;

                // Controller page 1 and background style 1 are used when there are two or more
                // records. A single record uses 0 for both.
                mShowListController.SetSelectedIndex((listInfo.Count() > 1) ? 1 : 0);
                
				mSubmitRecordDetail.SetBgStyle((listInfo.Count() > 1) ? 1 : 0);
				/*
				 * 接口异常处理
				 * 暂时隐藏
				 */
                if (listInfo.Count() == 0)
                {
                    // A list that is empty after loading closes the popup instead of showing an
                    // empty view.
                    Window.Hide();
                }
                else
                {
                    var select = mSubmitRecordList.GetCurrentSelect();
                    // Keeps the current selection when it is a positive id; otherwise the first
                    // record's id is selected.
                    mSubmitRecordList.SetData(listInfo, (select > 0) ? select : listInfo.list[0].id);

                    mSubmitRecordList.SetTitle(mPaperData.unitInfo.name);
                    mSubmitRecordList.SetBestScore(mPaperData.examPaperAnswerList.bestScore);
                }
            }
        }

        void OnSelectChange(int id, int index)
        {
            // Converts the list's 0-based index to the 1-based position used in analytics, so the
            // first row reports 1.
            RequestExamAnswerInfo(id, index + 1);
        }

        void OnDetailClose()
        {
            Window.Hide();
        }

        void OnClickQuestion(int id)
        {
        }

        void FillAnswerRecordCommonData(ExamAnswerInfo examAnswerInfo, Dictionary<string, object> prop)
        {
            // Popup type defaults to the no-programming label, with the score as accuracy. Papers
            // with only programming questions report accuracy -1. Papers mixing programming with
            // other questions take the "both" label and keep the score.
            prop["popupType"] = "无编程题";
            prop["accuracyRate"] = examAnswerInfo.score;
            if (examAnswerInfo.IsOnlyProgramming())
            {
                prop["popupType"] = "只有编程题";
                prop["accuracyRate"] = -1;
            }
            else if (examAnswerInfo.IsHasProgramming())
            {
                prop["popupType"] = "都有";
            }
            prop["total_number"] = listInfo.total;
            prop["subjectId"] = mPaperData.unitInfo.subjectId;
            prop["examPaperType"] = mCurrentPaperType;
            prop["unitId"] = mPaperData.unitInfo.unitId;
            prop["unit_content_type"] = mPaperData.unitInfo.unitContentType;
            prop["examPaperTypeTag"] = mPaperData.unitInfo.examPaperTypeTag;
            prop["difficultyStar"] = mPaperData.unitInfo.difficulty;
        }

        private async void RequestRecordListInfo()
        {
            // The request is passed, with a close action that hides this window, to the loading
            // popup so it can retry or close. The mediator then runs the first attempt itself
            // after 100 ms.
            var requestAPI = new System.Action(async () =>
            {
                var subjectId = mPaperData.unitInfo.subjectId;
                var userId = mAppProxy.UserId;
                var unitId = mPaperData.unitInfo.unitId;
                var suc = await listInfo.RequestNewRecordListInfo(userId, subjectId, unitId);
                if (!suc)
                {
                    SendNotification("CMD_LOADING_COMMON_FAIL");
                }
                else
                {
                    if (listInfo.list.Count > 0)
                    {
                        // Detail for the first record is requested with position 1 before the list
                        // is drawn. That request completes on its own, separately from the
                        // RefreshUI call below.
                        RequestExamAnswerInfo(listInfo.list[0].id, 1);
                    }
                    SendNotification("CMD_LOADING_COMMON_SUCCESS");
                    mCurrentState = UIState.normal;
                    RefreshUI();
                }
            });
            var closeAction = new System.Action(() =>
            {
                Window.Hide();
            });
            await FSTask.Delay(10);
            Facade.ShowWindowAsync("PopupLoadingCommon.Exam", new object[] { requestAPI, closeAction }, false);
            await FSTask.Delay(100);
            requestAPI.Invoke();
        }

        public override void OnRemove()
        {
            base.OnRemove();

            // Clearing the cached records makes the next registration load the list from scratch.
            listInfo.Clear();
        }

        protected enum UIState
        {
            loading = 0,
            normal = 1,
        }
    }
}
