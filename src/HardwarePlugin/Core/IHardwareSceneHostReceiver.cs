namespace HardwarePlugin.Core
{
    /// <summary>
    /// 自身不依赖 Unity 场景树的集成入口，
    /// 可以把统一场景宿主交给宿主组装代码注入。
    /// </summary>
    public interface IHardwareSceneHostReceiver
    {
        /// <summary>
        /// The host's assembly code calls this to inject the scene host.
        /// </summary>
        void BindSceneHost(IHardwareSceneHost sceneHost);
    }
}
