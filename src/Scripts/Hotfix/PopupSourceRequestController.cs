namespace Scripts.Hotfix
{
    /// <summary>The source request popup's choice: the question asked for and whether it was checked.</summary>
    public class PopupSourceRequestController
    {
        public string questionId;
        public bool IsCheckChoiceState;
    }
}
