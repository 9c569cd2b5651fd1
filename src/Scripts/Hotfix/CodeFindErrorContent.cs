/*
 * Wraps a CodeFindError as a find-error content container. The constructor places a
 * "ContentContainer" at the bottom of the given component, creates the question inside it, and
 * routes its detection results into the base progress handling and its completion into OnComplete.
 * SetConfig awaits the data conversion, initialises the question, resets progress to
 * info.totalErrorCount and shows zoom only for long code. Answer rendering, zoom and disposal
 * delegate to the CodeFindError.
 */
using FairyGUI;
using FairyGUI.Utils;
using System;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 代码类型的容器，控制放大缩小
    /// 主要通过SetConfig()和RenderAnswer()两个函数所控制问题数据的变化及渲染
    /// </summary>
    public class CodeFindErrorContent : BaseFindErrorContent
    {
        private CodeFindError _findError = null;
        public const string TAG = "[CodeFindErrorContent]";
        GGraph background;
        private GComponent containerCom;
        public CodeFindErrorContent(GComponent com) : base(com)
        {
            var content = com;
            containerCom = UIPackage.CreateObject("FindError", "ContentContainer").asCom;
            containerCom.size = content.size;
            content.AddChild(containerCom);
            // The base constructor has already added the controller layer to com. Index 0 puts the
            // question container beneath it, so the zoom buttons and progress list stay on top.
            content.SetChildIndex(containerCom, 0);
            _questionFindError = new CodeFindError(containerCom, 24);
            _findError = (CodeFindError)_questionFindError;
            _questionFindError.OnResult = HandleDetectResult;
            // OnComplete is read when the question completes, so it may be assigned after this
            // constructor runs.
            _questionFindError.OnComplete = () => OnComplete?.Invoke();
        }

        /* ===== 核心方法 ===== */
        // 问题的初始化，填入原始数据 - 完成初始化
        public async override FSTask SetConfig(FindErrorMortonInfo info)
        {
            var config = await FindErrorDataAdapter.Convert(info);
            _findError.Init(config);
            InitProcessData(info.totalErrorCount);
            // InitProcessData has just shown the zoom buttons. This line hides them again unless
            // the display mode is LONG_CODE.
            SetZoomVisible(info.displayMode == FindErrorDisplayMode.LONG_CODE);
        }

        // 查错题，不同模式的处理
        public override void RenderAnswer()
        {
            LocateFirstError();
            _findError.ShowRemainingErrors();
        }

        // 答对题目所有热区直接显示为查白
        public override void CorrectAll()
        {
            // Only the Complete display type turns every hot area corrected at the end. Immediate
            // and None leave the areas as they are.
            if (_findError.answerDisplayType == CodeFindError.AnswerDisplayType.Complete)
            {
                _findError.CorrectAll();
            }
        }

        // 定位到第一个错误处
        public void LocateFirstError()
        {
            _findError?.FocusToFirstUnfoundError(true);
        }

        // 问题切换：销毁容器，清理对应元素
        public override void Dispose()
        {
            // UnInit disposes the question, including its container and root, before the zoom
            // buttons are hidden and the controller layer is disposed.
            _findError.UnInit();
            SetZoomVisible(false);
            controllerCom?.Dispose();
            background?.Dispose();
        }


        public override void ZoomIn()
        {
            _findError.ZoomIn();
        }

        public override void ZoomOut()
        {
            _findError.ZoomOut();
        }

        public override void ZoomReset()
        {
            _findError.ZoomReset();
        }

    }
}
