/*
 * Shows a looping hand icon on a screen-space overlay canvas that follows the 3D anchor named by
 * AnchorName and taps toward it until the user clicks that anchor, Stop is called, or the object
 * is disposed. Bind subscribes to a per-frame source, and ShowIfNeeded starts an async loop that
 * builds the view, loads the icon, fades in and then repeats two tap strokes. Each frame,
 * OnFrameUpdate projects the anchor into canvas space, adds the current animated offset and
 * raycasts left clicks against the anchor. A generation counter shared by every async step lets
 * Stop and Dispose cancel a running loop, because each step checks IsCurrent and ends quietly once
 * the counter has moved on. Outside the editor, a PlayerPrefs flag records the click so later
 * ShowIfNeeded calls skip the guide.
 */
using System;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio.Common;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace GalnoDor
{
    /// <summary>
    /// Python L1 积木块区按钮识别引导。
    /// 注意：这里的 Vector2 位移是手图 UI 在屏幕上的偏移，不是 3D 按钮几何坐标。
    /// </summary>
    public sealed class PythonL1TopHandGuideRuntime : IDisposable
    {
        private const string TAG = "[PythonL1TopHandGuideRuntime]";

        /// <summary>
        /// PlayerPrefs key set to 1 after the user clicks the anchor outside the editor; HasShown
        /// reads it.
        /// </summary>
        private const string GuideShownKey = "HardwarePlugin.Guide.GalnoDor.TopHand.v1";
        private const string GuideIconAssetPath = "texture/hardwareplugin/privilio/color_block_hand.png";
        private const string AnchorName = "ButtonTop";
        private const string CanvasName = "PythonL1TopHandGuideCanvas";
        private const string HandName = "PythonL1TopHandGuideHand";

        /// <summary>
        /// Reference resolution for the CanvasScaler; with ScreenMatch 0.5, width and height weigh
        /// equally in the scale factor.
        /// </summary>
        private const float ReferenceWidth = 1920f;
        private const float ReferenceHeight = 1080f;
        private const float ScreenMatch = 0.5f;

        private const float IconSize = 72f;
        private const float FadeDuration = 0.25f;
        private const float TapMoveDuration = 0.28f;
        private const float TapReturnDuration = 0.18f;
        private const float BetweenTapDelay = 0.12f;
        private const float BetweenLoopDelay = 0.35f;

        /// <summary>
        /// Z rotation of the hand rect; because the pivot is bottom-center, the image turns around
        /// its bottom edge.
        /// </summary>
        private const float HandRotationDegrees = -235f;
        /// <summary>
        /// Offsets are in canvas units, added to the anchor's projected position and not rotated:
        /// the hand rests 64 units above the anchor and dips to 40 on each tap, a 24-unit stroke.
        /// </summary>
        private static readonly Vector2 BaseScreenOffset = new Vector2(0f, 64f);
        private static readonly Vector2 TapScreenOffset = new Vector2(0f, 40f);

        private IHardwareSceneHost _sceneHost;
        private IHardwareFrameUpdateSource _frameUpdateSource;

        private Camera _camera;
        private Canvas _canvas;
        private RawImage _handImage;
        private RectTransform _handRect;
        private Transform _anchor;
        private AssetLoader _iconLoader;
        private Texture2D _editorFallbackTexture;

        private Vector2 _currentOffset;
        private float _currentAlpha;
        /// <summary>
        /// Token for the current play loop; any change makes older async steps see a mismatch and
        /// stop.
        /// </summary>
        private int _generation;
        /// <summary>
        /// _isRunning gates per-frame work and IsCurrent, while _isShowing blocks a second start
        /// and gates click detection; both are set together in ShowIfNeeded and cleared together in
        /// Stop.
        /// </summary>
        private bool _isRunning;
        private bool _isShowing;
        private bool _disposed;

        /// <summary>
        /// Always false in the editor, so the guide can replay there on each ShowIfNeeded after a
        /// Stop.
        /// </summary>
        private bool HasShown =>
            !Application.isEditor && PlayerPrefs.GetInt(GuideShownKey, 0) == 1;

        /// <summary>
        /// 绑定宿主与帧更新。
        /// </summary>
        public void Bind(IHardwareSceneHost sceneHost, IHardwareFrameUpdateSource frameUpdateSource)
        {
            // Unbinding first keeps a second Bind from subscribing twice and drops the old host,
            // camera and anchor.
            Unbind();
            _sceneHost = sceneHost;
            _frameUpdateSource = frameUpdateSource;
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate += OnFrameUpdate;
            }
        }

        /// <summary>
        /// 场景显示后仅触发一次：未引导、未播放且锚点可解析时开始循环动画。
        /// </summary>
        public void ShowIfNeeded()
        {
            // The _isShowing check keeps repeated calls from starting parallel loops.
            if (_disposed || _sceneHost == null || _isShowing || HasShown)
            {
                return;
            }

            Transform anchor = _sceneHost.FindAnchor(AnchorName);
            if (anchor == null)
            {
                Debug.LogWarning($"{TAG} ShowIfNeeded: 未找到 {AnchorName} 锚点，跳过引导");
                return;
            }

            _anchor = anchor;
            // Bumping the token before starting makes any older loop still awaiting exit at its
            // next check.
            _generation++;
            _isRunning = true;
            _isShowing = true;
            // Not awaited: the loop runs on its own, driven frame by frame.
            PlayLoopAsync(_generation);
        }

        /// <summary>
        /// 用户点击锚点按钮后设置已引导并隐藏。
        /// </summary>
        public void NotifyUserInteracted()
        {
            if (!_isShowing)
            {
                return;
            }

            // The flag is written before Stop so it is saved even though Stop clears _isShowing.
            MarkShownIfNeeded();
            Stop();
        }

        /// <summary>
        /// 停止引导并隐藏手图；清除锚点与加载器引用，等待 <see cref="Dispose"/> 销毁 Canvas。
        /// </summary>
        public void Stop()
        {
            // Invalidates the running loop; the canvas and hand object stay for reuse, but the
            // texture is cleared, so the next start reloads it.
            _generation++;
            _isRunning = false;
            _isShowing = false;
            _anchor = null;
            Hide();
            ReleaseIconLoader();
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Set before Stop so IsCurrent is already false for every pending step.
            _disposed = true;
            Stop();
            Unbind();
            if (_canvas != null)
            {
                UnityEngine.Object.Destroy(_canvas.gameObject);
                _canvas = null;
            }
        }

        private async FSTask PlayLoopAsync(int generation)
        {
            bool ready = await EnsureViewAsync(generation);
            if (!ready)
            {
                // Only the current loop resets state; a stale loop must not stop a newer one that
                // owns the flags.
                if (IsCurrent(generation))
                {
                    Stop();
                }

                return;
            }

            // SetHandOffset also repositions at once, so the hand starts in place before the fade
            // from zero.
            SetHandOffset(BaseScreenOffset);
            SetAlpha(0f);
            await FadeToAsync(1f, FadeDuration, generation);

            // One cycle takes about 0.28+0.18+0.12+0.28+0.18+0.35 = 1.39 s; each helper returns
            // early when stale, so this check ends the loop.
            while (IsCurrent(generation))
            {
                await MoveOffsetAsync(BaseScreenOffset, TapScreenOffset, TapMoveDuration, generation);
                await MoveOffsetAsync(TapScreenOffset, BaseScreenOffset, TapReturnDuration, generation);
                await DelayAsync(BetweenTapDelay, generation);

                await MoveOffsetAsync(BaseScreenOffset, TapScreenOffset, TapMoveDuration, generation);
                await MoveOffsetAsync(TapScreenOffset, BaseScreenOffset, TapReturnDuration, generation);
                await DelayAsync(BetweenLoopDelay, generation);
            }
        }

        private async FSTask<bool> EnsureViewAsync(int generation)
        {
            // The view counts as ready only with a real icon: a null texture (after
            // ReleaseIconLoader) or the white placeholder means loading is needed.
            if (_handImage != null && _handImage.texture != null && _handImage.texture != Texture2D.whiteTexture)
            {
                return true;
            }

            CreateView();
            if (_handImage == null)
            {
                return false;
            }

            // In the editor the PNG is read from disk and no loader is used; if that fails, the
            // white placeholder stays.
            Texture2D iconTexture = LoadEditorFallbackTexture();
            if (iconTexture == null && !Application.isEditor)
            {
                // Kept in a field so ReleaseIconLoader can release it.
                _iconLoader = AssetLoader.StartLoad(GuideIconAssetPath, null, true, false);
                object asset = await _iconLoader.WaitForCompletion();
                iconTexture = asset as Texture2D;

                // If Stop or a restart happened during the wait, the result is dropped and false
                // returned; PlayLoopAsync then skips Stop because the token is stale.
                if (!IsCurrent(generation))
                {
                    return false;
                }
            }

            if (iconTexture == null)
            {
                Debug.LogWarning($"{TAG} guide icon 未就绪，暂用占位方块: {GuideIconAssetPath}");
                // Returns true, so the loop runs with the white square; the next start retries
                // loading because the placeholder fails the readiness check.
                return true;
            }

            _handImage.texture = iconTexture;
            // Reapplies the current alpha with a white tint so the icon keeps its own colors and
            // does not flash before the fade.
            _handImage.color = new Color(1f, 1f, 1f, _currentAlpha);
            return true;
        }

        private void CreateView()
        {
            if (_canvas != null)
            {
                return;
            }

            // The canvas is parented to the coroutine host when there is one; otherwise it stays
            // at the scene root.
            MonoBehaviour coroutineHost = _sceneHost?.CoroutineHost;
            Transform canvasParent = coroutineHost != null ? coroutineHost.transform : null;

            GameObject canvasObj = new GameObject(CanvasName, typeof(RectTransform));
            if (canvasParent != null)
            {
                canvasObj.transform.SetParent(canvasParent, false);
            }

            _canvas = canvasObj.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The largest value sortingOrder accepts, keeping the hand above overlay canvases with
            // a lower order.
            _canvas.sortingOrder = 32767;

            CanvasScaler scaler = canvasObj.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(ReferenceWidth, ReferenceHeight);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = ScreenMatch;

            GameObject handObj = new GameObject(HandName, typeof(RectTransform));
            handObj.transform.SetParent(canvasObj.transform, false);

            _handRect = handObj.GetComponent<RectTransform>();
            _handRect.sizeDelta = new Vector2(IconSize, IconSize);
            // Center anchors make anchoredPosition an offset from screen center, matching the math
            // in UpdateHandPosition.
            _handRect.anchorMin = new Vector2(0.5f, 0.5f);
            _handRect.anchorMax = new Vector2(0.5f, 0.5f);
            _handRect.pivot = new Vector2(0.5f, 0f);
            _handRect.localRotation = Quaternion.Euler(0f, 0f, HandRotationDegrees);

            _handImage = handObj.AddComponent<RawImage>();
            // Off so the hand never blocks clicks meant for the scene or other UI.
            _handImage.raycastTarget = false;
            // The white placeholder doubles as the not-loaded marker in EnsureViewAsync.
            _handImage.texture = Texture2D.whiteTexture;
            SetAlpha(0f);
        }

        private async FSTask FadeToAsync(float target, float duration, int generation)
        {
            // Fades from whatever alpha is current. Example: duration 0.25 and frames of 0.1 s
            // give 0.4, 0.8, then 1.0 once the clamped ratio reaches 1.
            float start = _currentAlpha;
            float elapsed = 0f;
            while (IsCurrent(generation) && elapsed < duration)
            {
                elapsed += Time.deltaTime;
                SetAlpha(Mathf.Lerp(start, target, Mathf.Clamp01(elapsed / duration)));
                await new WaitForUpdate().AsTask();
            }

            // The final snap is skipped when stale so it cannot undo Hide.
            if (IsCurrent(generation))
            {
                SetAlpha(target);
            }
        }

        private async FSTask MoveOffsetAsync(Vector2 from, Vector2 to, float duration, int generation)
        {
            float elapsed = 0f;
            while (IsCurrent(generation) && elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // SmoothStep eases both ends; halfway through, progress is 0.5, so y goes from 64
                // to 52 on a tap.
                float progress = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
                SetHandOffset(Vector2.Lerp(from, to, progress));
                await new WaitForUpdate().AsTask();
            }

            if (IsCurrent(generation))
            {
                SetHandOffset(to);
            }
        }

        private async FSTask DelayAsync(float duration, int generation)
        {
            float elapsed = 0f;
            // Uses scaled Time.deltaTime like the other tweens, so a time scale of 0 holds every
            // step; it returns early once stale.
            while (IsCurrent(generation) && elapsed < duration)
            {
                elapsed += Time.deltaTime;
                await new WaitForUpdate().AsTask();
            }
        }

        private void OnFrameUpdate()
        {
            // Needs a running loop, a created view and a resolved anchor.
            if (!_isRunning || _handRect == null || _anchor == null)
            {
                return;
            }

            UpdateHandPosition();
            DetectSceneClick();
        }

        private void UpdateHandPosition()
        {
            Camera cam = ResolveActiveCamera();
            if (cam == null || _anchor == null)
            {
                return;
            }

            Vector3 screenPoint = cam.WorldToScreenPoint(_anchor.position);
            // A z of zero or less means the anchor is behind the camera, where the projected x and
            // y are not usable, so the hand image is disabled instead of moved. Its alpha is kept,
            // and the image is enabled again once the anchor is back in front.
            if (screenPoint.z <= 0f)
            {
                if (_handImage != null)
                {
                    _handImage.enabled = false;
                }

                return;
            }

            if (_handImage != null)
            {
                _handImage.enabled = true;
            }

            // Turns pixels into canvas units: at 3840x2160 the scale factor is 2, so an anchor at
            // (2400, 1400) gives center (240, 160), and the hand sits at (240, 224).
            float scale = _canvas != null && _canvas.scaleFactor > 0f ? _canvas.scaleFactor : 1f;
            Vector2 center = new Vector2(
                (screenPoint.x - Screen.width * 0.5f) / scale,
                (screenPoint.y - Screen.height * 0.5f) / scale);

            _handRect.anchoredPosition = center + _currentOffset;
        }

        private void DetectSceneClick()
        {
            // Acts only on the frame the left button goes down.
            if (!_isShowing || !Input.GetMouseButtonDown(0))
            {
                return;
            }

            Camera cam = ResolveActiveCamera();
            if (cam == null)
            {
                return;
            }

            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            // Only the first physics collider along the ray counts, so another collider in front
            // of the anchor hides the click.
            if (Physics.Raycast(ray, out RaycastHit hit) && hit.collider != null && IsAnchorHit(hit.transform, _anchor))
            {
                NotifyUserInteracted();
            }
        }

        /// <summary>
        /// True when the hit transform is the anchor or any of its descendants, found by walking up
        /// the parents.
        /// </summary>
        private static bool IsAnchorHit(Transform hitTransform, Transform anchor)
        {
            if (hitTransform == null || anchor == null)
            {
                return false;
            }

            for (Transform t = hitTransform; t != null; t = t.parent)
            {
                if (t == anchor)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Repositions at once instead of waiting for the next frame update.
        /// </summary>
        private void SetHandOffset(Vector2 offset)
        {
            _currentOffset = offset;
            UpdateHandPosition();
        }

        private void SetAlpha(float alpha)
        {
            // Clamped so tweens and callers cannot push alpha outside 0 to 1.
            _currentAlpha = Mathf.Clamp01(alpha);
            if (_handImage != null)
            {
                _handImage.color = new Color(1f, 1f, 1f, _currentAlpha);
            }
        }

        /// <summary>
        /// Hides by alpha only, leaving the image's enabled state as it was, and puts the hand back
        /// at canvas center.
        /// </summary>
        private void Hide()
        {
            SetAlpha(0f);
            if (_handRect != null)
            {
                _handRect.anchoredPosition = Vector2.zero;
            }
        }

        private Camera ResolveActiveCamera()
        {
            // The cached camera is reused while enabled; otherwise the utility is queried again,
            // on every frame if it keeps returning null.
            if (_camera != null && _camera.enabled)
            {
                return _camera;
            }

            _camera = ResolveSceneCamera();
            return _camera;
        }

        private Camera ResolveSceneCamera()
        {
            return PriviLioSceneCameraUtil.ResolveSceneCamera(_sceneHost, true);
        }

        private bool IsCurrent(int generation)
        {
            // A token is valid only while running, not disposed and equal to the latest
            // generation.
            return _isRunning && !_disposed && generation == _generation;
        }

        private void MarkShownIfNeeded()
        {
            // Mirrors HasShown: the editor never writes the flag.
            if (Application.isEditor)
            {
                return;
            }

            PlayerPrefs.SetInt(GuideShownKey, 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Releases the loader, destroys the editor texture this class created, and clears the
        /// image so EnsureViewAsync loads again.
        /// </summary>
        private void ReleaseIconLoader()
        {
            if (_iconLoader != null)
            {
                _iconLoader.Release();
                _iconLoader = null;
            }

            if (_editorFallbackTexture != null)
            {
                UnityEngine.Object.Destroy(_editorFallbackTexture);
                _editorFallbackTexture = null;
            }

            if (_handImage != null)
            {
                _handImage.texture = null;
            }
        }

        /// <summary>
        /// LoadImage resizes the 2x2 texture to the PNG's size; when decoding fails, the texture is
        /// destroyed and null returned, and IO errors are logged and also give null.
        /// </summary>
        private Texture2D LoadEditorFallbackTexture()
        {
            if (!Application.isEditor)
            {
                return null;
            }

            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(
                Application.dataPath, "BundleResources", GuideIconAssetPath));
            if (!System.IO.File.Exists(fullPath))
            {
                return null;
            }

            try
            {
                byte[] bytes = System.IO.File.ReadAllBytes(fullPath);
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(bytes))
                {
                    UnityEngine.Object.Destroy(texture);
                    return null;
                }

                texture.name = "top_hand_guide_editor_fallback";
                // Kept so ReleaseIconLoader can destroy it, since no AssetLoader owns this
                // texture.
                _editorFallbackTexture = texture;
                Debug.Log($"{TAG} Editor fallback load guide icon source file: {GuideIconAssetPath}");
                return texture;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"{TAG} Editor fallback load guide icon failed: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Clears only the binding and the scene references; the loop flags and the canvas are left
        /// to Stop and Dispose.
        /// </summary>
        private void Unbind()
        {
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate -= OnFrameUpdate;
                _frameUpdateSource = null;
            }

            _sceneHost = null;
            _camera = null;
            _anchor = null;
        }
    }
}
