namespace Scripts.Hotfix
{
    /// <summary>The outcome of a device bind or rename: the server status and its message.</summary>
    public class DeviceBindResult
    {
        public DeviceBindResult(int code, string message)
        {
            Code = code;
            Message = message;
        }

        /// <summary>The status (0 is success).</summary>
        public int Code { get; private set; }

        /// <summary>The reason given for a failure, or null.</summary>
        public string Message { get; private set; }

        /// <summary>True when the status is 0.</summary>
        public bool IsOk
        {
            get { return Code == 0; }
        }
    }
}
