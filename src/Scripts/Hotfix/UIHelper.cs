using Hetu.IDE;
using System.Collections.Generic;
using VeryFS.Creation.Editor;
using VeryFS.Creation.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// UI模块的工程帮助类
    /// </summary>
    [HetuExtension(UIConsts.ExtensionName, false)]
    public class UIHelper : ProjectHelper
    {
        /// <summary>
        /// Only a UIPackageObject reports a resource, its one AssetId; every other object gives
        /// null, not an empty array.
        /// </summary>
        public override int[] VisitResourceIds(VeryFS.Creation.Runtime.Object obj)
        {
            if(obj is UIPackageObject ui)
            {
                return new int[] { ui.AssetId };
            }
            return null;
        }

        /// <summary>
        /// Only UIView objects get a sprite, a SpriteUIView; others give null.
        /// </summary>
        public override Sprite CreateSprite(VeryFS.Creation.Runtime.Object obj)
        {
            if(obj is UIView)
            {
                return new SpriteUIView(obj);
            }
            return null;
        }

        /// <summary>
        /// 根据工程中涉及到的所有MateriaConfigs，构造所有涉及的MaterialAssets
        /// 此方法调用这些类型对应的扩展的方法。
        /// </summary>
        /// <param name="configs">本工程涉及的所有MateriaConfigs</param>
        public override void CreateAssets(List<BaseConfig> configs, List<MaterialAsset> targets)
        {
            // Configs of other types are skipped, and new assets are appended without clearing
            // targets, so repeated calls add duplicates.
            foreach (var i in configs)
            {
                if (i.Type == MaterialType.UIPackage)
                {
                    var config = i as AssetConfig;
                    UIPackageAsset a = new UIPackageAsset(i, config.Node);
                    targets.Add(a);
                }
            }
        }
    }
}
