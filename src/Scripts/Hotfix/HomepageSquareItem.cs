/*
 * After a successful load, stretches the tile to fill the space left below it in its parent, to at
 * least 130 high, or detaches it when 20 or less remains.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Utility;
using UnityEngine;

namespace Scripts.Hotfix
{
    internal class HomepageSquareItem : StatusItem
    {
        private GComponent parent;

        public HomepageSquareItem(GComponent root) : base(root)
        {
            // Cached because the tile may be removed from its parent and later added back to it.
            parent = root.parent;
        }

        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);

            if (status == RequestTask.Status.Success)
            {
                // E.g. parent height 800 and root.y 700 give 100, so the tile stays and gets
                // height max(130, 100) = 130; a gap of 15 removes it.
                var offsetHeight = System.Math.Max(0, parent.height - root.y);
                root.visible = offsetHeight > 20;

                if (root.visible)
                {
                    var height = Mathf.Max(130, parent.height - root.y);
                    root.height = height;
                    // Re-adds the tile if an earlier pass removed it.
                    if (root.parent != parent)
                    {
                        parent.AddChild(root);
                    }
                }
                else
                {
                    root.RemoveFromParent();
                }
            }
        }
    }
}
