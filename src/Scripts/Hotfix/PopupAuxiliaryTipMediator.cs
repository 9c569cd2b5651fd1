/*
 * Shows a paged list of tip items passed in when the popup opens, one page at a time. Each page
 * shows an image and may play a sound. OnRegister takes the list and resets to the first page. The
 * two page buttons move the page index and call RefreshPage, which redraws the image, the button
 * visibility and the page counter. Any sound still playing is stopped when the page changes or the
 * mediator is removed.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One page of the tip popup. fileName is used as the loader URL, and audioName is the sound
    /// played with it when not empty.
    /// </summary>
    public class AuxiliaryTipItem
    {
        public string fileName;
        public string audioName;
        public bool isVideo;
    }

    [View("PopupAuxiliaryTip.Morton")]
    public class PopupAuxiliaryTipMediator : VeryMediator
    {
        private static readonly string[] notificationInterests = {
        };

        public override string MediatorName => "PopupAuxiliaryTipMediator";

        private PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// Bound from the popup's content pane in OnCreate, so these fields are null until then.
        /// </summary>
        private GLoader image;
        private GButton btnPageUp;
        private GButton btnPageDown;
        private GTextField progress;

        /// <summary>
        /// Zero-based index into items, kept within 0 to PageNum - 1 by the page handlers.
        /// </summary>
        private int curPage = 0;
        /// <summary>
        /// The sound started by the current page. It is stopped before another can start.
        /// </summary>
        private ISoundInstance sound = null;
        List<AuxiliaryTipItem> items;
        public override void OnCreate()
        {
            Window.LinkButtonResult("btnClose");
            btnPageUp = Window.contentPane.GetChild("btnPageUp").asButton;
            btnPageDown = Window.contentPane.GetChild("btnPageDown").asButton;
            image = Window.contentPane.GetChild("image").asLoader;
            progress = Window.contentPane.GetChild("progress").asTextField;

            btnPageDown.onClick.Add(OnPageDown);
            btnPageUp.onClick.Add(OnPageUp);
        }

        public override void OnRegister(object[] args)
        {
            items = null;
            if (args != null && args.Length>0)
            {
                // Any other argument type leaves items null, which RefreshPage treats as zero
                // pages.
                items = args[0] as List<AuxiliaryTipItem>;
            }
            curPage = 0;
            RefreshPage() ;
        }

        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", this.MediatorName);
            if (sound != null)
            {
                sound.Stop();
                sound = null;
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);
        }

        /// <summary>
        /// Moves back one page, and does nothing on the first page.
        /// </summary>
        private void OnPageDown()
        {
            if (curPage > 0)
            {
                curPage--;
                RefreshPage();
            }
        }
        /// <summary>
        /// Moves forward one page, and does nothing on the last page.
        /// </summary>
        private void OnPageUp()
        {
            if (curPage < PageNum - 1)
            {
                curPage++;
                RefreshPage();
            }
        }


        private int PageNum => items != null ? items.Count : 0;

        /// <summary>
        /// Video items only hide the image and play no sound. For example, with 3 items on page 0,
        /// the counter reads "1/3", btnPageDown is hidden and btnPageUp is shown.
        /// </summary>
        private void RefreshPage()
        {
            if (sound != null)
            {
                sound.Stop();
                sound = null;
            }
            if (curPage >= 0 && curPage < PageNum)
            {
                AuxiliaryTipItem item = items[curPage];
                if (item.isVideo)
                {
                    image.visible = false;
                }
                else
                {
                    image.visible = true;
                    image.url = item.fileName;

                    if (!string.IsNullOrEmpty(item.audioName))
                    {
                        sound = AudioModule.PlaySound(item.audioName, AudioChannel.UI);
                    }
                }
            }
            // These run even when there are no items, and then both buttons are hidden.
            btnPageDown.visible = curPage > 0;
            btnPageUp.visible = curPage < PageNum - 1;
            progress.text = string.Format("{0}/{1}", curPage + 1, PageNum);
        }
    }
}
