/*
 * Keeps one shared driver that draws a detected hand skeleton onto a canvas texture, which it
 * fetches through IDEProxy each time it is needed. Draw starts the driver if it is not running. It
 * then either paints the keypoints with HandSkeletonPainter or clears the canvas when there is no
 * usable hand. Stop clears the canvas once.
 */
using ScratchIDE.Proxy;
using UnityEngine;
using VeryFS.Framework;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 实时手势预览驱动。
    ///
    /// 绘制职责:
    ///   - 调用 IDEProxy.GetKeypointsDrawableTextureProxy 拿到全局画布 Texture2D;
    ///   - 收到识别结果 → 调 VeryFS.Framework.Utility.HandSkeletonPainter.DrawHand 把骨架绘制到画布上;
    ///   - 没识别到 / 停止 → Clear 画布。
    /// </summary>
    public class HandGestureDriver
    {
        private const string TAG = "[HandGestureDriver] ";
        private static HandGestureDriver s_instance;
        public static HandGestureDriver Instance
        {
            // Created on first access and reused by every later caller.
            get { return s_instance ?? (s_instance = new HandGestureDriver()); }
        }

        /// <summary>两种画图风格，透传给底层 HandSkeletonPainter 静态开关；所有调用 Draw 的位置同时生效。</summary>
        public static bool UseIconTextures
        {
            get => HandSkeletonPainter.UseIconTextures;
            set => HandSkeletonPainter.UseIconTextures = value;
        }

        /// <summary>
        /// Set by Start and cleared by Stop. Draw never refuses to paint because of it; it only
        /// makes Stop clear the canvas once and makes repeated Start or Stop calls do nothing.
        /// </summary>
        private bool _running;

        public void Start()
        {
            if (_running) return;
            _running = true;
        }

        public void Stop()
        {
            if (!_running) return;
            _running = false;
            ClearCanvas();
        }

        /// <param name="data">null = 当前帧没识别到 → 清空画布。</param>
        public void Draw(AiGestureHandData? data)
        {
            // Drawing after Stop silently restarts the driver, so a later Stop will clear the
            // canvas again.
            if (!_running) Start();

            Texture2D canvas = GetCanvas();
            // With no registered provider, or a provider that returns null, the frame is dropped.
            if (canvas == null) return;

            if (data.HasValue)
            {
                var d = data.Value;
                // Fewer than 21 X values counts as no hand, so the canvas is wiped instead of
                // keeping the previous frame's skeleton.
                if (d.KeypointX == null || d.KeypointY == null || d.KeypointX.Length < 21)
                {
                    ClearCanvas();
                    return;
                }
                HandSkeletonPainter.DrawHand(canvas, d.KeypointX, d.KeypointY);
            }
            else
            {
                ClearCanvas();
            }
        }

        private Texture2D GetCanvas()
        {
            var provider = IDEProxy.GetKeypointsDrawableTextureProxy;
            // The provider delegate is read on every call, so the texture can change between
            // frames.
            return provider != null ? provider() : null;
        }

        private void ClearCanvas()
        {
            // Fetches the canvas itself so that Stop can clear it without a canvas from Draw.
            var canvas = GetCanvas();
            if (canvas == null) return;
            HandSkeletonPainter.Clear(canvas);
        }
    }
}
