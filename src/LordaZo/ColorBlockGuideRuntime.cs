/*
 * Shows a hand icon over a list of scene blocks, one block at a time, tapping twice near each
 * block's lower-right screen corner, and records in PlayerPrefs that the guide was shown. Bind
 * must run before StartIfNeeded, because starting needs a scene host and the hand follows its
 * block through the per-frame callback. StartIfNeeded drops null blocks and launches an async
 * sequence tagged with a generation number. That sequence builds an overlay canvas once, loads the
 * hand texture, then fades, moves and waits frame by frame. Stop, NotifyUserInteracted and Dispose
 * bump the generation, so pending loops see IsCurrent turn false and exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HardwarePlugin.Core;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using UnityEngine;
using UnityEngine.UI;

namespace LordaZo
{
    public sealed class ColorBlockGuideRuntime : IDisposable
    {
        private const string TAG = "[ColorBlockGuideRuntime]";
        /// <summary>
        /// A stored value of 1 means the guide was shown; HasShown ignores it in the editor.
        /// </summary>
        private const string GuideShownKey = "HardwarePlugin.Guide.LordaZo.ColorBlock.v1";
        /// <summary>
        /// Used as the AssetLoader path in players and, in the editor, as a file path under
        /// Assets/BundleResources.
        /// </summary>
        private const string GuideIconAssetPath =
            "texture/hardwareplugin/privilio/color_block_hand.png";
        private const string CanvasName = "ColorBlockGuideCanvas";
        private const string HandName = "ColorBlockGuideHand";

        private const float ReferenceWidth = 1920f;
        private const float ReferenceHeight = 1080f;
        /// <summary>
        /// With a 1920x1080 reference, 0.5 blends the width and height ratios; for a 3840x2160
        /// screen both ratios are 2, so the scale factor is 2.
        /// </summary>
        private const float ScreenMatch = 0.5f;
        private const float IconSize = 72f;
        private const float FadeDuration = 0.25f;
        /// <summary>
        /// Durations are in seconds and are accumulated from Time.deltaTime in the frame loops.
        /// </summary>
        private const float TapMoveDuration = 0.28f;
        private const float TapReturnDuration = 0.18f;
        private const float BetweenTapDelay = 0.08f;
        private const float BetweenBlockDelay = 0.2f;

        /// <summary>
        /// Canvas-unit offsets added to the block's screen point; a tap moves the hand from Base to
        /// Tap, a further 14 left and 22 up.
        /// </summary>
        private static readonly Vector2 BaseScreenOffset = new Vector2(-22f, 22f);
        private static readonly Vector2 TapScreenOffset = new Vector2(-36f, 44f);

        private IHardwareSceneHost _sceneHost;
        private IHardwareFrameUpdateSource _frameUpdateSource;
        private Camera _camera;
        private Canvas _canvas;
        private RawImage _handImage;
        private RectTransform _handRect;
        private Transform _target;
        private AssetLoader _iconLoader;
        private Texture2D _editorFallbackTexture;

        /// <summary>
        /// Each start and each Stop increments this; async loops compare it with the value they
        /// were launched with.
        /// </summary>
        private int _generation;
        /// <summary>
        /// _isRunning gates IsCurrent and frame updates, while _isPlaying blocks restarts and gates
        /// NotifyUserInteracted; both are set and cleared together.
        /// </summary>
        private bool _isRunning;
        private bool _isPlaying;
        private bool _disposed;
        private bool _userInteracted;
        /// <summary>
        /// The last offset and alpha are cached so per-frame repositioning and fades start from the
        /// current state.
        /// </summary>
        private Vector2 _currentOffset;
        private float _currentAlpha;

        private bool HasShown => !Application.isEditor && PlayerPrefs.GetInt(GuideShownKey, 0) == 1;

        public void Bind(IHardwareSceneHost sceneHost, IHardwareFrameUpdateSource frameUpdateSource)
        {
            // Unbinding first avoids a double subscription and clears any camera or target left
            // from the previous host.
            Unbind();
            _sceneHost = sceneHost;
            _frameUpdateSource = frameUpdateSource;
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate += OnFrameUpdate;
            }
        }

        /// <summary>
        /// Returns silently when disposed, unbound, already playing or already shown. A null or
        /// disabled camera later falls back to Camera.main.
        /// </summary>
        public void StartIfNeeded(IReadOnlyList<Transform> orderedBlocks, Camera camera)
        {
            if (_disposed || _sceneHost == null || _isPlaying || HasShown)
            {
                return;
            }

            var sequence = BuildSequence(orderedBlocks);
            if (sequence.Count == 0)
            {
                return;
            }

            // Incrementing before launch gives the new sequence its own generation value.
            _generation++;
            _isRunning = true;
            _isPlaying = true;
            _userInteracted = false;
            _camera = camera;
            // The task is not awaited, so control returns to the caller as soon as the sequence
            // starts.
            PlaySequenceAsync(sequence, _generation);
        }

        /// <summary>
        /// Copies the list without nulls, which in Unity includes destroyed objects; [A, null, B]
        /// becomes [A, B], and a null list yields an empty sequence, so nothing starts.
        /// </summary>
        private static List<Transform> BuildSequence(IReadOnlyList<Transform> orderedBlocks)
        {
            var sequence = new List<Transform>();
            if (orderedBlocks == null)
            {
                return sequence;
            }

            for (var i = 0; i < orderedBlocks.Count; i++)
            {
                var block = orderedBlocks[i];
                if (block != null)
                {
                    sequence.Add(block);
                }
            }

            return sequence;
        }

        /// <summary>
        /// A user action during playback counts as having seen the guide, so the flag is saved
        /// before stopping.
        /// </summary>
        public void NotifyUserInteracted()
        {
            if (!_isPlaying)
            {
                return;
            }

            _userInteracted = true;
            MarkShownIfNeeded();
            Stop();
        }

        /// <summary>
        /// Safe to call at any time. The texture is released, so the next run reloads it, but the
        /// canvas survives until Dispose.
        /// </summary>
        public void Stop()
        {
            _generation++;
            _isRunning = false;
            _isPlaying = false;
            _target = null;
            Hide();
            ReleaseIconLoader();
        }

        public void Dispose()
        {
            // Repeated calls do nothing.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Stop();
            Unbind();
            ReleaseIconLoader();
            if (_canvas != null)
            {
                UnityEngine.Object.Destroy(_canvas.gameObject);
                _canvas = null;
            }
        }

        private async FSTask PlaySequenceAsync(List<Transform> orderedBlocks, int generation)
        {
            var hasView = await EnsureViewAsync(generation);
            // Stop runs only if this run is still current, so a failed load from a superseded run
            // cannot cancel a newer one.
            if (!hasView)
            {
                if (IsCurrent(generation))
                {
                    Stop();
                }
                return;
            }

            for (var i = 0; i < orderedBlocks.Count; i++)
            {
                if (!IsCurrent(generation))
                {
                    return;
                }

                // The pause falls only between blocks, not before the first one.
                if (i > 0)
                {
                    await DelayAsync(BetweenBlockDelay, generation);
                }

                await PlayBlockAsync(orderedBlocks[i], generation);
            }

            // After a user interaction, NotifyUserInteracted has already marked the guide and
            // stopped, so this branch is for a natural finish.
            if (IsCurrent(generation) && !_userInteracted)
            {
                MarkShownIfNeeded();
                Stop();
            }
        }

        private async FSTask<bool> EnsureViewAsync(int generation)
        {
            // After Stop, ReleaseIconLoader clears the texture, so this early return applies only
            // within a single run.
            if (_handImage != null && _handImage.texture != null)
            {
                return true;
            }

            CreateView();
            if (_handImage == null)
            {
                return false;
            }

            var texture = LoadEditorFallbackTexture();
            // In players the editor read returns null, so the AssetLoader path is taken; in the
            // editor a missing file means failure.
            if (texture == null && !Application.isEditor)
            {
                _iconLoader = AssetLoader.StartLoad(GuideIconAssetPath, null, true, false);
                texture = await _iconLoader.WaitForCompletion() as Texture2D;
                // Stop may run while the load is pending; the result is then discarded, and the
                // caller's IsCurrent check fails as well.
                if (!IsCurrent(generation))
                {
                    return false;
                }
            }

            if (texture == null)
            {
                Debug.LogWarning($"{TAG} guide icon load failed: {GuideIconAssetPath}");
                return false;
            }

            _handImage.texture = texture;
            return true;
        }

        private void CreateView()
        {
            if (_canvas != null)
            {
                return;
            }

            // The canvas is parented under the host's coroutine object when one exists, and stays
            // at the scene root otherwise.
            var host = _sceneHost?.CoroutineHost;
            var root = host != null ? host.transform : null;
            var canvasGo = new GameObject(CanvasName, typeof(RectTransform));
            if (root != null)
            {
                canvasGo.transform.SetParent(root, false);
            }

            _canvas = canvasGo.AddComponent<Canvas>();
            _canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // short.MaxValue, 32767, puts the overlay above canvases with any lower sorting order.
            _canvas.sortingOrder = short.MaxValue;

            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(ReferenceWidth, ReferenceHeight);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = ScreenMatch;

            var handGo = new GameObject(HandName, typeof(RectTransform));
            handGo.transform.SetParent(canvasGo.transform, false);
            _handRect = handGo.GetComponent<RectTransform>();
            _handRect.sizeDelta = new Vector2(IconSize, IconSize);
            // Centre anchors make anchoredPosition an offset from the screen centre, which
            // UpdateHandPosition relies on.
            _handRect.anchorMin = new Vector2(0.5f, 0.5f);
            _handRect.anchorMax = new Vector2(0.5f, 0.5f);
            _handRect.pivot = new Vector2(0.5f, 0.5f);

            _handImage = handGo.AddComponent<RawImage>();
            // Turning off raycasts keeps the hand from intercepting taps meant for the blocks.
            _handImage.raycastTarget = false;
            Hide();
        }

        /// <summary>
        /// One block takes about 0.25 s to fade in, then 2 × (0.28 + 0.18 + 0.08) = 1.08 s of taps,
        /// then 0.25 s to fade out, for roughly 1.58 s in total. Each inner await returns at once
        /// if the run is no longer current.
        /// </summary>
        private async FSTask PlayBlockAsync(Transform block, int generation)
        {
            if (!IsCurrent(generation) || block == null)
            {
                return;
            }

            _target = block;
            SetAlpha(0f);
            SetHandOffset(BaseScreenOffset);
            await FadeToAsync(1f, FadeDuration, generation);

            for (var tap = 0; tap < 2; tap++)
            {
                await MoveOffsetAsync(BaseScreenOffset, TapScreenOffset, TapMoveDuration, generation);
                await MoveOffsetAsync(TapScreenOffset, BaseScreenOffset, TapReturnDuration, generation);
                await DelayAsync(BetweenTapDelay, generation);
            }

            await FadeToAsync(0f, FadeDuration, generation);
            _target = null;
        }

        /// <summary>
        /// Lerps from the current alpha; with a 0.1 s frame and a 0.25 s fade from 0 it sets 0.4,
        /// 0.8, then 1 after clamping. The final SetAlpha makes the exact target stick.
        /// </summary>
        private async FSTask FadeToAsync(float target, float duration, int generation)
        {
            var from = _currentAlpha;
            var elapsed = 0f;
            while (IsCurrent(generation) && elapsed < duration)
            {
                elapsed += Time.deltaTime;
                SetAlpha(Mathf.Lerp(from, target, Mathf.Clamp01(elapsed / duration)));
                await new WaitForUpdate().AsTask();
            }

            if (IsCurrent(generation))
            {
                SetAlpha(target);
            }
        }

        private async FSTask MoveOffsetAsync(Vector2 from, Vector2 to, float duration, int generation)
        {
            var elapsed = 0f;
            while (IsCurrent(generation) && elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // SmoothStep eases the movement: a quarter of the way through, t is 0.15625, and
                // halfway through it is 0.5.
                var t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(elapsed / duration));
                SetHandOffset(Vector2.Lerp(from, to, t));
                await new WaitForUpdate().AsTask();
            }

            if (IsCurrent(generation))
            {
                SetHandOffset(to);
            }
        }

        /// <summary>
        /// Waits whole frames, so the real delay rounds up to the next frame boundary.
        /// </summary>
        private async FSTask DelayAsync(float duration, int generation)
        {
            var elapsed = 0f;
            while (IsCurrent(generation) && elapsed < duration)
            {
                elapsed += Time.deltaTime;
                await new WaitForUpdate().AsTask();
            }
        }

        /// <summary>
        /// Runs every frame, so the hand keeps tracking a moving block or camera between offset
        /// changes.
        /// </summary>
        private void OnFrameUpdate()
        {
            if (!_isRunning || _handRect == null || _target == null)
            {
                return;
            }

            UpdateHandPosition();
        }

        private void UpdateHandPosition()
        {
            var cam = _camera != null && _camera.enabled ? _camera : Camera.main;
            if (cam == null || _target == null)
            {
                return;
            }

            // If no screen point is found, the hand is only made transparent, and the next fade or
            // move frame may set the alpha again.
            if (!RuntimeBoundsUtil.TryGetLowerRightScreenPoint(cam, _target, out var point))
            {
                SetAlpha(0f);
                return;
            }

            // Falling back to 1 avoids dividing by zero before the canvas has a scale.
            var scaleFactor = _canvas != null && _canvas.scaleFactor > 0f ? _canvas.scaleFactor : 1f;
            // Converts pixels to canvas units about the centre: on 3840x2160 at scale 2, point
            // (2920, 1080) becomes (500, 0), and the base offset moves it to (478, 22).
            var anchored = new Vector2(
                (point.x - Screen.width * 0.5f) / scaleFactor,
                (point.y - Screen.height * 0.5f) / scaleFactor);

            _handRect.anchoredPosition = anchored + _currentOffset;
        }

        /// <summary>
        /// Repositions immediately instead of waiting for the next frame callback.
        /// </summary>
        private void SetHandOffset(Vector2 offset)
        {
            _currentOffset = offset;
            UpdateHandPosition();
        }

        private void SetAlpha(float alpha)
        {
            _currentAlpha = Mathf.Clamp01(alpha);
            if (_handImage != null)
            {
                // A white tint leaves the texture's colours unchanged and varies only
                // transparency.
                _handImage.color = new Color(1f, 1f, 1f, _currentAlpha);
            }
        }

        private void Hide()
        {
            SetAlpha(0f);
            if (_handRect != null)
            {
                _handRect.anchoredPosition = Vector2.zero;
            }
        }

        private bool IsCurrent(int generation)
        {
            // A run is current only while running, not disposed, and holding the latest
            // generation.
            return _isRunning && !_disposed && generation == _generation;
        }

        private void MarkShownIfNeeded()
        {
            // Nothing is persisted in the editor, so there the guide replays on every start.
            if (Application.isEditor)
            {
                return;
            }

            PlayerPrefs.SetInt(GuideShownKey, 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Releases both the loader's asset and the editor texture, and detaches the image so
        /// EnsureViewAsync loads a fresh texture next time.
        /// </summary>
        private void ReleaseIconLoader()
        {
            if (_iconLoader != null)
            {
                _iconLoader.Release();
                _iconLoader = null;
            }
            if (_handImage != null)
            {
                _handImage.texture = null;
            }
            if (_editorFallbackTexture != null)
            {
                UnityEngine.Object.Destroy(_editorFallbackTexture);
                _editorFallbackTexture = null;
            }
        }

        private Texture2D LoadEditorFallbackTexture()
        {
            if (!Application.isEditor)
            {
                return null;
            }

            var path = Path.GetFullPath(Path.Combine(
                Application.dataPath,
                "BundleResources",
                GuideIconAssetPath));
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var bytes = File.ReadAllBytes(path);
                // LoadImage resizes this 2x2 placeholder to the decoded image's size; on failure
                // the texture is destroyed at once.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!texture.LoadImage(bytes))
                {
                    UnityEngine.Object.Destroy(texture);
                    return null;
                }

                texture.name = "color_block_hand_editor_fallback";
                // Kept so that ReleaseIconLoader can destroy it later.
                _editorFallbackTexture = texture;
                Debug.Log($"{TAG} Editor fallback load guide icon source file: {GuideIconAssetPath}");
                return texture;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"{TAG} Editor fallback load guide icon failed: {ex.Message}");
                return null;
            }
        }

        private void Unbind()
        {
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate -= OnFrameUpdate;
                _frameUpdateSource = null;
            }
            // With no scene host, StartIfNeeded refuses to run until Bind is called again.
            _sceneHost = null;
            _camera = null;
            _target = null;
        }
    }
}
