/*
 * Runs a custom question as a behavior-tree action. On its first tick it hands the question to the
 * player's learning proxy and shows the template's UI. It then reports RUNNING until a proxy
 * callback leaves the question and sets SUCCESS or FAILURE.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.Utilities.Async;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player
{
    public class CustomQuestionRenderAction
    {

    }

    public class CustomQuestionDefaultRenderAction : StageElementAction
    {

        private readonly Question _question;

        private IPlayer _player;

        /// <summary>
        /// Passed to the template's SetErrorCount each time the action starts.
        /// </summary>
        protected int _errorCount;

        public CustomQuestionDefaultRenderAction(Question question, string name, IPlayer player, int errorCount) : base(name)
        {
            _question = question;
            _player = player;
            _errorCount = errorCount;
        }


        /// <summary>
        /// Only the INIT tick does work. Every later tick returns _tmpstatus, which only the two
        /// callbacks change. If a callback fires during OnEnterQuestion, the first tick already
        /// returns the final status.
        /// </summary>
        protected override BTNodeStatus OnExecute()
        {
            if (_tmpstatus == BTNodeStatus.INIT)
            {
                _question.IsSkip = false;
                _tmpstatus = BTNodeStatus.RUNNING;
                _player.GetLearningProxy().OnEnterQuestion(_question, () => {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.SUCCESS;
                }, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.FAILURE;
                });
                
                (_question.template as CustomQuestionTemplate).SetErrorCount(_errorCount);
                (_question.template as CustomQuestionTemplate)?.ShowQuestionUI();
                return _tmpstatus;
            }
            else
                return _tmpstatus;
        }
    }
}
