namespace Scripts.Hotfix
{
    /// <summary>
    /// Names of the notifications that AppProxy's login flow sends.
    /// </summary>
    public static class AppCmd
    {
        /// <summary>The verification code request has finished; the body is true on success,
        /// else false with the hint for the user as the type.</summary>
        public const string SEND_VRCODE_RESULT = "SEND_VRCODE_RESULT";
    }
}
