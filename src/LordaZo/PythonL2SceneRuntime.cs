/*
 * Scene runtime for the L2 colour sorter, which owns a ColorSorterRuntime and a run camera. It
 * forwards scene binding, run state, the red/green display config, snapshot and dispose to them.
 * RuntimeBoundsUtil offers static helpers that merge an object's enabled colliders and renderers
 * into one world box. It also projects that box to a lower-right screen point and measures the
 * box's half-extent along a direction.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HardwarePlugin.Boards.BoardProtocol;
using HardwarePlugin.Boards.PriviLio;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio;
using HardwarePlugin.PriviLio.Common;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LordaZo
{
    /// <summary>
    /// Python L2 认识颜色与颜色分拣机 - 场景运行时（ColorSorter 控制）。
    /// </summary>
    public sealed class PythonL2SceneRuntime
    {
        /// <summary>
        /// Created in the constructor and exposed through ColorSorter so the command handler can
        /// query and rotate it.
        /// </summary>
        private readonly ColorSorterRuntime _colorSorter;
        private readonly PriviLioRunCameraRuntime _runCamera = new PriviLioRunCameraRuntime();

        public PythonL2SceneRuntime(PriviLioBoardRuntime board)
        {
            _colorSorter = new ColorSorterRuntime();
        }

        public ColorSorterRuntime ColorSorter => _colorSorter;

        public void BindSceneHost(IHardwareSceneHost sceneHost)
        {
            _runCamera.BindSceneHost(sceneHost);
            _colorSorter.Bind(sceneHost);
        }

        public void SetRunning(bool running, bool buttonGuideEnabled)
        {
            if (running)
                _runCamera.ZoomIn();
            else
                _runCamera.Restore();
            // Forwarded on both start and stop, after the camera change.
            _colorSorter.SetRunning(running, buttonGuideEnabled);
        }

        /// <summary>运行前按配置决定红/绿色块显示策略</summary>
        public void ApplyConfig(bool showRed, bool showGreen)
        {
            _colorSorter.ApplyConfig(showRed, showGreen);
        }

        public Dictionary<string, object> Snapshot()
        {
            return new Dictionary<string, object>
            {
                ["scene"] = "python_l2_color_sorter",
                ["colorSorter"] = _colorSorter.Snapshot(),
            };
        }

        public void Dispose()
        {
            _runCamera.Dispose();
            _colorSorter.Dispose();
        }
    }

    /// <summary>
    /// 运行时包围盒工具。
    /// </summary>
    internal static class RuntimeBoundsUtil
    {
        /// <summary>
        /// Projects all eight corners of the object's world bounds and returns the largest x with
        /// the smallest y among the corners in front of the camera, giving the lower-right of their
        /// screen rectangle in Unity's bottom-origin screen space.
        /// </summary>
        public static bool TryGetLowerRightScreenPoint(Camera camera, Transform target, out Vector2 screenPoint)
        {
            screenPoint = Vector2.zero;
            if (camera == null || target == null)
                return false;

            // With no enabled collider or renderer, the object's pivot position is used instead.
            if (!TryGetWorldBounds(target, out var bounds))
            {
                var fallback = camera.WorldToScreenPoint(target.position);
                // A negative z means the point is behind the camera, so there is no usable point.
                if (fallback.z < 0)
                    return false;
                screenPoint = new Vector2(fallback.x, fallback.y);
                return true;
            }

            var found = false;
            float maxX = 0;
            float minY = 0;
            var min = bounds.min;
            var max = bounds.max;
            // Each of xi, yi and zi picks min or max, covering the 8 box corners.
            for (var xi = 0; xi < 2; xi++)
            for (var yi = 0; yi < 2; yi++)
            for (var zi = 0; zi < 2; zi++)
            {
                var worldPoint = new Vector3(
                    xi == 0 ? min.x : max.x,
                    yi == 0 ? min.y : max.y,
                    zi == 0 ? min.z : max.z);
                var screen = camera.WorldToScreenPoint(worldPoint);
                if (screen.z < 0)
                    continue;

                // The first corner in front of the camera seeds both values, because the zero
                // initial values are not real screen positions.
                if (!found)
                {
                    maxX = screen.x;
                    minY = screen.y;
                    found = true;
                    continue;
                }

                maxX = Mathf.Max(maxX, screen.x);
                // For visible corners at (100,50) and (300,200), the result is (300,50), which may
                // not be any single corner.
                minY = Mathf.Min(minY, screen.y);
            }

            // False when every corner is behind the camera.
            if (!found)
                return false;

            screenPoint = new Vector2(maxX, minY);
            return true;
        }

        /// <summary>
        /// Merges the bounds of enabled Collider and Renderer components on the root and its
        /// descendants, including those on inactive GameObjects; false if none qualify.
        /// </summary>
        public static bool TryGetWorldBounds(Transform root, out Bounds bounds)
        {
            bounds = default;
            if (root == null)
                return false;

            var hasBounds = false;
            var colliders = root.GetComponentsInChildren<Collider>(true);
            for (var index = 0; index < colliders.Length; index++)
            {
                var collider = colliders[index];
                if (collider == null || !collider.enabled)
                    continue;
                Encapsulate(ref bounds, ref hasBounds, collider.bounds);
            }

            var renderers = root.GetComponentsInChildren<Renderer>(true);
            for (var index = 0; index < renderers.Length; index++)
            {
                var renderer = renderers[index];
                if (renderer == null || !renderer.enabled)
                    continue;
                Encapsulate(ref bounds, ref hasBounds, renderer.bounds);
            }

            return hasBounds;
        }

        /// <summary>
        /// Half-length of the box along a direction: for extents (2,3,4), direction (1,0,0) gives 2
        /// and (1,1,0) gives 0.707*2 + 0.707*3 ≈ 3.54; a near-zero direction gives 0.
        /// </summary>
        public static float ProjectExtentsOnDirection(Bounds bounds, Vector3 direction)
        {
            var n = direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.zero;
            var extents = bounds.extents;
            return Mathf.Abs(n.x) * extents.x + Mathf.Abs(n.y) * extents.y + Mathf.Abs(n.z) * extents.z;
        }

        private static void Encapsulate(ref Bounds bounds, ref bool hasBounds, Bounds next)
        {
            // The first bounds replace the default value, so the origin is not pulled into the
            // merged box.
            if (!hasBounds)
            {
                bounds = next;
                hasBounds = true;
                return;
            }

            bounds.Encapsulate(next);
        }
    }
}
