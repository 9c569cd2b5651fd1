/*
 * Sets up the animation block module. It holds a drop-list of easing names and a module that
 * registers each timed animation block against the object types it may act on. A static entry
 * point hands the module type to the extension manager.
 */
using Hetu.Block.Instructions;
using Hetu.Block;

using VeryFS.Creation.Runtime;

using VeryFS.Creation.Editor;
using Hetu;
using Hetu.IDE;
using VeryFS.Framework.Runtime;
using VeryFS.Creation.Common;

namespace Scripts.Hotfix
{
    internal class EasingList : DropListOperation
    {
        /// <summary>
        /// Offers the names in EaseUtils.easingTypes. The chosen string is later turned back into
        /// an EaseType by its position in that array.
        /// </summary>
        public EasingList()
            : base(EaseUtils.easingTypes)
        {

        }
    }

    [HetuExtension("Animation", true)]
    [BlockModuleExtension("animation")]
    public class AnimationBlockModule : BlockModuleHotfix
    {
        public const string UID = "animation";

        public override string Category => "Animation";

        public override void RegisterAll(BlockService service)
        {
            // The type list limits where a block can be used. The 2D motion blocks take UIView and
            // ImageSet, and the 3D ones take only Part.
            this.RegisterHotfix<AnimationMotionTo2DSecondsDefine>(service, typeof(UIView), typeof(ImageSet));
            this.RegisterHotfix<AnimationMotionTo3DSecondsDefine>(service, typeof(Part));
            this.RegisterHotfix<AnimationMotionDelta2DSecondsDefine>(service, typeof(UIView), typeof(ImageSet));
            this.RegisterHotfix<AnimationMotionDelta3DSecondsDefine>(service, typeof(Part));
            this.RegisterHotfix<AnimationTransparencySecondsDefine>(service, typeof(UIView), typeof(Part));
            this.RegisterHotfix<AnimationScaleToSecondsDefine>(service, typeof(UIView), typeof(ImageSet), typeof(Part));
            this.RegisterHotfix<AnimationDirectionSecondsDefine>(service, typeof(UIView), typeof(ImageSet), typeof(Part));
            this.RegisterHotfix<StopAllAnimationMotionsDefine>(service, typeof(UIView), typeof(ImageSet), typeof(Part));
            this.RegisterHotfix<IsAnimatingMotionDefine>(service, typeof(UIView), typeof(ImageSet), typeof(Part));
        }
    }

    public static class AnimationExtensions
    {
        public static void Register()
        {
            // HetuExtensions.RegisterAll calls this before it loads the registered extensions.
            HetuExtensions.RegisterExtension<AnimationBlockModule>();
        }
    }
}
