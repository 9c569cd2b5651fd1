/*
 * Base for the small and big quest cards. It wraps one FairyGUI component, exposes its visibility
 * and size, and turns clicks into two callbacks: OnCardClicked fires for any click on the root,
 * and OnGoto fires when a subclass routes an action through OnClickGoto.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    internal class HomepageCardItem
    {
        protected GComponent _root;

        public System.Action OnGoto;
        public System.Action OnCardClicked;

        public bool visible
        {
            get => _root.visible;
            set => _root.visible = value;
        }

        public Vector2 size
        {
            get => _root.size;
            set => _root.size = value;
        }

        protected HomepageCardItem(GComponent root)
        {
            _root = root;
            root.onClick.Add(() => { OnCardClicked?.Invoke(); });
        }

        public void AttachTo(GComponent parent)
        {
            parent.AddChild(_root);
        }


        /// <summary>
        /// Subclasses register this on a button or on the root; unset OnGoto callbacks are skipped.
        /// </summary>
        protected void OnClickGoto()
        {
            OnGoto?.Invoke();
        }
    }
}
