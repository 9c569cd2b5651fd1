/*
 * Behavior-tree action that marks the start of a learning activity. After an optional gate check,
 * it stamps the action object's start times, makes it the proxy's current object and reports a
 * Begin event with its business key. Non-scene objects are also tracked as entered. When the
 * scene's sub-page type matches one of two values, a second Begin event is sent with the object as
 * parent.
 */
using System;
using LitJson;
using Scripts.Hotfix;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class BeginAction : LearningAction
    {
        private readonly IActionObject _obj;
        private Func<bool> _conditionFunc;
        
        /// <summary>
        /// conditionFunc is optional; when it is null the begin always goes ahead.
        /// </summary>
        public BeginAction(IPlayer player, IActionObject obj, Func<bool> conditionFunc = null) : base(player)
        {
            _obj = obj;
            name = "begin_" + obj.SourceType.ToString();
            _conditionFunc = conditionFunc;
        }

        protected override BTNodeStatus OnExecute()
        {
            // A false condition returns before any timestamp, proxy change or report, so the
            // proxy's current object stays as it was.
            if (_conditionFunc != null && !_conditionFunc())
            {
                return BTNodeStatus.Failure;
            }
            
            _obj.StartTimeActivity = TimeUtil.GetActiveTimeSecond();
            _obj.StartTimestamp = TimeUtil.GetTimestampMillisecond();
            player.GetLearningProxy()?.ChangeActionObject(_obj);
            JsonData businessKey = new JsonData()
            {
                ["businessKey"] = _obj.BusinessKey
            };

            player.GetLearningProxy()?.ReportLearningEvent(
                EventBuilder.BuildEventJson(EventBuilder.EventType.Begin,
                    _obj.SourceType,
                    _obj.SourceId,
                    _obj.ParentType,
                    _obj.ParentId, businessKey));
            
            // Scenes are skipped here; EndAction tracks a scene's exit with -1 in place of an id.
            if (_obj.SourceType != EventBuilder.MortonObjectType.Scene)
            {
                player.GetLearningProxy()?.TrackEvent(_obj.SourceIdRaw, _obj.SourceType.ToString(), true);
            }

            var subPageType = player.Course.currentScene.subPageType;
            bool isSpecialScene = (subPageType == "选择投票") || (subPageType == "视频上台");
            if (isSpecialScene)
            {
                // The first value maps to ChoiceQuestion and the other to UserAddVideo; the object
                // becomes the parent, and SourceId serves as both source and parent id.
                var reportType = subPageType == "选择投票" ? EventBuilder.MortonObjectType.ChoiceQuestion : EventBuilder.MortonObjectType.UserAddVideo;
                player.GetLearningProxy()?.ReportLearningEvent(
                    EventBuilder.BuildEventJson(EventBuilder.EventType.Begin,
                        reportType,
                        _obj.SourceId,
                        _obj.SourceType,
                        _obj.SourceId, new JsonData() { ["businessKey"] = _obj.BusinessKey }));
            }
            return base.OnExecute();
        }
    }
}
