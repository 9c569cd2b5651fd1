using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The student's actions in a code IDE (runs, edits, submits) gathered for the report, and the
    /// similarity check of the submitted code.
    /// </summary>
    public static class PythonAction
    {
        private static readonly List<string> Actions = new List<string>();

        /// <summary>Called with the gathered actions and the debug flag when they are reported.</summary>
        public static event Action<IList<string>, bool> OnReport;

        /// <summary>Called when a similarity check of the submitted code is asked for.</summary>
        public static event Action OnCheckSimilarity;

        /// <summary>Reports the gathered actions and starts a new list.</summary>
        public static void Report(bool isDebugMode)
        {
            var reported = new List<string>(Actions);
            Actions.Clear();
            HotLog.Info($"[PythonAction] report {reported.Count} actions, debug={isDebugMode}");
            OnReport?.Invoke(reported, isDebugMode);
        }

        /// <summary>Asks for the similarity check of the submitted code.</summary>
        public static void CheckSimilarity()
        {
            HotLog.Info("[PythonAction] check similarity");
            OnCheckSimilarity?.Invoke();
        }
    }
}
