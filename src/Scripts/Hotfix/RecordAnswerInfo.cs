namespace Scripts.Hotfix
{
    /// <summary>The answer being recorded in the IDE: which question of the unit it answers.</summary>
    public class RecordAnswerInfo
    {
        public UnitQuestionInfo unitQuestion = new UnitQuestionInfo();
    }

    /// <summary>A question of the unit, by id.</summary>
    public class UnitQuestionInfo
    {
        public long questionId;
    }
}
