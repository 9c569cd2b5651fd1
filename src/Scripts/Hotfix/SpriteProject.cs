/*
 * Presents the project object as a non-scene sprite whose asset library shows only UI packages.
 * Adding a UIPackage asset creates a UIPackageObject child unless one with the material's name
 * already exists. It then marks the UI category for update and refreshes the UI of the current
 * scene sprite.
 */
using VeryFS.Creation.Runtime;

using Hetu;
using Hetu.IDE;

using System.Collections.Generic;
using System;

namespace Scripts.Hotfix
{
    public class SpriteProject : Sprite
    {
        public override bool IsSceneSprite =>
            false;

        public override string Icon =>
            "";

        public SpriteProject(VeryFS.Creation.Runtime.Object obj)
            : base(obj)
        {
        }

        public override MaterialType Category2MaterialType(string category)
        {
            if (category == "UIPackage") return MaterialType.UIPackage;

            return base.Category2MaterialType(category);
        }

        public override List<string> BuildAssetCategories()
        {
            var category = base.BuildAssetCategories();

            // The base list is cleared, so UIPackage is the only category whatever the base built.
            category.Clear();
            category.Add("UIPackage");

            return category;
        }

        public override MaterialCategoryData[] BuildMaterialCategoryDatas(AssetLibrary library)
        {
            return library.AllCategories(new []{ MaterialType.UIPackage });
        }

        protected override bool HandleAddAsset(Project project, MaterialInfo material, MaterialAsset asset, HashSet<string> updateCategories)
        {
            switch (asset.Type)
            {
                case MaterialType.UIPackage:
                    // When a package with the same name already exists, the switch breaks and
                    // false is returned, so no duplicate is added.
                    var extraSet = Object.Select(x => x.Name == material.name && x is UIPackageObject);
                    if (extraSet == null)
                    {
                        var set = UIPackageAsset.CreateObject(project.Manager, material.name, material.assetID);
                        this.Object.AddChild(set);

                        updateCategories.Add("UI");
                        VeryFS.Creation.Runtime.Object.context.global.GetComponent<SceneComponent>().currentSprite.Script.UpdateUI();

                        return true;
                    }
                    break;
            }

            // Any other asset type is not handled here and returns false.
            return false;
        }
    }
}
