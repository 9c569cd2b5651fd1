using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>The in-app console that shows the log on screen (opened when a send fails).</summary>
    public sealed class ConsoleUISys
    {
        private static ConsoleUISys _instance;

        public static ConsoleUISys Instance
        {
            get { return _instance ?? (_instance = new ConsoleUISys()); }
        }

        private bool _showConsole;

        /// <summary>Whether the console is shown.</summary>
        public bool ShowConsole
        {
            get { return _showConsole; }
            set
            {
                if (value != _showConsole)
                {
                    Log.Info(value ? "[Console] shown" : "[Console] hidden");
                }
                _showConsole = value;
            }
        }
    }
}
