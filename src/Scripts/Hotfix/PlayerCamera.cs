/*
 * Drives the scene camera named "PlayerCamera" between anchor transforms found under
 * "CameraParent". The constructor records the default field of view, places the camera at the
 * greet anchor and, on iOS, turns off HDR and MSAA. TransitTo picks an anchor and viewport rect
 * for a state and either snaps to it or tweens position and Euler angles with DOTween. Visible
 * only takes effect while ShouldShowAvatar is true. CapturePortraitTexture renders the camera into
 * a temporary full-screen RenderTexture and copies a centered 4:3 region into a new Texture2D.
 */
using DG.Tweening;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Log = VeryFS.Framework.App.Log;
namespace Scripts.Hotfix
{

    /**切换到并修改模特对象相机 */
    public class PlayerCamera
    {
        /// <summary>
        /// Seconds used by both the position and rotation tweens.
        /// </summary>
        private const float tweenDuration = 0.5f;
        private Camera playerCamera;
        private Transform cameraGreet;
        private Transform cameraMakeFace;
        private Transform cameraCupboard;
        private Transform cameraPersonal;
        private Transform cameraCenterHalf;
        private Transform cameraUnitFinish;

        /// <summary>
        /// 正常视野
        /// </summary>
        private float defaultFOV;
        /// <summary>
        /// 是否应该显示虚拟人（默认为false）
        /// </summary>
        private bool shouldShowAvatar;

        public enum CameraSate
        {
            /// <summary>
            /// FullBody and Portrait have no case in TransitTo and both use the full-body anchor
            /// through the default branch.
            /// </summary>
            Greet, MakeFace, FullBody, Personal, CenterHalfBody, UnitFinish,
            /// <summary>Close-up for photos; framed as the full-body view (the default anchor).</summary>
            Portrait,
        }
        /// <summary>
        /// 显示 隐藏相机
        /// </summary>
        public bool Visible
        {
            // Reports the camera's real enabled state even while the setter is being ignored.
            get { return playerCamera.enabled; }
            set
            {
                if (shouldShowAvatar)
                {
                    playerCamera.enabled = value;
                }
            }
        }

        //相机状态
        private CameraSate currentCameraState;
        public CameraSate CurrentCameraState
        {
            get { return currentCameraState; }
        }

        /// <summary>
        /// 是否应该显示虚拟人
        /// </summary>
        public bool ShouldShowAvatar
        {
            get
            {
                return shouldShowAvatar;
            }
            set
            {
                shouldShowAvatar = value;
            }
        }
        /// <summary>
        /// 相机FieldOfView是否发生变化（true改变 false没有改变）
        /// </summary>
        private bool fieldOfViewChange = false;

        public PlayerCamera()
        {
            // GameObject.Find only returns active objects; if either object is absent the chained
            // call throws a NullReferenceException, so both must exist when this is constructed.
            playerCamera = GameObject.Find("PlayerCamera").GetComponent<Camera>();
            var cameraParent = GameObject.Find("CameraParent").transform;

            // Transform.Find returns null for a missing child, which only surfaces later when
            // TransitTo reads that anchor.
            cameraGreet = cameraParent.Find("camera_first_scene");
            cameraMakeFace = cameraParent.Find("camera_make_face");
            cameraCupboard = cameraParent.Find("camera_full_body");
            cameraPersonal = cameraParent.Find("camera_personal_page");
            cameraCenterHalf = cameraParent.Find("camera_center_half");
            cameraUnitFinish = cameraParent.Find("camera_unit_finish");

            // Read before any transition can change it, so it is the camera's scene-configured
            // value.
            this.defaultFOV = this.playerCamera.fieldOfView;

            playerCamera.transform.position = cameraGreet.position;
            playerCamera.transform.localEulerAngles = cameraGreet.localEulerAngles;

            //ios平台相机优化
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                playerCamera.allowHDR = false;
                playerCamera.allowMSAA = false;
            }
        }

        /// <param name="cameraSate"></param>
        /// <param name="immediately">是不是马上播放</param>
        public void TransitTo(CameraSate cameraSate, bool immediately = false)
        {
            currentCameraState = cameraSate;
            // Reset to full screen on every transition so only Personal and UnitFinish end up with
            // a narrowed viewport.
            playerCamera.rect = new Rect(0f, 0f, 1f, 1f);
            var parent = cameraCupboard;
            switch (cameraSate)  
            {
                case CameraSate.MakeFace:
                    parent = cameraMakeFace;
                    break;
                case CameraSate.Greet:
                    parent = cameraGreet;
                    break;
                case CameraSate.Personal:
                    // Normalized viewport starting at 79% of the screen width and 18% below the
                    // bottom edge.
                    playerCamera.rect = new Rect(0.79f, -0.18f, 1f, 1f);
                    parent = cameraPersonal;
                    break;
                case CameraSate.CenterHalfBody:
                    parent = cameraCenterHalf;
                    break;
                case CameraSate.UnitFinish:
                    // Example: 1920x1080 gives 1.78 and keeps the anchor; 2048x1536 gives 1.33 and
                    // moves the anchor's local x to 0.1. The change stays on the anchor for later
                    // transitions.
                    if ((float)Screen.width / (float)Screen.height < 1.65f)
                    {
                        var t = this.cameraUnitFinish.localPosition;
                        this.cameraUnitFinish.localPosition = new Vector3(0.1f, t.y, t.z);
                    }
                    parent = cameraUnitFinish;
                    // Restricts rendering to the left 48% of the screen.
                    playerCamera.rect = new Rect(0f, 0f, 0.48f, 1f);
                    // Requires a Camera component on the anchor. The copied FOV is not restored by
                    // other transitions, only by ResetFieldOfView, and while it differs from the
                    // default ScaleCameraView does nothing.
                    this.playerCamera.fieldOfView = parent.GetComponent<Camera>().fieldOfView;
                    break;
                default:
                    parent = cameraCupboard;
                    break;
            }

            if (immediately)
            {
                // Snapping sets the final values directly, skipping the half-second tweens.
                playerCamera.transform.position = parent.position;
                playerCamera.transform.localEulerAngles = parent.localEulerAngles;
            }
            else
            {
                // Each tween reads the camera's value when it starts; Euler angles are
                // interpolated per component, so 350 to 10 degrees turns through 340 degrees
                // rather than 20.
                DOTween.To(() =>
                playerCamera.transform.position, v => playerCamera.transform.position = v, parent.position, tweenDuration).SetEase(Ease.InOutSine);
                DOTween.To(() =>
                playerCamera.transform.localEulerAngles, v => playerCamera.transform.localEulerAngles = v, parent.localEulerAngles, tweenDuration).SetEase(Ease.InOutSine);
            }
        }

        public void SetMainCameraDepth(int depth)
        {
            // Cameras with higher depth are drawn over those with lower depth.
            playerCamera.depth = depth;
        }
        /**缩放相机视野 相机到模特对象更近*/
        public void ScaleCameraView(float scale)
        {
            // Scaling happens only from the default, so repeated calls do not compound. Example:
            // default 60 with scale 1.5 gives 40, a narrower view that looks closer; a second call
            // is ignored until ResetFieldOfView.
            if (this.playerCamera.fieldOfView == this.defaultFOV)
            {
                //判断是否需要修改视野
                this.playerCamera.fieldOfView /= scale;
            }
        }
        /**重置相机fieldOfView*/
        public void ResetFieldOfView()
        {
            this.playerCamera.fieldOfView = this.defaultFOV;
        }

        public Texture2D CapturePortraitTexture()
        {
            try
            {
                Log.Info("[PlayerCamera] CapturePortraitTexture start");
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var dataProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;
                // 声明必要变量
                RenderTexture oldRT = null;
                oldRT = RenderTexture.active;

                // 计算裁剪参数 
                float targetHeight = Screen.height - 200;
                float targetWidth = targetHeight * 4f / 3f; // 4:3 比例

                // 计算裁剪区域（居中）
                float x = Mathf.Max(0, (Screen.width - targetWidth) / 2);
                float y = (Screen.height - targetHeight) / 2;
                Rect captureRect = new Rect(x, y, targetWidth, targetHeight);

                // 创建渲染目标
                RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
                playerCamera.targetTexture = rt;
                // Rendering into the texture happens immediately here, not at end of frame.
                playerCamera.Render();

                // 设置当前活跃渲染纹理
                RenderTexture.active = rt;

                // 按计算区域截图（使用屏幕像素坐标）
                Texture2D screenShot = new Texture2D((int)captureRect.width, (int)captureRect.height, TextureFormat.RGB24, false);
                // ReadPixels copies from RenderTexture.active, which is why the target is made
                // active first.
                screenShot.ReadPixels(captureRect, 0, 0);
                // Apply uploads the read pixels to the GPU copy of the texture.
                screenShot.Apply();

                // 清理资源
                RenderTexture.active = oldRT;
                playerCamera.targetTexture = null;
                // Only the temporary render target is released; the returned Texture2D belongs to
                // the caller.
                GameObject.Destroy(rt);
                return screenShot;
            }
            catch (Exception e)
            {
                Log.Error("[PlayerCamera] CapturePortraitTexture error: " + e.Message);
                // Callers receive null on any failure and must check for it.
                return null;
            }
        }

    }

}
