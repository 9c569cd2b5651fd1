namespace Scripts.Hotfix
{
    /// <summary>A submitted code project: <see cref="inputs"/> names its archive (a path, or JSON with "LocalFilePath").</summary>
    public class NewQuestionSubmitProject
    {
        public string inputs;
    }
}
