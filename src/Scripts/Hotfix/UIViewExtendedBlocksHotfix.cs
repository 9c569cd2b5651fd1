/*
 * Registers three extra UI blocks through the hotfix extension attributes. The front/back and
 * forward/backward layer blocks share the MoveLayer statement, apply to UIView and ImageSet, and
 * differ in Name and fixed choices. FollowNode, in the motion category, takes a target from
 * AnchorToTargetList and a bone from AnchorBoneList, for UIView only.
 */
using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu.IDE;
using UnityEngine;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    [HetuExtension("UI")]
    [BlockDefineExtensionHotfix("looks")]
    internal sealed class GotoFrontBackDefine : BlockDefineHotfixImpl<MoveLayer>
    {
        public override string Name { get { return "GotoFrontBack"; } }

        protected override void OnCreate(Block block)
        {
            base.SetObjectTypes(typeof(UIView), typeof(ImageSet));

            block.GetSection(0).AddLabel("移到最")
                .AddFixedDroplist(new string[] { "front", "back" });
        }
    }

    [HetuExtension("UI")]
    [BlockDefineExtensionHotfix("looks")]
    internal sealed class GoForwardBackwardLayersDefine : BlockDefineHotfixImpl<MoveLayer>
    {
        public override string Name { get { return "GoForwardBackwardLayers"; } }

        protected override void OnCreate(Block block)
        {
            base.SetObjectTypes(typeof(UIView), typeof(ImageSet));

            // The parameters are the direction choice followed by the layer count, a text input
            // that defaults to 1.
            block.GetSection(0)
                .AddFixedDroplist(new string[] { "forward", "backward" })
                .AddVariable("1", VariablePopupType.Text)
                .AddLabel("层");;
        }
    }

    [HetuExtension("UI")]
    [BlockDefineExtensionHotfix("motion")]
    internal sealed class FollowNodeDefine : BlockDefineHotfixImpl<FollowNode>
    {
        public override string Name { get { return "FollowNode"; } }

        public override int OrderId { get { return 1; } }

        public override int SortId { get { return 1; } }

        protected override void OnCreate(Block block)
        {
            base.SetObjectTypes(typeof(UIView));

            // Two parameters, target then bone, sit between the fixed labels.
            block.GetSection(0).AddLabel("锚定到")
                .AddVariable(new AnchorToTargetList(block, false))
                .AddLabel("的")
                .AddVariable(new AnchorBoneList(block, true));
        }
    }
}
