/*
 * Shows question HTML in one of two views under a shared root. When the content is a single code
 * block, with only blank text around it, a read-only, no-wrap code editor shows it. Any other
 * content goes to a rich-text HTML component, with its code tags restyled. AttachTo must run
 * before SetContent, because SetContent resizes and scrolls the root's parent. AttachTo replaces
 * the global input highlight color and Dispose restores the saved value, so the two calls belong
 * together.
 */
using Scripts.Hotfix;
using FairyGUI;
using InGameCodeEditor;
using System;
using UnityEngine;
using FairyGUI.Utils;
using System.Collections.Generic;
namespace Dravilix.Morton3D.Player
{
    // html视图中可能包含代码块，需要单独处理
    internal class HtmlCodeQuestionContent
    {
        /// <summary>
        /// Both views use these values, so the code editor and the HTML component share text size
        /// and line spacing.
        /// </summary>
        const int fontSize = 20;
        const int spacing = 17;
        private CodeEditorFGUI _codeEditor;
        private GComponent _root;
        private HtmlComponent _htmlContent;
        private Color _originSelectionColor;

        public HtmlCodeQuestionContent(string name)
        {
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _root.name = name;
            // Lets code that holds only the root get back to this object.
            _root.data = this;

            _htmlContent = new HtmlComponent(fontSize, spacing, true, 1f);
            _htmlContent.AttachTo(_root);
            _htmlContent.root.AddRelation(_root, RelationType.Width);
            _htmlContent.OnSizeChanged = HandleHtmlContentSizeChanged;

            // 代码编辑器
            var codePanel = UIPackage.CreateObject("Morton", "PRSourceCode").asCom;
            // The code panel fills the root and follows its size.
            codePanel.size = _root.size;
            codePanel.AddRelation(_root, RelationType.Size);
            _root.AddChild(codePanel);
            _codeEditor = new CodeEditorFGUI(codePanel);
            _codeEditor.SetFont("Menlo-Bold.bcdb3716");
            _codeEditor.CodeFontSize = fontSize;
            _codeEditor.Text = string.Empty;
            _codeEditor.SetInputEditable(false);
            _codeEditor.SetNoWrap(true);
            _codeEditor.SetLineSpacing(spacing);
            _codeEditor.SetTopMargin(6);
            // 除掉下边距
            _codeEditor.Code.RemoveChild(_codeEditor.Code.GetChild("bottomGap"));

            _codeEditor.Code.scrollPane.touchEffect = false;
        }

        public void AttachTo(GComponent target, Margin margin)
        {
            // The root is the target minus its margins. For example, a 400x300 target with margins
            // of 10 on every side gives a 380x280 root.
            _root.size = target.size - new Vector2(margin.left + margin.right, margin.top + margin.bottom);
            target.margin = margin;
            _root.AddRelation(target, RelationType.Size);
            target.AddChild(_root);

            // The current global color is saved so that Dispose can put it back.
            _originSelectionColor = UIConfig.inputHighlightColor;
            UIConfig.inputHighlightColor = new Color32(181, 213, 255, 255);
        }

        public void Dispose()
        {
            UIConfig.inputHighlightColor = _originSelectionColor;

            _codeEditor?.Dispose();
            _codeEditor = null;
            _root?.Dispose();
            _root = null;
        }

        public void SetContent(string content)
        {
            // 检测一下,是否逻辑上是单一标签
            List<HtmlElement> elements = new List<HtmlElement>();
            HtmlParser.inst.Parse(content, _htmlContent.richText.textFormat, elements, _htmlContent.richText.richTextField.htmlParseOptions);
            HtmlElement codeElement = null;
            int codeElementsCount = 0;
            // One Code element with only blank text around it keeps codeElement set. A second Code
            // element, or any other kind of element, clears it and ends the scan.
            foreach (HtmlElement element in elements)
            {
                if (element.type == HtmlElementType.Code)
                {
                    codeElement = element;
                    ++codeElementsCount;
                    // 多个代码标签，不处理
                    if (codeElementsCount > 1)
                    {
                        codeElement = null;
                        break;
                    }
                }
                else
                {
                    // 代码标签中间允许有空白字符和空行，这些字符直接忽略
                    if (element.type == HtmlElementType.Text && (string.IsNullOrWhiteSpace(element.text) || string.IsNullOrEmpty(element.text.Replace("\n", "").Replace("\r", ""))))
                        continue;

                    codeElement = null;
                    break;
                }
            }

            // Exactly one of the two views is visible after this.
            _codeEditor.Panel.visible = codeElement != null;
            _htmlContent.visible = codeElement == null;

            if (codeElement != null)
            {
                _codeEditor.Text = codeElement.text;
                // After fitting, the root takes the panel's height, so the parent's scroll area
                // covers all of the code.
                _codeEditor.ResizeToFit(0, false);
                // 有时代码内容过长，自动折行，会导致内容未滚到头
                _codeEditor.Panel.height = _root.height = _codeEditor.Panel.height;
                var scrollPane = _root.parent.scrollPane;
                // Bounds are refreshed first so that contentHeight is current. Touch scrolling is
                // then enabled only on mobile, and only when the content is taller than the view.
                _root.parent.EnsureBoundsCorrect();
                // FFS中，父节点是ccTaskViewRich
                scrollPane.touchEffect = Application.isMobilePlatform && (scrollPane.contentHeight > scrollPane.viewHeight);
            }
            else
            {
                // 调大code标签的字体
                content = content.Replace("<code class", $"<code size=\"{fontSize}\" freeheight=\"true\" class")
                                 // 去掉代码标签自带的边框和背景色
                                 .Replace("<code>", $"<code fix_color=\"false\">");

                // The content is set after code tags get the shared font size, free height and
                // fix_color false.
                _htmlContent.text = content;

                // 有些公式前面插入了一个空白的text，导致高度不对了
                _root.height = _htmlContent.size.y;

                // On this path, touch scrolling is enabled on any platform whenever the content
                // overflows.
                _root.parent.EnsureBoundsCorrect();
                _root.parent.scrollPane.touchEffect = _root.parent.scrollPane.contentHeight > _root.parent.scrollPane.viewHeight;
            }

            // Both paths end scrolled to the top.
            _root.parent.scrollPane.ScrollTop(false);
        }

        private void HandleHtmlContentSizeChanged(HtmlComponent html)
        {
            // Size changes that come before AttachTo are ignored, because there is no parent to
            // resize yet.
            if (_root.parent == null) return;
            // 这时的父节点是被富文本组件撑开的
            if (html.visible)
            {
                // 有时代码内容过长，自动折行，会导致内容未滚到头
                _root.height = html.size.y;
                // FFS中，父节点是ccTaskViewRich
                _root.parent.EnsureBoundsCorrect();
                _root.parent.scrollPane.touchEffect = _root.parent.scrollPane.contentHeight > _root.parent.scrollPane.viewHeight;
            }
        }
    }
}
