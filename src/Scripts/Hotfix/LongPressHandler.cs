/*
 * Wraps a FairyGUI long-press gesture on one object and turns it into a begin/end pair of
 * callbacks: the gesture fires the begin callback once, and the target's touch-end fires the end
 * callback only if a long press had begun.
 */
using System;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class LongPressHandler
    {
        private readonly GObject _target;
        private readonly LongPressGesture _gesture;
        public Action onLongPressBegin;  // 长按开始时回调
        public Action onLongPressEnd;    // 长按结束时回调

        /// <summary>
        /// Blocks repeat begin calls, and skips the end callback for a touch released before the
        /// trigger time.
        /// </summary>
        private bool _isLongPressing = false;

        public LongPressHandler(GObject target, float duration = 0.5f)
        {
            _target = target;

            // 创建长按手势
            _gesture = new LongPressGesture(_target);
            _gesture.trigger = duration; // 长按触发时间
            _gesture.interval = 0f; // 如果按住不放，是否持续触发；0表示只有第一次

            // 注册长按事件
            _gesture.onAction.Add(OnGestureAction);

            // 兜底处理：倒计时期间松开鼠标
            _target.onTouchEnd.Add(OnTouchEnd);
        }

        private void OnGestureAction(EventContext ctx)
        {
            if (!_isLongPressing)
            {
                _isLongPressing = true;
                onLongPressBegin?.Invoke();
            }
        }

        private void OnTouchEnd(EventContext ctx)
        {
            if (_isLongPressing)
            {
                _isLongPressing = false;
                onLongPressEnd?.Invoke();
            }
        }

        public bool IsLongPressing => _isLongPressing;

        public void Dispose()
        {
            // Only the touch-end listener is removed here; the callbacks stay assigned.
            _gesture.Dispose(); // 释放 LongPressGesture 资源
            _target.onTouchEnd.Remove(OnTouchEnd);
        }
    }
}
