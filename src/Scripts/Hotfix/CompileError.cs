namespace Scripts.Hotfix
{
    /// <summary>A known C++ compile error: its code and the tip shown to the pupil.</summary>
    public class CompileError
    {
        /// <summary>The error code the editor page reports ("Error_code").</summary>
        public string Code;

        /// <summary>The tip shown for the error (empty when none is known).</summary>
        public string Tips = string.Empty;
    }
}
