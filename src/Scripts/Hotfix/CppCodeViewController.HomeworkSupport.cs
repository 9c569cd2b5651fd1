using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the C++ code controller that CppCodeViewController.ProjectDataAndSubmit.cs calls
    /// and no other piece declares.
    /// </summary>
    public partial class CppCodeViewController
    {
        /// <summary>Index of the file name among the parts of MortonUtils.CodeToArrayString.</summary>
        private const int CustomCodeFileNamePart = 4;

        /// <summary>The app's sprite loader.</summary>
        private PrefabLoader PrefabLoader
        {
            get { return API.View.GetPrefabLoader(); }
        }

        /// <summary>Sets the code that the editor puts before and after the student's code.</summary>
        private void SetFrontAndEndCode(string front, string end)
        {
            frontCode = front ?? string.Empty;
            endCode = end ?? string.Empty;
        }

        /// <summary>
        /// Records, for the current question, the file name that the custom code was saved under
        /// (part 4 of the split code file).
        /// </summary>
        private void UpdateStudyReportFilePath(string[] codeParts)
        {
            if (codeParts == null || _courseProxy?.CurQuestion == null) return;
            var fileName = codeParts.Length > CustomCodeFileNamePart ? codeParts[CustomCodeFileNamePart] : string.Empty;
            _customCodeFilePath[_courseProxy.CurQuestion.id] = fileName;
        }

        /// <summary>
        /// Tells the auto rules how a code run ended (2: failure), through the code.result rule
        /// variable.
        /// </summary>
        private void NotifyAutoRuleRunCodeEnd(int result)
        {
            EventManager.FireEvent(RuleVarType.CODE_RESULT, result.ToString());
        }

        /// <summary>
        /// Lets the student edit the code area or locks it, through the web editor. (The editor
        /// function's name is not in the code; it is called by this method's name.)
        /// </summary>
        private void SetCodeEditAreaState(bool editable)
        {
            CallJsCode("SetCodeEditAreaState", new Dictionary<string, object> { { "editable", editable } });
        }

        /// <summary>Width over height of the creation canvas (4:3, as the embedded stage keeps it).</summary>
        private const float CreationCanvasRatio = 1.33f;

        /// <summary>
        /// The size of the creation canvas in the stage window: the window's stage component
        /// width, and the height that keeps the 4:3 ratio.
        /// </summary>
        private (int width, float height) GetCreationCanvasSize()
        {
            GComponent stageCom = windowedStage != null ? windowedStage.GetChild("stageCom")?.asCom : null;
            float width = stageCom != null ? stageCom.width : (gWindowedContentCom != null ? gWindowedContentCom.width : 0f);
            return ((int)width, width / CreationCanvasRatio);
        }

        /// <summary>
        /// Opens or closes the stage window. Opening resizes the window's content from
        /// <paramref name="fromSize"/> to <paramref name="width"/> x <paramref name="height"/> over
        /// <paramref name="duration"/> seconds and waits for it; closing puts the stage back.
        /// </summary>
        private async FSTask ChangeScratchStatus(bool isOpen, float duration = 0f, int width = 0, int height = 0, Vector2 fromSize = default)
        {
            await OpenCppWindowMode(isOpen);
            if (!isOpen || gWindowedContentCom == null) return;
            if (duration <= 0f)
            {
                gWindowedContentCom.size = new Vector2(width, height);
                return;
            }
            gWindowedContentCom.size = fromSize;
            gWindowedContentCom.TweenResize(new Vector2(width, height), duration);
            await FSTask.Delay((int)(duration * 1000));
        }

        /// <summary>Hides the lower part of the finish view (its search part too), when the view is there.</summary>
        private void HideLower()
        {
            gameFinishViewController?.HideLower();
        }

        /// <summary>The learner's profile task (registered on first use).</summary>
        private Proxies.ProfileTaskProxy ogProfileTaskProxy
        {
            get
            {
                var proxy = Facade.RetrieveProxy(Proxies.ProfileTaskProxy.NAME) as Proxies.ProfileTaskProxy;
                if (proxy == null)
                {
                    proxy = new Proxies.ProfileTaskProxy();
                    Facade.RegisterProxy(proxy);
                }
                return proxy;
            }
        }

        /// <summary>The code type reported with the task: the IDE type's number.</summary>
        private int GetCodeType()
        {
            return (int)_cppCodeCommonInfo.ideType;
        }

        /// <summary>Where the homework's saving stands.</summary>
        private WorkStatus _homeworkState = WorkStatus.NONE;

        private void SetHomeworkState(WorkStatus state)
        {
            _homeworkState = state;
        }

        /// <summary>The status line shown over the screen while homework is submitted.</summary>
        private readonly SubmitMessageView messageView = new SubmitMessageView();

        /// <summary>
        /// Decides from the stored error count whether the client H5 help shows because of errors,
        /// and starts its duration ticker when it just began to show.
        /// </summary>
        private void SetH5BtnVisibleByCodeErrorTimes(int codeErrorTimes)
        {
            bool wasShown = _clientH5ShowByErrorCount;
            _clientH5ShowByErrorCount = API.View.APP.UIApplicationSetting.IsCommonCodeH5ShowErrorCount(GetCodeLang(), codeErrorTimes);
            if (_clientH5ShowByErrorCount && !wasShown)
            {
                _ = TickH5DurationAsync();
            }
        }
    }
}
