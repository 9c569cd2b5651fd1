using System;
using System.Collections.Generic;
using System.IO;
using FairyGUI;
using UnityEngine;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The members that CppNewCodeViewController.BrowserBindingsAndErrors.cs and
    /// CppNewCodeViewController.ProjectFilesAndWebIde.cs use and no other piece declares:
    /// the turtle stage, the wait text, the save and exit helpers.
    /// </summary>
    public partial class CppNewCodeViewController
    {
        /// <summary>Printed to the terminal when the OJ check has closed the access.</summary>
        private const string HAD_ACCESS_CLOSED = "Access closed";

        /// <summary>Printed to the terminal when the OJ check waits for the enter key.</summary>
        private const string HAD_PRESS_ENTER = "Press Enter";

        /// <summary>The string table of the loading texts.</summary>
        private const string StringPiano = "StringPiano";

        // The stage's worker component, whose child holds the layer container.
        private GComponent _Worker;
        private GObject glcTurtle;
        private TurtleStageController turtleController;
        private Dictionary<string, FlashArea> _flashAreas;
        private VirtualConst.STAGETURTLEMODE _stageMode;
        private float _canvusScaleLimitMax;
        private float _canvusScaleLimitMin;
        private GImage _codeContentWebBrowserView;
        private readonly ChangeMonkeyCodeParm _changeMonkeyCodeParm = new ChangeMonkeyCodeParm();
        private readonly Stack<string> _waitTexts = new Stack<string>();
        private Vector2 _scaleDragStart;

        /// <summary>The code last read from the editor.</summary>
        protected string CodeFromMemory { get; set; }

        /// <summary>Whether the code runs and whether the run has finished.</summary>
        private readonly CppNewRunState _commonInfo = new CppNewRunState();

        /// <summary>The code question proxy, when one is registered.</summary>
        protected CodeQuestionProxy CodeQuestionProxy => Facade.RetrieveProxy<CodeQuestionProxy>();

        private readonly IdeViewRoot _viewRoot = new IdeViewRoot();

        /// <summary>The view root: the popup stack over this view, named after this view's window.</summary>
        protected IdeViewRoot ViewRoot
        {
            get
            {
                if (Window != null)
                {
                    _viewRoot.PrefabName = Window.name;
                }
                return _viewRoot;
            }
        }

        /// <summary>The IDE's shared services.</summary>
        protected IdeWorld World => IdeWorld.Instance;

        /// <summary>Whether the lesson is a course-and-knowledge module.</summary>
        protected bool IsCaKModule { get; set; }

        /// <summary>Whether the sounds are muted.</summary>
        protected bool IsMuted { get; set; }

        /// <summary>Where failed JS updates are copied.</summary>
        protected string ErrorFileFolder => Path.Combine(UnityEngine.Application.persistentDataPath, "CppNewErrorFiles");

        /// <summary>Where the code files are cached on this machine.</summary>
        protected string LocalCachePath => Path.Combine(UnityEngine.Application.persistentDataPath, "CppNewCache");

        private void OpenFileError(string message)
        {
            Debug.LogError(message);
            ShowToast(message);
        }

        private void ScrollStage(float dx, float dy)
        {
            if (_EmbedStage == null) return;
            _EmbedStage.SetPosition(_EmbedStage.x + dx, _EmbedStage.y + dy, 0);
        }

        private void SetStageMask(bool show)
        {
            if (_Stage != null) _Stage.visible = show || _Stage.visible;
        }

        private void OnClickScaleStage(EventContext context)
        {
            _scaleDragStart = context.inputEvent.position;
        }

        private void OnDragScaleStage(EventContext context)
        {
            if (_EmbedStage == null) return;
            Vector2 pos = context.inputEvent.position;
            float scale = _EmbedStage.scaleX + (pos.x - _scaleDragStart.x) / Math.Max(1f, _EmbedStage.width);
            scale = Mathf.Clamp(scale, _canvusScaleLimitMin, _canvusScaleLimitMax);
            _EmbedStage.SetScale(scale, scale);
            _scaleDragStart = pos;
        }

        private void OnReleaseDragArea(EventContext context)
        {
            _scaleDragStart = Vector2.zero;
        }

        private void OnSwitchStage(string stageName)
        {
            if (_flashAreas == null) return;
            foreach (var pair in _flashAreas)
            {
                if (pair.Value != null) pair.Value.Visible = pair.Key == stageName;
            }
        }

        private void SetTurtlePioAreaPos()
        {
            if (turtleController == null || _EmbedStage == null) return;
            turtleController.SetPosition(_EmbedStage.x, _EmbedStage.y);
        }

        private void EditorWorkAreaScale(bool focus)
        {
            if (_ideWebviewCom != null && focus) _ideWebviewCom.RequestFocus();
        }

        private void OnHardkeyboardClick()
        {
            _commonQuickInput?.OnClickEnter(null, null);
        }

        private void VerifyStudentRunSuccessOrNot()
        {
            _commonInfo.isExcuteFinish = true;
        }

        private void CheckExecAfterRun(Action closeBox, bool autoSave, bool isSysError = false)
        {
            if (isSysError || !autoSave)
            {
                closeBox?.Invoke();
                return;
            }
            SaveAsync(true, null, false).ContinueWith(closeBox);
        }

        private void CloseBox()
        {
            HideWaitText(null);
        }

        private void UpdateRunState()
        {
            SendCustomNotification("EVT_CPP_NEW_RUN_STATE", _cppCodeCommonInfo);
        }

        private void SendCustomNotification(string name, object body)
        {
            Facade.SendNotification(name, body);
        }

        private void NavigateBack()
        {
            QuitIDE(ScratchExitAction.Exit);
        }

        private void On_Run_CodeClick(object sender, object args)
        {
            Window_RunCodeClick();
        }

        private void OnButtonResetClick(object sender, object args)
        {
            OnClickReset();
        }

        private void On_StopRun_CodeClick(object sender, object args)
        {
            Window_StopRunCodeClick();
        }

        private void CheckWorkSpace(bool useBackup)
        {
            Facade.SendNotification("EVT_CPP_NEW_CHECK_WORKSPACE", useBackup);
        }

        private void ShowWaitText(string text)
        {
            _waitTexts.Push(text);
            ShowToast(text);
        }

        private void HideWaitText(string text)
        {
            if (_waitTexts.Count > 0) _waitTexts.Pop();
        }

        private void ShowError(string error)
        {
            Debug.LogError(error);
            ShowToast(error);
        }

        private void CallWebJsWithCallBack(string funcName, string key, string value)
        {
            CallJsCode(funcName, key + "," + value);
        }

        private async FSTask<EmbeddedBrowser> LoadBrowser(GImage webViewCom, string webUrl)
        {
            await FSTask.NextFrame();
            if (webViewCom == null) return null;
            return await CreateWebBrowserEx(webViewCom, webUrl, createWebBroswrState);
        }

        private bool Animating()
        {
            return false;
        }

        private string GetTopViewName()
        {
            return ViewRoot.WindowPopupStack.Count > 0 ? ViewRoot.WindowPopupStack.Peek().ViewName : GetType().Name;
        }

        private void CallSetWebGLFocus()
        {
            _ideWebviewCom?.RequestFocus();
        }

        private void HideToolTip()
        {
            Facade.SendNotification("EVT_HIDE_TOOLTIP");
        }

        /// <summary>Set once the learner has confirmed leaving; the quit that re-enters then goes on.</summary>
        private bool _closeConfirmed;

        /// <summary>
        /// Asks before leaving while the code runs (the IDE's changed view, as IsViewChanged
        /// tells it): true when the question is shown; on confirm <paramref name="onConfirm"/>
        /// re-enters the quit, which then goes on.
        /// </summary>
        private bool CheckConfirmClose(Action onConfirm)
        {
            if (_closeConfirmed || !_isRunning)
            {
                _closeConfirmed = false;
                return false;
            }
            ConfirmClose(onConfirm);
            return true;
        }

        private async void ConfirmClose(Action onConfirm)
        {
            _hasMsgBoxShown = true;
            int ret = await UIModule.MsgBox("确认离开吗？", "离开后将保存现在的进度", MsgBoxType.OK_Cancel);
            _hasMsgBoxShown = false;
            if (ret == 1)
            {
                _closeConfirmed = true;
                onConfirm?.Invoke();
            }
        }

        private async FSTask SaveCacheFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return;
            string code = await GetEditorString();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            File.WriteAllText(filePath, code ?? string.Empty);
        }

        private void BackUpDataToLocal(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;
            Directory.CreateDirectory(LocalCachePath);
            File.Copy(filePath, Path.Combine(LocalCachePath, Path.GetFileName(filePath)), true);
        }

        private bool CheckEditable()
        {
            return !_isHomework || _isEditHomework;
        }

        private async FSTask directFinish(bool isalert = true)
        {
            await base.FinishQuestion(FinishType.Normal);
        }

        private void ShowOrHidePythonCheckTrial(bool isShow)
        {
            Facade.SendNotification("EVT_PYTHON_CHECK_TRIAL_VISIBLE", isShow);
        }

        private void TurtleDraw()
        {
            turtleController?.SpriteMap.redraw();
        }

        private void TurtleDrawNotice(string message)
        {
            PrintToTerminal(message);
        }

        /// <summary>Calls the IDE page's function and hands its JSON answer on, read.</summary>
        public void CallIDEJsWithCallBack<T>(string funcName, string value, Action<T> callback) where T : IL2JsonData
        {
            CallIDEJsWithCallBack(funcName, value, (string answer) => callback?.Invoke((T)IL2JsonData.Parse(answer)));
        }

        /// <summary>Goes on to the next task (the answer result window's next button).</summary>
        private void OnClickNextTask()
        {
            FinishQuestion(FinishType.NextTask).Forget();
        }

        private string LocalizeString(string table, string key)
        {
            return World.Get<StringTable>()[table, key];
        }

        /// <summary>The C++ IDE loads its project, the learner's draft and the starting code with InitProject.</summary>
        protected override FSTask LoadProjectCode(byte[] bytesData)
        {
            return InitProject(bytesData);
        }
    }
}
