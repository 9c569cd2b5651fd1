/*
 * Declares the runtime that registers a module and binds a scene host. It exposes the same config,
 * message, input, start, stop and run-info calls as IHardwareModule.
 */
using System;
using System.Collections.Generic;

namespace HardwarePlugin.Core
{
    /// <summary>
    /// 硬件插件同步运行时接口。
    /// 这一层只知道模块生命周期和场景宿主，不关心具体板卡实现。
    /// </summary>
    public interface IHardwarePluginRuntime
    {
        bool IsReady { get; }
        bool IsRunning { get; }
        string ActiveModuleId { get; }
        event Action OnPluginReady;

        void RegisterModule(IHardwareModule module);
        /// <summary>
        /// Unlike RegisterModule, this takes no module argument.
        /// </summary>
        void UnregisterModule();
        void BindSceneHost(IHardwareSceneHost sceneHost);

        void SetConfig(string configJson);
        void ReceiveJsMsg(string msgJson);
        void ReceiveButtonInput(string key, bool pressed);
        void StartRun(string code);
        void StopRun();
        Dictionary<string, object> GetRunInfo();
    }
}
