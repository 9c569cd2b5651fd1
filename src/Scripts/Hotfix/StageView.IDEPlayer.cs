/*
 * Wraps an IDE player component as a stage view. The constructor builds the player and exposes its
 * component as the container, Init stores the url and starts an asynchronous load, and initialized
 * turns true only once that load finishes on a view that is not disposed. Until then, the input,
 * focus and insert methods touch only the base class or return early, and finishing the load
 * copies the base's quick input, DIY keyboard and focus values onto the player. Run, Stop and the
 * variable accessors go through static IDEProxy delegates rather than the instance, and Redo
 * disposes this view and returns a replacement.
 */
using System;
using ScratchIDE.Proxy;
using UnityEngine;

namespace Scripts.Hotfix
{
    #region Context
    /// <summary>
    /// StageViewIDEPlayer初始化上下文
    /// </summary>
    public class IDEPlayerInitContext : StageViewInitContext
    {
        /// <summary>
        /// 游戏地址
        /// </summary>
        public string url;
    }
    #endregion

    /// <summary>
    /// IDEPlayer舞台视图
    /// </summary>
    public class StageViewIDEPlayer : AbstractStageView
    {
        public const string TAG = "[IDEPlayer]";

        /// <summary>
        /// IDE播放器
        /// </summary>
        private IDEGUI.IDEPlayer _idePlayer;
        /// <summary>
        /// 作品或作品模版地址
        /// </summary>
        private string _url;
        /// <summary>
        /// 是否处于播放状态
        /// </summary>
        public override bool IsRunning { get { return (_idePlayer != null) && _idePlayer.isRunning; } }
        
        /// <summary>
        /// 是否为Scratch作品
        /// </summary>
        public bool isScratchPlayer
        {
            set { if (_idePlayer != null) _idePlayer.isScratchPlayer = value; }
            get { return (_idePlayer != null) && _idePlayer.isScratchPlayer; }
        }
        
        /// <summary>
        /// IDE执行上下文
        /// </summary>
        public IDEGUI.Context ideContext
        {
            get
            {
                if (_idePlayer != null)
                    return _idePlayer.ideContext;
                return null;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="use2X">是否以2倍分辨率构造</param>
        public StageViewIDEPlayer(bool use2X) : base(null)
        {
            // use2X is passed to the player as given, while Redo always rebuilds with true.
            _idePlayer = new IDEGUI.IDEPlayer(use2X);

            _idePlayer.enableMonitor = true;
            _idePlayer.monitorNoScale = true;

            _idePlayer.SetConstraintInputInRect(true);

            // container refers to the player's component from construction onward, before any url
            // is loaded.
            container = _idePlayer.component;
        }

        /// <summary>
        /// 初始化舞台视图
        /// </summary>
        /// <param name="context">舞台视图初始化上下文</param>
        public override void Init(StageViewInitContext context)
        {
            if (initialized)
            {
                HotLog.Debug($"{TAG}Init is called after already initialized!");
                return;
            }
            
            base.Init(context);

            // context must be an IDEPlayerInitContext, because any other type makes the as cast
            // yield null and the next line throws.
            IDEPlayerInitContext iDEPlayerInitContext = context as IDEPlayerInitContext;

            _url = iDEPlayerInitContext.url;

            // InitAsync is not awaited, so Init returns while loading continues and initialized
            // stays false until loading ends.
            InitAsync(iDEPlayerInitContext.url);
        }

        /// <summary>
        /// 设置是否使用快捷输入
        /// </summary>
        /// <param name="useQuickInput">是否使用快捷输入</param>
        public override void SetUseQuickInput(bool useQuickInput)
        {
            base.SetUseQuickInput(useQuickInput);
            // Before initialization only the base call runs, and InitAsync applies the value to
            // the player later.
            if(initialized && !disposed)
            {
                _idePlayer.UseQuickInput = useQuickInput;
            }
        }

        /// <summary>
        /// 设置是否使用自定义表情键盘
        /// </summary>
        /// <param name="useDiyKeyboard">是否使用自定义表情键盘</param>
        public override void SetUseDiyKeyboard(bool useDiyKeyboard)
        {
            base.SetUseDiyKeyboard(useDiyKeyboard);
            if (initialized && !disposed)
            {
                _idePlayer.UseDiyKeyboard = useDiyKeyboard;
            }
        }

        /// <summary>
        /// 设置触屏控制按键按下状态
        /// </summary>
        /// <param name="key">按键，一共37个</param>
        /// <param name="keyDown">按键是否按下</param>
        public override void SetTouchKeyState(KeyCode key, bool keyDown)
        {
            if (!initialized || disposed)
                return;
            // If inputManager is null, the key state is dropped.
            _idePlayer.ideContext.inputManager?.SetTouchKeyState(key, keyDown);
        }

        /// <summary>
        /// 关闭自定义和快捷输入界面
        /// </summary>
        public override void CloseDiyAndQuickInput()
        {
            if (!initialized || disposed)
                return;
            _idePlayer.CloseDiyAndQuickInput();
        }

        /// <summary>
        /// 设置是否聚焦
        /// </summary>
        /// <param name="focus">是否聚焦</param>
        public override void SetFocus(bool focus)
        {
            base.SetFocus(focus);
            if (initialized && !disposed)
            {
                _idePlayer.isFocus = focus;
            }
        }

        /// <summary>
        /// 插入代码模块
        /// </summary>
        /// <param name="areaName">输入框名称，例如speechInput，选择器名参见SelectEditor的EditorPropId</param>
        /// <param name="code">代码</param>
        /// <param name="funName"></param>
        public override bool DiyInsert(string areaName, string code, string funName)
        {
            if (!initialized || disposed)
                return false;

            // Returns true only when the target input exists and its own DiyInsert reports
            // success. Unknown area names, a missing stage input or no answer view give false.
            switch (areaName)
            {
                case StageInputArea:
                    // The stage text input is fetched through a getter on each call, and a null
                    // getter or a null result leads to false.
                    var stageInput = _idePlayer.ideContext.StageTextInputGetter?.Invoke();
                    return stageInput?.DiyInsert(code, funName) ?? false;

                case AnswerInputArea:
                    if (_idePlayer.answerView != null)
                    {
                        return _idePlayer.answerView.DiyInsert(code, funName);
                    }
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// 刷新舞台播放区域尺寸，用于变更显示区域后及时自定义键盘和快捷输入的大小
        /// </summary>
        public override void InvalidateRect()
        {
            if (initialized && !disposed)
            {
                // 强制刷新FairyGUI组件，自定义键盘和快捷输入会响应尺寸变更
                var size = _idePlayer.component.size;
                // Growing the component by 0.01 and then restoring the original size raises two
                // size changes for the DIY keyboard and quick input to respond to, while the final
                // size is unchanged.
                var newSize = _idePlayer.component.size + new Vector2(0.01f, 0.01f);
                _idePlayer.component.size = newSize;
                _idePlayer.component.size = size;
            }
        }

        /// <summary>
        /// 销毁逻辑对象
        /// </summary>
        public override void Dispose()
        {
            if (!disposed)
            {
                // Once disposed is set, later calls skip the player and only reach base.Dispose.
                _idePlayer.Dispose();
                _idePlayer = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// 运行舞台
        /// </summary>
        public override void Run()
        {
            // The flag is assigned only when IDEProxy exposes IsAutoRun as a public field.
            // Reflection finds no field for a property, so in that case the assignment is skipped.
            if (typeof(IDEProxy).GetField(nameof(IDEProxy.IsAutoRun)) != null)
                IDEProxy.IsAutoRun = false;
            IDEProxy.StartScratch.Invoke(false);
        }

        /// <summary>
        /// 停止运行舞台
        /// </summary>
        public override void Stop()
        {
            IDEProxy.StopScratch?.Invoke();
        }

        /// <summary>
        /// 刷新舞台
        /// </summary>
        public override async VeryFS.Utilities.Async.FSTask<AbstractStageView> Redo()
        {
            // Redo needs a live _idePlayer, so it must not be called after Dispose. The running
            // blocks are unfrozen and stopped before the old view is released.
            var ideContext = _idePlayer.ideContext;
            if(null != ideContext)
            {
                ideContext.platformService?.RedoIDE();
                ideContext.tracker?.Track_ReloadProject();
                ideContext.blockRunner.Unfreeze();
                ideContext.blockRunner.StopAll(null);
            }
            // isScratchPlayer reads false once _idePlayer is null, so its value is saved before
            // Dispose.
            var wasScratchPlayer = isScratchPlayer;
            Dispose();
            var newPlayer = new StageViewIDEPlayer(true);
            newPlayer.isScratchPlayer = wasScratchPlayer;
            // _url survives Dispose because Dispose only clears _idePlayer. The caller must switch
            // to the returned view, since this instance is now disposed.
            newPlayer.Init(new IDEPlayerInitContext { url = _url });
            return newPlayer;
        }

        /// <summary>
        /// 设置Scratch作品中变量的值
        /// </summary>
        /// <param name="name">变量名</param>
        /// <param name="value">变量值</param>
        /// <returns>是否设置成功</returns>
        public override bool SetVariableValue(string name, string value)
        {
            // Both variable accessors ignore this instance and use IDEProxy delegates. With no
            // delegate set, setting reports false and getting returns string.Empty.
            if (IDEProxy.SetVarialbleValue != null)
                return IDEProxy.SetVarialbleValue(name,value);
            return false;
        }
        
        /// <summary>
        /// 获取Scratch作品中变量的值
        /// </summary>
        /// <param name="name">变量名</param>
        /// <returns>变量值，若变量不存在或获取失败则返回空字符串</returns>
        public override string GetVariableValue(string name)
        {
            if (IDEProxy.GetVariableValue!=null)
                return IDEProxy.GetVariableValue(name);
            return string.Empty;

        }

        private async void InitAsync(string url)
        {
            if(!disposed)
            {
                await _idePlayer.Load(url, true, false);

                // If the view was disposed while Load was pending, initialized stays false, so the
                // guarded methods never reach the nulled _idePlayer.
                initialized = !disposed && _idePlayer.component != null;
                if (initialized)
                {
                    // Settings changed during loading were skipped by the overrides, so they are
                    // copied from the base values here.
                    _idePlayer.UseQuickInput = useQuickInput;
                    _idePlayer.UseDiyKeyboard = useDiyKeyboard;
                    _idePlayer.isFocus = focus;
                }
            }
        }
    }
}
