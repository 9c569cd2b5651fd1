namespace Scripts.Hotfix
{
    /// <summary>What a code IDE reads and records while the learner works: the learning model and the app.</summary>
    public class CodeLearningRepo
    {
        public CodeLearningModel LearningModel { get; }
        public AppProxy AppProxy { get; }

        public CodeLearningRepo(AppProxy appProxy, CodeLearningModel learningModel = null)
        {
            AppProxy = appProxy;
            LearningModel = learningModel ?? new CodeLearningModel();
        }
    }
}
