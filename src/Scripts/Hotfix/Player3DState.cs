/*
 * Abstract base for the model's 3D states: the constructor fetches the AppProxy and
 * Player3DProxyInClass proxies from the facade once, while the TTS agent, animation sequence and
 * model are read from Player3DController.Instance on every access. Subclasses supply Name and
 * OnEnter and must call Complete when done, which logs and raises OnComplete.
 */
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 模特3D对象状态基类 继承IPlayer3DState接口 提供基础实现
    /// </summary>
    public abstract class Player3DState : IPlayer3DState
    {
        /// <summary>
        /// Raised by Complete; whoever runs the state sets it before OnEnter so it learns when the
        /// state has finished.
        /// </summary>
        public System.Action OnComplete;

        protected AppProxy appProxy;
        protected Player3DProxyInClass player3dProxy;
        /// <summary>
        /// These three are re-read from the controller singleton on each use, so they always
        /// reflect the controller's current objects rather than ones captured at construction.
        /// </summary>
        protected PlayerTTSAgent ttsAgent => Player3DController.Instance.ttsAgent;
        protected PlayerAnimationSequence animationSequence => Player3DController.Instance.animationSequence;
        protected Player3DModel PlayerModel => Player3DController.Instance.PlayerModel;
        public Player3DState()
        {
            // The direct cast throws InvalidCastException if the proxy has another type, whereas
            // the "as" below yields null instead.
            appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            player3dProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxyInClass") as Player3DProxyInClass;
        }

        public abstract string Name { get; }

        // 状态进入 子类必须实现
        public abstract void OnEnter(string[] args);
        public virtual void Stop() { }

        protected void Complete()
        {
            Log.Debug($"[Player3DController] {Name} state complete");
            OnComplete?.Invoke();

        }

        // 统一日志方法
        protected void LogInternal(string msg, bool error = false)
        {
            if (!error)
                Log.Debug($"[Player3DController] {Name} {msg} {UnityEngine.Time.time}");
            else
                Log.Error($"[Player3DController] {Name} {msg} {UnityEngine.Time.time}");
        }
    }
}
