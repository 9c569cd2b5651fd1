using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dravilix.Morton3D.Player;
using UnityEngine;
using VeryFS.Framework.Runtime;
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
                    _pythonOssFiles[Path.GetFileName(localFile ?? string.Empty)] = url;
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

        /// <summary>The answer recorded for the open IDE.</summary>
        public CourseAnswerContent AnswerContent { get; } = new CourseAnswerContent();

        /// <summary>The Python IDE's view of the recorded answer (the same answer).</summary>
        public CourseAnswerContent PythonAnswerContent
        {
            get { return AnswerContent; }
        }

        /// <summary>Uploaded Python project files by local file name to their url.</summary>
        private readonly Dictionary<string, string> _pythonOssFiles = new Dictionary<string, string>();

        /// <summary>Uploads still running that <see cref="WaitForTheCommands"/> waits for.</summary>
        private readonly List<FSTask> _pendingCommands = new List<FSTask>();

        /// <summary>
        /// Forgets the uploaded copy of a project file: the next save uploads it again. (The
        /// storage has no delete route here; the file stays where it was uploaded.)
        /// </summary>
        public void DeleteFileOss(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                _pythonOssFiles.Remove(fileName);
            }
        }

        /// <summary>The local file of the recorded answer's details (its mission text).</summary>
        public string GetRecordAnswerDetailedPath()
        {
            return AnswerContent.recordAnswerInfo.detailedPath;
        }

        /// <summary>
        /// Shows a short message (title and text) or, with <paramref name="show"/> false, shows
        /// nothing: messages fade by themselves.
        /// </summary>
        public void ShowToast(string title, string content, bool show)
        {
            if (!show)
            {
                return;
            }
            var text = string.IsNullOrEmpty(title) ? content : title + " " + content;
            if (!string.IsNullOrEmpty(text))
            {
                UIModule.ShowHint(text);
            }
        }

        /// <summary>
        /// Uploads the learner's project text of <see cref="AnswerContent"/> in the background;
        /// its url lands in <c>AnswerContent.projectUrl</c>. Empty text uploads nothing.
        /// </summary>
        public void UploadAnswer()
        {
            var content = AnswerContent.User.project_content;
            if (string.IsNullOrEmpty(content))
            {
                return;
            }
            _pendingCommands.Add(UploadAnswerAsync(Encoding.UTF8.GetBytes(content)));
        }

        private async FSTask UploadAnswerAsync(byte[] data)
        {
            try
            {
                var url = await LearningProxy.UploadFile(".json", data);
                if (!string.IsNullOrEmpty(url))
                {
                    AnswerContent.projectUrl = url;
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("UploadAnswer exception {0}", e.ToString());
            }
        }

        /// <summary>Waits until every upload that <see cref="UploadAnswer"/> started has ended.</summary>
        public async FSTask WaitForTheCommands()
        {
            while (_pendingCommands.Count > 0)
            {
                var pending = _pendingCommands.ToArray();
                _pendingCommands.Clear();
                await FSTask.WhenAll(pending);
            }
        }
    }
}
