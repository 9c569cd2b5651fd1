using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dravilix.Morton3D.Player;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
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
        /// <summary>
        /// The reward whose project the IDE edits: the work that My Works opened for editing (the
        /// current question's template is marked editHomework); null when the IDE edits none. It
        /// names no project urls, so the IDE opens its standard project, and the work's code comes
        /// from the question's draft.
        /// </summary>
        public CourseRewardInfo CurRewardInfo
        {
            get
            {
                if (CurQuestion?.template == null || !CurQuestion.template.editHomework)
                {
                    return null;
                }
                return new CourseRewardInfo { rewardUnitId = appProxy.editHomeworkContext?.homeworkInfo?.unitId ?? 0 };
            }
        }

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
        /// Whether the learner's code in the open Python IDE differs from the work the question
        /// started with (its draft, fetched through the app's requests; no draft: empty code).
        /// False when no Python IDE is open.
        /// </summary>
        public async FSTask<bool> CheckConfigChanged(string domainName, GameObject view)
        {
            var ide = (VeryFacade.Instance.RetrieveMediator("PopupPythonIDEMediator") as PopupPythonIDEMediator)?.ViewController as PythonMortonViewController;
            if (ide == null)
            {
                return false;
            }
            var draftUrl = (CurQuestion?.template as Scratch2DMortonQuestionTemplate)?.DraftUrl;
            var saved = string.IsNullOrEmpty(draftUrl) ? null : await WebRequestUtil.DownLoadFile(draftUrl);
            return Encoding.UTF8.GetString(saved ?? new byte[0]) != await ide.GetEditorString();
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
