/*
 * Adds a "looks" block that moves a named ad container on the running object to its next texture.
 * The define places a single ADContainerList drop-down, so the statement reads the container name
 * from parameter 0 and calls NextTexture on the matching ads entry.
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
    internal sealed class NextADContainerTextureDefine : BlockDefineHotfixImpl<NextADContainerTexture>
    {
        public override string Name => "NextADContainerTexture";
        public override int SortId => 1;
        protected override void OnCreate(Hetu.Block.Block block)
        {
            block.GetSection(0).AddVariable(new ADContainerList(block)).AddLabel("切换到精灵的下一个贴图");
        }
    }

    public class NextADContainerTexture : Hetu.Block.Statement
    {
        public override int Execute(IInstructionStack stack)
        {
            var containerName = block.GetParameterValue(stack, 0).AsString;
            var ads = IngameAdsManager.Instance.GetObjectAds(stack.Target, containerName);
            // A missing container is skipped without error, and the script continues.
            ads?.NextTexture();
            return NextIndex;
        }
    }
}
