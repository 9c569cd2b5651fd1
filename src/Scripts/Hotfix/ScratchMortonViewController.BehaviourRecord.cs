namespace Scripts.Hotfix
{
    public partial class ScratchMortonViewController
    {
        /// <summary>Fills the behaviour record (first try, ...) of the present question.</summary>
        protected void GetBehaviourRes()
        {
            var question = _courseProxy?.CurQuestion;
            if (question != null)
                FillBehaviourInfo(question);
        }
    }
}
