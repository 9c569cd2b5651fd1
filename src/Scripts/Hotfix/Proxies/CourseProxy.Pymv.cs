using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// What the Python hardware IDE reads from the course proxy besides the rest: the reward
    /// (homework edit) the IDE was opened for, the edit/share node checks, the auto-tester and
    /// the view-change flags.
    /// </summary>
    public partial class CourseProxy
    {
        /// <summary>The reward whose project the IDE edits (null: not a homework edit).</summary>
        public CourseRewardInfo CurRewardInfo { get; set; }

        /// <summary>The auto-tester of the current question, when one runs (else null).</summary>
        public AutoTester _autotester;

        /// <summary>The coding language of the current course (for tracking), e.g. "python".</summary>
        public string CodeLang { get; set; } = string.Empty;

        /// <summary>Set once the learner changed the mission view of the question.</summary>
        public bool ViewChanged { get; set; }

        /// <summary>The unit that a reward jumps to.</summary>
        public JumpUnitInfo GetJumpUnitInfo(long unitId)
        {
            return new JumpUnitInfo { UnitId = unitId };
        }

        /// <summary>
        /// Whether the learner is on a node that shows a finished reward project read-only: that
        /// is the share node (guess: the code names no other kind of node).
        /// </summary>
        public bool IsInEditNode()
        {
            return IsInShareNode();
        }

        /// <summary>Whether the project with this tid (0: none) is shown on the share node.</summary>
        public bool IsInShareNode(int projectTid)
        {
            return projectTid != 0 && IsInShareNode();
        }

        /// <summary>
        /// Whether the view's config differs from the one the question started with. The start
        /// config is not kept anywhere here, so only <see cref="ViewChanged"/> can tell.
        /// </summary>
        public FSTask<bool> CheckConfigChanged(string domainName, GameObject view)
        {
            return FSTask.FromResult(ViewChanged);
        }
    }
}
