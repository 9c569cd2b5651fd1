/*
 * Base class for a homepage tab page. It passes every status to its network-error panel as well as
 * to itself. Activate and Deactivate stop the opposite show or hide transition before playing
 * their own. It also offers empty virtual hooks that the mediator calls and subclasses may
 * override, plus a one-time scale-to-fit for scaleContent.
 */
using PureMVC.Interfaces;
using UnityEngine;
using FairyGUI;

namespace Scripts.Hotfix
{
    internal class HomepageTabContent : StatusItem
    {
        HomepageNetworkErrorItem networkError;
        private Transition showAnim;
        private Transition hideAnim;
        protected GObject scaleContent;
        private bool contentScaled = false;
        
        public HomepageTabContent(GComponent root) : base(root)
        {
            networkError = new HomepageNetworkErrorItem(root.GetChild("networkError").asCom);
            showAnim = root.GetTransition("show");
            hideAnim = root.GetTransition("hide");
        }

        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);
            networkError.SetStatus(proxy, status);
        }

        public override void Activate()
        {
            Debug.Log("type=>" + GetType().Name + " Activate");
            base.Activate();
            hideAnim?.Stop();
            showAnim?.Play();
        }

        public override void Deactivate()
        {
            Debug.Log("type=>" + GetType().Name + " Deactivate");
            base.Deactivate();
            showAnim?.Stop();
            hideAnim?.Play();
        }

        public virtual bool HandleNetworkError()
        {
            return false;
        }

        public virtual bool CheckTutorials()
        {
            return false;
        }

        public virtual void ProcessTask(ViewRequestTask task)
        {
        }
        
        public virtual void HandleNotification(INotification notification)
        {
        }

        public void ScaleContent(Vector2 design, Vector2 actual)
        {
            // Only the first call has any effect, even if scaleContent was still null then. The
            // returned scale is discarded.
            if (contentScaled) return;
            contentScaled = true;
            ScaleContentImpl(design, actual);
        }

        protected virtual float ScaleContentImpl(Vector2 design, Vector2 actual)
        {
            if (scaleContent != null)
            {
                float x1 = design.x / design.y;
                float x2 = actual.x / actual.y;
                // Scales only when the screen is narrower than the design. For example, a
                // 1920x1080 design on 1440x1080 gives s=0.75. Height and width are then divided by
                // 0.75, so the scaled content still spans the parent's full width.
                if (x2 < x1)
                {
                    float s = actual.x / design.x;
                    // Skips resizing when the scale already equals s, so the height is not divided
                    // a second time.
                    if (!Mathf.Approximately(scaleContent.scale.x, s))
                    {
                        scaleContent.scale = new Vector2(s, s);
                        scaleContent.height = scaleContent.height / s;
                        scaleContent.width = root.parent.width / s;
                    }
                    return s;
                }
                else
                {
                    // On screens as wide as the design or wider, the content only stretches to the
                    // parent's width and the scale stays 1.
                    scaleContent.width = root.parent.width;
                }
            }

            return 1f;
        }
    }
}
