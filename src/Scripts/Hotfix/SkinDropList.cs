/*
 * Builds a drop-down of bubble skins by walking every UIPackageObject under the stack's root and
 * finding the loaded FairyGUI package of the same name. From each package it takes the component
 * items whose names start with the given prefix. Labels are those names with the prefix removed,
 * values are "item.package" strings, and a fixed "default" label maps to an empty string.
 */
using Hetu.IDE;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Video;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Object = VeryFS.Creation.Runtime.Object;
namespace Scripts.Hotfix
{
    public class SkinDropList : Hetu.Block.Instructions.DropListOperation
    {
        private string _prefix;
        /// <summary>
        /// A null option array goes to the base because the options are built on each call in
        /// GetDropListItem.
        /// </summary>
        public SkinDropList(string prefix) :base((string[])null)
        {
            _prefix = prefix;
        }

        public override Hetu.Block.Instructions.DropListItem GetDropListItem(Hetu.Block.IInstructionStack stack)
        {
            var prxoy = VeryFacade.Instance.RetrieveProxy(nameof(ProjectProxy)) as ProjectProxy;

            List<UIPackageObject> packages = new List<UIPackageObject>();
            stack.Root.Traverse((Object x) =>
            {
                if (x is UIPackageObject download)
                {
                    packages.Add(download);
                }
            });

            Dictionary<string, string> skins = new Dictionary<string, string>();
            skins.Add("default", "");

            foreach (var package in packages)
            {
                FairyGUI.UIPackage p = FairyGUI.UIPackage.GetByName(package.Name);
                // Packages that FairyGUI has not loaded under that name are skipped.
                if (p == null)
                {
                    continue;
                }

                var items = p.GetItems();
                foreach (var item in items)
                {
                    if(item.type == FairyGUI.PackageItemType.Component)
                    {
                        if (item.name.StartsWith(_prefix))
                        {
                            //将name组装为xxx.uipackage
                            var key = item.name.Replace(_prefix, "");
                            // The first package that supplies a label wins, so a second component
                            // with the same stripped name, or one named "default", is ignored.
                            if (!skins.ContainsKey(key))
                            {
                                skins.Add(key, $"{item.name}.{p.name}");
                            }
                        }
                    }
                }
            }

            // Labels and values come from the same dictionary, so each label stays paired with its
            // "item.package" value.
            var result = new Hetu.Block.Instructions.DropListItem(
                skins.Keys.ToArray(),
                skins.Values.ToArray()
            );
            return result;
        }
    }
}
