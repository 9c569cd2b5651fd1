namespace Scripts.Hotfix
{
    /// <summary>
    /// The names of the notifications of the IDE's new error-info panel.
    /// </summary>
    public partial class IDENewErrorInfoPanelMediator
    {
        /// <summary>
        /// An error's explanation is ready; body is the <see cref="CPPNewErrorInfo"/> holding it.
        /// The C++ terminal prints it (<see cref="HotEvents.EVT_CPP_ERROR_EXPLAIN"/>).
        /// </summary>
        public const string ShowNewErrorPanel = HotEvents.EVT_CPP_ERROR_EXPLAIN;
    }
}
