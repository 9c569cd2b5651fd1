namespace VeryFS.Utilities.Log
{
    /// <summary>
    /// The app's event log: a message filed under an event name (one of
    /// <c>VeryFS.Framework.App.Log.Event</c>'s), written through the logger of that name.
    /// </summary>
    public sealed class LogMan
    {
        private static LogMan _instance;

        public static LogMan Instance
        {
            get { return _instance ?? (_instance = new LogMan()); }
        }

        /// <summary>Writes a warning under the event's logger.</summary>
        public void Warning(string eventName, string content)
        {
            LogManager.GetLogger(eventName).Warn(content);
        }
    }
}
