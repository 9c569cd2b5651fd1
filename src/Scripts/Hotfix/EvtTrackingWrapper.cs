using System;
using System.IO;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>The IDEs' tracking events that carry more than a name.</summary>
    public static class EvtTrackingWrapper
    {
        /// <summary>
        /// Sends one file of a Python project for analysis: logs the event, uploads the file and
        /// hands its url to <paramref name="answerBuilder"/> (which builds and commits the answer
        /// that points at it). A missing file sends nothing.
        /// </summary>
        public static void TrackPythonProjectAnalysis(object sender, string file, Func<string, IQuestionAnswer> answerBuilder)
        {
            HotLog.LogTrack("python_project_analysis", sender?.GetType().Name ?? string.Empty, file ?? string.Empty);
            var courseProxy = CourseProxy.Instance;
            if (courseProxy == null || string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }

            courseProxy.SubmitPythonOSS(true, File.ReadAllBytes(file), answerBuilder, string.Empty, file + ".snap");
        }
    }
}
