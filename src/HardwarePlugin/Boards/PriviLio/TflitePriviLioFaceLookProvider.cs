/*
 * Turns a face-detection result into the board's face-look result. It reports the face count and
 * the horizontal position of the face as one of five screen segments, or "unknown" when no face is
 * found.
 */
using System.Threading.Tasks;
using HardwarePlugin.Core;
using UnityEngine;

namespace HardwarePlugin.Boards.PriviLio
{
    /// <summary>
    /// PriviLio 人脸朝向检测 — TFLite 实现。
    /// 底层走 HardwarePlugin.Core.FaceDetectionService 单例。
    /// </summary>
    public sealed class TflitePriviLioFaceLookProvider : IPriviLioFaceLookProvider
    {
        public async Task<PriviLioFaceLookResult> DetectAsync(Texture tex)
        {
            var result = await FaceDetectionService.Instance.DetectAsync(tex);
            if (!result.HasFace)
            {
                return new PriviLioFaceLookResult { HasFace = false, FaceCount = 0, Position = "unknown" };
            }

            // Position is the segment number as text, "0" to "4".
            var segment = CenterXToSegment(result.CenterX);
            return new PriviLioFaceLookResult
            {
                HasFace = true,
                FaceCount = result.FaceCount,
                Position = segment.ToString()
            };
        }

        // 屏幕 centerX(0-1) → 0-4 分段：0=极左 1=左 2=正前 3=右 4=极右
        private static int CenterXToSegment(float centerX)
        {
            // Clamping keeps off-screen values in range. The five equal bands give 0.5 → 2.5 → 2,
            // while exactly 1.0 → 5, which the next line lowers to 4.
            var s = (int)(Mathf.Clamp01(centerX) * 5f);
            return s > 4 ? 4 : s;
        }
    }
}
