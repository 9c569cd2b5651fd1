using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>The learning page's selection: opens the Python learning list.</summary>
    public class SelecteLearningProxy : VeryProxy
    {
        public const string NAME = "SelecteLearningProxy";
        public const string EVENT_SHOW_PYTHON_LEARNING = "EVENT_SHOW_PYTHON_LEARNING";

        public SelecteLearningProxy() : base(NAME)
        {
        }

        public FSTask ShowPythonLearning()
        {
            SendNotification(EVENT_SHOW_PYTHON_LEARNING);
            return FSTask.CompletedTask;
        }
    }
}
