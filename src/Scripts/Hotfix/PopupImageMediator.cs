/*
 * Shows a titled popup that loads an image from a URL and sizes the window to fit it. OnRegister
 * sets the title through a helper with a limit of 32, switches to the loading page and assigns the
 * URL to a custom loader whose download callback picks the success or failed page. A two-second
 * timer marks the load failed unless a callback cancels it first. When the URL matches what the
 * loader already holds, the success page shows at once and no timer starts, and OnRemove cancels
 * any pending timer.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupImageView.Universal", UIPackageCategory.Universal)]
    public class PopupImageMediator : VeryMediator
    {
        /// <summary>
        /// Screen margins kept free around the popup and padding around the image; for example, a
        /// 1920x1080 root allows a window of at most 1600x812.
        /// </summary>
        private const int MARGIN_VERTICAL = 134;
        private const int MARGIN_HORIZONTAL = 160;
        private const int CONTENT_MARGIN = 50;

        private GTextField mTitle;
        private CustomGLoader mContent;
        private Controller mStateCtrl;
        /// <summary>
        /// Timeout for the current load; cleared by its own callback, or cancelled on download
        /// result or removal.
        /// </summary>
        private FSTimer mCancelTimer;

        public override string MediatorName { get { return "PopupImageMediator"; } }
        private PopupWindow window { get { return ViewComponent as PopupWindow; } }

        public override void OnCreate()
        {
            this.mTitle = this.window.contentPane.GetChild("title").asTextField;
            this.mContent = this.window.contentPane.GetChild("content").asCom.GetChild("icon") as CustomGLoader;
            this.mStateCtrl = this.window.contentPane.GetController("state");
            this.window.onShowAnimation = (win) => 
            {
            };
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            // Defaults apply when arguments are missing, and a non-string argument becomes null
            // through the as cast.
            string title = "标题";
            if (null != args && args.Length > 0)
                title = args[ 0 ] as string;

            string url = "";
            if (null != args && args.Length > 1)
                url = args[ 1 ] as string;

            this.mTitle.text = UniversalUtils.GetConstrainedString(title, 32);

            this.mStateCtrl.SetSelectedPage("loading");
            // A new URL restarts the timeout, while the same URL is treated as already loaded.
            if (this.mContent.url != url)
            {
                FSTimer.Cancel(ref this.mCancelTimer);
                this.mCancelTimer = FSTimer.CreateEx(2000, (item) => 
                {
                    // The field is cleared only if it still holds this timer, so a newer timer
                    // from a later registration is kept.
                    if (item == this.mCancelTimer)
                        this.mCancelTimer = null;

                    // A cancelled timer leaves the page unchanged.
                    if (!item.canceled)
                        this.mStateCtrl.SetSelectedPage("failed");
                });
            }
            else
            {
                this.mStateCtrl.SetSelectedPage("success");
            }

            this.mContent.DownloadCallback = this.OnDownloadTexture;
            // The callback is assigned before the URL, so it is in place when the URL changes.
            this.mContent.url = url;
        }

        public override void OnRemove()
        {
            FSTimer.Cancel(ref this.mCancelTimer);
            base.OnRemove();
        }

        /// <summary>
        /// The window is the texture plus 50 padding on each side, capped to the margin-limited
        /// screen; if either side reaches its cap, the image is fitted by aspect ratio instead.
        /// </summary>
        private void OnDownloadTexture(bool result, Texture2D texture)
        {
            FSTimer.Cancel(ref this.mCancelTimer);
            this.mStateCtrl.SetSelectedPage(null != texture ? "success" : "failed");
            if (null != texture)
            {
                var maxWidth = GRoot.inst.width - MARGIN_HORIZONTAL * 2;
                var maxHeight = GRoot.inst.height - MARGIN_VERTICAL * 2;
                var tempWidth = Mathf.Min(maxWidth, texture.width + CONTENT_MARGIN * 2);
                var tempHeight = Mathf.Min(maxHeight, texture.height + CONTENT_MARGIN * 2);
                // Both sides fit below their caps, so the padded size is used directly; for
                // example, a 400x300 image gives a 500x400 window.
                if (tempWidth < maxWidth && tempHeight < maxHeight)
                {
                    this.window.width = tempWidth;
                    this.window.height = tempHeight;
                }
                else
                {
                    // Comparing aspect ratios picks the limiting side; for example, caps of
                    // 1600x812 (ratio about 1.97) with a 1000x2000 image (ratio 0.5) are
                    // height-bound, giving height 712, width 356 and a 456x812 window.
                    var maxRadio = maxWidth / maxHeight;
                    var radio = (float)texture.width / (float)texture.height;
                    var width = 0f;
                    var height = 0f;
                    if (radio > maxRadio)
                    {
                        width = tempWidth - CONTENT_MARGIN * 2;
                        height = width / radio;
                    }
                    else
                    {
                        height = tempHeight - CONTENT_MARGIN * 2;
                        width = height * radio;
                    }

                    this.window.width = width + CONTENT_MARGIN * 2;
                    this.window.height = height + CONTENT_MARGIN * 2;
                }

                // The window is re-centred after its size changes.
                this.window.Center();
            }
            else
            {
                // Clearing the URL on failure means that reopening with the same URL takes the
                // new-URL path and loads again.
                this.mContent.url = string.Empty;
            }
        }
    }
}
