using System.Collections.Generic;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the hardware IDE's answer building (CppHardwareViewController.AnswerBuilding.cs) reads
    /// besides the rest: the last compile result, the connection flag, the snapshot upload and
    /// the per-quest settings.
    /// </summary>
    public partial class CppHardwareViewController
    {
        /// <summary>
        /// The free-creation kinds that the answer building compares against the proxy's current one: None, and
        /// the creation opened from the IDE (this IDE's hardware Python creation; a guess).
        /// </summary>
        private static class CurFreeCreation
        {
            public const HomepageCreationModel.Type None = HomepageCreationModel.Type.None;
            public const HomepageCreationModel.Type CreationFromIDE = HomepageCreationModel.Type.PythonHardware;
        }

        /// <summary>Build settings of this assembly: a standalone player build, not a debug one.</summary>
        private static class Config
        {
            public const bool IS_DEBUG = false;
        }

        /// <summary>
        /// Settings of the current quest, as key/value text (filled by whoever loads the quest;
        /// empty: every lookup gives its default).
        /// </summary>
        private static class questconfig
        {
            public static readonly QuestDictConfig QuestConfig = new QuestDictConfig();
        }

        /// <summary>A quest's key/value settings.</summary>
        private sealed class QuestDictConfig
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            /// <summary>The value of <paramref name="key"/>, or <paramref name="defaultValue"/>.</summary>
            public string GetDictConfigValue(string key, string defaultValue)
            {
                string value;
                return key != null && Values.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// Marks where a saved code file's IDE data (ScratchIDEData JSON) starts; the text before
        /// it is the code. The marker's text is a guess: no writer of it is in the code here.
        /// </summary>
        private const string CacheTag = "#ScratchIDEData:";

        /// <summary>Set when an empty file was opened (the next entry may start from the cache once).</summary>
        private bool CacheEnable_OnceEntry;

        /// <summary>Whether the course is in its challenge part (the IDE shows the "challenge" page).</summary>
        private bool _isCourseChallenged;

        /// <summary>Puts <paramref name="content"/> into the page's code editor (SetPythonString).</summary>
        private void CppCallJsSetPythonString(string content)
        {
            CallJsFunction("SetPythonString", content);
        }

        /// <summary>
        /// Calls the page's function <paramref name="funcName"/> with one text argument, written
        /// as a JSON string so quotes and line breaks pass unchanged.
        /// </summary>
        private void CallJsFunction(string funcName, string value)
        {
            string argument = JsonConvert.ToString(value ?? string.Empty);
            _ideBrowser?.EvaluateJavaScript(funcName + "(" + argument + ")", (data) =>
            {
                Debug.Log(funcName + " done");
            }, true);
        }

        /// <summary>
        /// Adds the tab data of <paramref name="filePath"/> and draws the list child that the
        /// caller took from the pool for it (the last one).
        /// </summary>
        private FSTask AddFileTabItem(string filePath)
        {
            _fileTabListData.Add(filePath);
            int index = _fileTabListData.Count - 1;
            GObject child = index < _fileTabList.numChildren ? _fileTabList.GetChildAt(index) : null;
            if (child != null)
            {
                RenderFileTabItem(index, child);
            }
            return FSTask.CompletedTask;
        }

        /// <summary>The name of this IDE's mediator.</summary>
        private string NAME => Mediator?.MediatorName;

        /// <summary>Leaves the IDE through the common quit path with <paramref name="backAction"/>.</summary>
        private FSTask QuitWithAction(ScratchExitAction backAction)
        {
            return base.QuitIDE(backAction);
        }

        /// <summary>
        /// Resets the IDE in place (when a quit is skipped): every open file and tab is closed; the
        /// project is loaded afresh on the next entry.
        /// </summary>
        private FSTask Reset()
        {
            CloseAllFiles();
            return FSTask.CompletedTask;
        }

        /// <summary>The result of the last compile and download ("connect_ok" when it ran on the board).</summary>
        private ConvertResult _compileResult = new ConvertResult();

        /// <summary>Whether the last download went to a connected board.</summary>
        private bool _connectHardware;

        /// <summary>The course's mode as sent with the track events (empty: not set).</summary>
        private string _courseProneMode = string.Empty;

        /// <summary>What follows a successful download: the board's success timer starts.</summary>
        private void HandleDownloadSuccessAction()
        {
            HandleHardwareDownloadSuccess();
        }

        /// <summary>
        /// After the homework's compile-success popup: saves (uploads) the work again when the
        /// code or the title changed since the last save.
        /// </summary>
        private async void CheckCodeChangedAndUploadWork()
        {
            if (await CheckCodesChanged())
            {
                await SaveAsync(false, null, false, "");
            }
        }

        /// <summary>
        /// Uploads a snapshot and gives its address (empty when there is no picture):
        /// <paramref name="captureData"/> when given, else the last capture of the stage.
        /// </summary>
        private async FSTask<string> CaptureScreenShot(byte[] captureData = null, string name = "snapshot",
            bool isRunAnswer = false)
        {
            byte[] bytes = captureData ?? (_lastCapture != null ? _lastCapture.EncodeToJPG() : null);
            if (bytes == null || bytes.Length == 0)
            {
                return string.Empty;
            }
            Debug.Log("[CppHardware] upload " + name + (isRunAnswer ? " (run answer)" : string.Empty));
            string url = await _courseProxy.LearningProxy.UploadFile(".jpg", bytes);
            return url ?? string.Empty;
        }

        /// <summary>
        /// Shows the share of learners this run beats (<paramref name="rate"/>, e.g. "0.5") as a
        /// hint; a rate that is not a number shows nothing.
        /// </summary>
        private void ShowNetRank(string rate)
        {
            if (float.TryParse(rate, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value))
            {
                Facade.ShowHint($"超过了{value * 100:0}%的同学");
            }
        }
    }
}
