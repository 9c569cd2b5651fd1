namespace Scripts.Hotfix
{
    /// <summary>
    /// The names of the notifications of the IDE's new error-info panel.
    /// </summary>
    public partial class IDENewErrorInfoPanelMediator
    {
        /// <summary>Show the panel; body is the <see cref="CPPNewErrorInfo"/> to show.</summary>
        public const string ShowNewErrorPanel = "IDENewErrorInfoPanelMediator.ShowNewErrorPanel";
    }
}
