/*
 * Holds the outcome of one detection call: a status, the kept hands and, on failure, an error
 * text. HasHand needs both a positive NumHands and a non-empty Hands list.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 手势检测响应。
    /// 解析失败 → ParseError。
    /// </summary>
    public class HandGestureResult
    {
        public HandDetectStatus Status;

        /// <summary>实际检测到的手数，0 = 画面里没看到。</summary>
        public int NumHands;

        /// <summary>每只手一个 HandKeypoints。</summary>
        public List<HandKeypoints> Hands;

        /// <summary>status != Ok 时的原始错误描述 (调试用)。</summary>
        public string Error;

        /// <summary>当前帧代表手势名。</summary>
        public string GestureName;

        /// <summary>手势置信度。</summary>
        public float Confidence;

        /// <summary>是否有有效的手部数据</summary>
        public bool HasHand => NumHands > 0 && Hands != null && Hands.Count > 0;

        /// <summary>
        /// Leaves Hands null, so HasHand is false for every failure result.
        /// </summary>
        public static HandGestureResult Fail(HandDetectStatus status, string error) => new HandGestureResult
        {
            Status = status,
            NumHands = 0,
            Error = error,
        };
    }
}
