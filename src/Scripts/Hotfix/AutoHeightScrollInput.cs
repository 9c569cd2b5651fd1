/*
 * Keeps a text input at the container's fixed width while growing its height to fit the text, and
 * caps the visible container at an optional maximum so the overflow scrolls inside the container's
 * ScrollPane. Each text change first trims the text to an optional line limit, then recomputes
 * heights through AdjustSize, and a deferred caret check is queued when the wrapped line count
 * changes. While the input has focus, a repeating timer polls the caret index and scrolls the pane
 * so the caret line stays in view. One scratch GTextField is shared by the line-limit search and
 * the per-row height measurement, and its text is overwritten on every use.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 自动高度ScrollInput,输入框固定宽度，高度根据内容自动调整
    /// 继承BaseScrollInput
    /// </summary>
    public class AutoHeightScrollInput : BaseScrollInput
    {
        /// <summary>
        /// A negative value disables the cap: AdjustSize clamps the container height only when this
        /// is zero or more.
        /// </summary>
        private float _maxHeight = -1;
        /// <summary>
        /// A negative value makes CalculateNeededHeight fall back to the height of one measured
        /// row.
        /// </summary>
        private float _minHeight = -1;
        /// <summary>
        /// Captured once in the constructor; AdjustSize always resizes the container back to this
        /// width.
        /// </summary>
        private float _fixedWidth;

        /// <summary>
        /// Off-screen measuring field whose text and format are replaced on each use, so a result
        /// depends only on the current call.
        /// </summary>
        private GTextField _tempTextField;
        
        /// <summary>
        /// -1 never equals a real caret index, so the first poll after focus always runs a scroll
        /// check.
        /// </summary>
        private int _lastCaretPosition = -1;
        private int _maxLines = -1; // 最大行数,-1表示不限制
        /// <summary>
        /// Compared in OnTextChanged to decide whether a deferred caret scroll is needed.
        /// </summary>
        private int _previousLineCount = 0; // 上次的行数

        public AutoHeightScrollInput(GComponent container, GTextInput textInput, 
            float maxHeight = -1, float minHeight = -1, int maxLines = -1)
            : base(container, textInput)
        {
            _maxHeight = maxHeight;
            _minHeight = minHeight;
            _maxLines = maxLines;
            // Must be read before AdjustSize runs, because AdjustSize writes the container size
            // using this width.
            _fixedWidth = _container.width;
            
            _tempTextField = new GTextField();
            // Seeded from the current layout so the first edit queues a caret scroll only if the
            // line count really changes.
            _previousLineCount = _textInput.inputTextField.textField.lines.Count;

            _textInput.onChanged.Add(OnTextChanged);
            _textInput.displayObject.onMouseWheel.Add(OnMouseWheel);
            _textInput.onFocusIn.Add(OnFocusIn);
            _textInput.onFocusOut.Add(OnFocusOut);
            
            // Each ScrollUp/ScrollDown step moves 50 pixels, which EnsureCursorVisible relies on
            // when it turns pixel distances into steps.
            if (_scrollPane != null)
                _scrollPane.scrollStep = 50; 
            
            // Sizes the input and container for any text already present, before the first change
            // event.
            AdjustSize();
        }
        
        /// <summary>
        /// 最大行数,-1表示不限制
        /// </summary>
        public int MaxLines
        {
            get => _maxLines;
            set 
            { 
                _maxLines = value;
                // Only a positive limit trims; setting 0 or -1 removes the limit but leaves any
                // earlier trimmed text as it is.
                if (_maxLines > 0 && _textInput != null)
                {
                    string constrainedText = ApplyMaxLinesConstraint(_textInput.text);
                    if (constrainedText != _textInput.text)
                    {
                        _textInput.text = constrainedText;
                        AdjustSize();
                    }
                }
            }
        }
        
        /// <summary>
        /// 应用最大行数约束,使用二分查找找到不超过maxLines的最大子字符串
        /// </summary>
        private string ApplyMaxLinesConstraint(string text)
        {
            // Text comes back unchanged when there is no limit or it is null or empty.
            if (_maxLines <= 0 || string.IsNullOrEmpty(text))
                return text;
            
            // Dispose sets this field to null, so it is recreated here if trimming is asked for
            // afterwards.
            if (_tempTextField == null)
            {
                _tempTextField = new GTextField();
            }
            
            // 复制原始文本框的文本格式
            _tempTextField.textFormat = _textInput.textFormat;
            // Measuring at the input's width makes the wrapped line count match what the real
            // input shows.
            _tempTextField.width = _textInput.width;
            _tempTextField.autoSize = AutoSizeType.None;
            _tempTextField.text = text;
            
            // 获取当前行数
            int currentLines = 0;
            // A zero text height counts as zero lines, so an empty layout is never over the limit.
            if (_tempTextField.textHeight > 0)
            {
                currentLines = _tempTextField.textField.lines.Count;
            }
            
            // 如果当前行数 <= maxLines,直接返回原文本
            if (currentLines <= _maxLines)
                return text;
            
            // 使用二分查找找到符合maxLines的最大子字符串
            int left = 0;
            // The full length is known to exceed the limit; the search looks for the longest
            // prefix that still fits.
            int right = text.Length;
            int bestIndex = 0;
            
            // Example with a 10-character text where prefixes of up to 6 characters fit: mid 5
            // fits (best 5, left 6), mid 8 fails (right 7), mid 6 fits (best 6, left 7), mid 7
            // fails (right 6), and the loop ends keeping 6 characters. This depends on the line
            // count not shrinking as the prefix grows.
            while (left <= right)
            {
                int mid = left + (right - left) / 2;
                string substr = text.Substring(0, mid);
                
                _tempTextField.text = substr;
                int lines = 0;
                
                if (_tempTextField.textHeight > 0)
                {
                    lines = _tempTextField.textField.lines.Count;
                }
                else
                {
                    // 空字符串或单行
                    lines = substr.Length > 0 ? 1 : 0;
                }
                
                if (lines <= _maxLines)
                {
                    // 当前子字符串符合要求,尝试更长的子字符串
                    bestIndex = mid;
                    left = mid + 1;
                }
                else
                {
                    // 当前子字符串超过maxLines,尝试更短的子字符串
                    right = mid - 1;
                }
            }
            
            // 返回符合maxLines的最大子字符串
            return text.Substring(0, bestIndex);
        }
        
        /// <summary>
        /// Runs on each edit: trims to the line limit, resizes, then queues a caret check through
        /// Timers.CallLater only when the wrapped line count changed, so the check runs after the
        /// current event.
        /// </summary>
        private void OnTextChanged()
        {
            // 应用最大行数约束
            if (_maxLines > 0 && _textInput != null)
            {
                string currentText = _textInput.text;
                string constrainedText = ApplyMaxLinesConstraint(currentText);
                if (constrainedText != currentText)
                {
                    // 临时移除监听,避免循环
                    _textInput.onChanged.Remove(OnTextChanged);
                    _textInput.text = constrainedText;
                    // Re-adding right after the assignment keeps exactly one handler registered.
                    _textInput.onChanged.Add(OnTextChanged);
                }
            }

            // Resizing comes after trimming so the heights reflect the text that was kept.
            AdjustSize();
          
            var lineCount = _textInput.inputTextField.textField.lines.Count;
            if (lineCount != _previousLineCount)
            {
                _previousLineCount = lineCount;
                Timers.inst.CallLater((o) => EnsureCursorVisible(), 1);
            }
        }

        private void OnMouseWheel(EventContext context)
        {
            // The wheel is handled here only when the text is taller than the container; otherwise
            // the event is left alone.
            if (_scrollPane != null && _textInput.height > _container.height)
            {
                var evt = context.inputEvent;
                // Only the sign of the normalized delta is used, and each wheel event scrolls one
                // 50-pixel step.
                float delta = evt.mouseWheelDelta / Stage.devicePixelRatio;

                if (delta != 0)
                {
                    if (delta < 0)
                    {
                        _scrollPane.ScrollUp(1, false);
                    }
                    else
                    {
                        _scrollPane.ScrollDown(1, false);
                    }
                    // Marks the wheel event as handled so the default wheel behavior does not also
                    // run.
                    context.PreventDefault();
                }
            }
        }
        /// <summary>
        /// 获得焦点
        /// </summary>
        private void OnFocusIn()
        {
            // The deferred check handles the caret on focus, and the polling timer then catches
            // caret moves that raise no change event, such as arrow keys or clicks.
            Timers.inst.CallLater((o) => EnsureCursorVisible(), 1);
            // 启动监听光标位置的定时器
            StartCursorMonitor();
        }

        /// <summary>
        /// 失去焦点
        /// </summary>
        private void OnFocusOut()
        {
            StopCursorMonitor();
        }

        /// <summary>
        /// 启动光标位置监听
        /// </summary>
        private void StartCursorMonitor()
        {
            // 每0.05秒检查一次光标位置
            Timers.inst.Add(0.05f, 0, CursorMonitorCallback);
        }

        /// <summary>
        /// 停止光标位置监听
        /// </summary>
        private void StopCursorMonitor()
        {
            Timers.inst.Remove(CursorMonitorCallback);
            // Resetting makes the next focus session check the caret on its first poll.
            _lastCaretPosition = -1;
        }

        /// <summary>
        /// 光标位置监听回调
        /// </summary>
        private void CursorMonitorCallback(object obj)
        {
            if (_textInput != null)
            {
                int currentCaretPosition = _textInput.caretPosition;
                // A scroll happens only when the caret index moved, so manual wheel scrolling is
                // not undone on every tick.
                if (currentCaretPosition != _lastCaretPosition)
                {
                    _lastCaretPosition = currentCaretPosition;
                    EnsureCursorVisible();
                }
            }
        }

        /// <summary>
        /// 确保光标可见
        /// </summary>
        private void EnsureCursorVisible()
        {
            // Nothing to do when all the text fits inside the container.
            if (_scrollPane != null && _textInput.height > _container.height)
            {
                // 获取光标位置
                var caretPos = GetCharPosition(_textInput.textField, _textInput.caretPosition);
                int lineIndex = caretPos.lineIndex;
              
                // 如果是最后一行，直接滚动到底部
                var lines = _textInput.inputTextField.textField.lines;
                // A caret on the last wrapped line jumps straight to the bottom, which covers
                // typing at the end of the text.
                if (lineIndex >= lines.Count - 1 && lines.Count > 0)
                {
                    _scrollPane.ScrollBottom();
                    return;
                }


                // 计算光标垂直位置（基于行索引和行高）
                float cursorY = GetCursorHeight();
                // cursorY is the bottom of the caret's line in input coordinates; 0 means
                // measuring failed, and nothing is scrolled.
                if (cursorY > 0)
                {
                    // 当前视口的上下边界
                    float viewportTop = _scrollPane.scrollingPosY;
                    // The viewport spans from the scroll offset down by the container's visible
                    // height.
                    float viewportBottom = _container.height + _scrollPane.scrollingPosY;

                    // 如果光标在视口上方
                    if (cursorY - _textInput.textFormat.size < viewportTop)
                    {
                        // 计算需要滚动的距离
                        float scrollDistance = viewportTop - (cursorY - _textInput.textFormat.size);
                        // 将滚动距离转换为滚动步数
                        float scrollSteps = scrollDistance / _scrollPane.scrollStep;
                        // 确保至少滚动一步
                        scrollSteps = Mathf.Max(scrollSteps, 1);
                        // The line top is taken as its bottom minus the font size. Example: bottom
                        // 120, size 24, viewport top 110 gives a top of 96, a distance of 14, so
                        // 0.28 steps of 50, raised to one full step.
                        _scrollPane.ScrollUp(scrollSteps, false);
                    }
                    // 如果光标在视口下方
                    else if (cursorY > viewportBottom)
                    {
                        // 计算需要滚动的距离
                        float scrollDistance = cursorY - viewportBottom;
                        // 将滚动距离转换为滚动步数
                        float scrollSteps = scrollDistance / _scrollPane.scrollStep;
                        // 确保至少滚动一步
                        scrollSteps = Mathf.Max(scrollSteps, 1);
                        _scrollPane.ScrollDown(scrollSteps, false);
                    }
                }
            }
        }

        /// <summary>
        /// 获取指定光标位置的字符位置信息
        /// </summary>
        private TextField.CharPosition GetCharPosition(TextField textField, int caretIndex)
        {
            // Clamps the caret index into the charPositions range, so a negative index reads the
            // first entry and a too-large one the last.
            if (caretIndex < 0)
                caretIndex = 0;
            else if (caretIndex >= textField.charPositions.Count)
                caretIndex = textField.charPositions.Count - 1;

            return textField.charPositions[caretIndex];
        }

        /// <summary>
        /// 获取光标垂直位置
        /// </summary>
        private float GetCursorHeight()
        {
            // Redraw first so lines and charPositions match the current text; any exception
            // returns 0, which EnsureCursorVisible treats as nothing to scroll.
            try
            {
                // 确保文本已渲染
                _textInput.inputTextField.textField.Redraw();

                // 获取光标位置
                var caretPos = GetCharPosition(_textInput.textField, _textInput.caretPosition);
                int lineIndex = caretPos.lineIndex;

                // 获取行信息
                var lines = _textInput.inputTextField.textField.lines;
                if (lineIndex >= 0 && lineIndex < lines.Count)
                {
                    // 返回行的底部位置
                    return lines[lineIndex].y + lines[lineIndex].height;
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 调整大小
        /// </summary>
        private void AdjustSize()
        {
            if (_textInput == null || _container == null) return;

            // 记录调整前的容器高度
            float oldContainerHeight = _container.height;
            
            // The input takes the full needed height; only the container is clamped, and the
            // difference is what the ScrollPane scrolls.
            float newTextHeight = CalculateNeededHeight();
            _textInput.height = newTextHeight;

            // Example: a needed height of 300 with a max of 200 gives a 200-high container over a
            // 300-high input; with a max of -1 the container follows the text.
            float newContainerHeight = _maxHeight >= 0 ? Mathf.Min(newTextHeight, _maxHeight) : newTextHeight;
            _container.size = new Vector2(_fixedWidth, newContainerHeight);

            // 通知ScrollPane更新滚动条显示
            if (_scrollPane != null)
            {
                // Refreshes the scrollbar, since the content may now fit or overflow.
                _scrollPane.UpdateScrollBarVisible();
            }

            // 容器高度变化超过5像素时发出通知
            float heightChange = Mathf.Abs(_container.height - oldContainerHeight);
            // Changes of 5 pixels or less are not announced; larger ones send the notification
            // with the container as its body.
            if (heightChange > 5)
            {
                VeryFacade.Instance.SendNotification("EVT_SCROLL_INPUT_HEIGHT_CHANGED", _container);
            }
        }

        /// <summary>
        /// 计算需要的高度
        /// </summary>
        private float CalculateNeededHeight()
        {
            // The result is the larger of the text height and the minimum, where a negative
            // _minHeight means one measured row, so an empty input stays one line tall.
            float textHeight = _textInput.textHeight;
            
            // 如果设置了最大行数，使用基于行数的高度计算
            if (_maxLines > 0)
            {
                try
                {
                    _textInput.inputTextField.textField.Redraw();
                    var lines = _textInput.inputTextField.textField.lines;
                    // With a limit, the height is rebuilt from a synthetic text of min(limit,
                    // current lines) rows, so it follows the per-row height rather than
                    // textHeight.
                    if (lines.Count > 0)
                    {
                        // 计算不超过maxLines时的实际行数
                        int actualLines = Math.Min(_maxLines, lines.Count);
                        if (actualLines > 0)
                        {
                            // 根据实际行数计算高度
                            textHeight = GetTextHeightForLines(actualLines);
                        }
                    }
                }
                catch
                {
                    // 如果计算失败，使用默认的textHeight
                }
            }
            
            // 确定最小高度
            float minHeight = _minHeight >= 0 ? _minHeight : GetTextHeightForLines(1);
            
            // 返回较大值
            return Mathf.Max(textHeight, minHeight);
        }
        
        /// <summary>
        /// 计算指定行数的文本高度
        /// </summary>
        private float GetTextHeightForLines(int lineCount)
        {
            // Zero or negative counts measure as 0.
            if (lineCount <= 0) return 0;
            
            // 使用临时文本框计算指定行数的高度
            var textFormat = _textInput.textFormat;
            _tempTextField.textFormat = textFormat;
            
            // 创建包含指定行数的文本
            string lineText = "";
            // One underscore per row joined by newlines, so 3 rows become "_\n_\n_" and the
            // measured height includes the line spacing for exactly that many lines.
            for (int i = 0; i < lineCount; i++)
            {
                if (i > 0) lineText += "\n";
                lineText += "_"; // 使用单个字符确保计算行高
            }
            
            _tempTextField.text = lineText;
            float height = _tempTextField.textHeight;
            
            return height;
        }

        /// <summary>
        /// 设置最大高度
        /// </summary>
        public void SetMaxHeight(float maxHeight)
        {
            // Takes effect at once through AdjustSize; a negative value removes the cap.
            _maxHeight = maxHeight;
            AdjustSize();
        }

        /// <summary>
        /// 设置最小高度
        /// </summary>
        public void SetMinHeight(float minHeight)
        {
            // Takes effect at once; a negative value falls back to one row's height.
            _minHeight = minHeight;
            AdjustSize();
        }

        /// <summary>
        /// 设置最大行数
        /// </summary>
        public void SetMaxLines(int maxLines)
        {
            // Goes through the property so the existing text is trimmed to the new limit.
            MaxLines = maxLines;
        }


        /// <summary>
        /// 释放资源
        /// </summary>
        public new void Dispose()
        {
            // Declared with new, so a call through a BaseScrollInput reference runs only the base
            // version; this one stops the caret timer and unhooks the handlers first.
            StopCursorMonitor();

            if (_textInput != null)
            {
                _textInput.onChanged.Remove(OnTextChanged);
                _textInput.displayObject.onMouseWheel.Remove(OnMouseWheel);
                _textInput.onFocusIn.Remove(OnFocusIn);
                _textInput.onFocusOut.Remove(OnFocusOut);
            }

            if (_tempTextField != null)
            {
                _tempTextField.Dispose();
                _tempTextField = null;
            }

            _previousLineCount = 0;
            // The base runs last because the handler removal above still needs _textInput.
            base.Dispose();
        }
    }
}
