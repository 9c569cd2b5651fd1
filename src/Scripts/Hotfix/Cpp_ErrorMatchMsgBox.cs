namespace Scripts.Hotfix
{
    /// <summary>The text shown for an error that the C++ page reports.</summary>
    public class Cpp_ErrorMatchMsgBox
    {
        public static readonly Cpp_ErrorMatchMsgBox Instance = new Cpp_ErrorMatchMsgBox();

        /// <summary>The error's type and its message, one line each (empty when there is neither).</summary>
        public string GetPyErrorText(string errorType, string jsonData)
        {
            if (string.IsNullOrEmpty(errorType))
            {
                return jsonData ?? string.Empty;
            }
            return string.IsNullOrEmpty(jsonData) ? errorType : errorType + "\n" + jsonData;
        }
    }
}
