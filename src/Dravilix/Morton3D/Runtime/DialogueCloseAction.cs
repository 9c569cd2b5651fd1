/*
 * Behavior-tree action that completes the shared stage dialogue for the dialogue id given at
 * construction, succeeding in one tick with nothing to reset.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class DialogueCloseAction : ActionNode
    {
        private int mDialogueId;  //编剧设置的对话ID
        public DialogueCloseAction(int dialogueId)
        {
            mDialogueId = dialogueId;
        }

        protected override void OnReset()
        {
            
        }

        protected override BTNodeStatus OnExecute()
        {
            AVGStage stage = AVGStage.Instance;
            var dialogue = stage.dialogue;
            dialogue.CompleteWithId(mDialogueId);
            return BTNodeStatus.Succeeded;
        }
    }
}
