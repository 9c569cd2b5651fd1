using System;
using System.Collections.Generic;
using System.IO;
using Dravilix.Morton3D.Player;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController
    {
        /// <summary>
        /// What a save commits besides the project: the operations recorded since the last save,
        /// and who is told of them.
        /// </summary>
        private sealed class SaveAnswerContext
        {
            private readonly List<string> _operations = new List<string>();

            /// <summary>Told of the operations of each save before its answer is sent.</summary>
            public Action<List<string>> AnswerFunc;

            /// <summary>The answer of a save: the operations recorded so far (taken, so the next starts empty).</summary>
            public SaveAnswer BuildAnswer()
            {
                SaveAnswer answer = new SaveAnswer(new List<string>(_operations));
                _operations.Clear();
                return answer;
            }
        }

        /// <summary>The operations that a save sends with its answer.</summary>
        private sealed class SaveAnswer
        {
            public readonly List<string> Operations;

            public SaveAnswer(List<string> operations)
            {
                Operations = operations;
            }
        }

        /// <summary>What came of sending a saved answer.</summary>
        private sealed class SaveAnswerResult
        {
            /// <summary>The project that was committed.</summary>
            public string Content;

            /// <summary>The URL to reload the project from, empty when it stays as it is.</summary>
            public string Source;
        }

        private readonly SaveAnswerContext ctx = new SaveAnswerContext();

        /// <summary>The unpacked question package: a fresh project's files.</summary>
        private string QuestionPackageDir
        {
            get { return ProjectPath; }
        }

        /// <summary>Whether the learner is leaving the IDE now.</summary>
        private bool IsActiveExit()
        {
            return _closing;
        }

        /// <summary>
        /// Downloads the learner's draft (the course start's draftUrl) and unpacks it into a
        /// folder beside the cache; that folder, or "" when there is no draft or it can't be had.
        /// </summary>
        private async FSTask<string> GetExtractPath()
        {
            if (_courseStartInfo == null || string.IsNullOrEmpty(_courseStartInfo.draftUrl))
            {
                return string.Empty;
            }
            byte[] bytes = await DownloadProject(_courseStartInfo.draftUrl);
            if (bytes == null)
            {
                return string.Empty;
            }
            string extractPath = UnityEngine.Application.persistentDataPath + "/python/draft";
            if (Directory.Exists(extractPath))
            {
                Directory.Delete(extractPath, true);
            }
            return UnZipProject(bytes, extractPath) ? extractPath : string.Empty;
        }

        /// <summary>
        /// Commits a saved answer with <paramref name="param"/> (the project as its URL) and
        /// tells <paramref name="onSuccess"/>, or <paramref name="onFail"/> when committing throws.
        /// </summary>
        private void AnswerResult(SaveAnswer answer, AnswerBuildParam param, Action<SaveAnswerResult> onSuccess, Action<Exception> onFail)
        {
            SaveAnswerResult result;
            try
            {
                IQuestionAnswer questionAnswer = BuildAnswer(param);
                CommitAnswer(questionAnswer, param);
                result = new SaveAnswerResult { Content = param.ProjectUrl, Source = string.Empty };
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("CppHardwareViewController AnswerResult " + e);
                onFail?.Invoke(e);
                return;
            }
            onSuccess?.Invoke(result);
        }

        /// <summary>
        /// The page switch between the code and block editors; this IDE has only the code
        /// editor, so when its view names no such controller it stands on its first page.
        /// </summary>
        private FairyGUI.Controller _pytAndBlockContainer
        {
            get { return _rootView?.GetController("pytAndBlockContainer") ?? SinglePage(); }
        }

        /// <summary>
        /// The page switch of the productive (free creation) mode; as above, on its first page
        /// when the view names no such controller.
        /// </summary>
        private FairyGUI.Controller _productiveController
        {
            get { return _rootView?.GetController("productive") ?? SinglePage(); }
        }

        private static FairyGUI.Controller SinglePage()
        {
            FairyGUI.Controller controller = new FairyGUI.Controller();
            controller.AddPage("0");
            controller.SetSelectedIndex(0);
            return controller;
        }

        /// <summary>Blocks the editor's input and shows the save button saving.</summary>
        private FSTask A_BlockingAndLoading()
        {
            SetIdeFocused(false);
            SetSubmitBtnSaving(true);
            return FSTask.CompletedTask;
        }

        /// <summary>Gives the editor its input back and shows the save done.</summary>
        private FSTask A_UnblockingAndLoaded()
        {
            SetSubmitBtnSaving(false);
            ShowSubmitBtnSaveSuccess();
            SetIdeFocused(true);
            return FSTask.CompletedTask;
        }

        /// <summary>
        /// Loads the project saved at <paramref name="url"/> into the cache folder and the
        /// editor, then unblocks; a project that can't be had leaves the cache as it is.
        /// </summary>
        private async FSTask A_ProjectLoadingFromURL(string url)
        {
            byte[] bytes = await DownloadProject(url);
            if (bytes != null)
            {
                string tempDir = UnityEngine.Application.persistentDataPath + "/" + Guid.NewGuid().ToString("N");
                if (UnZipProject(bytes, tempDir))
                {
                    CopyDirectory(tempDir, GetCacheDirectoryPath());
                    _dirTreeNeedReCreate = true;
                    await InitViewData();
                }
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
            await A_UnblockingAndLoaded();
        }

        /// <summary>Shows <paramref name="text"/> as a passing hint.</summary>
        private FSTask A_PopupTips(string text)
        {
            Facade.ShowHint(text);
            return FSTask.CompletedTask;
        }
    }
}
