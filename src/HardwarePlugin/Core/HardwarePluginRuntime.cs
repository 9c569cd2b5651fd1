/*
 * Hosts one hardware module at a time and forwards lifecycle calls to it. RegisterModule replaces
 * and disposes any previous module, subscribes to the new module's ready event through a stored
 * delegate, and hands it the scene host if one was bound earlier. BindSceneHost can come before or
 * after registration. Every forwarding call throws until a module is registered, and
 * UnregisterModule returns the host to that state. OnPluginReady is raised only for the current
 * module, either at registration when it is already ready or later from its own event.
 */
using System;
using System.Collections.Generic;

namespace HardwarePlugin.Core
{
    /// <summary>
    /// 硬件插件后台宿主。
    /// 负责承载当前激活的具体硬件模块，并把标准硬件生命周期转发给模块实现。
    /// </summary>
    public class HardwarePluginRuntime : IHardwarePluginRuntime
    {
        private IHardwareModule _activeModule;
        /// <summary>
        /// Holds the exact delegate subscribed to the active module, because a newly created lambda
        /// could not be used to unsubscribe it.
        /// </summary>
        private Action _activeModuleReadyHandler;
        private IHardwareSceneHost _sceneHost;
        /// <summary>
        /// Records that BindSceneHost has been called, so modules registered afterwards also
        /// receive the host, even when that host is null.
        /// </summary>
        private bool _hasSceneHostBinding;

        /// <summary>
        /// 宿主是否已准备好接收命令。
        /// </summary>
        public bool IsReady => _activeModule != null && _activeModule.IsReady;

        /// <summary>
        /// 当前是否正在运行用户代码。
        /// </summary>
        public bool IsRunning => _activeModule != null && _activeModule.IsRunning;

        /// <summary>
        /// 当前已注册模块的标识。
        /// </summary>
        public string ActiveModuleId => _activeModule?.ModuleId;

        /// <summary>
        /// 当前激活模块初始化完成后的统一通知。
        /// </summary>
        public event Action OnPluginReady;

        public void RegisterModule(IHardwareModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException(nameof(module));
            }

            if (string.IsNullOrWhiteSpace(module.ModuleId))
            {
                throw new ArgumentException("ModuleId cannot be null or empty.", nameof(module));
            }

            // Re-registering the same module keeps it alive and only drops its old subscription,
            // so the handler is not attached twice. A different module causes the old one to be
            // unbound and disposed first.
            if (_activeModule != module)
            {
                ReleaseActiveModule();
            }
            else
            {
                DetachActiveModuleReadyHandler();
            }

            // The lambda captures this module, so HandleModulePluginReady ignores a late event
            // from a module that has since been replaced.
            _activeModuleReadyHandler = () => HandleModulePluginReady(module);
            module.OnPluginReady += _activeModuleReadyHandler;
            _activeModule = module;

            if (_hasSceneHostBinding)
            {
                BindSceneHostToModule(_activeModule);
            }

            // A ready state reached before the subscription above would otherwise never be
            // reported, so listeners are notified here.
            if (module.IsReady)
            {
                OnPluginReady?.Invoke();
            }
        }

        public void UnregisterModule()
        {
            ReleaseActiveModule();
        }

        public void BindSceneHost(IHardwareSceneHost sceneHost)
        {
            _sceneHost = sceneHost;
            // bind 必须幂等，避免模块重复注册后低层积木失去宿主引用。
            _hasSceneHostBinding = true;
            // With no module yet this does nothing, and the flag makes RegisterModule pass the
            // host on later.
            BindSceneHostToModule(_activeModule);
        }

        public void SetConfig(string configJson)
        {
            // Each forwarding method checks first, so calls before RegisterModule or after
            // UnregisterModule throw InvalidOperationException rather than a null reference error.
            EnsureActiveModule();
            _activeModule.SetConfig(configJson);
        }

        public void ReceiveJsMsg(string msgJson)
        {
            EnsureActiveModule();
            _activeModule.ReceiveJsMsg(msgJson);
        }

        public void ReceiveButtonInput(string key, bool pressed)
        {
            EnsureActiveModule();
            _activeModule.ReceiveButtonInput(key, pressed);
        }

        public void StartRun(string code)
        {
            EnsureActiveModule();
            _activeModule.StartRun(code);
        }

        public void StopRun()
        {
            EnsureActiveModule();
            _activeModule.StopRun();
        }

        public Dictionary<string, object> GetRunInfo()
        {
            EnsureActiveModule();
            return _activeModule.GetRunInfo();
        }

        private void EnsureActiveModule()
        {
            if (_activeModule == null)
            {
                throw new InvalidOperationException("No active module registered. Call RegisterModule() first.");
            }
        }

        private void HandleModulePluginReady(IHardwareModule module)
        {
            // The event is forwarded only when the module is still the active one and reports
            // ready.
            if (_activeModule == module && module.IsReady)
            {
                OnPluginReady?.Invoke();
            }
        }

        private void DetachActiveModuleReadyHandler()
        {
            if (_activeModule != null && _activeModuleReadyHandler != null)
            {
                _activeModule.OnPluginReady -= _activeModuleReadyHandler;
            }

            _activeModuleReadyHandler = null;
        }

        private void ReleaseActiveModule()
        {
            // The module is unbound from the scene host and its handler removed before Dispose, so
            // a ready event raised during disposal is not forwarded. Only the module reference is
            // cleared; the stored scene host stays for the next module.
            BindSceneHostToModule(_activeModule, null);
            DetachActiveModuleReadyHandler();

            if (_activeModule is IDisposable disposable)
            {
                disposable.Dispose();
            }

            _activeModule = null;
        }

        private void BindSceneHostToModule(IHardwareModule module)
        {
            BindSceneHostToModule(module, _sceneHost);
        }

        private void BindSceneHostToModule(IHardwareModule module, IHardwareSceneHost sceneHost)
        {
            // A null module, or one that does not implement the receiver interface, is skipped
            // without error.
            if (module is IHardwareSceneHostReceiver receiver)
            {
                receiver.BindSceneHost(sceneHost);
            }
        }
    }
}
