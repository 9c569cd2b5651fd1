/*
 * Builds the shared control layer for a find-error question: it loads a "findErrorOp_Out"
 * component sized to the container, wires the zoom buttons to the abstract zoom methods, and keeps
 * a progress list with one slot per error. Subclasses call InitProcessData once the total error
 * count is known. Each detection result then goes through HandleDetectResult, which advances the
 * found counter, redraws the progress list and forwards the result to OnResult. ShowTimeoutState
 * marks the slots that are still unfound as wrong. _totalErrorNum, _foundErrorNum and _isTimeout
 * are the state that the list item renderer reads on every refresh.
 */
using FairyGUI;
using Scripts.Hotfix;
using System;
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// <para>容器基类：管理界面的显示、缩放等等，但特定于某个类型的问题控制继续在子类里面</para>
    /// <para>主要通过SetConfig()和RenderAnswer()两个函数所控制问题数据的变化及渲染</para>
    /// <para>其余的对屏幕/查白位置、放大/缩小的控制放在这个基类</para>
    /// </summary>
    public abstract class BaseFindErrorContent
    {
        /// <summary>
        /// Receives count, ids and indices unchanged from HandleDetectResult, and is invoked even
        /// when count is zero.
        /// </summary>
        public Action<int, List<string>, List<int>> OnResult;                         // 结果检测完毕回调
        public Action OnComplete;
        protected GButton? _btnZoomIn;
        protected GButton? _btnZoomOut;
        protected GButton? _btnZoomReset;
        protected GComponent? _findErrorProcessCom;
        protected GList? _findErrorProcessList;
        public GComponent controllerCom; // 整个界面
        public GComponent baseCom;
        public QuestionFindError _questionFindError = null!;
        protected int _totalErrorNum = 0;           // 总错误数
        protected int _foundErrorNum = 0;           // 已经发现的错误数
        /// <summary>
        /// Once set, every slot not yet found renders as "wrong". Only InitProcessData clears it
        /// again.
        /// </summary>
        protected bool _isTimeout = false;          // 计时结束（整体是否错误）
        public BaseFindErrorContent(GComponent container)
        {
            controllerCom = UIPackage.CreateObject("FindError", "findErrorOp_Out").asCom;
            controllerCom.size = container.size;
            container.AddChild(controllerCom);


            // Each lookup tolerates a missing child: the field stays null, and the null checks
            // below skip that button or the progress display.
            _btnZoomIn = controllerCom.GetChild("btnZoomIn")?.asButton;
            _btnZoomIn?.onClick.Add(ZoomIn);
            _btnZoomOut = controllerCom.GetChild("btnZoomOut")?.asButton;
            _btnZoomOut?.onClick.Add(ZoomOut);
            _btnZoomReset = controllerCom.GetChild("btnZoomReset")?.asButton;
            _btnZoomReset?.onClick.Add(ZoomReset);

            _findErrorProcessCom = controllerCom.GetChild("findErrorProcess")?.asCom;
            if (_findErrorProcessCom != null)
            {
                _findErrorProcessList = _findErrorProcessCom.GetChild("list")?.asList;
                // Stays hidden until RefreshProcessUI sees a positive total error count.
                _findErrorProcessCom.visible = false;
            }
        }
        protected void HandleDetectResult(int count, List<string> ids, List<int> indices)
        {
            // Only a positive count moves the progress. A zero count still reaches OnResult but
            // leaves the list untouched.
            if (count > 0)
            {
                _foundErrorNum += count;
                RefreshProcessUI();
            }
            OnResult?.Invoke(count, ids, indices);
        }
        protected void InitProcessData(int totalErrors)
        {
            // Resets the counters for a new question, so it must run before that question's first
            // HandleDetectResult. It also shows the zoom buttons, which a subclass can hide again
            // afterwards.
            _totalErrorNum = totalErrors;
            _foundErrorNum = 0;
            _isTimeout = false;
            SetZoomVisible(true);
            RefreshProcessUI();
        }
        // UI刷新 - 当前已查白的数量显示为正确，剩余显示为普通灰色
        public void ShowTimeoutState()
        {
            // Later refreshes render every unfound slot as "wrong", not "normal".
            _isTimeout = true;
            RefreshProcessUI();
        }
        private void RefreshProcessUI()
        {
            if (_findErrorProcessCom != null && _findErrorProcessList != null)
            {
                // With a total of zero the whole progress component is hidden.
                _findErrorProcessCom.visible = _totalErrorNum > 0;
                // One list item per error. The renderer is reassigned on every refresh and reads
                // the counters at render time.
                _findErrorProcessList.numItems = _totalErrorNum;
                _findErrorProcessList.itemRenderer = RenderNumProcess;
                _findErrorProcessList.ResizeToFit();
            }
        }
        private void RenderNumProcess(int index, GObject item)
        {
            Controller controller = item.asCom.GetController("state");
            // Slots are filled in order. For example, with a total of 3 and 1 found, slot 0 is
            // "right" and slots 1 and 2 are "normal", or "wrong" after a timeout.
            controller.SetSelectedPage(index < _foundErrorNum ? "right" : (_isTimeout ? "wrong" : "normal"));
        }
        protected void SetZoomVisible(bool visible)
        {
            if (_btnZoomIn != null) _btnZoomIn.visible = visible;
            if (_btnZoomOut != null) _btnZoomOut.visible = visible;
            if (_btnZoomReset != null) _btnZoomReset.visible = visible;
        }
        public abstract FSTask SetConfig(FindErrorMortonInfo info);
        public abstract void RenderAnswer();
        public abstract void CorrectAll();
        public abstract void Dispose();
        public abstract void ZoomIn();
        public abstract void ZoomOut();
        public abstract void ZoomReset();
    }
}
