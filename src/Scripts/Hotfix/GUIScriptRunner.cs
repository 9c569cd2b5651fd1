using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Runs a function of the course screens' script packages (e.g.
    /// "PromptFreeCourseWindow.ShowPromptFreeCourseWindow" in "Morton"). This build carries no
    /// script runtime, so no such window opens and the answer is that the learner did not act.
    /// </summary>
    public class GUIScriptRunner
    {
        /// <summary>Runs <paramref name="function"/> of <paramref name="package"/>; true if the learner took its action.</summary>
        public FSTask<bool> RunScript(string function, string package, params object[] args)
        {
            UnityEngine.Debug.LogWarning($"[GUI] no script runtime for {package}:{function}");
            return FSTask.FromResult(false);
        }
    }
}
