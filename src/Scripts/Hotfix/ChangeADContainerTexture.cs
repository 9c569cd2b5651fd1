/*
 * Defines a "looks" block that switches a named ad container on the running object to a named
 * texture. The define lays out two drop-downs, container then texture, and the statement reads
 * them back by those positions, 0 and 1, at run time.
 */
using Hetu.Block;
using Hetu.Block.Instructions;
using Hetu.IDE;
using System;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Object = VeryFS.Creation.Runtime.Object;

namespace Scripts.Hotfix
{
    [Hetu.IDE.HetuExtension("UI", false)]
    [BlockDefineExtensionHotfix("looks")]
    internal sealed class ChangeADContainerTextureDefine : BlockDefineHotfixImpl<ChangeADContainerTexture>
    {
        public override string Name => "ChangeADContainerTexture";
        public override int SortId => 1;
        protected override void OnCreate(Hetu.Block.Block block)
        {
            // The order of the AddVariable calls fixes the parameter indices. ADTextureList reads
            // index 0 as the container, so the container list has to come first.
            block.GetSection(0).AddLabel("将精灵的").AddVariable(new ADContainerList(block)).AddLabel("贴图切换为").AddVariable(new ADTextureList(block));
        }
    }

    public class ChangeADContainerTexture : Hetu.Block.Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var containerName = block.GetParameterValue(stack, 0).AsString;
            var textureName = block.GetParameterValue(stack, 1).AsString;

            var ads = IngameAdsManager.Instance.GetObjectAds(stack.Target, containerName);
            // If the target has no such container nothing changes, and execution still moves on to
            // the next block.
            ads?.SetTexture(textureName);


            return NextIndex;
        }
    }
}
