/*
 * Registers every UI type with HetuExtensions in one call: the sprite API, helper, view, package
 * object and assets, four block defines, then the block module.
 */
using Hetu.IDE;
using VeryFS.Creation.Editor;

namespace Scripts.Hotfix
{
    public static class UIExtensions
    {
        public static void Register()
        {
            HetuExtensions.RegisterExtension<SpriteUIViewAPI>();
            HetuExtensions.RegisterExtension<UIHelper>();
            HetuExtensions.RegisterExtension<UIView>();
            HetuExtensions.RegisterExtension<UIPackageObject>();
            HetuExtensions.RegisterExtension<UIPackageAsset>();
            HetuExtensions.RegisterExtension<UIViewAsset>();
            // These four defines are registered directly, not through UIBlockModule.RegisterAll.
            HetuExtensions.RegisterExtension<SetTransparencyUIDefine>();
            HetuExtensions.RegisterExtension<GotoFrontBackDefine>();
            HetuExtensions.RegisterExtension<GoForwardBackwardLayersDefine>();
            HetuExtensions.RegisterExtension<FollowNodeDefine>();
            // The block module comes last, after the types its defines refer to.
            HetuExtensions.RegisterExtension<UIBlockModule>();
        }
    }
}
