/*
 * Shows a captured photo passed in as the first window argument. Closing destroys the texture.
 * Choosing the avatar button hides this window and passes the same texture on to the
 * PopupPhotoAvatar window, which then owns and destroys it. Helper methods write PNG bytes to the
 * device gallery on mobile or to the desktop elsewhere.
 */
using System;
using System.IO;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    [View("PopupPhoto.3DPlayer")]
    public class PopupPhoto : VeryMediator
    {
        private AppProxy appProxy;
        private GLoader photoLoader;
        private Texture2D captureTex;
        
        private GButton btnCancel;
        private GButton btnSetHead;
        public override string MediatorName => nameof(PopupPhoto);

        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;

            var winContent = Window.contentPane;

            photoLoader = winContent.GetChild("photo_loader").asLoader;
            btnCancel = winContent.GetChild("btn_cancel").asButton;
            btnSetHead = winContent.GetChild("btn_set_avatar").asButton;
            btnCancel.onClick.Set(OnCloseClick);
            btnSetHead.onClick.Set(OnSetHeadClick);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // args[0] must be the Texture2D to show. Anything else leaves captureTex null.
            captureTex = args[0] as Texture2D;
            photoLoader.texture = new NTexture(captureTex);
        }

        private void OnCloseClick()
        {
            // Destroys the capture only on cancel, because the set-avatar path still needs it.
            Object.Destroy(captureTex);
            Window.Hide();
        }

        private void OnSetHeadClick()
        {
            Window.Hide();
            // The texture is handed over without being destroyed here, and PopupPhotoAvatar
            // releases it after cropping.
            Facade.ShowWindowAsync("PopupPhotoAvatar.3DPlayer",
                new object[] { captureTex }, true);
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        void SaveToLocal(byte[] bytes)
        {
            // On mobile, saves into a "Camera" album with a timestamp file name. Elsewhere, it
            // writes to the desktop.
            if (UnityEngine.Application.isMobilePlatform)
            {
                string fileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                NativeGallery.SaveImageToGallery(bytes, "Camera", fileName, (isSuc, savePath) =>
                {
                    if (isSuc)
                    { }
                    else { }
                });
                Debug.Log("#### NativeGallery:" + fileName);
            }
            else
            {
                SaveToDesktop(bytes);
            }
        }

        public void SaveToDesktop(byte[] bytes)
        {
            // 获取桌面路径（Windows）
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // 生成文件名（示例：20250730143000.png）
            string fileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
            string filePath = Path.Combine(desktopPath, fileName);
            // File names are timestamped to the second, so two saves within the same second write
            // to the same path, and the later one replaces the earlier.
            File.WriteAllBytes(filePath, bytes);

            Debug.Log("图片已保存到: " + filePath);
        }
    }
}
