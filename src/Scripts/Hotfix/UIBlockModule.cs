/*
 * Registers the UI block definitions as hotfix blocks under the "UI" category. Each of the nine is
 * bound to UIView, so they apply only to UI view targets.
 */
using Hetu.Block;
using Hetu.IDE;

namespace Scripts.Hotfix
{
    [HetuExtension(UIConsts.ExtensionName, false)]
    [BlockModuleExtension(UID)]
    public class UIBlockModule : BlockModuleHotfix
    {
        public const string UID = "ui";//模块定义的Uid，同一类别不可与其他模块重复

        /// <summary>
        /// Same string as the HetuExtension attribute above, so module and extension share one
        /// category.
        /// </summary>
        public override string Category => UIConsts.ExtensionName;

        /// <summary>
        /// Only these nine defines go through the module; the layer, transparency and follow
        /// defines are registered in UIExtensions.
        /// </summary>
        public override void RegisterAll(BlockService service)
        {
            RegisterHotfix<SetTitleDefine>(service, typeof(UIView));
            RegisterHotfix<SetIconDefine>(service, typeof(UIView));
            RegisterHotfix<SetChildPropertyStringDefine>(service, typeof(UIView));
            RegisterHotfix<SetChildPropertyListDefine>(service, typeof(UIView));
            RegisterHotfix<SetControllerStateDefine>(service, typeof(UIView));
            RegisterHotfix<PlayTransitionDefine>(service, typeof(UIView));
            RegisterHotfix<StopTransitionDefine>(service, typeof(UIView));
            RegisterHotfix<SetProgressBarValueDefine>(service, typeof(UIView));
            RegisterHotfix<AddProgressBarValueDefine>(service, typeof(UIView));
        }
    }
}
