/*
 * Moves the scene camera forward along its local z during a run and puts it back afterwards.
 * ZoomIn resolves the camera, remembers its local position the first time it sees that camera, and
 * animates toward that position plus 1.5 on z. Restore snaps back to the remembered position. A
 * generation counter, raised by BindSceneHost, ZoomIn and Restore, stops any animation that is
 * running as soon as one of these calls happens.
 */
using System;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio.Common;
using UnityEngine;

namespace HardwarePlugin.PriviLio
{
    /// <summary>
    /// PriviLio 跟随 run 生命周期的场景相机移动。
    /// 运行开始后相机相对初始位置沿 z 轴平移一段距离，运行结束时恢复原位。
    /// </summary>
    public sealed class PriviLioRunCameraRuntime
    {
        private const float RunCameraZoomZOffset = 1.5f;
        private const float RunCameraZoomDuration = 0.35f;

        private IHardwareSceneHost _sceneHost;
        private Camera _runCamera;
        private Vector3 _runCameraInitialLocalPosition;
        /// <summary>
        /// Needed because a Vector3 cannot be null, so the cached position's validity is tracked
        /// separately.
        /// </summary>
        private bool _hasRunCameraInitialLocalPosition;
        private int _cameraZoomGeneration;

        /// <summary>
        /// Rebinding forgets the cached camera and position, and cancels any animation in progress.
        /// </summary>
        public void BindSceneHost(IHardwareSceneHost sceneHost)
        {
            _sceneHost = sceneHost;
            _runCamera = null;
            _hasRunCameraInitialLocalPosition = false;
            _cameraZoomGeneration++;
        }

        public void ZoomIn()
        {
            Camera camera = ResolveSceneCamera();
            // The position is cached only for a camera not seen before. A second ZoomIn while
            // zoomed therefore still targets the original position plus the offset, not a further
            // step.
            CacheRunCamera(camera);

            if (_runCamera == null || !_hasRunCameraInitialLocalPosition)
            {
                return;
            }

            Vector3 zoomedInLocalPosition = _runCameraInitialLocalPosition;
            // For example, an original local z of 2 gives a target z of 3.5.
            zoomedInLocalPosition.z += RunCameraZoomZOffset;
            MoveRunCameraAsync(zoomedInLocalPosition, ++_cameraZoomGeneration);
        }

        public void Restore()
        {
            // Bumped before the early return so an animation in flight stops even when there is
            // nothing to restore.
            _cameraZoomGeneration++;
            if (_runCamera == null || !_hasRunCameraInitialLocalPosition)
            {
                return;
            }

            _runCamera.transform.localPosition = _runCameraInitialLocalPosition;
        }

        public void Dispose()
        {
            // Restore runs before the fields are cleared, so the camera is put back while it is
            // still known.
            Restore();
            _sceneHost = null;
            _runCamera = null;
            _hasRunCameraInitialLocalPosition = false;
        }

        private void CacheRunCamera(Camera camera)
        {
            if (camera == null)
            {
                return;
            }

            if (_runCamera == camera && _hasRunCameraInitialLocalPosition)
            {
                return;
            }

            _runCamera = camera;
            _runCameraInitialLocalPosition = camera.transform.localPosition;
            _hasRunCameraInitialLocalPosition = true;
        }

        private Camera ResolveSceneCamera()
        {
            return PriviLioSceneCameraUtil.ResolveSceneCamera(_sceneHost, true);
        }

        /// <summary>
        /// Starts from the camera's current position, so a zoom that interrupts another one
        /// continues smoothly. SmoothStep eases the ratio: at elapsed 0.175s the ratio is 0.5 and t
        /// is 0.5, and the move ends near 0.35s.
        /// </summary>
        private async FSTask MoveRunCameraAsync(Vector3 targetLocalPosition, int generation)
        {
            if (_runCamera == null)
            {
                return;
            }

            Transform cameraTransform = _runCamera.transform;
            Vector3 startLocalPosition = cameraTransform.localPosition;
            float elapsed = 0f;

            // Unity's overloaded null check ends the loop once the camera object is destroyed.
            while (cameraTransform != null
                   && generation == _cameraZoomGeneration
                   && elapsed < RunCameraZoomDuration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / RunCameraZoomDuration));
                cameraTransform.localPosition = Vector3.Lerp(startLocalPosition, targetLocalPosition, t);
                await new WaitForUpdate().AsTask();
            }

            // Snaps to the exact target, since the last frame's t may stop short of 1.
            if (cameraTransform != null && generation == _cameraZoomGeneration)
            {
                cameraTransform.localPosition = targetLocalPosition;
            }
        }
    }
}
