/*
 * Prepares an exam paper's course content before the exam starts. It reads the paper and an
 * optional question id to jump to, fetches the unit detail, stores it on the app proxy as the
 * current learning unit, and points the player's resource path at the paper's course folder. A
 * CourseRequestTask then decides whether files must be downloaded: a task already running for the
 * unit is reused, a failed prepare stops, and a no-download result enters the paper at once.
 * Otherwise a download popup runs, and only a completed result enters the paper. EnterExamPaper
 * starts the exam directly in analysis mode or shows a continue dialog.
 */
using Dravilix.Morton3D.Player;
using PureMVC.Interfaces;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class DownloadExamMortonCommand : VeryCommand
    {
        /// <summary>
        /// Both fields are set in ExecuteAsync and read later by EnterExamPaper, so each execution
        /// overwrites the previous values.
        /// </summary>
        AppProxy appProxy;
        ExamPaperData paperData;

        private const string TAG = "[DownloadExamMortonCommand]";

        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        async private void ExecuteAsync(INotification notification)
        {
            Log.Info("[ExamPaper] DownloadExamMortonCommand ExecuteAsync");
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Reset to -1 so a jump target from an earlier run does not carry over when the body
            // has only the paper element.
            appProxy.navigateExamQuestionId = -1;
            object[] args = (object[])notification.Body;
            paperData = (ExamPaperData)args[0];
            if (args.Length > 1)
            {
                // 如果传入了跳转题目
                appProxy.navigateExamQuestionId = (int)args[1];
            }
            var unitCfg = paperData.unitItemMorton;
            try
            {
                var detailInfo = await appProxy.GetExamUnitItemDetail(unitCfg.subjectId, unitCfg.unitId, unitCfg.categoryId);
                // A null detail shows a hint and stops; the finally block still closes any modal
                // wait.
                if (detailInfo == null)
                {
                    Facade.ShowHint(I18NEx.Str("NoUnitDetailData"), false);
                    return;
                }
                AppProxy.CompressTextureSpecialProcess(detailInfo);
                // Both ids come from the first chapter, and the course id then names the resource
                // folder set below.
                paperData.courseId = detailInfo.GetChapters()[0].arrangementId;
                paperData.chapterId = detailInfo.GetChapters()[0].id;
                unitCfg.detailInfo = detailInfo;

                appProxy.SetLearningSubjectId(unitCfg.subjectId);
                appProxy.SetLearningUnitId(unitCfg.unitId);
                appProxy.SetLearningUnit(unitCfg);
                appProxy.SetLearningUnitDetailItem(detailInfo);

                // 上传设备信息
                appProxy.UploadDeviceInfo(unitCfg.unitId);

                // Example: a course id of 42 gives the resource path course/42/.
                Dravilix.Morton3D.Player.Config.OnlineRes.S_ResourcePath = string.Format("course/{0}/", paperData.courseId);

                // 预处理 step1 精简检查
                var courseTask = new CourseRequestTask(unitCfg);
                CourseRequestTask task;
                // 如果正在运行，则使用正在运行的task，避免重复请求
                if (CourseRequestTaskQueue.Instance.IsRunning(courseTask, out task))
                {
                    courseTask = task;
                }
                else
                {
                    // 准备文件列表
                    var result = await courseTask.Prepare(false);
                    // A failed prepare returns without a hint or popup; a no-download result skips
                    // the queue and the popup and enters the paper directly.
                    if (result == CourseRequestTask.PrepareResult.Failed)
                    {
                        return;
                    }
                    else if (result == CourseRequestTask.PrepareResult.NoDownload)
                    {
                        EnterExamPaper();
                        return;
                    }
                    // 强制下载
                    courseTask = CourseRequestTaskQueue.Instance.Add(courseTask, true);
                }
                // The task was already added or found running by this point, so while the
                // eye-protection screen shows, the download stays queued, but no popup opens and
                // the paper is not entered.
                if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Show)
                {
                    return;
                }
                UniversalEventTrack.TrackCodingLearningClassCardDownloadBegin(unitCfg);
                // The modal wait covers the script update check and is closed before the popup; if
                // the check throws, the finally block closes it too.
                UIModule.ShowModalWait();
                await PythonSoftUtil.CheckJsCodeUpdate();
                UIModule.CloseModalWait();
                // 唤出下载提示界面
                float tt = Time.time;
                // tt is taken just before the popup opens, so the result event reports the time
                // spent in the popup in Time.time seconds; only a PopupComplete result enters the
                // paper.
                var windowResult = await Facade.ShowWindowAsync("PopupDownloadMortonUnitView.Universal", new object[] { unitCfg, courseTask }, true);

                UniversalEventTrack.TrackCodingLearningClassCardDownloadResult(unitCfg, windowResult == (int)PopupDownloadMortonUnitView.E_ResultCode.PopupComplete, Time.time - tt);
                if (windowResult == (int)PopupDownloadMortonUnitView.E_ResultCode.PopupComplete)
                {
                    // 进入这一关
                    EnterExamPaper();
                }
            }
            catch (Exception e)
            {
                // Only NetworkException is rethrown; any other exception is dropped without
                // logging. Because the method is async void, a rethrown exception does not reach
                // Execute's caller.
                if (e is NetworkException)
                {
                    throw e;
                }
            }
            finally
            {
                UIModule.CloseModalWait();
            }
        }

        /// <summary>
        /// Depends on appProxy and paperData set by ExecuteAsync.
        /// </summary>
        void EnterExamPaper()
        {
            Log.Info($"[ExamPaper] DownloadExamMortonCommand EnterExamPaper:appProxy.isExamAnalyzeMode={appProxy.isExamAnalyzeMode}");
            bool isContinueAnswer = appProxy.IsBtnContinue(paperData);
            // The continue flag is computed in both modes but only passed to the continue-exam
            // dialog, and that window call is not awaited.
            if (appProxy.isExamAnalyzeMode)
            {
                // 解析模式，直接进入考试
                Facade.SendNotification("CMD_ENTER_EXAM_MORTON", paperData);
            }
            else
            {
                // 作答模式，弹出弹框显示
                Facade.ShowWindowAsync("PopupContinueExam.Exam", new object[] { paperData, isContinueAnswer });
            }
        }
    }
}
