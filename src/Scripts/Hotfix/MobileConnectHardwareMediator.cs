/*
 * Mediator for a full-screen FairyGUI hardware-connection screen. It passes its lifecycle calls
 * and notifications to a MobileConnectHardwareViewController, which is created in OnCreate and
 * used by every later callback. It also builds a language runtime on demand. EnsureRuntimeAsync
 * picks an adapter from the IDE type held by HardwareRouteProxy, initializes it, and attaches it
 * to a mount image inside the view. It then hides the adapter and sets IsRuntimeReady. OnRemove
 * tears down the controller, the two Spine loaders and the runtime in that order.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Services.Runtime;
using Scripts.Hotfix.Services.Runtime.Python;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("MobileConnectHardwareView.Hardware", 0)]
    public class MobileConnectHardwareMediator : VeryMediator
    {
        #region metadata

        public const string Name = "MobileConnectHardwareMediator";

        public override string MediatorName { get => Name; }

        #endregion
        
        #region private fields

        private GComponent _view;

        private GImage _runtimeMount;

        private MobileConnectHardwareViewController _mchController;
        private IRuntimeAdapter _runtimeAdapter;
        
        private UISpineLoader _defaultLoader;
        private UISpineLoader _failedLoader;

        #endregion

        #region public fields

        /// <summary>
        /// Null whenever no adapter exists or the current adapter does not implement
        /// IPythonRuntimeAdapter.
        /// </summary>
        public IPythonRuntimeAdapter PythonRuntime => _runtimeAdapter as IPythonRuntimeAdapter;

        /// <summary>
        /// Becomes true at the end of EnsureRuntimeAsync and false in OnRemove. ReleaseRuntime
        /// leaves it unchanged.
        /// </summary>
        public bool IsRuntimeReady { get; private set; }

        #endregion

        #region Mediator life cycle

        public override void OnCreate()
        {
            // If the view is not a GComponent, the method logs and returns before the controller
            // is created, so _mchController stays null.
            _view = ViewComponent as GComponent;
            if (_view == null)
            {
                Debug.LogError("MobileConnectHardwareMediator requires a FairyGUI GComponent view.");
                return;
            }

            ViewComponent.MakeFullScreen();

            Debug.Log("MobileConnectHardwareMediator OnCreate111111");
            _mchController = new MobileConnectHardwareViewController(_view, this);
            _mchController.OnCreate();
        }

        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);

            Debug.Log("MobileConnectHardwareMediator OnRegister Start");
            
            _mchController.OnRegister(args);
            
            // Any exception from AvatarMgr is logged and dropped, so the Spine loaders below are
            // still created.
            try
            {
                if (AvatarMgr.Instance.Camera != null)
                {
                    AvatarMgr.Instance.Camera.ShouldShowAvatar = false;
                }
                else
                {
                    Debug.Log("MobileConnectHardwareMediator OnRegister AvatarMgr Camera is null");
                }
            }
            catch (Exception e)
            {
                Debug.Log($"MobileConnectHardwareMediator OnRegister Set ShouldShowAvatar Exception: {e.Message}");
            }
            
            // Each loader name must match a child of the view. LoadSpine returns null on failure,
            // which OnRemove handles with null-conditional Dispose calls.
            _defaultLoader = LoadSpine("35", "successLoader");
            _failedLoader = LoadSpine("39", "failedLoader");
        }

        public override void OnRemove()
        {
            base.OnRemove();
            Debug.Log("MobileConnectHardwareMediator OnRemove");
            
            // The controller is removed before the loaders and the runtime it may still reference.
            _mchController.OnRemove();
            
            _failedLoader?.Dispose();
            _failedLoader = null;
            
            _defaultLoader?.Dispose();
            _defaultLoader = null;
            
            // Exceptions from disposing the adapter or removing the mount are discarded, and
            // IsRuntimeReady is still cleared afterward.
            try
            {
                _runtimeAdapter?.Dispose();
                _runtimeAdapter = null;

                if (_runtimeMount != null && _runtimeMount.parent != null)
                    _runtimeMount.RemoveFromParent();
                _runtimeMount = null;
            }
            catch
            {
            }
            IsRuntimeReady = false;
        }

        #endregion

        public override string[] ListNotificationInterests()
        {
            // Every notification listed here goes unfiltered to the controller through
            // HandleNotification.
            return new[]
            {
                "CMD_IDE_READY",
                "EVT_JS_POST_UNITY_FUNC",
                "EVT_WEB_SERVER_CHANGE_PORT",
                "EVT_DOG_REFRESH_FACE_INPUT_STATE",
                "APP_PAUSE",
                "APP_RESUME",
                "APP_STATE_PAUSE"
            };
        }

        public override void HandleNotification(INotification notification)
        {
            Debug.Log($"MobileConnectHardwareMediator HandleNotification: {notification.Name}");

            _mchController.HandleNotification(notification);
        }

        #region Interface

        /// <summary>
        /// Idempotent once an adapter exists: a repeat call skips the build and only sets
        /// IsRuntimeReady again.
        /// </summary>
        public async FSTask EnsureRuntimeAsync()
        {
            Debug.Log("MobileConnectHardwareMediator EnsureRuntimeAsync begin");
            if (_runtimeAdapter == null)
            {
                var proxy = Facade.RetrieveProxy("HardwareRouteProxy") as HardwareRouteProxy;
                // If the proxy or its context is missing, a null IDE type is passed to CreateSpec.
                var ideType = proxy?.Context?.IdeType;
                var spec = RuntimeAdapterFactory.CreateSpec(ideType);
                // With no adapter available, the method returns without marking the runtime ready.
                if (spec?.Adapter == null)
                {
                    Debug.Log("MobileConnectHardwareMediator EnsureRuntimeAsync: no runtime adapter for this ide type");
                    return;
                }

                _runtimeAdapter = spec.Adapter;
                // If initialization throws, the adapter is released before rethrowing, so the
                // caller sees the original exception and a later call starts from a clean state.
                try
                {
                    await _runtimeAdapter.InitializeAsync(spec.Context);
                }
                catch
                {
                    ReleaseRuntime();
                    throw;
                }

                // Keep mount node explicit and fixed inside mediator's own view tree.
                _runtimeMount = new GImage
                {
                    name = "LanguageRuntimeMount",
                    width = _view.width,
                    height = _view.height,
                    x = 0,
                    y = 0,
                };
                // The mount takes the view's size at the moment it is created, placed at the
                // origin.
                _view.AddChild(_runtimeMount);
                // The mount is added to the view tree, then there is a short wait before attaching
                // the runtime to it. Attach failure releases the adapter and mount, so later calls
                // build the runtime again.
                await FSTask.Delay(100);
                var ok = await _runtimeAdapter.AttachAsync(_runtimeMount);
                if (!ok)
                {
                    Debug.LogError("MobileConnectHardwareMediator EnsureRuntimeAsync: CreateViewAsync failed");
                    ReleaseRuntime();
                    return;
                }

                // The attached runtime is left hidden, and only the ready flag signals that it can
                // be used.
                _runtimeAdapter.Hide();
            }

            // Also reached on repeat calls once the adapter exists.
            IsRuntimeReady = true;
            Debug.Log("MobileConnectHardwareMediator EnsureRuntimeAsync end");
        }

        #endregion
        
        /// <summary>
        /// The field is cleared before Dispose runs, so EnsureRuntimeAsync sees no adapter even if
        /// disposal throws. The mount is removed from the view tree first.
        /// </summary>
        private void ReleaseRuntime()
        {
            var adapter = _runtimeAdapter;
            _runtimeAdapter = null;
            if (_runtimeMount != null && _runtimeMount.parent != null)
                _runtimeMount.RemoveFromParent();
            _runtimeMount = null;
            adapter?.Dispose();
        }

        /// <summary>
        /// Loads prefab/aidog/{dogPrefabName}.prefab into the named Loader3D child. It returns null
        /// if lookup or loading throws.
        /// </summary>
        private UISpineLoader LoadSpine(string dogPrefabName, string loaderName)
        {
            try
            {
                var loader3D = _view.asCom.GetChild(loaderName).asLoader3D;
                // Kept invisible until the load callback has reset the skeleton, so no stale pose
                // is shown.
                loader3D.visible = false;
                var spine = UISpineLoader.LoadSpine(loader3D,
                    $"prefab/aidog/{dogPrefabName}.prefab",
                    1f,
                    gameObject =>
                    {
                        var aniShow = "animation";
                        var skeletonAnimation =
                            loader3D.wrapTarget.GetComponent<SkeletonAnimation>();

                        // Clearing the state, setting playback to 0.85 speed and calling Update(0)
                        // applies the reset before the loader is shown. Then "animation" loops on
                        // track 0.
                        skeletonAnimation.ClearState();
                        skeletonAnimation.state.TimeScale = 0.85f;
                        skeletonAnimation.Update(0f);

                        loader3D.visible = true;
                        skeletonAnimation.state.SetAnimation(0, aniShow, true);
                    },
                    false,
                    true);
                return spine;
            }
            catch (Exception e)
            {
                // The error is logged with the mediator name, and the null result leaves the
                // matching loader field empty.
                Debug.LogError($"{MediatorName} LoadSpine exception:{e.Message}");
                return null;
            }
        }
    }
}
