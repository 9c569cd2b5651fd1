/*
 * Runs the transition element's fade-out as a behavior-tree action. The first tick asks the stage
 * to prepare the transition texture for the given context, adds the element and starts the fade;
 * later ticks return Running until the fade's callback sets Succeeded. With senseOver set, the
 * fade is skipped when the course has no next chapter and its next node is the end.
 */
using Cysharp.Threading.Tasks;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Runtime
{
    public class FadeOutAction : StageElementAction
    {
        private object _captureContext;
        private float _delay;
        public bool senseOver;

        public FadeOutAction(object context, float duration = 0.5f, float delay = 0) :
            base(TransitionElement.Name)
        {
            _duration = duration;
            _captureContext = context;
            _delay = delay;
        }

        protected override BTNodeStatus OnExecute()
        {
            if( senseOver )
            {
                // Any exception from these lookups is only logged, and the normal fade-out
                // follows.
                try
                {
                    var courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
                    var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
                    var unitItemDetailInfo = appProxy.GetLearningUnit()?.detailInfo;
                    var chapter = unitItemDetailInfo?.GetNextChapter(courseProxy.LearningProxy.ChapterId);
                    // Both must hold: no chapter after the current one and a next node of type
                    // End.
                    if( chapter == null && courseProxy.Player.nextNode?.nodeType == Player.Config.CourseNode.Type.End )
                    {
                        return BTNodeStatus.Succeeded;
                    }
                }
                catch( Exception e )
                {
                    HotLog.Debug( $"{TransitionElement.TAG}FadeOutAction error={e}" );
                }
            }
            var stage = AVGStage.Instance;
            if (stage.GetElement(_elementName, false) is TransitionElement element)
            {
                if (_tmpstatus == BTNodeStatus.Ready)
                {
                    _tmpstatus = BTNodeStatus.Running;

                    // Done only on the first tick, so the texture is prepared once per run and
                    // before the element is shown.
                    AVGStage.Instance.PrepareTexture4Transition(_captureContext);

                    element.AddToStage();
                    element.FadeOut(_duration, () => { _tmpstatus = BTNodeStatus.Succeeded; }, _delay);
                }

                return _tmpstatus;
            }

            // Without a transition element the action succeeds at once.
            return BTNodeStatus.Succeeded;
        }
    }
}
