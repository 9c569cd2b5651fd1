/*
 * Turns a captured photo into a circular avatar and uploads it as the user's picture. OnRegister
 * starts CircleCropAsync, which copies the source pixels on the main thread and masks them to a
 * circle on the thread pool. It then returns to the main thread to fill a new texture, show it,
 * store it in avatarTex and destroy the source capture. On confirm, UploadAvatar shrinks avatarTex
 * to 148×148, encodes it as PNG, uploads it and writes the returned URL into the user info, then
 * shows a success or failure hint. Clicking confirm does nothing beyond hiding the window unless
 * the crop has already set avatarTex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using FairyGUI;
using LitJson;
using SensorsAnalytics;
using ThreadPriority = UnityEngine.ThreadPriority;
using UnityEngine;
using Debug = UnityEngine.Debug;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    [View("PopupPhotoAvatar.3DPlayer")]
    public class PopupPhotoAvatar : VeryMediator
    {
        private AppProxy appProxy;
        private GLoader photoLoader;
        private Texture2D avatarTex;
        private Texture2D captureTex;
        private GButton btnCancel;
        private GButton btnConfirm;
        private GComponent avatar;
        private GTextField headName;
        private bool isHalfAvatar;
        public override string MediatorName => nameof(PopupPhotoAvatar);

        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;

            var winContent = Window.contentPane;
            avatar = winContent.GetChild("avatar").asCom;
            photoLoader = avatar.GetChild("photo_loader").asLoader;
            btnCancel = winContent.GetChild("btn_cancel").asButton;
            btnConfirm = winContent.GetChild("btn_set_avatar").asButton;
            headName = winContent.GetChild("head_text").asTextField;
            btnCancel.onClick.Set(OnCloseClick);
            btnConfirm.onClick.Set(OnConfirmClick);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            captureTex = args[0] as Texture2D;
            // The crop continues after OnRegister returns, and avatarTex is assigned only when it
            // finishes, so the next line sees the value from before this crop.
            CircleCropAsync(captureTex);

            if (avatarTex != null) photoLoader.texture = new NTexture(avatarTex);
            // The half-body camera state decides the label here and the "framing" value (2 half, 1
            // full) sent after a successful upload.
            isHalfAvatar = AvatarMgr.Instance.Camera.CurrentCameraState == PlayerCamera.CameraSate.CenterHalfBody;
            headName.text = isHalfAvatar ? "半身像" : "全身像";
        }

        /// <summary>
        /// Runs as a fire-and-forget async call. The resize and PNG encode happen synchronously
        /// before the first await, so avatarTex is read before control goes back to OnConfirmClick.
        /// </summary>
        private async void UploadAvatar()
        {
            if (avatarTex != null)
            {
                UIModule.ShowModalWait();
                var compressedTex = ResizeTo148(avatarTex);
                var bytes = compressedTex.EncodeToPNG();
                var ossUrl = await WebAPI.Instance.UploadToOss(appProxy.UserId, bytes, ".png", "/avatar",
                    MultiCdnUpload.SceneId.Avatar, null, null, "");
                bool success = false;

                // An empty or null URL counts as a failed upload, and user info is not updated.
                if (string.IsNullOrEmpty(ossUrl))
                {
                    Log.Error("[PlayerCamera] CapturePortraitTexture error");
                }
                else
                {
                    Log.Info(
                        $"[PlayerCamera] CapturePortraitTexture done success, url={ossUrl}");

                    var api = WebAPI.Instance;
                    JsonData updateInfo = new JsonData();
                    updateInfo["childAvatar"] = ossUrl;
                    await api.RequestUpdateUserInfoAsync(appProxy.UserId, updateInfo);

                    // The local user info is updated only when the request's errorCode is 0, so a
                    // failed update leaves the old avatar URL in place.
                    if (api.errorCode == 0)
                    {
                        Log.Info($"[PlayerCamera] Set avatar icon success");
                        appProxy.UserInfo.childAvatar = ossUrl;
                        success = true;
                        Dictionary<string, object> prop = new Dictionary<string, object>();
                        prop["url"] = ossUrl;
                        prop["framing"] = isHalfAvatar ? 2 : 1;
                        SensorsDataAPI.Track("avatar_photoShoot_setAvatar_success", prop);
                    }
                    else
                    {
                        Log.Error(api.errorMsg);
                    }
                }

                // The hint, closing the modal wait and the take-photo flag run whether or not the
                // upload succeeded.
                string hint = success ? "设置头像成功" : "设置头像失败";
                Facade.ShowHint(hint, false);
                UIModule.CloseModalWait();
                appProxy.QuestManager.SetTakePhotoFlag();
            }
        }
        
        
        /// <summary>
        /// Scales any source size to 148×148 by blitting into a temporary render texture, then
        /// reads the active render target back into a new texture. The temporary texture is
        /// released after the readback.
        /// </summary>
        public Texture2D ResizeTo148(Texture2D source)
        {
            int targetSize = 148;
            RenderTexture rt = RenderTexture.GetTemporary(targetSize, targetSize);
            Graphics.Blit(source, rt);
        
            Texture2D result = new Texture2D(targetSize, targetSize);
            RenderTexture.active = rt;
            result.ReadPixels(new Rect(0, 0, targetSize, targetSize), 0, 0);
            result.Apply();
        
            RenderTexture.ReleaseTemporary(rt);
            return result;
        }

        private void OnCloseClick()
        {
            Window.Hide();
        }

        private void OnConfirmClick()
        {
            // avatarTex is null until CircleCropAsync finishes, so a confirm before that only
            // hides the window.
            if (avatarTex != null)
            {
                UploadAvatar();
            }
            Window.Hide();
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // Disposes the texture wrapper shown in the loader and destroys the cropped texture,
            // which this window owns.
            photoLoader.texture?.Dispose();
            Object.Destroy(avatarTex);
        }

        void SaveToLocal(byte[] bytes)
        {
            if (UnityEngine.Application.isMobilePlatform)
            {
                // The mobile file name ends in "1.png", which keeps it apart from PopupPhoto's
                // same-second name.
                string fileName = DateTime.Now.ToString("yyyyMMddHHmmss") + "1.png";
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
            File.WriteAllBytes(filePath, bytes);

            Debug.Log("图片已保存到: " + filePath);
        }
        
        private static int ThreadId => Thread.CurrentThread.ManagedThreadId;

        // 异步圆形裁剪
        public async void CircleCropAsync(Texture2D src) {
            UIModule.ShowModalWait();
            Texture2D dst = null;
            try 
            {
                /* ---------- 1. 先在主线程拿到源数据 ---------- */
                int srcWidth  = src.width;
                int srcHeight = src.height;
                int targetWidth = srcHeight - 48;           // 最终宽度
                int r = targetWidth / 2;                    // 优弧半径
                Vector2 center = new Vector2(srcWidth / 2f, srcHeight / 2f); // ✅ 源中心

                /* ---------- 2. 准备目标纹理 ---------- */
                dst = new Texture2D(targetWidth, targetWidth, TextureFormat.RGBA32, false);

                // Pixel data is read here because Texture2D access must stay on the main thread.
                // Only the plain Color arrays are used after switching to the thread pool.
                Color[] pixels = src.GetPixels();           // 一次性拿整张源像素备用
                Color[] outPixels = new Color[targetWidth * targetWidth];

                /* ---------- 3. 切到线程池做计算 ---------- */
                await UniTask.SwitchToThreadPool();

                for (int dstY = 0; dstY < targetWidth; ++dstY)
                {
                    for (int dstX = 0; dstX < targetWidth; ++dstX)
                    {
                        /* 源像素坐标 */
                        int srcY = dstY + ((int)center.y - r);  // ✅ 用 center.y
                        int srcX = dstX + ((int)center.x - r);  // ✅ 用 center.x
                        int srcDx = srcY * srcWidth + srcX;

                        /* 是否在优弧内 */
                        float distanceX = srcX - center.x;      // ✅ 相对于源中心
                        float distanceY = srcY - center.y;
                        // The test is strictly less than r², so pixels exactly on the radius
                        // become transparent.
                        bool isWithinCircle = distanceX * distanceX + distanceY * distanceY < r * r;

                        int dstDx = dstY * targetWidth + dstX;
                        outPixels[dstDx] = isWithinCircle ? pixels[srcDx] :
                            Color.clear; /* 透明 */
                    }
                }

                /* ---------- 4. 回主线程上传 GPU ---------- */
                await UniTask.SwitchToMainThread();
                // Writing and applying pixels and setting the loader texture must happen after
                // returning to the main thread.
                dst.SetPixels(outPixels);
                dst.Apply();

                /* 正常立即显示 */
                photoLoader.texture = new NTexture(dst);
            }
            catch (Exception e)
            {
                Log.Error($"[PlayerCamera] CircleCrop error: {e}");
            }
            // Runs whether or not the crop threw, so the wait indicator is always closed.
            // captureTex is destroyed here in either case, leaving avatarTex as the only stored
            // image.
            await UniTask.SwitchToMainThread();
            avatarTex = dst;
            Object.Destroy(captureTex);
            UIModule.CloseModalWait();
        }
    }
}
