namespace I18N.Codes
{
    /// <summary>Keys of localised texts (look them up with I18NEx.Str); each key is its own name.</summary>
    public static class I18NCodes
    {
        public const string Scratch_Hardware_Device_Bind_Fail = "Scratch_Hardware_Device_Bind_Fail";
        public const string Scratch_Hardware_Device_Bind_Success = "Scratch_Hardware_Device_Bind_Success";
        public const string Toast_ErrorReported = "Toast_ErrorReported";
        public const string Toast_ErrorReportFailed = "Toast_ErrorReportFailed";
        public const string Toast_ErrorRetry = "Toast_ErrorRetry";
    }
}
