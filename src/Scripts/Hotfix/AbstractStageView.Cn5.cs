namespace Scripts.Hotfix
{
    public abstract partial class AbstractStageView
    {
        /// <summary>The stage's run state as tracked with code runs (0 before any run).</summary>
        public int State { get; set; }

        /// <summary>The steps the stage has run so far.</summary>
        public int TimeStep { get; set; }
    }
}
