using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sends a run's code and settings to the judge and gives back its answer JSON. The judge
    /// service is not part of this app (no address for it is known), so no answer comes: empty.
    /// </summary>
    public static class OJ2CSSendMediator
    {
        /// <summary>
        /// The judge's answer for the run described by <paramref name="parameters"/> (by position:
        /// source, table, question, course task, user, preset data, OS, ...); empty when there is none.
        /// </summary>
        public static FSTask<string> SendCodeAndConfigData(object[] parameters, bool isLocalMode, string code, string preCode)
        {
            HotLog.Info("OJ2CSSendMediator: no judge service to send the run to");
            return FSTask.FromResult(string.Empty);
        }
    }
}
