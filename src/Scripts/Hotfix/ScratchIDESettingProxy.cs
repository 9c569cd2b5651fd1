using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The IDE's settings kept across scenes: how the origin project is to be updated on the next
    /// entry (set before a scene jump, when the view can no longer be refreshed).
    /// </summary>
    public class ScratchIDESettingProxy : VeryProxy
    {
        public const string NAME = "ScratchIDESettingProxy";

        public override string ProxyName { get; } = NAME;

        /// <summary>The update the origin project gets on the next entry.</summary>
        public ScratchUpdateType scratchOriginProjUpdateType = ScratchUpdateType.None;
    }
}
