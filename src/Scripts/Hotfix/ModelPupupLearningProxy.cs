using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>The learning state of a model popup: saves the C++ IDE's cached answer.</summary>
    public class ModelPupupLearningProxy
    {
        public const string EVENT_SAVE_CACHED_ANSWER_CPP_IDE = "EVENT_SAVE_CACHED_ANSWER_CPP_IDE";

        public FSTask SaveCachedAnswerCppIde()
        {
            VeryFacade.Instance.SendNotification(EVENT_SAVE_CACHED_ANSWER_CPP_IDE);
            return FSTask.CompletedTask;
        }
    }
}
