/*
 * Drives two on-screen touch controls, a direction pad and a space key, shown over a windowed
 * stage so a running program can take arrow and space input. OnCreate must run first: it finds
 * both components under the popup's content pane and wires each button's touch begin and end to
 * KeyDown, which forwards press and release to the stage view and regains focus through a web-view
 * capture. OnRegister then stores the CodeCommonInfo that OnUpdate reads and shows or hides the
 * controls. While a run is in progress, OnUpdate hides the controls whenever a quick input or the
 * system touch keyboard appears, and restores them when it closes.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Newtonsoft.Json;
using PureMVC.Patterns.Mediator;
using SkiaSharp;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Application = UnityEngine.Application;

namespace Scripts.Hotfix
{
    public abstract class CodeCommonWindowedScratchVirtualKeyboard
    {
        protected ICodeIdeViewController _codeCommonViewController;
        private GComponent gKeyboard_dir;
        private GComponent gKeyboard_space;
        protected GComponent _rootView;
        protected CodeCommonInfo _codeComminInfo;
        private float defaultKeyboardDir_x;
        private float defaultKeyboardDir_y;
        private float defaultKeyboardSpace_x;
        protected CodeCommonQuickInput _codeCommonQuickInput;
        protected Proxies.CourseProxy _courseProxy;

        /// <summary>
        /// True while the controls are hidden because a text input is open, so the hide and restore
        /// branches in OnUpdate each fire once per transition.
        /// </summary>
        private bool lastInputVisiable = false;

        public CodeCommonWindowedScratchVirtualKeyboard(ICodeIdeViewController ideViewController,
            GComponent viewCom)
        {
            // If viewCom is not a PopupWindow, the as-cast yields null and reading contentPane
            // throws; every later child lookup is relative to this pane.
            _rootView = ((Window)(viewCom as PopupWindow)).contentPane;
            _codeCommonViewController = ideViewController;

            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            _codeCommonQuickInput = _codeCommonViewController.GetQuickInput();
        }

        public virtual void OnCreate()
        {
            gKeyboard_dir = _rootView.GetChildByPath("windowedStage.keyboard_dir").asCom;
            defaultKeyboardDir_x = gKeyboard_dir.x;
            defaultKeyboardDir_y = gKeyboard_dir.y;
            // Dragging moves the component, so its batching state is invalidated on every move to
            // keep drawing in step with the new position.
            gKeyboard_dir.onTouchMove.Add(() => { gKeyboard_dir.InvalidateBatchingState(false); });
            gKeyboard_space = _rootView.GetChildByPath("windowedStage.keyboard_space").asCom;
            gKeyboard_space.onTouchMove.Add(() => { gKeyboard_space.InvalidateBatchingState(false); });
            defaultKeyboardSpace_x = gKeyboard_space.x;
            var btn_up = gKeyboard_dir.GetChild("btn_up").asButton;
            // Touch begin sends a press and touch end sends a release, so holding a button holds
            // the key.
            btn_up.onTouchBegin.Add(() => { KeyDown(KeyCode.UpArrow); });
            btn_up.onTouchEnd.Add(() => { KeyDown(KeyCode.UpArrow, false); });

            var btn_down = gKeyboard_dir.GetChild("btn_down").asButton;
            btn_down.onTouchBegin.Add(() => { KeyDown(KeyCode.DownArrow); });
            btn_down.onTouchEnd.Add(() => { KeyDown(KeyCode.DownArrow, false); });

            var btn_left = gKeyboard_dir.GetChild("btn_left").asButton;
            btn_left.onTouchBegin.Add(() => { KeyDown(KeyCode.LeftArrow); });
            btn_left.onTouchEnd.Add(() => { KeyDown(KeyCode.LeftArrow, false); });

            var btn_right = gKeyboard_dir.GetChild("btn_right").asButton;
            btn_right.onTouchBegin.Add(() => { KeyDown(KeyCode.RightArrow); });
            btn_right.onTouchEnd.Add(() => { KeyDown(KeyCode.RightArrow, false); });

            var btn_space = gKeyboard_space.GetChild("btn_space").asButton;
            btn_space.onTouchBegin.Add(() => { KeyDown(KeyCode.Space); });
            btn_space.onTouchEnd.Add(() => { KeyDown(KeyCode.Space, false); });
        }

        private void OnUpdate()
        {
            // Does nothing unless the stage runs in a window with virtual keys enabled and a
            // program is running and not yet finished.
            if (_codeComminInfo.runInWindow && _codeComminInfo.virtualKey)
            {
                if (this._codeCommonViewController._isRunning &&
                    !this._codeCommonViewController._isExecuteFinish)
                {
                    if (this._codeCommonQuickInput.IsShown || TouchScreenKeyboard.visible)
                    {
                        // The restore branch needs the flag set here, so controls hidden
                        // elsewhere, such as by HideKeyboard, are never reshown by this method.
                        if (!lastInputVisiable && gKeyboard_dir.visible && gKeyboard_space.visible)
                        {
                            lastInputVisiable = true;
                            gKeyboard_dir.visible = false;
                            gKeyboard_space.visible = false;

                            VeryFacade.Instance.SendNotification("EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD",
                                false);
                        }
                    }
                    else
                    {
                        if (lastInputVisiable && !gKeyboard_dir.visible &&
                            !gKeyboard_space.visible)
                        {
                            lastInputVisiable = false;
                            gKeyboard_dir.visible = true;
                            gKeyboard_space.visible = true;
                            // The open notification, carrying isLargeStage, is sent only when the
                            // window state is Hide; in other states the controls just become
                            // visible again.
                            if (_codeComminInfo.RunInWindowState == CodeCommonInfo.runInWindowState.Hide)
                            {
                                VeryFacade.Instance.SendNotification("EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD",
                                    _codeCommonViewController.isLargeStage);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// False after ShowKeyboard; set once KeyDown has regained focus, after which presses skip
        /// the capture while the pad still holds focus.
        /// </summary>
        bool keyStatus = false;

        private async FSTask KeyDown(KeyCode keyCode, bool isDown = true)
        {
            HotLog.Debug("KeyDown=>" + keyCode + ",isdown=" + isDown);
            // Blurs the code editor before focusing the pad, so key presses reach the stage
            // instead of the editor.
            _codeCommonViewController.CallJsCode("EditorBlur");
            gKeyboard_dir.RequestFocus();
            // If the controller or StageView is null the key state is dropped, but the focus steps
            // below still run.
            _codeCommonViewController?.StageView?.SetTouchKeyState(keyCode, isDown);
            // Runs on the first press after ShowKeyboard, or on any press after the pad has lost
            // focus.
            if (!keyStatus || !gKeyboard_dir.focused)
            {
                await UIUtil.BeginCaptureWebView("EditorFocus");
                gKeyboard_dir.RequestFocus();
                UIUtil.EndCaptureWebView("EditorFocus");
                keyStatus = true;
            }
        }

        private async FSTask ShowKeyboard()
        {
            SetKeyboardDragRect();
            gKeyboard_dir.draggable = true;
            gKeyboard_space.draggable = true;
            // Bounds cover the whole screen in UI units: pixels divided by the content scale
            // factor, e.g. 1920x1080 at factor 2 gives 960x540.
            gKeyboard_dir.dragBounds = new Rect(0, 0, Screen.width / GRoot.contentScaleFactor,
                Screen.height / GRoot.contentScaleFactor);
            gKeyboard_space.dragBounds = new Rect(0, 0, Screen.width / GRoot.contentScaleFactor,
                Screen.height / GRoot.contentScaleFactor);
            // Reset so the next KeyDown repeats the focus capture.
            keyStatus = false;
            await UIUtil.BeginCaptureWebView("EditorFocus");
            gKeyboard_dir.RequestFocus();
            UIUtil.EndCaptureWebView("EditorFocus");
            // The tracking event records whether the controls appeared in the stage window or in
            // the IDE stage.
            var local = _codeComminInfo.runInWindow ? "stage_window" : "ide_stage";
            Dictionary<string, object> trackInfo = new Dictionary<string, object>
            {
                { "show_position", local }
            };
            _courseProxy.LearningProxy.TrackIdeStageCommonWithParams("learning_class_stage_keyboard_show", trackInfo);
        }

        private void SetKeyboardDragRect()
        {
            var stage = _rootView.GetChild("stage").asCom;
            var terminalView = stage.GetChild("terminal").asCom;
            var imEntry = _rootView.GetChildByPath("classView.imEntry").asCom;
            // imStart is the top-left of imEntry in global coordinates; below it is divided by the
            // scale factor to get UI units.
            Vector2 imStart = imEntry.LocalToGlobal(Vector2.zero);
            float offset = 20;
            offset /= GRoot.contentScaleFactor;
            // Scale is reset to 1 so height matches the laid-out size used in the position
            // formula.
            gKeyboard_space.scaleX = 1;
            gKeyboard_space.scaleY = 1;

            // Places the space key's bottom edge offset units above imEntry. Example: imStart.y
            // 1000, factor 2, height 100 gives offset 10 and y = 500 - 100 - 10 = 390.
            gKeyboard_space.y = imStart.y / GRoot.contentScaleFactor - gKeyboard_space.height - offset;
        }

        public virtual void HideKeyboard()
        {
            gKeyboard_dir.visible = false;
            gKeyboard_space.visible = false;
        }

        public virtual void OnRegister(object[] args)
        {
            // args[0] must be a CodeCommonInfo or the cast throws; the visibility writes below
            // need OnCreate to have set both components.
            _codeComminInfo = (CodeCommonInfo)args[0];
            if (_codeComminInfo.virtualKey)
            {
                gKeyboard_dir.visible = true;
                gKeyboard_space.visible = true;
                // The task is discarded, so OnRegister returns before the focus capture and
                // tracking call finish.
                _ = ShowKeyboard();
            }
            else
            {
                HideKeyboard();
            }
        }

        public virtual void OnRemove()
        {
        }

        public void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
        }
    }
}
