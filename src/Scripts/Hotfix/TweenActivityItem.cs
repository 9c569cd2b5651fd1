/*
 * Adds a hover lift to one card: rolling over its parent moves it from y 0 up 20 units and shows
 * the shadow page. Rolling out or clicking moves it back down and hides the shadow. Each new
 * motion kills the running tween first, so only one motion drives the position at a time. Dispose
 * detaches the parent handlers and puts the card back at rest.
 */
using FairyGUI;

using DG.Tweening;

using UnityEngine;

namespace Scripts.Hotfix
{
    public class TweenActivityItem : System.IDisposable
    {

        private float originalPosY;
        private const float duration = 0.3f;
        private GComponent component;

        private Controller shadowCtrl;


        private Tweener tweener = null;
        public TweenActivityItem(GComponent component)
        {
            this.component = component;
            shadowCtrl = component.GetController("show_shadow");
            // The rest position is always y 0, so a lift goes from 0 to -20.
            originalPosY = 0;
            component.parent.onRollOver.Remove(OnRollOver);
            component.parent.onRollOut.Remove(OnRollOut);
            component.parent.onClick.Remove(OnClick);

            // Handlers are attached to the parent, so hovering anywhere over the parent moves this
            // component.
            component.parent.onRollOver.Add(OnRollOver);
            component.parent.onRollOut.Add(OnRollOut);
            component.parent.onClick.Add(OnClick);
        }

        private void OnRollOver()
        {
            shadowCtrl?.SetSelectedIndex(1);
            tweener?.Kill();
            tweener = DOTween.To((v) => { component.position = new Vector2(component.position.x, v); }, originalPosY, originalPosY - 20, duration).SetEase(Ease.OutQuart);
        }

        private void OnRollOut()
        {
            shadowCtrl?.SetSelectedIndex(0);
            tweener?.Kill();
            // Both this and OnClick start at -20 whatever the current height is, so stopping
            // partway through a lift jumps to -20 before easing down.
            tweener = DOTween.To((v) => { component.position = new Vector2(component.position.x, v); }, originalPosY - 20, originalPosY, duration).SetEase(Ease.OutQuad);
        }

        private void OnClick()
        {
            shadowCtrl?.SetSelectedIndex(0);
            tweener?.Kill();
            tweener = DOTween.To((v) => { component.position = new Vector2(component.position.x, v); }, originalPosY - 20, originalPosY, duration).SetEase(Ease.OutQuad);
        }

        public void Dispose()
        {

            if (component != null)
            {
                component.parent?.onRollOver.Remove(OnRollOver);
                component.parent?.onRollOut.Remove(OnRollOut);
                component.parent?.onClick.Remove(OnClick);
                tweener?.Kill();
                tweener = null;
                // Puts the card back at rest after stopping any running tween.
                component.position = new Vector2(component.position.x, originalPosY);
            }
        }
    }
}
