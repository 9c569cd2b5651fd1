namespace Scripts.Hotfix
{
    public partial class CodeCommonErrorInfo
    {
        /// <summary>The code ran but gave a wrong result (its error type says so).</summary>
        public bool isLogicalError => errorType == PythonErrorType.OjError;

        /// <summary>The code did not get through: a grammar error or a failed JS-to-judge run.</summary>
        public bool isCompleteError => errorType == PythonErrorType.CodeGrammerError || errorType == PythonErrorType.JS2ojError;
    }
}
