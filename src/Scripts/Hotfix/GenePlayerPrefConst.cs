namespace Scripts.Hotfix
{
    /// <summary>Keys of per-user saved preferences (each is prefixed with the user id, some also with the unit id).</summary>
    public static class GenePlayerPrefConst
    {
        /// <summary>Whether the custom-keyboard toast has been shown in a unit.</summary>
        public const string DiyKeyboardToast = "DiyKeyboardToast";

        /// <summary>Whether the IM entry has been clicked.</summary>
        public const string IsIMEntryClicked = "IsIMEntryClicked";

        /// <summary>The young pupils' IM input: 0 voice, 1 text.</summary>
        public const string LowAgeIMInputType = "LowAgeIMInputType";
    }
}
