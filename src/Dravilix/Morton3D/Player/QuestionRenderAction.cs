/*
 * Behaviour-tree action that shows a question. On its first tick it registers the question with
 * the learning proxy, whose success or failure callback leaves the question and ends the action.
 * It then opens the question popup with the error count and the completion template's keyboard
 * skin, or "OLD" for other templates. Later ticks return Running until a callback fires.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
    public class QuestionRenderAction : StageElementAction
    {
        protected readonly Question _question;
        protected IPlayer _player;
        protected int _errorCount;

        public QuestionRenderAction(Question question, int errorCount, string name, IPlayer player) : base(name)
        {
            this._question = question;
            this._player = player;
            this._errorCount = errorCount;
        }

        protected override BTNodeStatus OnExecute()
        {
            // Running is set before OnEnterQuestion, so a callback that fires at once still ends
            // with Success or Failure.
            if (_tmpstatus == BTNodeStatus.Ready)
            {
                this._tmpstatus = BTNodeStatus.Running;
                this._player.GetLearningProxy().OnEnterQuestion(this._question, () =>
                {
                    this._player.GetLearningProxy().OnLeaveQuestion();
                    this._tmpstatus = BTNodeStatus.Success;
                }, () =>
                {
                    this._player.GetLearningProxy().OnLeaveQuestion();
                    this._tmpstatus = BTNodeStatus.Failure;
                });
                var template = _question.template as CompletionQuestionTemplate;
                if (template != null)
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupQuestion.Morton", new object[] { _errorCount,
                        template.keyBoardSkin }, false);
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupQuestion.Morton", new object[] { _errorCount,
                        "OLD" }, false);
                }
            }

            return _tmpstatus;
        }
    }
}
