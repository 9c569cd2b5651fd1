/*
 * Behavior-tree action that runs a whole examination of several questions as one node. On the
 * first tick it registers success and failure callbacks with the learning proxy, prepares each
 * program-reading question and opens a popup. Later ticks only return the status that those
 * callbacks set. The node stays Running until a callback fires, and each callback leaves the
 * multi-question level before it sets Success or Failure.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class OneQMultiAnsAction : StageElementAction
    {
        private const string TAG = "OneQMultiAnsAction";

        private readonly Examination _exam;
        private IPlayer _player;
        private int _errorCount;

        public OneQMultiAnsAction(Examination exam, IPlayer player, int errorCount) : base("OneQMultiAns")
        {
            _exam = exam;
            _player = player;
            _errorCount = errorCount;
        }

        protected override BTNodeStatus OnExecute()
        {
            // Setup runs only while the status is still Invalid, so a node that is Running or
            // finished just reports its status.
            if (_tmpstatus == BTNodeStatus.Invalid)
            {
                _tmpstatus = BTNodeStatus.Running;
                _player.GetLearningProxy().OnEnterMultiQLevel(_exam, _exam.questions, () =>
                {
                    _player.GetLearningProxy().OnLeaveMultiQLevel();
                    _tmpstatus = BTNodeStatus.Success;
                }, () =>
                {
                    _player.GetLearningProxy().OnLeaveMultiQLevel();
                    _tmpstatus = BTNodeStatus.Failure;
                });

                if (_exam.questions.Length > 0)
                {
                    for (var i = 0; i < _exam.questions.Length; i++)
                    {
                        var q = _exam.questions[i];
                        if (q.template is ProgramReadingTemplate pr)
                        {
                            // Setting the limit to int.MaxValue means no number of wrong answers
                            // ends a question within this set.
                            pr.maxErrorCount = int.MaxValue;
                            pr.calculusName = q.name;
                            var sourceObject = _player.Course.currentScene.FindObject(_exam.SourceId);
                            if (sourceObject != null)
                            {
                                // The name becomes the source object's name plus the 1-based index
                                // in full-width parentheses, so the second question of "Loop"
                                // becomes "Loop（2）".
                                pr.calculusName = sourceObject.name + "（" + (i + 1)+ "）";
                            }
                        }
                    }
                }

                // Only the first question's template type decides which popup opens for the whole
                // set.
                if (_exam.questions.Length > 0 && _exam.questions[0].template is ProgramReadingTemplate)
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupProgramReading.Morton", new object[] { true }, true);
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupQuestion.Morton", new object[] { int.MaxValue, "OLD", true }, false);
                }
            }

            return _tmpstatus;
        }
    }
}
