/*
 * Manages Unity WebCamTexture instances for a camera preview: it checks the Windows camera privacy
 * state, enumerates devices, opens one and waits until it delivers frames, cycles to the next
 * device, orients a FairyGUI GLoader, and copies or saves frames. EnsureCameraAsync and
 * SwitchToNextCameraAsync both re-read the device list, settle ActiveDeviceIndex and hand off to
 * OpenDeviceByIndexAsync. That method records ActiveDeviceIsFrontFacing, which later
 * ComputeOrientation calls read. The controller keeps no reference to the textures it opens, so
 * callers hold them and release them through StopAndDispose.
 */
using System;
using System.IO;
using System.Threading;
using FairyGUI;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// WebCamTexture 生命周期管理器
    /// 提供权限检查、摄像头枚举、启动/停止、预览方向调整
    /// 以及拍照截帧等功能
    /// </summary>
    public class CameraAccessController
    {
        /// <summary>
        /// Requested resolution and frame rate are passed to every WebCamTexture this instance
        /// creates; the parameterless constructor leaves all three at 0.
        /// </summary>
        private readonly int requestedWidth;
        private readonly int requestedHeight;
        private readonly int requestedFps;
        /// <summary>
        /// Snapshot from the last RefreshDevices call; ActiveDeviceIndex is an index into this
        /// array.
        /// </summary>
        private WebCamDevice[] cachedDevices;
        /// <summary>
        /// -1 means no device has been chosen yet; the value stays set even if opening that device
        /// later fails or is cancelled.
        /// </summary>
        public int ActiveDeviceIndex { get; private set; } = -1;
        public bool ActiveDeviceIsFrontFacing { get; private set; }
        public bool PreferFrontFacing { get; set; } = true;

        public CameraAccessController(int requestedWidth, int requestedHeight, int requestedFps)
        {
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFps = requestedFps;
        }

        public CameraAccessController()
        {
        }

        /// <summary>
        /// 检查是否拥有摄像头访问权限
        /// </summary>
        public async FSTask<bool> EnsurePermissionAsync()
        {
            return WindowsCameraPrivacy.GetState() == CameraPrivacyState.Authorized;
        }

        /// <summary>
        /// 打开权限设置页面
        /// </summary>
        public void OpenSettings()
        {
        }

        /// <summary>
        /// 强制启动摄像头（抛异常表示失败）
        /// </summary>
        public async FSTask<WebCamTexture> EnsureCameraAsync(CancellationToken token)
        {
            bool hasPermission = await EnsurePermissionAsync();
            if (!hasPermission)
            {
                throw new InvalidOperationException("未获得摄像头权限，无法使用摄像功能。");
            }

            RefreshDevices();
            if (cachedDevices == null || cachedDevices.Length == 0)
            {
                throw new InvalidOperationException("未检测到摄像头设备。");
            }

            // A saved index can fall out of range if devices disappeared since the last refresh,
            // so it is chosen again; a valid saved index is reused, so reopening keeps the same
            // camera.
            if (ActiveDeviceIndex < 0 || ActiveDeviceIndex >= cachedDevices.Length)
            {
                ActiveDeviceIndex = FindInitialDeviceIndex(PreferFrontFacing);
            }

            WebCamTexture texture = await OpenDeviceByIndexAsync(ActiveDeviceIndex, token);
            return texture;
        }

        /// <summary>
        /// 切换摄像头（向下一个设备）
        /// </summary>
        public async FSTask<WebCamTexture> SwitchToNextCameraAsync(CancellationToken token)
        {
            RefreshDevices();
            if (cachedDevices == null || cachedDevices.Length == 0)
            {
                throw new InvalidOperationException("未检测到摄像头设备。");
            }

            // With no device chosen yet, the initial pick is made and then advanced, so the first
            // switch moves past the preferred camera. Example: 3 devices with the front one at 1
            // gives start 1 and opens 2, and from 2 the modulo wraps to 0.
            if (ActiveDeviceIndex < 0)
            {
                ActiveDeviceIndex = FindInitialDeviceIndex(PreferFrontFacing);
            }

            ActiveDeviceIndex = (ActiveDeviceIndex + 1) % cachedDevices.Length;
            WebCamTexture texture = await OpenDeviceByIndexAsync(ActiveDeviceIndex, token);
            return texture;
        }

        /// <summary>
        /// 获取设备列表（可刷新）
        /// </summary>
        public WebCamDevice[] GetDevices(bool refresh = false)
        {
            if (refresh || cachedDevices == null)
            {
                RefreshDevices();
            }

            return cachedDevices ?? Array.Empty<WebCamDevice>();
        }

        /// <summary>
        /// 同步检查权限
        /// </summary>
        public bool HasPermission()
        {
            return WindowsCameraPrivacy.GetState() == CameraPrivacyState.Authorized;
        }

        private void RefreshDevices()
        {
            cachedDevices = WebCamTexture.devices;
            // Logs the count and every device entry so enumeration problems show in the log.
            Debug.Log($"[46013] 刷新摄像头设备：{cachedDevices.Length}");
            for (int i = 0; i < cachedDevices.Length; i++)
            {
                Debug.Log($"[46013] 摄像头设备：{cachedDevices[i]}");
            }
        }

        /// <summary>
        /// Returns the first front-facing device when preferred, otherwise index 0, and -1 only for
        /// an empty list, which both public callers rule out beforehand.
        /// </summary>
        private int FindInitialDeviceIndex(bool preferFront)
        {
            if (cachedDevices == null || cachedDevices.Length == 0) return -1;
            if (preferFront)
            {
                for (int i = 0; i < cachedDevices.Length; i++)
                {
                    if (cachedDevices[i].isFrontFacing) return i;
                }
            }
            return 0;
        }

        private async FSTask<WebCamTexture> OpenDeviceByIndexAsync(int index, CancellationToken token)
        {
            if (cachedDevices == null || index < 0 || index >= cachedDevices.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            WebCamDevice device = cachedDevices[index];
            ActiveDeviceIsFrontFacing = device.isFrontFacing;
            WebCamTexture texture = new WebCamTexture(device.name, requestedWidth, requestedHeight, requestedFps);
            texture.Play();

            // Play returns before the camera delivers frames, and until then the texture reports a
            // tiny size, so this polls every 50 ms until both sides exceed 16 pixels; the token is
            // the only way to end the wait early.
            while (!token.IsCancellationRequested && (texture.width <= 16 || texture.height <= 16))
            {
                await FSTask.Delay(50);
            }

            // On cancellation the started texture is stopped before throwing, and any error from
            // Stop is swallowed so the caller sees the cancellation.
            if (token.IsCancellationRequested)
            {
                try { texture.Stop(); } catch { }
                throw new OperationCanceledException();
            }

            return texture;
        }

        /// <summary>
        /// 计算应用于预览控件的旋转/镜像参数
        /// </summary>
        public CameraOrientation ComputeOrientation(WebCamTexture webCamTexture)
        {
            // Rotation is negated to undo the reported angle, ScaleX flips front cameras
            // horizontally and ScaleY flips vertically mirrored feeds. Example: angle 90 on a
            // front camera gives Rotation -90, ScaleX -1, ScaleY 1; a null texture gives no
            // rotation or vertical flip, but the front-facing flip still applies.
            int rotation = webCamTexture != null ? webCamTexture.videoRotationAngle : 0;
            bool isMirrored = webCamTexture != null && webCamTexture.videoVerticallyMirrored;
            return new CameraOrientation
            {
                Rotation = -rotation,
                ScaleX = ActiveDeviceIsFrontFacing ? -1f : 1f,
                ScaleY = isMirrored ? -1f : 1f
            };
        }

        /// <summary>
        /// 将方向计算结果应用到 GLoader 预览控件
        /// </summary>
        public void ApplyOrientationToLoader(FairyGUI.GLoader loader, CameraOrientation orientation)
        {
            if (loader == null) return;
            loader.rotation = orientation.Rotation;
            loader.scaleX = orientation.ScaleX;
            loader.scaleY = orientation.ScaleY;
        }

        /// <summary>
        /// 将当前 WebCamTexture 的单帧复制到新的 Texture2D（像素级拷贝，不做旋转/缩放）
        /// </summary>
        public static Texture2D CaptureFrame(WebCamTexture webCamTexture)
        {
            if (webCamTexture == null)
            {
                throw new ArgumentNullException(nameof(webCamTexture));
            }

            // The snapshot takes the texture's current reported size in RGB24 without mipmaps, so
            // alpha from GetPixels32 is dropped; Apply uploads the pixels. A texture not yet
            // delivering frames yields a tiny image.
            Texture2D snapshot = new Texture2D(webCamTexture.width, webCamTexture.height, TextureFormat.RGB24, false);
            snapshot.SetPixels32(webCamTexture.GetPixels32());
            snapshot.Apply();
            return snapshot;
        }

        /// <summary>
        /// 保存 Texture2D 为 PNG 文件
        /// </summary>
        public static string SavePhoto(Texture2D texture, string folderName)
        {
            // The folder under persistentDataPath is created on first use.
            string folder = Path.Combine(UnityEngine.Application.persistentDataPath, folderName);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Names use local time to the second, so a second save within the same second gets the
            // same path and File.WriteAllBytes replaces the earlier file.
            string fileName = $"Scan_{DateTime.Now:yyyyMMdd_HHmmss}.png";
            string filePath = Path.Combine(folder, fileName);

            byte[] bytes = texture.EncodeToPNG();
            File.WriteAllBytes(filePath, bytes);
            return filePath;
        }

        /// <summary>
        /// 保存 JPEG 到 HandDetectMiss 目录，返回完整路径
        /// </summary>
        public static string SavePhoto640(byte[] jpgBytes)
        {
            // The bytes are written exactly as given; nothing here checks that they hold JPEG
            // data.
            string folder = Path.Combine(UnityEngine.Application.persistentDataPath, "HandDetectMiss");
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            // Unlike SavePhoto, milliseconds are included, so saves within one second get distinct
            // names.
            string fileName = $"miss_{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg";
            string filePath = Path.Combine(folder, fileName);
            File.WriteAllBytes(filePath, jpgBytes);
            return filePath;
        }

        /// <summary>
        /// 停止并释放摄像头纹理
        /// </summary>
        public static void StopAndDispose(ref WebCamTexture webCamTexture)
        {
            // The parameter is by ref so the caller's variable ends up null; the finally block
            // destroys the texture even if Stop throws, and a null input does nothing.
            if (webCamTexture == null) return;
            try
            {
                if (webCamTexture.isPlaying)
                {
                    webCamTexture.Stop();
                }
            }
            finally
            {
                UnityEngine.Object.Destroy(webCamTexture);
                webCamTexture = null;
            }
        }
    }
}
