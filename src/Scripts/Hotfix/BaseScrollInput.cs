/*
 * Holds a container, its text input and the container's ScrollPane, and wraps common input
 * settings (text, placeholder, style, width, read-only) behind null checks so that calls after
 * Dispose do nothing. The ScrollPane is read once at construction; subclasses such as
 * AutoHeightScrollInput test it for null before scrolling.
 */
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 基础ScrollInput类,提供基本输入框功能
    /// </summary>
    public class BaseScrollInput
    {
        protected GComponent _container;
        protected GTextInput _textInput;
        
        /// <summary>
        /// 滚动面板
        /// </summary>
        protected ScrollPane _scrollPane;
        
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="container">容器组件</param>
        /// <param name="textInput">输入框</param>
        public BaseScrollInput(GComponent container, GTextInput textInput)
        {
            _container = container;
            _textInput = textInput;
            // Captured once here; later changes to the container's scrolling are not picked up.
            _scrollPane = _container.scrollPane;
        }
        
        /// <summary>
        /// 获取scrollInput容器组件
        /// </summary>
        public GComponent GetContainer()
        {
            return _container;
        }
        
        /// <summary>
        /// 获取输入框
        /// </summary>
        public GTextInput GetTextInput()
        {
            return _textInput;
        }
        
        /// <summary>
        /// 获取滚动面板
        /// </summary>
        public ScrollPane GetScrollPane()
        {
            return _scrollPane;
        }
        
        /// <summary>
        /// 设置文本内容
        /// </summary>
        /// <param name="text">文本内容</param>
        public virtual void SetText(string text)
        {
            if (_textInput != null)
            {
                _textInput.text = text;
            }
        }
        
        /// <summary>
        /// 获取文本内容
        /// </summary>
        public string GetText()
        {
            // Never returns null: disposal or null text both give an empty string.
            return _textInput?.text ?? "";
        }
        
        /// <summary>
        /// 设置占位符
        /// </summary>
        public virtual void SetPlaceholder(string placeholder)
        {
            if (_textInput != null)
            {
                _textInput.promptText = placeholder;
            }
        }
        
        /// <summary>
        /// 设置文本样式
        /// </summary>
        public virtual void SetTextStyle(int fontSize, Color color)
        {
            if (_textInput != null)
            {
                // The format is changed and assigned back as a whole so the input applies the new
                // size and color.
                var format = _textInput.textFormat;
                format.size = fontSize;
                format.color = color;
                _textInput.textFormat = format;
            }
        }
        
        /// <summary>
        /// 设置输入框宽度
        /// </summary>
        public virtual void SetWidth(float width)
        {
            if (_textInput != null)
            {
                _textInput.width = width;
            }
        }
        
        /// <summary>
        /// 设置是否只读
        /// </summary>
        public virtual void SetReadOnly(bool readOnly)
        {
            if (_textInput != null)
            {
                _textInput.editable = !readOnly;
            }
        }
        
        /// <summary>
        /// 释放资源
        /// </summary>
        public virtual void Dispose()
        {
            if (_textInput != null)
            {
                // The input and container are disposed, not just released, and the fields are
                // nulled so the guarded setters become no-ops.
                _textInput.Dispose();
                _textInput = null;
            }
            
            if (_container != null)
            {
                _container.Dispose();
                _container = null;
            }
            
            _scrollPane = null;
        }
    }
}
