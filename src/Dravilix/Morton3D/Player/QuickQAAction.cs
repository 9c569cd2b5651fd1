/*
 * Behaviour-tree action that runs the quick Q&A for an examination. On its first tick it marks
 * itself running, registers success and failure callbacks with the learning proxy and opens the
 * popup window. Later ticks just report the status those callbacks set.
 */
using FairyGUI;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player
{
public class QuickQAAction : StageElementAction
{
    private const string TAG = "QuickQAAction";
    private readonly Examination _exam;
    
    private IPlayer _player;
    public QuickQAAction(Examination exam, IPlayer player) : base("QuickQA") {
      _exam = exam;
        _player = player;
    }
    
    protected override BTNodeStatus OnExecute()
    {
        // Only the Ready state starts the session, so repeated ticks while Running neither
        // register callbacks nor open the window again.
        if(_tmpstatus == BTNodeStatus.Ready)
        {
            _tmpstatus = BTNodeStatus.Running;

            _player.GetLearningProxy().OnEnterQuickQA(this._exam, _exam.questions, () =>
            {
                _player.GetLearningProxy().OnLeaveQuickQA();
                _tmpstatus = BTNodeStatus.Success;

            }, () =>
            {
                _player.GetLearningProxy().OnLeaveQuickQA();
                _tmpstatus = BTNodeStatus.Failure;

            });

            VeryFacade.Instance.ShowWindowAsync("PopupQuickQA.FindError");
        }
        return _tmpstatus;
    }
}
}
