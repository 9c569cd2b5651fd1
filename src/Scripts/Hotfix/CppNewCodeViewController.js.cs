/*
 * Part of the C++ code view controller: async state machines that run code on the remote judge,
 * save or read the editor's code, load the Scratch stage view and act on a run's result string,
 * plus a class whose methods handle calls arriving as JSON from the embedded browser pages. Each
 * state machine keeps its resume point in an int field, stores the pending awaiter when an await
 * isn't complete and returns, then picks up at the matching branch when the builder calls MoveNext
 * again; -2 marks completion. The judge run writes the prefixed code into the editor, asks for a
 * session key, then polls every 500 ms until a parsed result, a failure or the attempt limit. The
 * machines and handlers share state through the controller: _cppCodeCommonInfo.isOJRuning,
 * StageView, scratchIdeIsReady, isIdeFocus, isOJInput and the terminal and quick-input components.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using DG.Tweening;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CppNew;
using LitJson;
using Newtonsoft.Json;
using Scripts.Application;
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using Scripts.Hotfix;
#pragma warning disable 0183

namespace Scripts.Hotfix
{
public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
{
    private sealed partial class byh : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        // The machine's state: the resume point, the builder, the owner and the arguments of
        // RunJSErrorOJCode, then the locals that live across awaits.
        public int aagj;
        public VeryFS.Utilities.Async.TaskMethodBuilder<string> aagk;
        public CppNewCodeViewController aagl;
        public Action<bool> runComplete;
        public string caoncatPreCode;
        public string code;
        public int lineCount;
        public bool isJsToOJMode;
        public string jsEngineErrorInfo;
        private WebAPI aagm;
        private CPPNewQuestionTemplate aagn;
        /// <summary>
        /// aago holds the raw session-key reply and then, when the reply carries data.sessionKey,
        /// that key; every poll sends it and the log lines report it.
        /// </summary>
        private string aago;
        private string aagp;
        private JsonData aagq;
        /// <summary>
        /// aagr counts failed polls in the current run; the loop stops once it reaches 60.
        /// </summary>
        private int aagr;
        private JsonData aags;
        private Exception aagt;
        private Exception aagu;
        private VeryFS.Utilities.Async.FSTask.Awaiter aagv;
        private VeryFS.Utilities.Async.FSTask<string>.Awaiter aagw;

        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            // Any value outside 0 to 4 starts from the top; 0 resumes after the editor write, 1
            // after the session-key request, 2 after the delay, 3 after the poll and 4 after the
            // result parse.
            int num = aagj;
            string result;
            try
            {
                // States 1 to 4 all come after the editor write, so resuming in them skips
                // straight into the judge section.
                bool resumingJudge = num >= 1 && num <= 4;
                if (!resumingJudge)
                {
                    VeryFS.Utilities.Async.FSTask.Awaiter awaiter;
                    if (num != 0)
                    {
                        // Set before any await so the polling loop's condition holds; the failure
                        // paths below clear it again.
                        aagl._cppCodeCommonInfo.isOJRuning = true;
                        aagm = WebAPI.Instance;
                        GamePlayTemplate template = aagl._courseProxy.CurQuestion?.template;
                        // The as-cast gives null for any other template type, and then the
                        // punctuation step is skipped.
                        aagn = (template as CPPNewQuestionTemplate);
                        if (aagn != null)
                        {
                            if (aagn.needAutoTranslatePunctuation)
                            {
                                // Only the judged code is converted; the editor receives
                                // caoncatPreCode exactly as passed in.
                                code = IL2CppUtility.ReplaceChineseSymbolCpp(code);
                            }
                        }
                        awaiter = aagl.SetEditorString(caoncatPreCode).GetAwaiter();
                        // If the editor write is still pending, record state 0 and the awaiter and
                        // return; the builder re-enters MoveNext when it finishes.
                        if (!awaiter.IsCompleted)
                        {
                            aagj = num = 0;
                            aagv = awaiter;
                            CppNewCodeViewController.byh stateMachine = this;
                            aagk.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        // Resuming from state 0: take back the stored awaiter and reset the field
                        // so the finished awaiter isn't kept.
                        awaiter = aagv;
                        aagv = default(VeryFS.Utilities.Async.FSTask.Awaiter);
                        aagj = num = -1;
                    }
                    // GetResult rethrows a failed editor write; that skips the judge entirely and
                    // faults the returned task through the outermost catch.
                    awaiter.GetResult();
                }
                // finished records whether a final report has been made; while it stays false, the
                // cleanup after the try block reports failure.
                bool finished = false;
                try
                {
                    // States 2 to 4 resume inside the polling loop; resumingPoll forces one pass
                    // through the loop body so the pending step completes even if the loop
                    // condition would now be false.
                    bool polling = num >= 2 && num <= 4;
                    bool resumingPoll = polling;
                    if (!polling)
                    {
                        VeryFS.Utilities.Async.FSTask<string>.Awaiter awaiter2;
                        if (num != 1)
                        {
                            aago = "";
                            // The language argument is "7" for the new judge and "C++" otherwise,
                            // and the last two flags are IsNewOJJudge and its negation, so exactly
                            // one of them is true; the nickname is null when there is no UserInfo.
                            awaiter2 = aagm.RunCppOJCodeSessionKey(aagl._appProxy.UserId.ToString(), aagl._appProxy.UserInfo?.nickname, aagl._cppCodeCommonInfo.questionId, code, aagl._cppCodeCommonInfo.IsNewOJJudge ? "7" : "C++", aagl.GetOJInputAreaValue(), false, true, 0, aagl._cppCodeCommonInfo.IsNewOJJudge, !aagl._cppCodeCommonInfo.IsNewOJJudge).GetAwaiter();
                            if (!awaiter2.IsCompleted)
                            {
                                aagj = num = 1;
                                aagw = awaiter2;
                                CppNewCodeViewController.byh stateMachine = this;
                                aagk.AwaitUnsafeOnCompleted(ref awaiter2, ref stateMachine);
                                return;
                            }
                        }
                        else
                        {
                            awaiter2 = aagw;
                            aagw = default(VeryFS.Utilities.Async.FSTask<string>.Awaiter);
                            aagj = num = -1;
                        }
                        // The awaited reply text is kept as the key first, so it stays in use when
                        // the parsed data has no sessionKey entry.
                        aagp = awaiter2.GetResult();
                        aago = aagp;
                        aagp = null;
                        // A nonzero errorCode leaves polling false, which leads to the else branch
                        // below and then to the failure report.
                        if (aagm.errorCode == 0)
                        {
                            aagq = aagm.requestedData["data"];
                            if (aagq != null && aagq.ContainsKey("sessionKey"))
                            {
                                aago = aagq.ReadString("sessionKey", "");
                            }
                            // Attempt counter starts at zero for each run.
                            aagr = 0;
                            polling = true;
                        }
                    }
                    if (polling)
                    {
                        // Each pass waits 500 ms, polls once, then either parses the result and
                        // breaks or counts a failure; with aagr going from 0 to 59 that is at most
                        // 60 polls, so at least 30 seconds of delays before giving up. isOJRuning
                        // being cleared also ends the loop at the next check.
                        while (resumingPoll || (aagr < 60 && aagl._cppCodeCommonInfo.isOJRuning))
                        {
                            resumingPoll = false;
                            try
                            {
                                // Resuming at state 4 means the poll already succeeded, so the
                                // delay and the request are both skipped; resuming at 3 skips only
                                // the delay.
                                bool judged = num == 4;
                                if (num != 3 && num != 4)
                                {
                                    VeryFS.Utilities.Async.FSTask.Awaiter awaiter3;
                                    if (num != 2)
                                    {
                                        awaiter3 = VeryFS.Utilities.Async.FSTask.Delay(500).GetAwaiter();
                                        if (!awaiter3.IsCompleted)
                                        {
                                            aagj = num = 2;
                                            aagv = awaiter3;
                                            CppNewCodeViewController.byh stateMachine = this;
                                            aagk.AwaitUnsafeOnCompleted(ref awaiter3, ref stateMachine);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        awaiter3 = aagv;
                                        aagv = default(VeryFS.Utilities.Async.FSTask.Awaiter);
                                        aagj = num = -1;
                                    }
                                    awaiter3.GetResult();
                                }
                                if (!judged)
                                {
                                    VeryFS.Utilities.Async.FSTask.Awaiter awaiter4;
                                    if (num != 3)
                                    {
                                        // The poll's outcome is read from the WebAPI instance's
                                        // errorCode, errorMsg and requestedData, not from the
                                        // awaited value.
                                        awaiter4 = aagm.RunCppOJCode(aago, true, false, 20, false).GetAwaiter();
                                        if (!awaiter4.IsCompleted)
                                        {
                                            aagj = num = 3;
                                            aagv = awaiter4;
                                            CppNewCodeViewController.byh stateMachine = this;
                                            aagk.AwaitUnsafeOnCompleted(ref awaiter4, ref stateMachine);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        awaiter4 = aagv;
                                        aagv = default(VeryFS.Utilities.Async.FSTask.Awaiter);
                                        aagj = num = -1;
                                    }
                                    awaiter4.GetResult();
                                    // Success needs errorCode 0 and errorMsg exactly "success";
                                    // any other reply counts as a failed attempt and polling
                                    // continues.
                                    judged = aagm.errorCode == 0 && aagm.errorMsg == "success";
                                }
                                if (judged)
                                {
                                    VeryFS.Utilities.Async.FSTask.Awaiter awaiter5;
                                    if (num != 4)
                                    {
                                        // The data node of the successful poll goes to
                                        // ParseOJLocalResult together with the negation of
                                        // isJsToOJMode, isJsToOJMode itself, lineCount and
                                        // jsEngineErrorInfo.
                                        aags = aagm.requestedData["data"];
                                        awaiter5 = aagl.ParseOJLocalResult(aags, !isJsToOJMode, true, lineCount, isJsToOJMode, jsEngineErrorInfo).GetAwaiter();
                                        if (!awaiter5.IsCompleted)
                                        {
                                            aagj = num = 4;
                                            aagv = awaiter5;
                                            CppNewCodeViewController.byh stateMachine = this;
                                            aagk.AwaitUnsafeOnCompleted(ref awaiter5, ref stateMachine);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        awaiter5 = aagv;
                                        aagv = default(VeryFS.Utilities.Async.FSTask.Awaiter);
                                        aagj = num = -1;
                                    }
                                    awaiter5.GetResult();
                                    // runComplete(true) is raised only after the parse has
                                    // finished.
                                    Action<bool> action = runComplete;
                                    action?.Invoke(true);
                                    object[] args = new object[]
                                    {
                                    aagl._cppCodeCommonInfo.ojProblemId,
                                    aago,
                                    aagl._cppCodeCommonInfo.IsNewOJJudge
                                    };
                                    string str = "OJ-RunCode-ojProblemId-{0}-sessionKey-{1}-IsNewOJJudge-{2}";
                                    string str2 = string.Format(str, args);
                                    IL2Log.LogOnline(str2, null);
                                    // Marking finished keeps both failure reports below from
                                    // running for this run.
                                    finished = true;
                                    break;
                                }
                                // A failed attempt logs the reply's errMsg and sends
                                // EVT_CPP_OJ_JUDGE_COMPLETE each time, then bumps the counter and
                                // loops again.
                                UnityEngine.Debug.LogError("error codeinfo=" + aagm.requestedData.ReadString("errMsg", ""));
                                VeryFacade.Instance.SendNotification("EVT_CPP_OJ_JUDGE_COMPLETE", null, null);
                                int num7 = aagr;
                                aagr = num7 + 1;
                            }
                            catch (Exception ex)
                            {
                                // An exception in a pass stops polling: report false, log, clear
                                // the running flag, notify and leave the loop.
                                aagt = ex;
                                Action<bool> action3 = runComplete;
                                action3?.Invoke(false);
                                IL2Log.LogError("RunCppOJCode->" + aagt.Message, CppNewCodeViewController.TAG);
                                aagl._cppCodeCommonInfo.isOJRuning = false;
                                VeryFacade.Instance.SendNotification("EVT_CPP_OJ_JUDGE_COMPLETE", null, null);
                                break;
                            }
                        }
                        // Runs whenever the loop ended without a parsed result: attempts used up,
                        // isOJRuning cleared, or the break in the catch above.
                        if (!finished)
                        {
                            Action<bool> action2 = runComplete;
                            action2?.Invoke(false);
                            aagl._cppCodeCommonInfo.isOJRuning = false;
                            VeryFacade.Instance.SendNotification("EVT_CPP_OJ_JUDGE_COMPLETE", null, null);
                            object[] args = new object[]
                            {
                            aagl._cppCodeCommonInfo.ojProblemId,
                            aago,
                            aagl._cppCodeCommonInfo.IsNewOJJudge
                            };
                            string str = "OJ-RunCode-ojProblemId-{0}-sessionKey-{1}-IsNewOJJudge-{2}";
                            string str2 = string.Format(str, args);
                            IL2Log.LogOnline(str2, null);
                            // Setting finished here keeps the cleanup after the outer try from
                            // reporting again.
                            finished = true;
                        }
                    }
                    else
                    {
                        // Session-key request failed: log and drop the key; finished stays false,
                        // so the cleanup below reports failure.
                        IL2Log.LogOnline(string.Format("OJ-RunJSErrorOjCode-ojProblemId-{0}-sessionKey{1}-IsNewOJJudge-{2}", aagl._cppCodeCommonInfo.ojProblemId, aago, aagl._cppCodeCommonInfo.IsNewOJJudge), null);
                        aago = null;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the session-key request, or from reporting code outside the
                    // per-pass catch, are only logged here; the task still completes normally.
                    aagu = ex;
                    IL2Log.LogError("RunJSErrorOJCode->" + aagu.Message, CppNewCodeViewController.TAG);
                }
                // Shared failure report for every path that never set finished.
                if (!finished)
                {
                    runComplete?.Invoke(false);
                    aagl._cppCodeCommonInfo.isOJRuning = false;
                    VeryFacade.Instance.SendNotification("EVT_CPP_OJ_JUDGE_COMPLETE", null, null);
                }
                // The returned string is null on every path that completes normally.
                result = null;
            }
            catch (Exception ex3)
            {
                // Exceptions that escape both inner handlers, such as a failed editor write, fault
                // the task instead of reporting through runComplete.
                Exception ex4 = ex3;
                aagj = -2;
                aagm = null;
                aagn = null;
                aagk.SetException(ex4);
                return;
            }
            // -2 marks the machine as done; the WebAPI and template references are released before
            // the result is set.
            aagj = -2;
            aagm = null;
            aagn = null;
            aagk.SetResult(result);
        }
        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
        }
    }

    /// <summary>
    /// Reads the editor's whole text and stores it in memory under curOpenFileName, the file
    /// currently open.
    /// </summary>
    private sealed class byr : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int aaiy;
        public VeryFS.Utilities.Async.TaskMethodBuilder aaiz;
        public CppNewCodeViewController aaja;
        private string editorCode;
        private string awaitedCode;
        private VeryFS.Utilities.Async.FSTask<string>.Awaiter pendingAwaiter;
        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int num = aaiy;
            try
            {
                VeryFS.Utilities.Async.FSTask<string>.Awaiter awaiter;
                // Any state other than 0 starts the read; 0 resumes after it.
                if (num != 0)
                {
                    awaiter = aaja.GetEditorString(-1L).GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        aaiy = num = 0;
                        pendingAwaiter = awaiter;
                        CppNewCodeViewController.byr stateMachine = this;
                        aaiz.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                        return;
                    }
                }
                else
                {
                    awaiter = pendingAwaiter;
                    pendingAwaiter = default(VeryFS.Utilities.Async.FSTask<string>.Awaiter);
                    aaiy = num = -1;
                }
                string result = awaiter.GetResult();
                awaitedCode = result;
                editorCode = awaitedCode;
                awaitedCode = null;
                // The store happens only after the read completes; if the read throws, the task
                // faults and nothing is stored.
                aaja.AddCodeToMemByName(aaja.curOpenFileName, editorCode);
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                aaiy = -2;
                editorCode = null;
                aaiz.SetException(ex2);
                return;
            }
            aaiy = -2;
            editorCode = null;
            aaiz.SetResult();
        }
        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
        }
    }

    /// <summary>
    /// Returns the editor's text as UTF-8 bytes, never null: a zero-length array when the editor is
    /// skipped or returns null or empty text.
    /// </summary>
    private sealed class bys : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int aaje;
        public VeryFS.Utilities.Async.TaskMethodBuilder<byte[]> aajf;
        public CppNewCodeViewController aajg;
        private string codeText;
        private byte[] codeBytes;
        private string editorText;
        private string awaitedText;
        private VeryFS.Utilities.Async.FSTask<string>.Awaiter pendingAwaiter;
        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int num = aaje;
            byte[] result;
            try
            {
                bool readEditor;
                VeryFS.Utilities.Async.FSTask<string>.Awaiter awaiter = default(VeryFS.Utilities.Async.FSTask<string>.Awaiter);
                if (num != 0)
                {
                    codeText = "";
                    // The editor is skipped only when no file is open and the IDE type is Skulpt;
                    // with a file open, or any other IDE type, it is read.
                    readEditor = !(string.IsNullOrEmpty(aajg.curOpenFileName) && aajg._cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt);
                    if (readEditor)
                    {
                        awaiter = aajg.GetEditorString(-1L).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            aaje = num = 0;
                            pendingAwaiter = awaiter;
                            CppNewCodeViewController.bys stateMachine = this;
                            aajf.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                }
                else
                {
                    awaiter = pendingAwaiter;
                    pendingAwaiter = default(VeryFS.Utilities.Async.FSTask<string>.Awaiter);
                    aaje = num = -1;
                    // Reaching state 0 means the read was started, so readEditor is restored to
                    // true for the branch below.
                    readEditor = true;
                }
                if (readEditor)
                {
                    string result2 = awaiter.GetResult();
                    awaitedText = result2;
                    editorText = awaitedText;
                    awaitedText = null;
                    // Null or empty editor text leaves codeText as "", which encodes to an empty
                    // array.
                    if (!string.IsNullOrEmpty(editorText))
                    {
                        codeText = editorText;
                    }
                    editorText = null;
                }
                // For example, the text "é" encodes to the two bytes 0xC3 0xA9.
                codeBytes = Encoding.UTF8.GetBytes(codeText);
                result = codeBytes;
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                aaje = -2;
                codeText = null;
                codeBytes = null;
                aajf.SetException(ex2);
                return;
            }
            aaje = -2;
            codeText = null;
            codeBytes = null;
            aajf.SetResult(result);
        }
        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
        }
    }

    /// <summary>
    /// Prepares the Scratch stage view for sb3Url and waits until it reports initialized;
    /// scratchIdeIsReady is false throughout and becomes true only on success.
    /// </summary>
    private sealed class byv : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int aajq;
        public VeryFS.Utilities.Async.TaskMethodBuilder aajr;
        public string sb3Url;
        public bool unloadLast;
        public CppNewCodeViewController aajs;
        private StageViewInitContext initContext;
        private StageType stageType;
        private VeryFS.Utilities.Async.FSTask.Awaiter pendingAwaiter;
        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int num = aajq;
            try
            {
                VeryFS.Utilities.Async.FSTask.Awaiter awaiter;
                if (num != 0)
                {
                    aajs.scratchIdeIsReady = false;
                    // With unloadLast the old view is disposed and dropped, so a new one is built
                    // below; otherwise an existing view is reused and only re-initialized.
                    if (unloadLast)
                    {
                        aajs.StageView?.Dispose();
                        aajs.StageView = null;
                    }
                    initContext = null;
                    stageType = aajs._cppCodeCommonInfo.stageType;
                    // The init context type follows stageType and both carry sb3Url; for any other
                    // stage type the context stays null.
                    switch (stageType)
                    {
                        case StageType.Normal:
                            initContext = new IDEPlayerInitContext();
                            ((IDEPlayerInitContext)initContext).url = sb3Url;
                            break;
                        case StageType.CreativeStage:
                            initContext = new StageViewCreativeInitContext();
                            ((StageViewCreativeInitContext)initContext).url = sb3Url;
                            break;
                    }
                    // Creating, attaching and sizing happen only for a new view; a reused view
                    // keeps its attachment and size.
                    if (aajs.StageView == null)
                    {
                        if (aajs._cppCodeCommonInfo.stageType == StageType.Normal)
                        {
                            aajs.StageView = new StageViewIDEPlayer(true);
                        }
                        else
                        {
                            if (aajs._cppCodeCommonInfo.stageType == StageType.CreativeStage)
                            {
                                aajs.StageView = new StageViewCreative();
                            }
                        }
                        aajs.StageView.AttachTo(aajs.gContentCom, true, -1);
                        aajs.gContentCom.sortingOrder = 100;
                        var cppNewCodeCommonTerminal = aajs._cppNewCodeCommonTerminal;
                        if (cppNewCodeCommonTerminal != null)
                        {
                            // Sizes are applied only when the content component already has a
                            // positive size. With a terminal present, a Scratch view state of Min
                            // or Normal shrinks the stage to 0.01 instead of the component's size;
                            // any other state uses the full size, for example 800 by 600 for an
                            // 800 by 600 component.
                            if (aajs.gContentCom.width > 0f)
                            {
                                aajs.StageView.Width = ((cppNewCodeCommonTerminal.currentScratchViewState == ScratchViewState.Min || cppNewCodeCommonTerminal.currentScratchViewState == ScratchViewState.Normal) ? 0.01f : aajs.gContentCom.width);
                            }
                            if (aajs.gContentCom.height > 0f)
                            {
                                aajs.StageView.Height = ((cppNewCodeCommonTerminal.currentScratchViewState == ScratchViewState.Min || cppNewCodeCommonTerminal.currentScratchViewState == ScratchViewState.Normal) ? 0.01f : aajs.gContentCom.height);
                            }
                        }
                        else
                        {
                            // Without a terminal the stage always takes the component's full
                            // positive width and height.
                            if (aajs.gContentCom.width > 0f)
                            {
                                aajs.StageView.Width = aajs.gContentCom.width;
                            }
                            if (aajs.gContentCom.height > 0f)
                            {
                                aajs.StageView.Height = aajs.gContentCom.height;
                            }
                        }
                    }
                    aajs.gContentCom.visible = true;
                    IDEProxy.AiDog = AIDogProxy.Instance;
                    AIDogProxy.Instance.ClearTtsCache();
                    // Init runs on every load, for new and reused views alike, after the AI dog
                    // proxy is set and its TTS cache cleared.
                    aajs.StageView.Init(initContext);
                    awaiter = aajs.StageView.WaitForInitialized().GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        aajq = num = 0;
                        pendingAwaiter = awaiter;
                        CppNewCodeViewController.byv stateMachine = this;
                        aajr.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                        return;
                    }
                }
                else
                {
                    awaiter = pendingAwaiter;
                    pendingAwaiter = default(VeryFS.Utilities.Async.FSTask.Awaiter);
                    aajq = num = -1;
                }
                // GetResult rethrows an initialization failure, which faults the task and leaves
                // scratchIdeIsReady false.
                awaiter.GetResult();
                aajs.scratchIdeIsReady = true;
                // The keyboard query reports false when there is no quick-input component.
                IDEProxy.IsKeyBoardShown = (() => aajs._commonQuickInput?.IsShown ?? false);
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                aajq = -2;
                initContext = null;
                aajr.SetException(ex2);
                return;
            }
            aajq = -2;
            initContext = null;
            aajr.SetResult();
        }
        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
        }
    }

    /// <summary>
    /// Acts on a run's result string: a pass marker commits the answer as right and shows the pass
    /// screen, anything else is shown as a JS engine error.
    /// </summary>
    private sealed class byw : System.Runtime.CompilerServices.IAsyncStateMachine
    {
        public int aajw;
        public VeryFS.Utilities.Async.TaskMethodBuilder aajx;
        public string result;
        public CppNewCodeViewController aajy;
        private AnswerBuildParam.Builder answerBuilder;
        private VeryFS.Utilities.Async.FSTask.Awaiter pendingAwaiter;
        void System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
        {
            int num = aajw;
            try
            {
                // The pass check is an ordinal substring match anywhere in the string; state 0
                // re-enters the pass branch directly on resume.
                if (num == 0 || result.Contains("::edu_result:pass"))
                {
                    VeryFS.Utilities.Async.FSTask.Awaiter awaiter;
                    if (num != 0)
                    {
                        // The answer is submitted before ShowPass is awaited, and the builder
                        // reference is dropped once the pass screen returns.
                        answerBuilder = aajy.QueryCachedCommitAnswerParamBuilder(true);
                        answerBuilder.SetIsRight(1);
                        aajy.TryCommitCurrentQuestionAnswer(answerBuilder, true, false);
                        awaiter = aajy.ShowPass().GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            aajw = num = 0;
                            pendingAwaiter = awaiter;
                            CppNewCodeViewController.byw stateMachine = this;
                            aajx.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = pendingAwaiter;
                        pendingAwaiter = default(VeryFS.Utilities.Async.FSTask.Awaiter);
                        aajw = num = -1;
                    }
                    awaiter.GetResult();
                    answerBuilder = null;
                }
                else
                {
                    aajy.CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineError, result.Replace("::edu_result:", ""), true, false, null, true);
                }
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                aajw = -2;
                aajx.SetException(ex2);
                return;
            }
            aajw = -2;
            aajx.SetResult();
        }
        [System.Diagnostics.DebuggerHidden]
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
        {
        }
    }

    private sealed partial class byx
    {
        /// <summary>
        /// aakb is the controller every handler acts on; browser receives the reply script in aakk
        /// and the key release in aakg.
        /// </summary>
        public CppNewCodeViewController aakb;
        public VeryFS.Framework.Runtime.EmbeddedBrowser browser;
        public Action<bool> aakc;

        public byx()
        {
        }

        /// <summary>
        /// Toggles the imitation panel when the mission and its imitation browser exist; the
        /// sensor's buttonType is read from isShowImitationIng after the toggle call, "open" when
        /// true and "close" when false.
        /// </summary>
        internal void aakd(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            CppNewCodeCommonMission cppNewCodeCommonMission = this.aakb.CppNewCodeCommonMission;
            if (cppNewCodeCommonMission != null)
            {
                if (cppNewCodeCommonMission.imitationContentWebBrowser != null)
                {
                    if (this.aakb.CppNewCodeCommonMission.isShowImitationIng)
                    {
                        this.aakb.CppNewCodeCommonMission?.Hide_ImitationWebContent(false);
                    }
                    else
                    {
                        this.aakb.CppNewCodeCommonMission?.Show_ImitationWebContent();
                    }
                    CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_copymode_click", "buttonType", this.aakb.CppNewCodeCommonMission.isShowImitationIng ? "open" : "close");
                }
            }
        }

        /// <summary>
        /// Opens the imitation panel only when code imitation and autoOpenImitation are both on and
        /// it isn't already showing; unlike aakd it never hides the panel.
        /// </summary>
        internal void aake(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            CppNewCodeCommonMission cppNewCodeCommonMission = this.aakb.CppNewCodeCommonMission;
            if (cppNewCodeCommonMission != null)
            {
                if (cppNewCodeCommonMission.imitationContentWebBrowser != null)
                {
                    if (this.aakb._cppCodeCommonInfo.IsCodeImitation && this.aakb._cppCodeCommonInfo.autoOpenImitation)
                    {
                        if (!this.aakb.CppNewCodeCommonMission.isShowImitationIng)
                        {
                            this.aakb.CppNewCodeCommonMission?.Show_ImitationWebContent();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arguments arrive as a JSON array; only element 0 is used, converted to a string and
        /// passed to window.ReceiveFromCode in the imitation browser.
        /// </summary>
        internal void aakf(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            string text = jsonData[0].ToString();
            aakb.CallJsCode(aakb.CppNewCodeCommonMission.imitationContentWebBrowser, "window.ReceiveFromCode", text);
        }

        /// <summary>
        /// Editor gained focus: mark it, notify, and let the quick input and terminal react.
        /// </summary>
        internal void aakg(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            aakb.isIdeFocus = true;
            aakb.Facade.SendNotification("EVT_PYTHON_IDE_FOCUS", null, null);
            aakb._commonQuickInput?.OnEditorFocus();
            // isOJInput is checked before the terminal step and cleared afterwards, so the webview
            // focus request happens at most once per set.
            if (aakb.isOJInput)
            {
                aakb._ideWebviewCom.RequestFocus();
            }
            aakb._cppNewCodeCommonTerminal.OnEditorFocus();
            aakb.isOJInput = false;
            // Only when the browser is the PC build with a native browser is a LeftShift release
            // sent to it.
            PCEmbeddedBrowser pcembeddedBrowser = this.browser as PCEmbeddedBrowser;
            if (pcembeddedBrowser != null && pcembeddedBrowser.NativeBrowser != null)
            {
                pcembeddedBrowser.NativeBrowser.PressKey(KeyCode.LeftShift, KeyAction.Release);
            }
        }

        /// <summary>
        /// Editor lost focus: the notification goes out immediately, then isIdeFocus is cleared.
        /// </summary>
        internal void aakh(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            aakb.Facade.SendNotificationImmediately("EVT_PYTHON_IDE_NO_FOCUS", null, null);
            aakb.isIdeFocus = false;
        }

        /// <summary>
        /// Forwards element 0 as text in the gutter-width notification.
        /// </summary>
        internal void aaki(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.SetGutterWidth", null);
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            string text = jsonData[0].ToString();
            aakb.Facade.SendNotification("EVT_PYTHON_GUTTER_WIDTH", text, null);
        }

        internal void aakj(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            string text = jsonData[0].ToString();
            aakb.HandleJsWebErrorLog(text);
        }

        internal void aakk(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            string text = args.AsJSON;
            var js = JsonMapper.ToObject(text);
            string action = "ScratchRunEnd";
            string text2 = js[0].ToString();
            // A missing stage view and an empty or null value both end up as "".
            string text3 = this.aakb.StageView?.GetVariableValue(text2);
            
            if (string.IsNullOrEmpty(text3))
            {
                text3 = "";
            }
            var scriptContext = this.browser;
            if (scriptContext != null)
            {
                // JsonConvert.ToString turns the value into a quoted, escaped JS string literal,
                // so a value a"b becomes ScratchRunEnd("a\"b"); the script's result is ignored.
                scriptContext.EvaluateJavaScript($"{action}({JsonConvert.ToString(text3)})", delegate (string data)
                {
                }, false);
            }
        }

        /// <summary>
        /// Element 0 is the variable name and element 1 the value; the explicit casts expect both
        /// to be JSON strings, and nothing is set without a stage view.
        /// </summary>
        internal void aakl(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            string text = args.AsJSON;

            var js = JsonMapper.ToObject(text);
            string text2 = (string)js[0];
            string value = (string)js[1];

            this.aakb.StageView?.SetVariableValue(text2, value);
        }

        internal void aakm(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            this.aakb.Window_RunScratchProject();
        }

        /// <summary>
        /// The quick-input button works only once the IDE is ready; otherwise the quick-input view
        /// is closed.
        /// </summary>
        internal void aakn(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            if (this.aakb.CheckIdeIsReady(true))
            {
                this.aakb._commonQuickInput?.WebBtnQuickInputCallBack();
            }
            else
            {
                this.aakb._commonQuickInput?.CloseQuickInputView(true);
            }
        }

        internal void aako(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.ClearConsole", null);
            this.aakb.ClearConsole();
        }

        /// <summary>
        /// Same effect as aako; only the logged name differs.
        /// </summary>
        internal void aakp(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.ResetOutput", null);
            this.aakb.ClearConsole();
        }

        /// <summary>
        /// Marks the controller as waiting for input, then calls WaitInput.
        /// </summary>
        internal void aakq(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.WaitInput", CppNewCodeViewController.TAG);
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            string text = jsonData[0].ToString();
            this.aakb.isWaitingInput = true;
            this.aakb.WaitInput();
        }

        /// <summary>
        /// Text starting with "::edu_result" goes to OnResult, anything else to the terminal; for
        /// example "::edu_result:pass" is handled as a result and "hello" is printed, and both are
        /// logged.
        /// </summary>
        internal void aakr(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            string text = jsonData[0].ToString();
            if (text.StartsWith("::edu_result"))
            {
                this.aakb.OnResult(text);
            }
            else
            {
                this.aakb.PrintToTerminal(text, false);
            }
            IL2Log.LogOnline("window.SetOutput->" + text, CppNewCodeViewController.TAG);
        }

        /// <summary>
        /// Starts its async body on a fresh state machine holding this object and the arguments; -1
        /// marks it as not started, and control returns here at the body's first pending await.
        /// </summary>
        [AsyncStateMachine(typeof(CppNewCodeViewController.byx.epj))]
        [System.Diagnostics.DebuggerStepThrough]
        internal void aaks(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            CppNewCodeViewController.byx.epj epj = new CppNewCodeViewController.byx.epj();
            epj.avcr = AsyncVoidMethodBuilder.Create();
            epj.avcs = this;
            epj.args = args;
            epj.avcq = -1;
            epj.avcr.Start<CppNewCodeViewController.byx.epj>(ref epj);
        }

        /// <summary>
        /// Completion callback that ignores isSuccess and always calls StopRun(false).
        /// </summary>
        internal void aakt(bool isSuccess)
        {
            this.aakb.StopRun(false);
        }

        internal void aaku(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.ExcuteFinish", CppNewCodeViewController.TAG);
            this.aakb._isExecuteFinish = true;
            // ExcutePythonFinish runs only when no judge compile is in progress and, where H5 is
            // supported, the H5 view is hidden.
            if (this.aakb._cppCodeCommonInfo.isSupportH5)
            {
                if (!this.aakb._webH5ViewCom.visible)
                {
                    if (!this.aakb.isOJCompileIng)
                    {
                        this.aakb.ExcutePythonFinish();
                    }
                }
            }
            else
            {
                if (!this.aakb.isOJCompileIng)
                {
                    this.aakb.ExcutePythonFinish();
                }
            }
            // LastOssURL falls back to the draft URL when empty, goes out with the tracking event
            // and is then reset to "", so each run starts without a leftover URL.
            if (string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                OssHelper.LastOssURL = this.aakb._cppCodeCommonInfo.draftUrl;
            }
            VeryFacade.Instance.SendNotification("EVT_CODE_JS_EXECUTE_FINISH", null, null);
            // Duration is in whole seconds, truncated by the int cast: a start at 10.2 and finish
            // at 22.9 gives 12. A blank controlBoardType is reported as "none".
            this.aakb._courseProxy.LearningProxy.TrackClassRunCodeFinish(this.aakb._isHomework, "", true, OssHelper.LastOssURL, (int)(Time.realtimeSinceStartup - this.aakb.LastRunStartTime), string.IsNullOrWhiteSpace(this.aakb._cppCodeCommonInfo.controlBoardType) ? "none" : this.aakb._cppCodeCommonInfo.controlBoardType, VeryFS.Utilities.Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.Connected);
            OssHelper.LastOssURL = "";
            this.aakb.CloseWindowsScratchAndVirtualKeyboard();
        }

        internal void aakv(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.ListDir", null);
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            string text = jsonData[0].ToString();
            // Passes element 0 of the arguments to ListDir as text.
            this.aakb.ListDir(text);
        }

        internal void aakw(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            string text = jsonData[0].ToString();
            // Passes element 0 of the arguments to SetWebH5Snapshot as text.
            this.aakb.SetWebH5Snapshot(text);
        }

        [AsyncStateMachine(typeof(CppNewCodeViewController.byx.epk))]
        [System.Diagnostics.DebuggerStepThrough]
        internal void aakx(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            // Same start pattern as aaks, with its own state machine.
            CppNewCodeViewController.byx.epk epk = new CppNewCodeViewController.byx.epk();
            epk.avcw = AsyncVoidMethodBuilder.Create();
            epk.avcx = this;
            epk.args = args;
            epk.avcv = -1;
            epk.avcw.Start<CppNewCodeViewController.byx.epk>(ref epk);
        }

        [AsyncStateMachine(typeof(CppNewCodeViewController.byx.epl))]
        [System.Diagnostics.DebuggerStepThrough]
        internal void aaky(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            // Same start pattern as aaks, with its own state machine.
            CppNewCodeViewController.byx.epl epl = new CppNewCodeViewController.byx.epl();
            epl.avdd = AsyncVoidMethodBuilder.Create();
            epl.avde = this;
            epl.args = args;
            epl.avdc = -1;
            epl.avdd.Start<CppNewCodeViewController.byx.epl>(ref epl);
        }

        /// <summary>
        /// Shows element 0 as JS engine output in the terminal and error box when present, then
        /// always finishes the run and sends "Kill" to the page.
        /// </summary>
        internal void aakz(ZenFulcrum.EmbeddedBrowser.JSONNode args)
        {
            IL2Log.LogOnline("window.AlertContent", CppNewCodeViewController.TAG);
            string asJSON = args.AsJSON;
            var jsonData = JsonMapper.ToObject(asJSON);
            if (jsonData != null && jsonData[0] != null)
            {
                this.aakb.CombineErrorToTerminalAndErrorBox(CppCodeMessageType.JSEngineOutput, jsonData[0].ToString(), true, false, null, true);
            }
            this.aakb.ExcutePythonFinish();
            this.aakb.CallJsCode("Kill", "", true);
        }
    }
}
}
