/*
 * Offers every image in the loaded UI packages referenced under the instruction stack's root as
 * drop-down choices. BuildIconDropList walks the root's tree and maps each UIPackageObject by name
 * to a loaded FairyGUI package. It keeps only Image items and formats each as item name, a dot,
 * then package name, for example "btn.Common". GetDropListItem just delegates to it.
 */
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using Hetu.Block;
using Hetu.Block.Instructions;

namespace Scripts.Hotfix
{
    internal class IconDropList : DropListOperation
    {
        public IconDropList() : base() { }

        public override DropListItem GetDropListItem(IInstructionStack stack)
        {
            return BuildIconDropList(stack);
        }

        public static DropListItem BuildIconDropList(IInstructionStack stack)
        {
            var packages = new List<UIPackage>();
            stack.Root.Traverse(x =>
            {
                var package = x as UIPackageObject;
                if (package != null)
                {
                    var name = package.Name;
                    var uiPackage = UIPackage.GetByName(name);
                    // Names with no loaded package are skipped; two objects naming the same
                    // package add it twice, so its images repeat.
                    if (uiPackage != null)
                    {
                        packages.Add(uiPackage);
                    }
                }
            });

            var listItems = new List<PackageItem>();
            foreach (var package in packages)
            {
                foreach (var item in package.GetItems())
                {
                    if (item.type == PackageItemType.Image)
                    {
                        listItems.Add(item);
                    }
                }
            }

            var values = listItems.Select(x => x.name + "." + x.owner.name).ToArray();
            var result = new DropListItem(values, values);
            return result;
        }
    }
}
