using System;
using System.IO;
using Dravilix.Morton3D.Player;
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

        /// <summary>The name of the course the learner's class takes (for the IDE's events).</summary>
        public string ClassCourseName { get; set; } = string.Empty;

        /// <summary>
        /// Uploads one file of a Python project and hands its url to <paramref name="answerBuilder"/>,
        /// which builds and commits the answer. The file's extension comes from
        /// <paramref name="snapFile"/> (its local path plus ".snap"); <paramref name="fileName"/>
        /// names the upload (empty: a generated name). A failed upload commits nothing.
        /// </summary>
        public async void SubmitPythonOSS(bool noWait, byte[] data, Func<string, IQuestionAnswer> answerBuilder, string fileName, string snapFile)
        {
            try
            {
                var localFile = snapFile != null && snapFile.EndsWith(".snap") ? snapFile.Substring(0, snapFile.Length - 5) : snapFile;
                var ext = Path.GetExtension(localFile ?? string.Empty);
                var url = await LearningProxy.UploadFile(ext, data, null, null, fileName ?? string.Empty);
                if (!string.IsNullOrEmpty(url))
                {
                    answerBuilder?.Invoke(url);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SubmitPythonOSS exception {0}", e.ToString());
            }
        }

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
