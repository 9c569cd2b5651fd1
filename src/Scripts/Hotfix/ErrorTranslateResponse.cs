using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The error-translation service's answer: one entry for each explained compiler error.</summary>
    public class ErrorTranslateResponse
    {
        public bool success;
        public List<ErrorTranslateInfo> info = new List<ErrorTranslateInfo>();
    }

    /// <summary>One explained compiler error.</summary>
    public class ErrorTranslateInfo
    {
        public string errType;
        public string errCode;
        public string errMessage;
    }
}
