namespace Scripts.Hotfix
{
    /// <summary>The answer being recorded in the IDE: which question of the unit it answers.</summary>
    public class RecordAnswerInfo
    {
        public UnitQuestionInfo unitQuestion = new UnitQuestionInfo();

        /// <summary>What the recorded project holds (Python alone, or with Scratch in the cloud).</summary>
        public PythonIDEMode contentAnalysisResult = PythonIDEMode.PythonOnly;

        /// <summary>Set when the recorded answer could not be read back whole.</summary>
        public bool hasError;

        /// <summary>The local file of the recorded answer's details (its mission text).</summary>
        public string detailedPath = string.Empty;

        /// <summary>Whether the recorded answer could not be read back whole.</summary>
        public bool IsRecordAnswerHasError()
        {
            return hasError;
        }
    }

    /// <summary>A question of the unit, by id.</summary>
    public class UnitQuestionInfo
    {
        public long questionId;
    }
}
