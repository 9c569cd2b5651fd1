/*
 * Shows one line of dialogue in the stage's shared dialogue UI and waits for it to finish. The
 * first tick starts the dialogue and marks the action pending. Each later tick returns Running
 * until the dialogue reports completion, then clears the flag and succeeds. OnReset forces the
 * dialogue to complete, so a reset tree leaves no line open.
 */
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class SayAction : ActionNode
    {
        private readonly string mWho;
        private readonly string mContent;
        private readonly string mIcon;
        private readonly int mIconPos;
        private readonly string mVoice;
        private bool mIsPending;
        private int mDialogueId;  //编剧设置的对话ID
        private bool mMasking;    //遮罩
        private bool mIsLast;     //是否是一个分支中最后一句话
        public SayAction(string who, string content, string icon, int iconPos, string voice, int dialogueId, bool mask, bool last)
        {
            name = "Say " + who;
            mWho = who;
            mContent = content;
            mIcon = icon;
            mIconPos = iconPos;
            mIsPending = false;
            mVoice = voice;
            mDialogueId = dialogueId;
            mMasking = mask;
            mIsLast = last;
        }

        protected override void OnReset()
        {
            mIsPending = false;
            AVGStage stage = AVGStage.Instance;
            DialogueUI dialogue = stage.dialogue;
            dialogue.Complete(true);
        }
        protected override BTNodeStatus OnExecute()
        {
            AVGStage stage = AVGStage.Instance;
            var dialogue = stage.dialogue;
            if (mIsPending)
            {
                if (dialogue.IsCompleted)
                {
                    mIsPending = false;
                    return BTNodeStatus.Succeeded;
                }

                return BTNodeStatus.Running;
            }

            dialogue.Start(mWho, mContent, mIcon, mIconPos, mVoice, mDialogueId, mMasking, mIsLast);
            mIsPending = true;

            // Returns Running even if the dialogue completes at once, because completion is
            // checked only on the next tick.
            return BTNodeStatus.Running;
        }
    }
}
