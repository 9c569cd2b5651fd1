/*
 * Simulates a servo-driven color sorter in a Unity scene. Bind looks up the servo, platform and
 * two block anchors, records their starting poses and subscribes to per-frame updates. While
 * running, a fresh mouse press on an idle block throws it onto the platform, where QueryColor can
 * report it. RotateAsync then turns the servo, and if a block is on the platform it slides off the
 * tilted edge and falls. Each async animation captures _runGeneration and stops once ResetBlocks
 * bumps it, so stopping or restarting cancels in-flight motion before the saved poses are
 * restored.
 */
using System;
using System.Collections.Generic;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio.Common;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace LordaZo
{
    public sealed class ColorSorterRuntime : IDisposable
    {
        /// <summary>
        /// Its values map to the two fixed anchors: Red to ColorBlockRed and Green to
        /// ColorBlockGreen.
        /// </summary>
        private enum BlockColor
        {
            Red,
            Green
        }

        /// <summary>
        /// Lifecycle of one block: Idle until clicked, Moving during the throw, ReadyForScan once
        /// parented to the servo, then Landed after sliding off. Only ResetBlocks or Unbind returns
        /// a Landed block to Idle.
        /// </summary>
        private enum ColorBlockState
        {
            Idle,
            Moving,
            ReadyForScan,
            Sliding,
            Landed
        }

        /// <summary>
        /// Pose saved at Bind, so ResetBlocks can put a block back where the scene placed it.
        /// </summary>
        private struct BlockInitialState
        {
            public Transform Parent;
            public Vector3 LocalPosition;
            public Quaternion LocalRotation;
            public Vector3 LocalScale;

            public static BlockInitialState Capture(Transform block)
            {
                return new BlockInitialState
                {
                    Parent = block.parent,
                    LocalPosition = block.localPosition,
                    LocalRotation = block.localRotation,
                    LocalScale = block.localScale
                };
            }

            /// <summary>
            /// A pose captured from an anchor with no parent, or never captured, has a null Parent,
            /// so nothing is restored. Reparenting with worldPositionStays false lets the stored
            /// local values apply unchanged. Reactivating here undoes the hiding from a
            /// flat-platform slide, and ApplyBlockVisibility then re-hides blocks per config.
            /// </summary>
            public void Restore(Transform block)
            {
                if (block == null || Parent == null)
                    return;

                block.SetParent(Parent, false);
                block.localPosition = LocalPosition;
                block.localRotation = LocalRotation;
                block.localScale = LocalScale;
                block.gameObject.SetActive(true);
            }
        }

        private const string TAG = "[ColorSorterRuntime]";
        private const bool VerboseLog = false;
        /// <summary>
        /// Throw duration is distance divided by this speed, clamped to the min and max below.
        /// </summary>
        private const float ThrowMoveSpeed = 3f;
        private const float ThrowMinDuration = 0.35f;
        private const float ThrowMaxDuration = 0.85f;
        private const float ThrowMinArcHeight = 0.2f;
        private const float ThrowMaxArcHeight = 0.75f;
        /// <summary>
        /// Servo speed in degrees per second. A 30 degree turn takes 30 / 90 = 0.33 s.
        /// </summary>
        private const float RotateSpeed = 90f;
        private const float SlideSpeed = 2.5f;
        /// <summary>
        /// Lower bound on the sine-of-tilt factor, so even a nearly flat platform slides at 2.5 *
        /// 0.2 = 0.5 units per second.
        /// </summary>
        private const float SlideMinSpeedFactor = 0.2f;
        private const float SlideGravity = 9.8f;
        /// <summary>
        /// Upper limit, in seconds, on both the slide phase and the fall phase.
        /// </summary>
        private const float SlideFallTimeout = 4f;
        /// <summary>
        /// Gap left above a surface so a resting block does not intersect it.
        /// </summary>
        private const float PlatformSurfaceOffset = 0.005f;
        /// <summary>
        /// Platform tilt in degrees beyond which clicks are ignored, so a block cannot be thrown
        /// onto a turned platform.
        /// </summary>
        private const float TiltClickLockThreshold = 5f;

        private IHardwareSceneHost _sceneHost;
        private IHardwareFrameUpdateSource _frameUpdateSource;
        private Camera _raycastCamera;
        private Transform _servoRotator;
        private Transform _platform;
        private Transform _blockRed;
        private Transform _blockGreen;
        private Quaternion _servoInitialLocalRotation;
        /// <summary>
        /// Servo angle relative to the initial rotation. RotateInternalAsync keeps it within -180
        /// to 180.
        /// </summary>
        private float _servoLogicalAngle;
        private BlockInitialState _blockRedInitialState;
        private BlockInitialState _blockGreenInitialState;
        /// <summary>
        /// World rotation at bind time. A falling block is slerped back to it so it lands in its
        /// original orientation.
        /// </summary>
        private Quaternion _blockRedFlatWorldRotation;
        private Quaternion _blockGreenFlatWorldRotation;
        /// <summary>
        /// Set only when a throw completes, and cleared by FinishBlockOff, ResetBlocks and Unbind.
        /// While true, no further block can be selected.
        /// </summary>
        private bool _hasPlatformBlock;
        private BlockColor _platformBlockColor;
        private ColorBlockState _blockRedState = ColorBlockState.Idle;
        private ColorBlockState _blockGreenState = ColorBlockState.Idle;
        private readonly ColorBlockGuideRuntime _guide = new ColorBlockGuideRuntime();
        private bool _isRunning;
        /// <summary>
        /// Previous frame's button state, so only the press edge triggers a click.
        /// </summary>
        private bool _wasMouseDown;
        /// <summary>
        /// Incremented by ResetBlocks. Every animation loop compares it to the value it captured
        /// and exits on mismatch.
        /// </summary>
        private int _runGeneration;
        private bool _disposed;
        private bool _showRed = true;
        private bool _showGreen = true;

        public bool IsReady
        {
            get { return _sceneHost != null && _servoRotator != null && _platform != null; }
        }

        /// <summary>
        /// Unbind runs first, so rebinding never leaves a second frame-update subscription or stale
        /// anchors. Missing anchors only log warnings. IsReady stays false without the servo and
        /// platform, and that blocks all click handling. Clicks are only read if the host also
        /// implements IHardwareFrameUpdateSource.
        /// </summary>
        public void Bind(IHardwareSceneHost sceneHost)
        {
            Unbind();
            _sceneHost = sceneHost;
            if (_sceneHost == null)
                return;

            _servoRotator = _sceneHost.FindAnchor("ServoRotator");
            _platform = _sceneHost.FindAnchor("Platform");
            _blockRed = _sceneHost.FindAnchor("ColorBlockRed");
            _blockGreen = _sceneHost.FindAnchor("ColorBlockGreen");

            if (_servoRotator == null) Debug.LogWarning("[ColorSorterRuntime] Anchor not found: ServoRotator");
            if (_platform == null) Debug.LogWarning("[ColorSorterRuntime] Anchor not found: Platform");
            if (_blockRed == null) Debug.LogWarning("[ColorSorterRuntime] Anchor not found: ColorBlockRed");
            if (_blockGreen == null) Debug.LogWarning("[ColorSorterRuntime] Anchor not found: ColorBlockGreen");

            if (_servoRotator != null)
            {
                // The servo's bind-time rotation becomes logical angle zero. ApplyServoAngle
                // composes every later angle onto it.
                _servoInitialLocalRotation = _servoRotator.localRotation;
                _servoLogicalAngle = 0f;
            }
            if (_blockRed != null)
            {
                _blockRedInitialState = BlockInitialState.Capture(_blockRed);
                _blockRedFlatWorldRotation = _blockRed.rotation;
            }
            if (_blockGreen != null)
            {
                _blockGreenInitialState = BlockInitialState.Capture(_blockGreen);
                _blockGreenFlatWorldRotation = _blockGreen.rotation;
            }

            _frameUpdateSource = _sceneHost as IHardwareFrameUpdateSource;
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate += OnFrameUpdate;
            }
            _guide.Bind(_sceneHost, _frameUpdateSource);

            // Besides returning the camera, ResolveSceneCameraInternal caches it in
            // _raycastCamera.
            _raycastCamera = ResolveSceneCameraInternal();
            if (_raycastCamera == null)
                Debug.LogWarning("[ColorSorterRuntime] Scene camera not found, click raycast will fallback to Camera.main.");
            ServoInit();
            ApplyBlockVisibility();
        }

        /// <summary>
        /// Stopping cancels the guide and all animations through ResetBlocks. Starting only sets
        /// the flag and optionally starts the guide; positions are not reset.
        /// </summary>
        public void SetRunning(bool running, bool buttonGuideEnabled)
        {
            _isRunning = running;
            if (!running)
            {
                _guide.Stop();
                ResetBlocks();
                return;
            }

            if (buttonGuideEnabled)
            {
                _guide.StartIfNeeded(BuildGuideBlockSequence(), ResolveSceneCameraForRuntime());
            }
        }

        public void ApplyConfig(bool showRed, bool showGreen)
        {
            _showRed = showRed;
            _showGreen = showGreen;
            ApplyBlockVisibility();
        }

        /// <summary>
        /// Guide order is green first, then red, and blocks hidden by config or missing from the
        /// scene are left out. An empty list is possible when both are off.
        /// </summary>
        private List<Transform> BuildGuideBlockSequence()
        {
            List<Transform> sequence = new List<Transform>();
            if (_showGreen && _blockGreen != null)
            {
                sequence.Add(_blockGreen);
            }
            if (_showRed && _blockRed != null)
            {
                sequence.Add(_blockRed);
            }
            return sequence;
        }

        /// <summary>
        /// Returns null until a thrown block has fully arrived, and also during the throw, because
        /// the flag is set only at the end of MoveBlockToPlatformAsync.
        /// </summary>
        public string QueryColor()
        {
            if (!_hasPlatformBlock)
                return null;
            return _platformBlockColor == BlockColor.Red ? "红" : "绿";
        }

        /// <summary>
        /// Resolves to 0 after a finished or zero-length turn, and to -1 when there is no servo or
        /// a reset interrupted the turn.
        /// </summary>
        public FSTask<int> RotateAsync(float relativeAngle)
        {
            return RotateInternalAsync(relativeAngle);
        }

        /// <summary>
        /// Snaps the servo back to its bind-time rotation without animation. A block parented to
        /// the servo moves with it.
        /// </summary>
        public void ServoInit()
        {
            if (_servoRotator == null)
                return;

            _servoLogicalAngle = 0f;
            _servoRotator.localRotation = _servoInitialLocalRotation;
        }

        /// <summary>
        /// blockOnPlatform uses the same labels as QueryColor, plus a third label when the platform
        /// is empty.
        /// </summary>
        public Dictionary<string, object> Snapshot()
        {
            Dictionary<string, object> snapshot = new Dictionary<string, object>();
            snapshot.Add("isReady", IsReady);
            snapshot.Add("isRunning", _isRunning);
            snapshot.Add("blockOnPlatform", _hasPlatformBlock ? (_platformBlockColor == BlockColor.Red ? "红" : "绿") : "无");
            snapshot.Add("blockRedState", _blockRedState.ToString());
            snapshot.Add("blockGreenState", _blockGreenState.ToString());
            snapshot.Add("showRed", _showRed);
            snapshot.Add("showGreen", _showGreen);
            return snapshot;
        }

        /// <summary>
        /// Guarded so that repeated calls unbind and dispose the guide only once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            Unbind();
            _guide.Dispose();
        }

        /// <summary>
        /// Polls the left button once per frame and turns a press into a single HandleClick call.
        /// _wasMouseDown is still updated when the click is ignored.
        /// </summary>
        private void OnFrameUpdate()
        {
            if (!_isRunning || !IsReady)
                return;

            bool mouseDown = Input.GetMouseButton(0);
            if (mouseDown && !_wasMouseDown)
            {
                HandleClick();
            }
            _wasMouseDown = mouseDown;
        }

        /// <summary>
        /// Clicks are dropped while any block is mid-throw or the platform is tilted. A block is
        /// selected only if the raycast hits it or one of its children, it is Idle, and the
        /// platform is empty. Landed blocks therefore cannot be picked again until a reset.
        /// </summary>
        private void HandleClick()
        {
            if (_blockRedState == ColorBlockState.Moving || _blockGreenState == ColorBlockState.Moving)
            {
                LogVerbose("HandleClick: ignored, a block is moving.");
                return;
            }

            if (_platform != null && Vector3.Angle(_platform.up, Vector3.up) > TiltClickLockThreshold)
            {
                LogVerbose("HandleClick: ignored, platform tilted.");
                return;
            }

            // Order of preference: the cached enabled scene camera, a fresh scene lookup, then
            // Camera.main.
            Camera raycastCamera = (_raycastCamera != null && _raycastCamera.enabled) ? _raycastCamera : ResolveSceneCameraInternal();
            if (raycastCamera == null)
                raycastCamera = Camera.main;
            if (raycastCamera == null)
            {
                Debug.LogWarning("[ColorSorterRuntime] HandleClick: no camera available for raycast.");
                return;
            }

            Ray ray = raycastCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if (!Physics.Raycast(ray, out hit) || hit.collider == null)
            {
                LogVerbose("HandleClick: raycast missed, camera=" + raycastCamera.name);
                return;
            }

            Transform hitTransform = hit.collider.transform;
            if (_blockRed != null && IsClickedBlock(hitTransform, _blockRed) && _blockRedState == ColorBlockState.Idle && !_hasPlatformBlock)
            {
                LogVerbose("HandleClick: select red block.");
                _guide.NotifyUserInteracted();
                SelectBlock(BlockColor.Red);
                return;
            }
            if (_blockGreen != null && IsClickedBlock(hitTransform, _blockGreen) && _blockGreenState == ColorBlockState.Idle && !_hasPlatformBlock)
            {
                LogVerbose("HandleClick: select green block.");
                _guide.NotifyUserInteracted();
                SelectBlock(BlockColor.Green);
                return;
            }

            LogVerbose("HandleClick: hit ignored, hit=" + hit.collider.name + ", redState=" + _blockRedState + ", greenState=" + _blockGreenState + ", hasPlatformBlock=" + _hasPlatformBlock);
        }

        /// <summary>
        /// The state is set to Moving before the throw starts, so HandleClick rejects other clicks
        /// during the flight. The throw task is started without being awaited.
        /// </summary>
        private void SelectBlock(BlockColor color)
        {
            SetBlockState(color, ColorBlockState.Moving);
            MoveBlockToPlatformAsync(GetBlock(color), color);
        }

        /// <summary>
        /// Flies the block along a parabola onto the platform. Example: a distance of 1.5 gives 1.5
        /// / 3 = 0.5 s and an arc of 0.525. A distance of 0.6 gives 0.2 s, raised to 0.35 s, with
        /// an arc of 0.21.
        /// </summary>
        private async FSTask MoveBlockToPlatformAsync(Transform block, BlockColor color)
        {
            if (_platform == null || block == null)
                return;

            int generation = _runGeneration;
            Vector3 startPosition = block.position;
            Vector3 targetPosition = ResolveBlockPlatformPosition(block);
            float distance = Vector3.Distance(startPosition, targetPosition);
            float duration = Mathf.Clamp(distance / ThrowMoveSpeed, ThrowMinDuration, ThrowMaxDuration);
            float arcHeight = Mathf.Clamp(distance * 0.35f, ThrowMinArcHeight, ThrowMaxArcHeight);
            float elapsed = 0f;
            while (block != null && elapsed < duration)
            {
                if (_runGeneration != generation)
                    return;

                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                float eased = Mathf.SmoothStep(0f, 1f, t);
                Vector3 next = Vector3.Lerp(startPosition, targetPosition, eased);
                // The term 4h·t(1−t) is zero at both ends and peaks at arcHeight when t is 0.5. It
                // uses the linear t, while the ground path uses the eased value.
                next.y += 4f * arcHeight * t * (1f - t);
                block.position = next;
                await new WaitForUpdate().AsTask();
            }

            if (_runGeneration != generation || block == null || _servoRotator == null)
                return;

            block.position = targetPosition;
            // Parented with world position kept, so the block turns with the servo from here on.
            block.SetParent(_servoRotator, true);
            SetBlockState(color, ColorBlockState.ReadyForScan);
            _hasPlatformBlock = true;
            _platformBlockColor = color;
        }

        private async FSTask<int> RotateInternalAsync(float relativeAngle)
        {
            if (_servoRotator == null)
                return -1;

            int generation = _runGeneration;
            float fromAngle = _servoLogicalAngle;
            // Example: from 150, a relative angle of 60 clamps to 180, so delta is 30 and duration
            // is 0.33 s. A request that leaves the angle unchanged returns 0 at once and does not
            // slide the block.
            float toAngle = Mathf.Clamp(fromAngle + relativeAngle, -180f, 180f);
            float deltaAngle = toAngle - fromAngle;
            float duration = Mathf.Abs(deltaAngle) / RotateSpeed;
            float elapsed = 0f;

            if (duration <= 0f)
                return 0;

            while (elapsed < duration)
            {
                if (_runGeneration != generation)
                    return -1;

                elapsed += Time.deltaTime;
                // elapsed / duration can exceed 1 on the last frame, and the final ApplyServoAngle
                // below sets the exact target.
                float angle = Mathf.Lerp(fromAngle, toAngle, elapsed / duration);
                ApplyServoAngle(angle);
                await new WaitForUpdate().AsTask();
            }

            if (_runGeneration != generation)
                return -1;

            ApplyServoAngle(toAngle);
            _servoLogicalAngle = toAngle;

            if (_hasPlatformBlock)
            {
                // The returned task completes only after the block has slid and fallen.
                await SlideBlockOffAsync();
            }

            return 0;
        }

        /// <summary>
        /// Two phases. First the block slides along the platform's downhill direction until it
        /// fully overhangs the edge. Then it falls under gravity while rotating back to flat.
        /// Ending with a Landed state means the block stays where it fell until ResetBlocks.
        /// </summary>
        private async FSTask SlideBlockOffAsync()
        {
            int generation = _runGeneration;
            Transform block = _platformBlockColor == BlockColor.Red ? _blockRed : _blockGreen;
            if (block == null || _platform == null)
            {
                FinishBlockOff();
                return;
            }

            // Detached from the servo so it stops following the platform's rotation.
            block.SetParent(null, true);
            Vector3 platformUp = _platform.up;
            // Projects world-down onto the platform plane, which gives the downhill direction.
            Vector3 landDir = Vector3.down - Vector3.Dot(Vector3.down, platformUp) * platformUp;
            // A flat platform has no downhill direction, so the block is hidden and marked Landed
            // instead of sliding.
            if (landDir.sqrMagnitude < 1e-4f)
            {
                block.gameObject.SetActive(false);
                FinishBlockOff(ColorBlockState.Landed);
                return;
            }
            landDir = landDir.normalized;
            float platformTiltAngle = Vector3.Angle(_platform.up, Vector3.up);
            // Example: a 30 degree tilt gives sin = 0.5 and speed 1.25. A 5 degree tilt gives
            // about 0.087, raised to 0.2, so the speed is 0.5.
            float slideSpeedFactor = Mathf.Max(Mathf.Sin(platformTiltAngle * Mathf.Deg2Rad), SlideMinSpeedFactor);
            float effectiveSlideSpeed = SlideSpeed * slideSpeedFactor;

            bool hasPlatformBounds = RuntimeBoundsUtil.TryGetWorldBounds(_platform, out Bounds platformBounds);
            bool hasBlockBounds = RuntimeBoundsUtil.TryGetWorldBounds(block, out Bounds blockBounds);
            // Half-extents along the slide direction, with fixed fallbacks of 0.30 and 0.10 when
            // no bounds are found.
            float platformHalfExtent = hasPlatformBounds ? RuntimeBoundsUtil.ProjectExtentsOnDirection(platformBounds, landDir) : 0.30f;
            float blockHalfExtent = hasBlockBounds ? RuntimeBoundsUtil.ProjectExtentsOnDirection(blockBounds, landDir) : 0.10f;

            float slideElapsed = 0f;
            while (block != null && slideElapsed < SlideFallTimeout)
            {
                if (_runGeneration != generation)
                    return;

                block.position += landDir * effectiveSlideSpeed * Time.deltaTime;
                slideElapsed += Time.deltaTime;

                float relProjection = Vector3.Dot(block.position - _platform.position, landDir);
                float overhangAmount = relProjection - platformHalfExtent;
                // Breaks once the block's center lies past the platform edge by at least its own
                // half-extent, meaning the whole block has cleared the platform.
                if (overhangAmount >= blockHalfExtent)
                    break;

                await new WaitForUpdate().AsTask();
            }

            // On a reset the block is marked Idle again. ResetBlocks restores its pose.
            if (_runGeneration != generation || block == null)
            {
                FinishBlockOff();
                return;
            }

            Quaternion platformFlatTarget = GetBlockFlatWorldRotation(_platformBlockColor);
            Quaternion blockStartRotation = block.rotation;
            // The landing height is the block's pivot-to-bottom offset when flat plus
            // PlatformSurfaceOffset. The block therefore comes to rest with its bottom just above
            // world y = 0.
            float platformTopY = ResolveBlockGroundLandingY(block, platformFlatTarget);
            // The fall keeps the slide velocity as its horizontal start, and gravity is added each
            // frame.
            Vector3 velocity = landDir * effectiveSlideSpeed;
            const float maxFlipDuration = ThrowMinDuration;
            float flipElapsed = 0f;
            bool hasReachedPlatform = false;

            while (block != null && flipElapsed < SlideFallTimeout)
            {
                if (_runGeneration != generation)
                    return;

                float deltaTime = Time.deltaTime;
                velocity += Vector3.down * SlideGravity * deltaTime;
                block.position += velocity * deltaTime;
                flipElapsed += deltaTime;

                // The rotation reaches flat after ThrowMinDuration seconds, even if the block is
                // still falling.
                float flipT = Mathf.Clamp01(flipElapsed / maxFlipDuration);
                block.rotation = Quaternion.Slerp(blockStartRotation, platformFlatTarget, flipT);

                if (block.position.y <= platformTopY)
                {
                    Vector3 landed = block.position;
                    landed.y = platformTopY;
                    block.position = landed;
                    block.rotation = platformFlatTarget;
                    hasReachedPlatform = true;
                    break;
                }

                await new WaitForUpdate().AsTask();
            }

            if (block != null)
            {
                // After a timeout the block is snapped onto the landing height and flat rotation
                // anyway.
                if (!hasReachedPlatform)
                {
                    Vector3 fallback = block.position;
                    fallback.y = platformTopY;
                    block.position = fallback;
                    block.rotation = platformFlatTarget;
                }
            }

            FinishBlockOff(ColorBlockState.Landed);
        }

        /// <summary>
        /// The Idle default is used when the slide cannot run or was cancelled. In that case
        /// ApplyBlockVisibility re-applies the config to that block.
        /// </summary>
        private void FinishBlockOff(ColorBlockState finalState = ColorBlockState.Idle)
        {
            SetBlockState(_platformBlockColor, finalState);
            _hasPlatformBlock = false;
            ApplyBlockVisibility();
        }

        /// <summary>
        /// Incrementing the generation first makes every running throw, turn and slide exit on its
        /// next check, before poses are restored here.
        /// </summary>
        private void ResetBlocks()
        {
            _runGeneration++;
            _hasPlatformBlock = false;
            _wasMouseDown = false;
            _blockRedState = ColorBlockState.Idle;
            _blockGreenState = ColorBlockState.Idle;
            ServoInit();
            _blockRedInitialState.Restore(_blockRed);
            _blockGreenInitialState.Restore(_blockGreen);
            ApplyBlockVisibility();
        }

        private void ApplyBlockVisibility()
        {
            ApplyBlockVisibility(BlockColor.Red);
            ApplyBlockVisibility(BlockColor.Green);
        }

        /// <summary>
        /// Only Idle blocks are shown or hidden by config, so a block in flight, on the platform or
        /// landed keeps its current active state.
        /// </summary>
        private void ApplyBlockVisibility(BlockColor color)
        {
            Transform block = GetBlock(color);
            if (block != null && GetBlockState(color) == ColorBlockState.Idle)
            {
                block.gameObject.SetActive(IsBlockConfiguredVisible(color));
            }
        }

        private Transform GetBlock(BlockColor color)
        {
            return color == BlockColor.Red ? _blockRed : _blockGreen;
        }

        private ColorBlockState GetBlockState(BlockColor color)
        {
            return color == BlockColor.Red ? _blockRedState : _blockGreenState;
        }

        private void SetBlockState(BlockColor color, ColorBlockState state)
        {
            if (color == BlockColor.Red)
            {
                _blockRedState = state;
            }
            else
            {
                _blockGreenState = state;
            }
        }

        private bool IsBlockConfiguredVisible(BlockColor color)
        {
            return color == BlockColor.Red ? _showRed : _showGreen;
        }

        /// <summary>
        /// Clears anchors and states but leaves the scene blocks where they are. After this call
        /// IsReady is false and OnFrameUpdate is no longer called.
        /// </summary>
        private void Unbind()
        {
            if (_frameUpdateSource != null)
            {
                _frameUpdateSource.OnFrameUpdate -= OnFrameUpdate;
                _frameUpdateSource = null;
            }
            _guide.Stop();
            _sceneHost = null;
            _servoRotator = null;
            _platform = null;
            _blockRed = null;
            _blockGreen = null;
            _raycastCamera = null;
            _hasPlatformBlock = false;
            _blockRedState = ColorBlockState.Idle;
            _blockGreenState = ColorBlockState.Idle;
        }

        private void ApplyServoAngle(float angle)
        {
            if (_servoRotator == null)
                return;
            // A positive logical angle becomes a negative rotation about the servo's local Z axis.
            _servoRotator.localRotation = _servoInitialLocalRotation * Quaternion.Euler(0f, 0f, -angle);
        }

        /// <summary>
        /// Keeps the platform's x and z and raises y so the block's bounds bottom sits on the
        /// platform top. Example: pivot 1.0 with bounds min 0.9 gives an offset of 0.1, and a
        /// platform top of 0.5 gives y 0.605. Without bounds the platform's own position is used.
        /// </summary>
        private Vector3 ResolveBlockPlatformPosition(Transform block)
        {
            Vector3 position = _platform != null ? _platform.position : block.position;
            if (RuntimeBoundsUtil.TryGetWorldBounds(block, out Bounds blockBounds) &&
                RuntimeBoundsUtil.TryGetWorldBounds(_platform, out Bounds platformBounds))
            {
                float localOffsetY = block.position.y - blockBounds.min.y;
                position.y = platformBounds.max.y + localOffsetY + PlatformSurfaceOffset;
            }
            return position;
        }

        private float ResolveBlockGroundLandingY(Transform block, Quaternion flatRotation)
        {
            return ResolveFlatBlockBottomOffset(block, flatRotation) + PlatformSurfaceOffset;
        }

        /// <summary>
        /// The block is rotated flat just long enough to measure its bounds, then restored, so the
        /// offset reflects the landing pose and not the tumbling one. Returns 0 when no bounds are
        /// found.
        /// </summary>
        private float ResolveFlatBlockBottomOffset(Transform block, Quaternion flatRotation)
        {
            if (block == null)
                return 0f;

            Quaternion originalRotation = block.rotation;
            block.rotation = flatRotation;
            bool hasFlatBounds = RuntimeBoundsUtil.TryGetWorldBounds(block, out Bounds flatBounds);
            block.rotation = originalRotation;

            return hasFlatBounds ? block.position.y - flatBounds.min.y : 0f;
        }

        private Quaternion GetBlockFlatWorldRotation(BlockColor color)
        {
            return color == BlockColor.Red ? _blockRedFlatWorldRotation : _blockGreenFlatWorldRotation;
        }

        private bool IsClickedBlock(Transform hit, Transform block)
        {
            if (hit == null || block == null)
                return false;

            // Colliders on child objects count as hits on the block.
            return hit == block || hit.IsChildOf(block);
        }

        /// <summary>
        /// Overwrites the cached camera, even with null.
        /// </summary>
        private Camera ResolveSceneCameraInternal()
        {
            _raycastCamera = PriviLioSceneCameraUtil.FindSceneCamera(_sceneHost, true);
            return _raycastCamera;
        }

        /// <summary>
        /// The same fallback order as click handling, exposed for the guide and for outside
        /// callers.
        /// </summary>
        public Camera ResolveSceneCameraForRuntime()
        {
            Camera camera = (_raycastCamera != null && _raycastCamera.enabled) ? _raycastCamera : ResolveSceneCameraInternal();
            return camera != null ? camera : Camera.main;
        }

        /// <summary>
        /// Writes only when VerboseLog is true, prefixed with TAG.
        /// </summary>
        private static void LogVerbose(string message)
        {
            if (!VerboseLog)
                return;
            Debug.Log(TAG + " " + message);
        }
    }
}
