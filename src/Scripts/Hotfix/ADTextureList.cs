/*
 * Fills a drop-down with the texture names of the ad container chosen in parameter 0 of the same
 * block, so its options follow the pick made in ADContainerList.
 */
using Hetu.IDE;
using System;
using System.Linq;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Hetu.Block;
using Object = VeryFS.Creation.Runtime.Object;
namespace Scripts.Hotfix
{
    public class ADTextureList : Hetu.Block.Instructions.DropListOperation
    {
        private Block _block;
        public ADTextureList(Block block)
        {
            _block = block;
        }
        public override Hetu.Block.Instructions.DropListItem GetDropListItem(Hetu.Block.IInstructionStack stack)
        {
            // The first parameter is read when the list is built, so the options match whichever
            // container is selected at that moment.
            var containerName = _block.GetParameterValue(stack, 0).AsString;

            var ads = IngameAdsManager.Instance.GetObjectAds(stack.Target, containerName);

            if(ads != null)
            {
                var names = ads.GetTextureNames();
                var result = new Hetu.Block.Instructions.DropListItem(
                    names.ToArray()
                );
                return result;
            }else return new Hetu.Block.Instructions.DropListItem(new string[] { "none"});

            
        }
    }
}
