/*
 * Declares one hardware module with an id, ready and running flags, a ready event, and calls for
 * config, JS messages, button input, start, stop and run info.
 */
using System;
using System.Collections.Generic;

namespace HardwarePlugin.Core
{
    public interface IHardwareModule
    {
        string ModuleId { get; }
        bool IsReady { get; }
        bool IsRunning { get; }
        event Action OnPluginReady;

        void SetConfig(string configJson);
        void ReceiveJsMsg(string msgJson);
        void ReceiveButtonInput(string key, bool pressed);
        void StartRun(string code);
        void StopRun();
        Dictionary<string, object> GetRunInfo();
    }
}
