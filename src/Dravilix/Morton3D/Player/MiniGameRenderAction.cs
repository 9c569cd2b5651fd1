using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// The course step that plays a mini-game question: on its first tick it enters the question
    /// and shows the game; it then runs until the learner leaves the question, completed or
    /// cancelled.
    /// </summary>
    public class MiniGameRenderAction : StageElementAction
    {
        protected readonly Question _question;
        protected readonly IPlayer _player;
        protected readonly int _errorCount;

        public MiniGameRenderAction(Question question, string name, IPlayer player, int errorCount) : base(name)
        {
            _question = question;
            _player = player;
            _errorCount = errorCount;
        }

        protected override BTNodeStatus OnExecute()
        {
            if (_tmpstatus == BTNodeStatus.Idle)
            {
                _question.IsSkip = false;
                _tmpstatus = BTNodeStatus.Running;
                _player.GetLearningProxy().OnEnterQuestion(_question, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Completed;
                }, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = BTNodeStatus.Canceled;
                });
                if (_question.template is MiniGameTemplate game)
                {
                    game.ShowQuestionUI();
                }
            }
            return _tmpstatus;
        }
    }
}
