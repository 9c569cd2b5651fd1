using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>What the launcher hands on to the app: the tracking session it started.</summary>
    public class LauncherProxy : VeryProxy
    {
        public override string ProxyName => nameof(LauncherProxy);

        /// <summary>The launcher's tracking session id (null when it started none).</summary>
        public string SessionId { get; set; }
    }
}
