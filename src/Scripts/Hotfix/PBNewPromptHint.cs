/*
 * Shows a pooled hint component behind a text field for one play of its show transition, then
 * detaches it and returns it to the pool. FromPool caches the wrapper in the component's data
 * field, so pooled components reuse it.
 */
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class PBNewPromptHint
    {
        private GObjectPool _pool;

        private GComponent _root;

        private Transition _showTransition;

        public PBNewPromptHint(GObjectPool pool, GComponent component)
        {
            _root = component;
            _root.touchable = false;
            _pool = pool;
            _showTransition = component.GetTransition("show");
        }

        public static PBNewPromptHint FromPool(GObjectPool pool)
        {
            return FromPool(pool, UIPackage.GetItemURL("Morton", "PBPromptHint"));
        }

        public static PBNewPromptHint FromPool(GObjectPool pool, string url)
        {
            GComponent gComponent = pool.GetObject(url).asCom;
            PBNewPromptHint obj = null;
            if (gComponent.data == null)
            {
                obj = new PBNewPromptHint(pool, gComponent);
                gComponent.data = obj;
            }
            else
            {
                obj = gComponent.data as PBNewPromptHint;
            }

            return obj;
        }

        /// <summary>
        /// Returns without showing anything or calling onComplete when the text field is not in the
        /// display list. The height grows by target.y plus half the line spacing, e.g. size (200,
        /// 30), y 4 and spacing 6 give (200, 37); index 0 draws the hint behind the text.
        /// </summary>
        public void Hint(GTextField target, Vector2 position, Vector2 size, System.Action onComplete)
        {
            if (target.displayObject.parent == null)
            {
                return;
            }

            _root.size = size + new Vector2(0,
                target.y + target.textFormat.lineSpacing * 0.5f);
            _root.xy = position;
            target.displayObject.parent.AddChildAt(_root.displayObject, 0);

            _showTransition.Play(() =>
            {
                _root.displayObject.RemoveFromParent();
                _pool?.ReturnObject(_root);
                onComplete?.Invoke();
            });
        }

        public void HideImmediately()
        {
            _showTransition.Stop();
            _root.displayObject.RemoveFromParent();
            _pool?.ReturnObject(_root);
        }
    }
}
