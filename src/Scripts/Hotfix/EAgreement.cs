namespace Scripts.Hotfix
{
    /// <summary>
    /// The results of the agreement popups (protocol, parental consent): the window's result when
    /// it closes.
    /// </summary>
    public enum EAgreement
    {
        /// <summary>The user did not agree.</summary>
        No = 0,

        /// <summary>The user agreed.</summary>
        Yes = 1,
    }
}
