namespace Scripts.Hotfix
{
    public partial class CppCloudCompilationDef
    {
        /// <summary>
        /// Where the extra (stage-replacing) JS judging block is created: none, inside the IDE's
        /// own MVC view, or in an external view. The numbers are the natural order (the server's
        /// values are not known here).
        /// </summary>
        public enum ExJudgingBlockType
        {
            None = 0,
            Mvc = 1,
            ExView = 2,
        }
    }
}
