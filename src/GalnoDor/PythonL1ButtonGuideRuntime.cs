/*
 * Shows two hint labels beside the scene objects named ButtonA and ButtonB while a run is active,
 * fades them in, and keeps them off once the player has pressed a button. Bind subscribes
 * OnFrameUpdate to the frame source, BindViews supplies the labels, and ShowIfNeeded finds the
 * anchors and starts ShowAsync, which places the labels and runs FadeInAsync. On every frame while
 * running, the labels follow their anchors and mouse clicks are raycast. A hit on an anchor, or an
 * outside call to NotifyUserInteracted, records the shown flag in PlayerPrefs outside the editor
 * and calls Stop. A generation counter shared by ShowIfNeeded, Stop and the fade loop lets Stop or
 * Dispose end a fade that is still running.
 */
using System;
using FairyGUI;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio.Common;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace GalnoDor
{
    /// <summary>
    /// Python L1 按键引导运行时（ButtonA/ButtonB）。
    /// 1. 根据 ButtonA / ButtonB 锚点管理 lable_button_a_guide / lable_button_b_guide
    ///    两个引导标签的显示与定位，标签逐帧跟随锚点的屏幕位置。
    /// 2. 只要场景中存在 ButtonA/ButtonB 锚点，就显示对应的引导标签并淡入。
    /// 3. 玩家点击按键（场景射线命中锚点或收到按键输入通知）后隐藏引导，
    ///    并通过 PlayerPrefs 记录"已展示"，后续不再自动引导；
    ///    编辑器下不读写该记录，方便反复调试引导动画。
    /// </summary>
    public sealed class PythonL1ButtonGuideRuntime : IDisposable
    {
        private const string TAG = "[PythonL1ButtonGuideRuntime]";

        /// <summary>
        /// PlayerPrefs key whose value 1 means the guide was completed; HasShown reads it and
        /// MarkShownIfNeeded writes it.
        /// </summary>
        private const string GuideShownKey = "HardwarePlugin.Guide.GalnoDor.Button.v1";

        private const string AnchorNameButtonA = "ButtonA";
        private const string AnchorNameButtonB = "ButtonB";

        // tipAnchor.x = 1（右边锚点）→ 气泡挂在按键左侧
        // tipAnchor.x = 0（左边锚点）→ 气泡挂在按键右侧
        private static readonly Vector2 TipAnchorA = new Vector2(1f, 0.5f);
        /// <summary>
        /// Both anchors use y = 0.5, so each label is centred vertically on its button's projected
        /// point.
        /// </summary>
        private static readonly Vector2 TipAnchorB = new Vector2(0f, 0.5f);

        /// <summary>
        /// Fade length in seconds, reached by adding up Time.deltaTime in FadeInAsync.
        /// </summary>
        private const float FadeDuration = 0.25f;
        /// <summary>
        /// Gap in the label parent's local units, added after the screen point is converted by
        /// GlobalToLocal.
        /// </summary>
        private const float HorizontalGapFromButton = 24f;

        private IHardwareSceneHost _sceneHost;
        private IHardwareFrameUpdateSource _frameUpdateSource;

        private Camera _camera;
        private GComponent _labelA;
        private GComponent _labelB;

        private Transform _anchorA;
        private Transform _anchorB;

        /// <summary>
        /// Incremented by ShowIfNeeded and by Stop; a fade loop holds the value it started with and
        /// exits as soon as the two differ.
        /// </summary>
        private int _generation;
        /// <summary>
        /// Gates per-frame tracking and the fade, while _isShowing gates click handling and stops
        /// ShowIfNeeded from restarting a guide that is already visible; every shown path sets or
        /// clears the two together.
        /// </summary>
        private bool _isRunning;
        private bool _isShowing;
        private bool _disposed;

        /// <summary>
        /// Always false in the editor, so the guide plays again on every run there.
        /// </summary>
        private bool HasShown => !Application.isEditor && PlayerPrefs.GetInt(GuideShownKey, 0) == 1;

        public void Bind(IHardwareSceneHost sceneHost, IHardwareFrameUpdateSource frameUpdateSource)
        {
            // Unbinding first drops any subscription on a previous frame source and the cached
            // camera, so calling Bind twice leaves only one handler.
            Unbind();
            _sceneHost = sceneHost;
            _frameUpdateSource = frameUpdateSource;
            // With a null frame source, labels are still placed once by ShowAsync, but they don't
            // follow their anchors and clicks are not detected.
            if (_frameUpdateSource != null) _frameUpdateSource.OnFrameUpdate += OnFrameUpdate;
        }

        /// <summary>
        /// 注入两个引导标签的视图容器。
        /// </summary>
        public void BindViews(GComponent labelA, GComponent labelB)
        {
            // Either label may be null; positioning, alpha and hiding skip a null label.
            _labelA = labelA;
            _labelB = labelB;
        }

        public void ShowIfNeeded()
        {
            // The scene host is cleared by Unbind, so after Dispose, or before Bind, this returns
            // at once.
            if (_disposed || _sceneHost == null || _isShowing) return;

            // Editor 下 HasShown 恒为 false，保证反复调试时历史持久化不影响本次验证结果。
            if (HasShown) return;

            // 未注入任何引导视图容器时，跳过引导。
            if (_labelA == null && _labelB == null)
            {
                Debug.LogWarning($"{TAG} ShowIfNeeded: 未注入引导标签（lable_button_a_guide/b），跳过引导");
                return;
            }

            // One anchor may be missing; its label then stays untouched because
            // UpdateLabelPosition and SetLabelsAlpha skip a null anchor.
            var anchorA = _sceneHost.FindAnchor(AnchorNameButtonA);
            var anchorB = _sceneHost.FindAnchor(AnchorNameButtonB);
            if (anchorA == null && anchorB == null)
            {
                Debug.LogWarning($"{TAG} ShowIfNeeded: 未找到 {AnchorNameButtonA}/{AnchorNameButtonB} 锚点，跳过引导");
                return;
            }

            // Increment before passing the value on, so any older fade loop sees a mismatch and
            // stops.
            _generation++;
            _isRunning = true;
            _isShowing = true;
            // Not awaited, so ShowIfNeeded returns while the fade is still running.
            ShowAsync(anchorA, anchorB, _generation);
        }

        public void NotifyUserInteracted()
        {
            // A button press that arrives while no guide is showing is ignored and doesn't mark
            // the guide as shown.
            if (!_isShowing) return;
            MarkShownIfNeeded();
            Stop();
        }

        public void Stop()
        {
            // Invalidates any running fade loop, so it can't set alpha again after HideLabels.
            _generation++;
            _isRunning = false;
            _isShowing = false;
            // Hides both labels whether or not their anchors were found.
            HideLabels();
        }

        public void Dispose()
        {
            // A second Dispose does nothing.
            if (_disposed) return;

            _disposed = true;
            Stop();
            // Unsubscribes from the frame source, so OnFrameUpdate stops firing.
            Unbind();
            _labelA = null;
            _labelB = null;
        }

        private async FSTask ShowAsync(Transform anchorA, Transform anchorB, int generation)
        {
            // Stored anchors are read each frame by positioning and by SetLabelsAlpha.
            _anchorA = anchorA;
            _anchorB = anchorB;

            // Places and shows the labels before the first alpha step, so they never appear at an
            // old position.
            UpdateLabelPositions();

            await FadeInAsync(generation);
        }

        private void OnFrameUpdate()
        {
            // After Stop, labels no longer follow their anchors and clicks are not tested.
            if (!_isRunning) return;
            UpdateLabelPositions();
            DetectSceneClick();
        }

        /// <summary>
        /// 使用 Unity Input.GetMouseButtonDown + Physics.Raycast 检测玩家点击。
        /// </summary>
        private void DetectSceneClick()
        {
            // Acts only on the frame the left mouse button goes down.
            if (!_isShowing || !Input.GetMouseButtonDown(0)) return;

            var camera = ResolveActiveCamera();
            if (camera == null) return;

            var ray = camera.ScreenPointToRay(Input.mousePosition);
            // Physics.Raycast reports only the nearest collider, so another object in front of a
            // button blocks the hit.
            if (!Physics.Raycast(ray, out var hitInfo)) return;
            if (hitInfo.collider == null) return;

            if (IsAnchorHit(hitInfo.transform, _anchorA) || IsAnchorHit(hitInfo.transform, _anchorB))
                NotifyUserInteracted();
        }

        /// <summary>
        /// 判断命中对象是否与指定锚点相关：
        /// - 命中自身
        /// - 或命中其子节点
        /// </summary>
        private static bool IsAnchorHit(Transform hitTransform, Transform anchor)
        {
            if (hitTransform == null || anchor == null) return false;

            // Walks up the parent chain, so a collider on a child of ButtonA, for example
            // ButtonA/Cap, still counts as a hit on ButtonA.
            var current = hitTransform;
            while (current != null)
            {
                if (current == anchor) return true;
                current = current.parent;
            }

            return false;
        }

        /// <summary>
        /// 将各自场景锚点的世界坐标投影为屏幕坐标，再换算到 label 父层局部坐标。
        /// 按 tipAnchor 对齐，并向远离按键的方向水平偏移 HorizontalGapFromButton。
        /// </summary>
        private void UpdateLabelPositions()
        {
            UpdateLabelPosition(_labelA, _anchorA, TipAnchorA);
            UpdateLabelPosition(_labelB, _anchorB, TipAnchorB);
        }

        private void UpdateLabelPosition(GComponent label, Transform anchor, Vector2 tipAnchor)
        {
            if (label == null || anchor == null) return;

            var camera = ResolveActiveCamera();
            if (camera == null) return;

            var screen = camera.WorldToScreenPoint(anchor.position);
            // A z at or below zero means the point is behind the camera, so the label is hidden
            // for that frame.
            if (screen.z <= 0f)
            {
                label.visible = false;
                return;
            }

            // Flips y from Unity's bottom-origin screen space to the top-origin space
            // GlobalToLocal expects; with a screen height of 1080, a screen y of 100 becomes 980.
            var screenY = Screen.height - screen.y;
            var screenPoint = new Vector2(screen.x, screenY);

            if (label.parent == null)
            {
                label.visible = false;
                return;
            }

            var localPoint = label.parent.GlobalToLocal(screenPoint);
            // tipAnchor.x = 1 gives (0.5)*2*-24 = -24, shifting left; x = 0 gives +24, shifting
            // right; x = 0.5 gives no shift.
            var horizontalOffset = (tipAnchor.x - 0.5f) * 2f * -HorizontalGapFromButton;
            // Moves the label's tipAnchor point onto the button; for label A of width 200 at local
            // x 500, x = 500 - 200 - 24 = 276, so its right edge sits 24 left of the button.
            label.xy = new Vector2(
                localPoint.x - label.width * tipAnchor.x + horizontalOffset,
                localPoint.y - label.height * tipAnchor.y);
            // Set every frame because an earlier frame may have hidden the label.
            label.visible = true;
        }

        private async FSTask FadeInAsync(int generation)
        {
            var elapsed = 0f;
            // At 60 fps, deltaTime is about 0.0167, so the fade takes about 15 frames unless the
            // generation changes first.
            while (IsCurrent(generation) && elapsed < FadeDuration)
            {
                elapsed += Time.deltaTime;
                // Clamp01 keeps the last frame's overshoot from pushing alpha above 1.
                var alpha = Mathf.Clamp01(elapsed / FadeDuration);
                SetLabelsAlpha(alpha);
                await new WaitForUpdate().AsTask();
            }

            // The final alpha of 1 is applied only if the fade was not cancelled, so a Stop during
            // the fade keeps the labels hidden.
            if (IsCurrent(generation)) SetLabelsAlpha(1f);
        }

        private void SetLabelsAlpha(float alpha)
        {
            if (_labelA != null && _anchorA != null) _labelA.alpha = alpha;
            if (_labelB != null && _anchorB != null) _labelB.alpha = alpha;
        }

        private void HideLabels()
        {
            if (_labelA != null)
            {
                _labelA.visible = false;
                // Alpha 0 makes the next fade start from transparent.
                _labelA.alpha = 0f;
            }

            if (_labelB != null)
            {
                _labelB.visible = false;
                _labelB.alpha = 0f;
            }
        }

        private Camera ResolveActiveCamera()
        {
            // The cached camera is reused while it is enabled; otherwise it is resolved again
            // through the scene host.
            if (_camera != null && _camera.enabled)
                return _camera;

            _camera = ResolveSceneCamera();
            return _camera;
        }

        private Camera ResolveSceneCamera()
        {
            return PriviLioSceneCameraUtil.ResolveSceneCamera(_sceneHost, true);
        }

        private bool IsCurrent(int generation)
        {
            return _isRunning && !_disposed && generation == _generation;
        }

        private void MarkShownIfNeeded()
        {
            // The editor never writes the flag, which matches HasShown ignoring it there.
            if (Application.isEditor) return;

            PlayerPrefs.SetInt(GuideShownKey, 1);
            // Save writes the flag out at once rather than waiting for a later save.
            PlayerPrefs.Save();
        }

        private void Unbind()
        {
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate -= OnFrameUpdate;
                _frameUpdateSource = null;
            }

            _sceneHost = null;
            _camera = null;
        }
    }
}
