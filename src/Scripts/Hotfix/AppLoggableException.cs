using System;

namespace Scripts.Hotfix
{
    /// <summary>An error of the app that is logged with its code.</summary>
    public class AppLoggableException : Exception
    {
        /// <summary>The codes of the app's errors (and of answers that carry one).</summary>
        public enum ErrorCode
        {
            Success = 0,
            Failed = 1,
        }

        public ErrorCode Code { get; }

        public AppLoggableException(ErrorCode code, string message) : base(message)
        {
            Code = code;
        }
    }
}
