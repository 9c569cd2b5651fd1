/*
 * Renders one image message. It waits for IMMainView.PrepareImgMessage to load the thumbnail,
 * shows success or fail, and when a thumbnail exists it displays it and opens the full-image popup
 * on tap with the body and message id.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class ImageItemView : ItemViewBase
    {
        public ImageItemView(GComponent view, IMMessage msg)
            : base(view, msg)
        {
        }

        public override async void Render()
        {
            base.Render();
            var msgBody = _msg.msgBody as ImageMsgBody;
            await IMMainView.PrepareImgMessage(msgBody);
            // Skips UI updates if the item was disposed while the image was loading.
            if (_disposed) return;
            _loadCtl.SetSelectedPage(msgBody.thumbTexture != null ? "success" : "fail");
            SetIsNew(_msg.readStatus == 0);
            if (msgBody.thumbTexture != null)
            {
                var icon = _viewCom.GetChild("img").asLoader;
                icon.texture = new NTexture(msgBody.thumbTexture);
                var chatBG = _viewCom.GetChild("chatBg").asLoader;
                // Clearing first stops re-renders from stacking several popup handlers on the
                // bubble.
                chatBG.onClick.Clear();
                chatBG.onClick.Add(async () =>
                {
                    OnClick();
                    await VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[]
                    {
                        msgBody, _msg.msgId
                    });
                });
            }
        }
    }
}
