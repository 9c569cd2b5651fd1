namespace Scripts.Hotfix
{
    /// <summary>Settings of the code IDEs that the server hands out.</summary>
    public class IDEConfigModel
    {
        /// <summary>Code put after the learner's code to check the main function (empty: none).</summary>
        public string SMALLA_RAMMA_IDE_CHECK_MAIN_FUNCTION_CODE = string.Empty;
    }
}
