/*
 * Drives an on-screen arrow-and-space keypad that sits over a code IDE's stage and turns touches
 * on its buttons into key down and key up states for the stage view. OnCreate must run first,
 * because it finds the keyboard component and records its layout position. OnRegister then
 * supplies the CodeCommonInfo that ShowKeyboard reads. Open and update notifications say whether
 * the stage is large and place the keyboard at the terminal's lower right, shrinking it when a
 * large stage leaves too little height. keyStatus decides when a key press re-captures the editor
 * web view, and isCurrentLevel stops a placement from repeating until OnRemove clears it.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public abstract class CodeCommonVirtualKeyboard
    {
        protected ICodeIdeViewController _codeCommonViewController;
        protected GComponent _rootView;
        protected CodeCommonInfo _codeComminInfo;
        private GComponent gKeyboard;
        private Vector3 defaultPos = Vector2.zero; //初始化位置
        /// <summary>
        /// False makes the next key press take the capture path in KeyDown. It is set true after
        /// that capture and reset by ShowKeyboard and EVT_PYTHON_IDE_FOCUS.
        /// </summary>
        private bool keyStatus = false;  //true按键被激活外键盘focus会变false

        protected bool isLargeStage; //是否为大舞台
        /// <summary>
        /// Once true, SetKeyboardDragRect leaves x and y alone, so a position the user dragged to
        /// survives hiding and reopening. Only OnRemove clears it.
        /// </summary>
        protected bool isCurrentLevel;//是否处于默认层级


        protected CourseProxy _courseProxy;

        public CodeCommonVirtualKeyboard(ICodeIdeViewController ideViewController, GComponent viewCom)
        {
            // viewCom must be a PopupWindow, otherwise the as-cast yields null and reading
            // contentPane throws.
            _rootView = (viewCom as PopupWindow).contentPane;
            _codeCommonViewController = ideViewController;
            _courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
        }

        public virtual void OnCreate()
        {
            gKeyboard = _rootView.GetChild("virtualKeyboard").asCom;
            gKeyboard.visible = false;
            // Taken from the layout before any drag, so OnRegister can put the keyboard back where
            // the design placed it.
            defaultPos = gKeyboard.position;

            var up = gKeyboard.GetChild("btn_up").asButton;
            // Touch begin sends key down and touch end sends key up, so holding a button holds the
            // key. The returned task is discarded.
            up.onTouchBegin.Add(()=> KeyDown(KeyCode.UpArrow));
            up.onTouchEnd.Add(()=>KeyDown(KeyCode.UpArrow,false));

            var down = gKeyboard.GetChild("btn_down").asButton;
            down.onTouchBegin.Add(() => KeyDown(KeyCode.DownArrow));
            down.onTouchEnd.Add(() => KeyDown(KeyCode.DownArrow, false));

            var left = gKeyboard.GetChild("btn_left").asButton;
            left.onTouchBegin.Add(() => KeyDown(KeyCode.LeftArrow));
            left.onTouchEnd.Add(() => KeyDown(KeyCode.LeftArrow, false));

            var right = gKeyboard.GetChild("btn_right").asButton;
            right.onTouchBegin.Add(() => KeyDown(KeyCode.RightArrow));
            right.onTouchEnd.Add(() => KeyDown(KeyCode.RightArrow, false));

            var space = gKeyboard.GetChild("btn_space").asButton;
            space.onTouchBegin.Add(() => KeyDown(KeyCode.Space));
            space.onTouchEnd.Add(() => KeyDown(KeyCode.Space, false));
        }

        private async FSTask KeyDown(KeyCode keyCode, bool isDown = true)
        {
            // Blurs the editor through JavaScript and focuses the keyboard first, so the key state
            // reaches the stage and not the code editor.
            HotLog.Debug("KeyDown=>" + keyCode.ToString() + ",isdown=" + isDown.ToString());
            //点击键盘先失焦编辑器
            _codeCommonViewController.CallJsCode("EditorBlur", "", true);
            //先让虚拟键盘自身获取焦点
            gKeyboard.RequestFocus();
            _codeCommonViewController?.StageView?.SetTouchKeyState(keyCode, isDown);
            // For example, a second press while keyStatus is true and the keyboard is still
            // focused skips the capture. After EVT_PYTHON_IDE_FOCUS sets keyStatus false, the next
            // press captures again.
            if (keyStatus == false || gKeyboard.focused == false)
            {
                await UIUtil.BeginCaptureWebView("EditorFocus", true, true);//编辑器当前截图 需获取编辑器焦点
                gKeyboard.RequestFocus();//虚拟键盘再次获取焦点 否则快速双击会误判焦点在编辑器上
                UIUtil.EndCaptureWebView("EditorFocus");
                keyStatus = true;
            }

        }

        private async FSTask ShowKeyboard()
        {
            SetKeyboardDragRect();

            gKeyboard.visible = true;
            gKeyboard.draggable = true;
            // Reset on every show, so the first key press after opening goes through the capture
            // in KeyDown.
            keyStatus = false;
            await UIUtil.BeginCaptureWebView("EditorFocus", true, true);
            UIUtil.EndCaptureWebView("EditorFocus");

            // runInWindow only selects the show_position value sent with the tracking event.
            var showPosition = _codeComminInfo.runInWindow ? "stage_window" : "ide_stage";
            _courseProxy.LearningProxy.TrackIdeStageCommonWithParams(
                "learning_class_stage_keyboard_show",
                new()
                {
                    { "show_position", showPosition }
                });
        }

        /// <summary>
        /// Global positions from LocalToGlobal are divided by GRoot.contentScaleFactor to get
        /// logical units, then added to terminal.width, which is already in those units.
        /// </summary>
        private void SetKeyboardDragRect()
        {
            //获取terminal的位置
            var game = _rootView.GetChild("stage").asCom;
            var terminal = game.GetChild("terminal").asCom;
            var terminalPos = terminal.LocalToGlobal(Vector2.zero);
            float terminalX = terminalPos.x / GRoot.contentScaleFactor;
            float terminalY = terminalPos.y / GRoot.contentScaleFactor;

            //获取入口imEntry位置
            var entry = _rootView.GetChildByPath("classView.imEntry").asCom;
            var entryPos = entry.LocalToGlobal(Vector2.zero);
            // A contentScaleFactor of 2 makes this margin 10 logical units.
            float maxSpace = 20; //虚拟键盘与游戏右边距,与顶部最大间距
            maxSpace = maxSpace / GRoot.contentScaleFactor;

            //恢复虚拟键盘的原始缩放
            gKeyboard.scaleX = 1;
            gKeyboard.scaleY = 1;

            if (isLargeStage)
            {
                // This is the height between the terminal's top edge and the entry's top edge,
                // which is the room the keyboard has above the entry.
                var spaceHeight = (entryPos.y - terminalPos.y) / GRoot.contentScaleFactor; //大舞台入口上下可用空间

                // With a margin of 20, a spaceHeight of 300 and a keyboard height of 290, tighten
                // is 10, so the margin becomes 5. The keyboard then ends 5 above the entry and
                // starts 5 below the terminal top.
                if (spaceHeight >= gKeyboard.height)
                {
                    var tighten = spaceHeight - gKeyboard.height;

                    if (tighten < maxSpace)
                    {
                        maxSpace = tighten / 2;
                    }
                    if (!isCurrentLevel)
                    {
                        gKeyboard.x = terminalPos.x / GRoot.contentScaleFactor + terminal.width - gKeyboard.width - maxSpace;
                        gKeyboard.y = entryPos.y / GRoot.contentScaleFactor - gKeyboard.height - maxSpace;
                        isCurrentLevel = true;
                    }
                }
                else
                {
                    //虚拟键盘缩放比
                    float scale = spaceHeight / gKeyboard.height;
                    gKeyboard.scaleX = scale;
                    gKeyboard.scaleY = scale;

                    if (!isCurrentLevel)
                    {
                        gKeyboard.x = terminalPos.x / GRoot.contentScaleFactor + terminal.width - gKeyboard.width * scale - maxSpace * scale;
                        gKeyboard.y = terminalPos.y / GRoot.contentScaleFactor;
                        isCurrentLevel = true;
                    }
                }
            }
            else
            {
                if (!isCurrentLevel)
                {
                    gKeyboard.x = terminalPos.x / GRoot.contentScaleFactor + terminal.width - gKeyboard.width - maxSpace;
                    gKeyboard.y = entryPos.y / GRoot.contentScaleFactor - gKeyboard.height - maxSpace;
                    isCurrentLevel = true;
                }
            }

            //设置拖拽边界
            gKeyboard.dragBounds = new Rect(terminalX, terminalY, terminal.width, terminal.height);
        }
        /// <summary>
        /// Uses the same geometry as SetKeyboardDragRect but always moves the keyboard and never
        /// touches isCurrentLevel. A refresh therefore overrides any position the user dragged to.
        /// </summary>
        private void UpdateKeyboardDragRect()
        {
            //获取terminal的位置
            var game = _rootView.GetChild("stage").asCom;
            var terminal = game.GetChild("terminal").asCom;
            var terminalPos = terminal.LocalToGlobal(Vector2.zero);
            float terminalX = terminalPos.x / GRoot.contentScaleFactor;
            float terminalY = terminalPos.y / GRoot.contentScaleFactor;

            //获取入口imEntry位置
            var entry = _rootView.GetChildByPath("classView.imEntry").asCom;
            var entryPos = entry.LocalToGlobal(Vector2.zero);
            float maxSpace = 20; //虚拟键盘与游戏右边距,与顶部最大间距
            maxSpace = maxSpace / GRoot.contentScaleFactor;

            //恢复虚拟键盘的原始缩放
            gKeyboard.scaleX = 1;
            gKeyboard.scaleY = 1;

            if (isLargeStage)
            {
                var spaceHeight = (entryPos.y - terminalPos.y) / GRoot.contentScaleFactor; //大舞台入口上下可用空间

                if (spaceHeight >= gKeyboard.height)
                {
                    var tighten = spaceHeight - gKeyboard.height;

                    if (tighten < maxSpace)
                    {
                        maxSpace = tighten / 2;
                    }
                        gKeyboard.x = terminalPos.x / GRoot.contentScaleFactor + terminal.width - gKeyboard.width - maxSpace;
                        gKeyboard.y = entryPos.y / GRoot.contentScaleFactor - gKeyboard.height - maxSpace;
                }
                else
                {
                    //虚拟键盘缩放比
                    float scale = spaceHeight / gKeyboard.height;
                    gKeyboard.scaleX = scale;
                    gKeyboard.scaleY = scale;

                        gKeyboard.x = terminalPos.x / GRoot.contentScaleFactor + terminal.width - gKeyboard.width * scale - maxSpace * scale;
                        gKeyboard.y = terminalPos.y / GRoot.contentScaleFactor;
                }
            }
            else
            {
                    gKeyboard.x = terminalPos.x / GRoot.contentScaleFactor + terminal.width - gKeyboard.width - maxSpace;
                    gKeyboard.y = entryPos.y / GRoot.contentScaleFactor - gKeyboard.height - maxSpace;
            }

            //设置拖拽边界
            gKeyboard.dragBounds = new Rect(terminalX, terminalY, terminal.width, terminal.height);
        }

        /// <summary>
        /// draggable is switched off together with visibility so the hidden component cannot be
        /// dragged.
        /// </summary>
        private void HideKeyboard()
        {
            gKeyboard.visible = false;
            gKeyboard.draggable = false;
        }

        public virtual void OnRegister(object[] args)
        {
            // args[0] must be a CodeCommonInfo. ShowKeyboard reads runInWindow from it, so
            // registration has to come before the open notification.
            _codeComminInfo = (CodeCommonInfo)args[0];

            gKeyboard.position = defaultPos;//位置恢复
        }

        public virtual void OnRemove()
        {
            HideKeyboard();
            // Clearing the flag lets the next ShowKeyboard place the keyboard from scratch.
            isCurrentLevel = false;
        }

        public virtual void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_PYTHON_SOFT_OPEN_VIRTUAL_KEYBOARD"://显示虚拟键盘 body传是否为大舞台
                    // Body must be a boxed bool, otherwise the cast throws. ShowKeyboard is
                    // started without being awaited.
                    isLargeStage = (bool)notification.Body;
                    ShowKeyboard();
                    break;
                case "EVT_PYTHON_SOFT_UPDATE_VIRTUAL_KEYBOARD_RECT"://刷新虚拟键盘位置 body传是否为大舞台
                    isLargeStage = (bool)notification.Body;
                    UpdateKeyboardDragRect();
                    break;
                case "EVT_PYTHON_SOFT_CLOSE_VIRTUAL_KEYBOARD"://隐藏虚拟键盘 body没用
                    HideKeyboard();
                    break;
                // Resetting keyStatus makes the next virtual key press capture the editor again.
                case "EVT_PYTHON_IDE_FOCUS"://当编辑器有焦点时 虚拟键盘可以重新获取焦点
                    keyStatus = false;
                    break;

            }
        }
    }
}
