namespace Scripts.Hotfix
{
    /// <summary>
    /// Turns a lesson's source into the script the web IDE runs. No script engine is here, so
    /// the source is handed on unchanged.
    /// </summary>
    public class Interpreter
    {
        public static Interpreter Instance { get; } = new Interpreter();

        /// <summary>
        /// Evaluates <paramref name="source"/> for the given kernel; returns the source itself.
        /// </summary>
        public string EvalSource(string kernel, string source, bool isNeedConvert, bool isJsToOJMode)
        {
            return source ?? string.Empty;
        }
    }
}
