using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using EventType = Dravilix.Morton3D.Player.EventBuilder.EventType;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The members that CppCodeViewController.BrowserFunctions.cs and
    /// CppCodeViewController.DraftAndSave.cs call and no other piece holds: the page bridge (stage
    /// variables, alerts, requests to the page) and the project files (library and user projects).
    /// </summary>
    public partial class CppCodeViewController
    {
        /// <summary>The proxy through which the page's "run project" request goes out (any registered proxy sends through the facade).</summary>
        private const string NAME = "CourseProxy";

        /// <summary>Sent when the page asks to run the project (body: true when a chapter passed).</summary>
        public const string EVT_RUN_PROJECT = "EVT_RUN_PROJECT";

        /// <summary>Sent with the data of each instruction the page reports as executed.</summary>
        public const string EVT_WINGIDE_INSTRUCTION_EXECUTED = "EVT_WINGIDE_INSTRUCTION_EXECUTED";

        /// <summary>The local settings of the open project (the last saved work's path).</summary>
        private CodeLocalConfig _localConfig = new CodeLocalConfig();

        /// <summary>The sprites and sounds the stage made while a program ran.</summary>
        private StageAvatarModel _stageAvatarModel = new StageAvatarModel();

        /// <summary>Whether the question was passed.</summary>
        private bool isPassed;

        /// <summary>Whether the answer went past the question's ideal answer.</summary>
        private bool isSurpassIdeal;

        /// <summary>The engine's assets, for unloading what a page no longer needs.</summary>
        private readonly AssetsModuleLink _assetsModule = new AssetsModuleLink();

        /// <summary>Unloads assets through the app module.</summary>
        private sealed class AssetsModuleLink
        {
            public void UnloadAsset(string path)
            {
                AppModule.UnloadAsset(path);
            }
        }

        /// <summary>True while an alert from the page is on screen; the next one waits.</summary>
        private bool _alertHintLocked;

        /// <summary>The files of the project's workspace, as URLs the page can load.</summary>
        private InputFileSystem _input_fileSystem
        {
            get { return new InputFileSystem(ProjectPath + workspace); }
        }

        /// <summary>The page served for the H5 view: the local copy when there is one, else the server's.</summary>
        private string UseLocal
        {
            get
            {
                string local = LocalDataManager.LocalHtmlPath + "/h5/index.html";
                return File.Exists(local) ? local : CodeWebViewServer;
            }
        }

        /// <summary>The view on top of the screen now.</summary>
        private TopView Top
        {
            get { return new TopView(Facade.CurrentViewName); }
        }

        /// <summary>The name of a view on top of the screen.</summary>
        private struct TopView
        {
            public TopView(string viewName)
            {
                ViewName = viewName ?? string.Empty;
            }

            public string ViewName { get; }
        }

        /// <summary>Runs a script in the IDE page and calls <paramref name="onLoaded"/> when it has run.</summary>
        private void LoadJs(string js, Action onLoaded)
        {
            if (_ideBrowser == null)
            {
                onLoaded?.Invoke();
                return;
            }
            _ideBrowser.EvaluateJavaScript(js, data => onLoaded?.Invoke(), false);
        }

        /// <summary>Shows the run or the stop button after the running state.</summary>
        private void ReSetRunBtnState()
        {
            if (gRunState != null)
            {
                gRunState.selectedIndex = _isRunning ? 1 : 0;
            }
        }

        /// <summary>Back to the not-running state (the run button shows).</summary>
        private void ResetRunModeState()
        {
            _isRunning = false;
            ReSetRunBtnState();
        }

        /// <summary>
        /// The value of an arithmetic expression from the page, as text; null when it is not one
        /// (the caller then keeps the raw value).
        /// </summary>
        private object evalCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }
            try
            {
                object value = new System.Data.DataTable().Compute(code, null);
                return value == null || value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Sets a variable of the stage to the value the page sent.</summary>
        private FSTask SetStageVariable(string varName, string value)
        {
            StageView?.SetVariableValue(varName, value);
            return FSTask.CompletedTask;
        }

        /// <summary>Calls the method of this controller that the page names (no arguments).</summary>
        private void ExcuteScriptMethod(object methodName)
        {
            string name = methodName as string;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                Debug.LogWarning($"ExcuteScriptMethod: no method {name}");
                return;
            }
            method.Invoke(this, null);
        }

        /// <summary>Gives back the sprites and sounds of the last run.</summary>
        private void PoolSpriteAndSound()
        {
            _stageAvatarModel.PoolSpriteAndSound();
        }

        /// <summary>Waits until no other alert of the page is on screen; dispose the result when this one closes.</summary>
        private async FSTask<IDisposable> LockAlertHint()
        {
            await FSTask.When(() => !_alertHintLocked);
            _alertHintLocked = true;
            return new AlertHintBarrier(this);
        }

        /// <summary>Lets the next alert of the page show once disposed.</summary>
        private sealed class AlertHintBarrier : IDisposable
        {
            private CppCodeViewController _owner;

            public AlertHintBarrier(CppCodeViewController owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                if (_owner != null)
                {
                    _owner._alertHintLocked = false;
                    _owner = null;
                }
            }
        }

        /// <summary>Passes a request of the page on to whoever listens for it.</summary>
        private FSTask SendReqAndRes(PageRequest request)
        {
            if (request != null)
            {
                Facade.SendNotification(request.EventName, request);
            }
            return FSTask.CompletedTask;
        }

        /// <summary>Whether this IDE shows one question on its own (outside a course lesson).</summary>
        private bool IsInSingleQuestion()
        {
            return _courseProxy == null || _courseProxy.CurQuestion == null;
        }

        /// <summary>Passes on the data of an instruction the page has executed.</summary>
        private void HandWingideData(JSONNode wingideData)
        {
            Facade.SendNotification(EVT_WINGIDE_INSTRUCTION_EXECUTED, wingideData);
        }

        /// <summary>Asks the server again for the code resources after the draft URL went stale.</summary>
        private async void GetCodeResourcesCallback()
        {
            await GetProjectDraft();
        }

        /// <summary>Unpacks the library (starting) project into its own folder.</summary>
        private void ExtractLibData(byte[] data)
        {
            string dir = GetZipName(_cppCodeCommonInfo.defaultZipName).Replace(".zip", "");
            PythonSoftUtil.UnZipProject(data, ProjectPath + dir);
        }

        /// <summary>Unpacks the user's saved project; it becomes the project being edited.</summary>
        private void ExtractUserData(byte[] data)
        {
            skulptZipName = _gameId;
            PythonSoftUtil.UnZipProject(data, ProjectPath + skulptZipName);
        }

        /// <summary>Makes the user's project from the library project (the user has none yet).</summary>
        private FSTask CopyLibDataToUserProjectDir(bool overwrite)
        {
            string libDir = ProjectPath + GetZipName(_cppCodeCommonInfo.defaultZipName).Replace(".zip", "");
            skulptZipName = _gameId;
            string userDir = ProjectPath + skulptZipName;
            if (overwrite || !Directory.Exists(userDir))
            {
                PythonSoftUtil.CopyDirectory(libDir, userDir);
            }
            return FSTask.CompletedTask;
        }

        /// <summary>Asks the server to copy the named sample project as a new project of this user.</summary>
        private async FSTask<object> CreateNewProjectBy(string zipName)
        {
            return await WebAPI.Instance.CreateNewProjectBy(_gameId, zipName);
        }

        /// <summary>What the result screen shows for this question.</summary>
        private SurpassResult GetSurpassResult(bool showAnimation)
        {
            return new SurpassResult
            {
                isPassed = isPassed,
                isSurpassIdeal = isSurpassIdeal,
                showAnimation = showAnimation,
            };
        }
    }
}
