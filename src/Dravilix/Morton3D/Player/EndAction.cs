/*
 * Behavior-tree action that closes a learning activity. It reports an End event for the action
 * object, or a TemporaryEnd event when built with temporaryReport, then clears the proxy's current
 * object and tracks the exit. In a choice-question scene, a ChoiceQuestion end carrying the
 * current scene's event data is sent first. For calculus boards it also saves exam results to the
 * gold model when the unit earns gold rewards and the course is not in a share node.
 */
using Scripts.Hotfix;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class EndAction : LearningAction
    {
        private readonly IActionObject _obj;
        private readonly bool _temporaryReport;
        /// <summary>
        /// Passed through to ChangeActionObject when the current object is cleared.
        /// </summary>
        private readonly bool _resetBack;
        public EndAction(IPlayer player, IActionObject obj, bool temporaryReport = false, bool resetBack = false) : base(player)
        {
            _obj = obj;
            name = "end_" + obj.SourceType.ToString();
            _temporaryReport = temporaryReport;
            _resetBack = resetBack;
        }

        protected override BTNodeStatus OnExecute()
        {
            var isCalculusBoard = _obj.SourceType == EventBuilder.MortonObjectType.CalculusBoard;
            if (isCalculusBoard)
            {
                UnityEngine.Debug.LogFormat("jdoe--- send calculus board end {0} in end action",
                    _temporaryReport ? EventBuilder.EventType.TemporaryEnd.ToString() : EventBuilder.EventType.End.ToString());
            }
            // Fetched once; each later proxy call is null-conditional or guarded, so with no proxy
            // nothing is reported, tracked or saved.
            ILearningProxy learningProxy = player.GetLearningProxy();
            if (player.Course.currentScene.subPageType == "选择投票")
            {
                learningProxy?.ReportLearningEvent(
                    EventBuilder.BuildEventJson(_temporaryReport ? EventBuilder.EventType.TemporaryEnd : EventBuilder.EventType.End,
                        EventBuilder.MortonObjectType.ChoiceQuestion,
                        _obj.SourceId,
                        EventBuilder.MortonObjectType.Scene,
                        _obj.SourceId,
                        player.Course.GetScene(player.CurrentSceneId)?.GetEventData()
                        ));
            }
            
            // A temporary end sends GetSnapshot, with state 4 for calculus boards and 0 otherwise,
            // while a final end sends GetEventData.
            learningProxy?.ReportLearningEvent(
                EventBuilder.BuildEventJson(_temporaryReport ? EventBuilder.EventType.TemporaryEnd : EventBuilder.EventType.End,
                    _obj.SourceType,
                    _obj.SourceId,
                    _obj.ParentType,
                    _obj.ParentId,
                    _temporaryReport ? _obj.GetSnapshot(isCalculusBoard ? 4 : 0) : _obj.GetEventData()
                ));
            
            // The current object is cleared after both reports, whereas BeginAction sets it before
            // reporting.
            learningProxy?.ChangeActionObject(null, _resetBack);
            // Scenes are tracked with -1 in place of a source id.
            learningProxy?.TrackEvent(
                _obj.SourceType == EventBuilder.MortonObjectType.Scene ? -1 : _obj.SourceIdRaw,
                _obj.SourceType.ToString(),
                isEnter: false);

            // Exam results are keyed by the proxy's chapter and node, and the action object is
            // passed on as an Examination.
            if (isCalculusBoard && learningProxy != null)
            {
                var lessonProxy = VeryFacade.Instance.RetrieveProxy(nameof(LessonProxy)) as LessonProxy;
                var appProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
                var courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(Scripts.Hotfix.Proxies.CourseProxy)) as Scripts.Hotfix.Proxies.CourseProxy;
                if (lessonProxy.IsGoldRewardUnit(appProxy.GetLearningUnit()?.lessonLevelUnitData) && !courseProxy.IsInShareNode())
                {
                    var goldProxy = VeryFacade.Instance.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
                    GoldModel model = goldProxy.model;
                    model.SetExaminationQuestionResults(learningProxy.ChapterId, learningProxy.CurrentNodeId, _obj as Examination);
                    model.SaveExamCache();
                }
            }
            return base.OnExecute();
        }
    }
}
