/*
 * Fits single-line FairyGUI text fields to their content. GetSingleLineTextWidth flattens the text
 * to one line with auto-size on, reads the width and restores the field.
 * EnsureEllipsisWithMaxWidth uses that width either to fix the field at a maximum width in
 * ellipsis mode or to shrink it to fit. ShrinkIfEllipsis only shrinks an unwrapped, single-line
 * field whose box is wider than its current text.
 */
using System;
using FairyGUI;
using UnityEngine;

namespace Hotfix.Hotfix.Common.Utils
{
    public static class AutoShrinkUtils
    {
        /// <summary>
        /// Line breaks become spaces ("\r\n" first, so it yields one space) and wrapping is turned
        /// off, so the width read is the one-line width; null text measures as empty. The finally
        /// block restores wrap, auto-size and text, each in its own try so one failure does not
        /// skip the rest.
        /// </summary>
        public static float GetSingleLineTextWidth(GTextField field)
        {
            var tf = field?.textField;
            if (tf == null) return 0f;

            var backupText = field.text;
            var backupWrap = tf.wordWrap;
            var backupAutoSize = tf.autoSize;
            try
            {
                var plain = backupText?.Replace("\r\n", " ").Replace("\n", " ") ?? string.Empty;
                tf.wordWrap = false;
                tf.autoSize = AutoSizeType.Both;
                field.text = plain;

                var width = tf.textWidth;

                return width;
            }
            finally
            {
                try { tf.wordWrap = backupWrap; } catch {}
                try { tf.autoSize = backupAutoSize; } catch {}
                try { field.text = backupText; } catch {}
            }
        }
        
        /// <summary>
        /// 若 单行文本总宽度 + 右侧内边距 > maxWidth（默认取 field.maxWidth），则：
        /// 保留 maxWidth，改为省略模式（AutoSizeType.Ellipsis），由引擎自动加省略号；
        /// 否则顺应文案：autoSize = Both，且 width 只在超出所需时缩小。
        /// 返回值：true=被截断（为加省略号而固定最大宽）；false=顺应文案（未触发截断）。
        /// </summary>
        public static bool EnsureEllipsisWithMaxWidth(GTextField field, int maxWidth = 0, int rightPadding = 6, int minWidth = 10)
        {
            if (field == null) return false;
            var tf = field.textField;
            if (tf == null) return false;
            
            // 0 means use the field's own maxWidth; if that is also 0 or less, the ellipsis branch
            // cannot run.
            if (maxWidth == 0)
                maxWidth = field.maxWidth;

            // 用“单行测量”得到不截断时该给的宽度
            float need = GetSingleLineTextWidth(field);

            // 有右侧留白就加上（小偏好一点缓冲）
            if (maxWidth > 0 && need + rightPadding > maxWidth + 0.1f)
            {
                // 触发截断：锁最大宽、开启省略模式 -> 引擎自动加“..."
                try { tf.autoSize = AutoSizeType.Ellipsis; } catch { }
                // Example: need 120, padding 6, maxWidth 100 gives 126 > 100.1, so the field is
                // fixed at 100 in ellipsis mode.
                field.width = maxWidth;

                return true;
            }
            else
            {
                // 顺应文案：保持单行
                // 关键在于把 autoSize 设回 Both，然后手动把宽度设到刚好覆盖文案
                try { tf.autoSize = AutoSizeType.Both; } catch { }
                // 给个最小宽度保护，避免极端情况下被设成0导致异常表现
                int target = Mathf.Max(minWidth, Mathf.CeilToInt(need) + rightPadding);
                // Example: need 40.2 gives max(10, 41 + 6) = 47, and the width becomes 47 only if
                // it is currently wider.
                if(target < field.width)
                    field.width = target; // 只缩小，不放大

                return false;
            }
        }
        
        /// <summary>
        /// 单行文本时，若盒子宽度超出文本宽度 + 右侧内边距，则把 GObject.width 缩到该宽度。
        /// 返回 true=执行了缩小。
        /// </summary>
        public static bool ShrinkIfEllipsis(GTextField field, int rightPadding = 6, int minWidth = 10)
        {
            if (field == null) return false;
            var tf = field.textField;
            if (tf == null) return false;

            // 多行/自动换行的场景不处理，避免误判
            if (tf.wordWrap) return false;

            // 仅单行才处理
            var lines = tf.lines;
            if (lines != null && lines.Count > 1) return false;

            // 当前文本宽度与盒子宽度
            float contentNeed = tf.textWidth;
            float boxWidth   = field.width;

            // 只有当盒子比文本所需宽度更宽时才处理
            bool truncatedByBox = contentNeed + rightPadding < boxWidth - 0.1f;

            if (truncatedByBox)
            {
                int targetW = Mathf.Max(minWidth, Mathf.CeilToInt(contentNeed) + rightPadding);
                if (targetW < boxWidth)
                {
                    field.width = targetW; // 把容器宽度缩小到“真实所需宽度”
                    return true;
                }
            }
            return false;
        }
    }
}
