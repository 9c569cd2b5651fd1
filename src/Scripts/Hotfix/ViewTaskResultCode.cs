namespace Scripts.Hotfix
{
    /// <summary>The error codes of a <see cref="ViewRequestResponse"/>.</summary>
    public enum ViewTaskResultCode
    {
        /// <summary>The request went through and the server reported no error.</summary>
        Succeed = 0,
    }
}
