/*
 * A behaviour-tree action that runs a scratch exam as a small state machine advanced one step per
 * OnExecute tick. The first tick starts FillDraft, which asynchronously loads the last saved draft
 * and restores time counters and per-question progress. When that finishes it sets DraftReady, and
 * the next tick opens the exam through the learning proxy and shows the exam popup. The proxy's
 * completion callback stores the result counts, saves a snapshot draft and marks the exam Finish
 * or Abort. The following tick turns Finish into SUCCESS and Abort into FAILED. OnReset returns
 * the state to Invalid so the whole sequence can run again.
 */
using System;
using LitJson;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    public class ScratchExamAction : StageElementAction
    {
        /// <summary>
        /// Invalid -&gt; FillDraft -&gt; DraftReady -&gt; Doing -&gt; Finish or Abort -&gt; End.
        /// FillDraft and Doing wait for async work, and the tick code only moves the state forward.
        /// </summary>
        private enum ExamStatus
        {
            Invalid,
            FillDraft,
            DraftReady,
            Doing,
            Finish,
            Abort,
            End
        }

        private const string TAG = nameof(ScratchExamAction);

        private readonly Examination _exam;
        private IPlayer _player;
        private TreasureBoxData curExamTreasureBoxData;

        private ExamStatus status;

        public ScratchExamAction(Examination exam, IPlayer player) : base("ScratchExam")
        {
            _exam = exam;
            _player = player;
            status = ExamStatus.Invalid;
        }

        protected override void OnReset()
        {
            base.OnReset();

            status = ExamStatus.Invalid;
        }

        protected override BTNodeStatus OnExecute()
        {
            // 0 如果填答案
            if (status == ExamStatus.Invalid)
            {
                status = ExamStatus.FillDraft;
                FillDraft();
                return BTNodeStatus.RUNNING;
            }

            // Keeps reporting RUNNING until the async FillDraft sets DraftReady.
            if (status == ExamStatus.FillDraft) return BTNodeStatus.RUNNING;

            if (status == ExamStatus.DraftReady)
            {
                status = ExamStatus.Doing;
                // The callback runs when the exam closes. It saves a draft snapshot after copying
                // in the right, wrong and score values, so the saved draft reflects the result
                // both for a finished exam and for an abandoned one.
                _player.GetLearningProxy().OnEnterScratchExam(_exam, _exam.questions, (stat) =>
                {
                    _player.GetLearningProxy().OnLeaveScratchExam();
                    _exam.examRightNum = stat.rightNum;
                    _exam.examWrongNum = stat.wrongNum;
                    _exam.examScore = stat.score;
                    _player.GetLearningProxy().SaveDraft(_exam.SourceId, _exam.GetSnapshot());
                    if (stat.finished)
                    {
                        Debug.LogFormat("{0} scratch exam finish !", TAG);
                        status = ExamStatus.Finish;
                    }
                    else
                    {
                        SendQuitLearningEvent(stat.shownResult);
                        status = ExamStatus.Abort;
                    }
                });

                // Passes a one-element treasure-box array when curExamTreasureBoxData is set, and
                // null otherwise.
                VeryFacade.Instance.ShowWindowAsync("PopupExam.Morton", curExamTreasureBoxData != null ? new[] { curExamTreasureBoxData } : null);
                return BTNodeStatus.RUNNING;
            }


            if (status == ExamStatus.Doing) return BTNodeStatus.RUNNING;

            if (status == ExamStatus.Finish)
            {
                // SUCCESS or FAILED is returned only once; after End, every later tick falls
                // through to the final RUNNING until OnReset.
                status = ExamStatus.End;
                return BTNodeStatus.SUCCESS;
            }

            if (status == ExamStatus.Abort)
            {
                status = ExamStatus.End;
                return BTNodeStatus.FAILED;
            }

            return BTNodeStatus.RUNNING;
        }


        /// <summary>
        /// This is async void, so OnExecute does not wait for it; the status field is the only
        /// signal back. The modal wait stays up until the draft is handled. DraftReady is set even
        /// when the draft is missing or fails to parse, in which case the exam starts without
        /// restored progress.
        /// </summary>
        private async void FillDraft()
        {
            UIModule.ShowModalWait();
            var draftList = await _player.GetLearningProxy().GetDraft(_exam.SourceId, true);
            if (WebAPI.IsTesting)
            {
                if (draftList != null)
                {
                    Debug.Log("draft: " + draftList.ToJson());
                }
                else
                {
                    Debug.Log("draft is null");
                }
            }
            JsonData draftData = null;
            try
            {
                if (draftList != null && draftList.IsArray && draftList.Count > 0)
                {
                    // Only the last entry of the draft array is used, and its "contentJson" string
                    // is parsed as JSON.
                    var draft = draftList[draftList.Count - 1];
                    if (draft != null && draft.ContainsKey("contentJson"))
                    {
                        draftData = JsonMapper.ToObject((string)draft["contentJson"]);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
            }

            if (draftData != null)
            {
                try
                {
                    //恢复游戏进度
                    if (draftData.ContainsKey("costSecIncludePast"))
                    {
                        _exam.CostSecIncludePast = (int)draftData["costSecIncludePast"];
                    }

                    if (draftData.ContainsKey("costSecLastFinish"))
                    {
                        _exam.CostSecLastFinish = (int)draftData["costSecLastFinish"];
                    }

                    if (draftData.ContainsKey("questionList"))
                    {
                        var qList = draftData["questionList"];
                        // Each saved question is matched to an exam question by id. Saved entries
                        // with no matching id are skipped.
                        foreach (JsonData draftInfo in qList)
                        {
                            var questionId = (int)draftInfo["id"];
                            foreach (Question examQuestion in _exam.questions)
                            {
                                if (examQuestion.id == questionId)
                                {
                                    examQuestion.ParseDraftData(draftInfo);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                }
            }

            UIModule.CloseModalWait();
            status = ExamStatus.DraftReady;
        }

        private void SendQuitLearningEvent(bool hasShowResult)
        {
            // Reports EndExam when the result was shown and Exit otherwise. The snapshot argument
            // is 4 in the first case and 0 in the second.
            _player.GetLearningProxy()?.ReportLearningEvent(
                EventBuilder.BuildEventJson(hasShowResult ? EventBuilder.EventType.EndExam : EventBuilder.EventType.Exit,
                    _exam.SourceType, _exam.SourceId, _exam.ParentType, _exam.ParentId, _exam.GetSnapshot(hasShowResult?4:0)));
            _player.GetLearningProxy()?.TrackEvent(_exam.SourceId, _exam.SourceType.ToString(), false, true);
        }
    }
}
