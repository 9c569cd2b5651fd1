/*
 * Renders a code element inside a FairyGUI rich text field, either as a block or inline. A block
 * is a read-only code editor panel on a rounded, bordered background. Inline code is
 * syntax-highlighted rich text with a rounded background behind each line. The constructor builds
 * both views once, and Create shows one of them based on the element's "block" attribute and sizes
 * the root to it. When inline code wraps, ProcessNewLines lays it out again from the owner's
 * current offset and returns where the following text continues. UpdateInlineBackground rebuilds
 * the line backgrounds after every inline layout, and Release and Recreate let one instance be
 * reused for another element.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using InGameCodeEditor;
using InGameCodeEditor.Lexer;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class HtmlCode : IHtmlObject
    {
        /// <summary>
        /// Container that the owner attaches. It holds both the block view and the inline field,
        /// and its size is what the owner lays out.
        /// </summary>
        private GComponent _root;
        private HtmlElement _element;
        private RichTextField _owner;

        public float width => _root.width;
        public float height => _root.height;
        public DisplayObject displayObject => _root.displayObject;

        public HtmlElement element => _element;

        /// <summary>
        /// Inset of the source panel inside the block background. Both x and y are applied on each
        /// side, so the block's height gains padding.y twice.
        /// </summary>
        public static Vector2 padding = new Vector2(4, 24);
        public static Vector2 inlinePadding = new Vector2(2, 2);
        public static Vector2 inlineGap = new Vector2(4, 4);
        public static Color bgColor = ToolSet.ConvertFromHtmlColor("#F7F8FA");
        public static Color inlineBgColor = new Color32(240, 241, 243, 255);
        public static Color borderColor = ToolSet.ConvertFromHtmlColor("#CED9E1");
        public static Color inlineColor = HtmlStyle.ParseColorString("#57636F");
        /// <summary>
        /// One rounded graph per non-empty line rectangle, inserted into the inline field's parent.
        /// They are disposed and rebuilt on each call to UpdateInlineBackground.
        /// </summary>
        private List<GGraph> _inlineBackgrounds = new List<GGraph>();
        public static float[] corners = new float[] { 4, 4, 4, 4 };
        /// <summary>
        /// Set by Create when the inline text wrapped to more than one line. It is what lets
        /// ProcessNewLines and the x = 0 rule in SetPosition take effect.
        /// </summary>
        private bool _multiline = false;

        private CodeEditorFGUI _codeEditor;

        private GComponent _block;
        private GComponent _sourceCode;

        private GRichTextField _inline;
        public bool block => _isBlock;
        public GRichTextField inline => _inline;

        private bool _isBlock;

        private InputStringLexer _lexer;

        public HtmlCode()
        {
            // The 100x100 size only seeds the layout. The block and background follow the root
            // through Size relations when Create later sets the root's height.
            _root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _root.size = new Vector2(100, 100);
            _block = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _block.size = _root.size;
            _block.AddRelation(_root, RelationType.Size);
            _root.AddChild(_block);
            var _background = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            _background.name = "background";
            _background.SetSize(_root.width, _root.height);
            _background.shape.DrawRoundRect(1, borderColor, bgColor, corners[0], corners[1], corners[2], corners[3]);
            _background.AddRelation(_root, RelationType.Size);
            _block.AddChild(_background);

            // Source panel from the package. Mouse-wheel scrolling and touch on its input text are
            // turned off so the snippet stays read-only and does not capture scrolling.
            _sourceCode = FairyGUI.UIPackage.CreateObject("Morton", "TaskSourceCode").asCom;
            _sourceCode.xy = padding;
            _sourceCode.size = new Vector2(_root.width - padding.x * 2, _root.height - padding.y * 2);
            _sourceCode.AddRelation(_block, RelationType.Width);
            _sourceCode.AddRelation(_block, RelationType.Middle_Middle);
            _sourceCode.GetChild("code").asCom.scrollPane.mouseWheelEnabled = false;
            _sourceCode.GetChild("code").asCom.GetChild("inputText").touchable = false;
            _block.AddChild(_sourceCode);


            // The inline field sizes itself to its text. Its parse options take raw text, keep
            // tag-name case and use the editor's tag list, so the highlighter's markup can be
            // rendered.
            _inline = UIObjectFactory.NewObject(ObjectType.RichText).asRichTextField;
            _inline.textField.EnableCharPositionSupport();
            _inline.autoSize = AutoSizeType.Both;
            _inline.richTextField.htmlParseOptions.parseRawText = true;
            _inline.richTextField.htmlParseOptions.lowerCaseName = false;
            _inline.richTextField.htmlParseOptions.careTags = CodeEditorFGUI.careTags;
            _root.AddChild(_inline);
            // One lexer with the default theme's matchers, reused for every inline highlight.
            _lexer = new InputStringLexer();
            _lexer.UseMatchers(DefaultConfigs.LanguageTheme.DelimiterSymbols, DefaultConfigs.LanguageTheme.Matchers);
        }

        public void Add()
        {
            _owner.AddChild(_root.displayObject);
        }
        public void Create(RichTextField owner, HtmlElement element)
        {
            _owner = owner;
            _element = element;
            _root.width = owner.width - 4;
            _block.visible = false;
            _inline.visible = false;
            _multiline = false;
            // Reset for reuse: an editor left from an earlier Create is disposed and both views
            // are hidden before one is chosen again.
            _codeEditor?.Dispose();

            _isBlock = element.GetBool("block", false);
            if (_isBlock)
            {
                // Attribute defaults are size 24, spacing 10 and offsets of 0.
                var freeHeight = element.GetBool("freeheight", false);
                var fontSize = element.GetInt("size", 24) ;
                var offsetX = element.GetInt("offset_x", 0);
                var offsetY = element.GetInt("offset_y", 0);
                var spacing = element.GetInt("spacing", 10);

                // The panel size is taken from the root's current height, which is still the
                // previous or initial value at this point.
                _sourceCode.size = new Vector2(_root.width - padding.x * 2 - offsetX, _root.height - padding.y * 2 - offsetY);

                _codeEditor = new CodeEditorFGUI(_sourceCode);
                _codeEditor.SetFont("Menlo-Bold.bcdb3716");
                _codeEditor.SetLineSpacing(spacing);
                _codeEditor.CodeFontSize = fontSize;
                // The text is cleared before the editable and no-wrap flags are set, then the
                // element's real text is assigned.
                _codeEditor.Text = string.Empty;
                _codeEditor.SetInputEditable(false);
                _codeEditor.SetNoWrap(true);
                _codeEditor.Text = _element.text;
                _codeEditor.ShowLineHighlight(false);
                _codeEditor.Code.scrollPane.touchEffect = false;
                _codeEditor.ResizeToFit(freeHeight ? 0 : 2000, false);
                // Block height is the panel height minus one trailing line spacing, plus padding
                // above and below, plus offsetY twice. For example, a panel of 300 with spacing
                // 10, padding.y 24 and offsetY 0 gives 300 - 10 + 48 = 338.
                _root.height = _codeEditor.Panel.height - spacing + padding.y * 2 + offsetY * 2;
                _sourceCode.xy = padding + new Vector2(offsetX, offsetY);
                _block.visible = true;
            }
            else
            {
                var textFormat = _inline.textFormat;
                // When fix_color is true (the default), inlineColor is used; otherwise the
                // surrounding element's color is kept. The font is 4 smaller than the surrounding
                // text.
                var fixColor = element.GetBool("fix_color", true); //处理行内代码块的颜色
                textFormat.font = "Menlo-Bold.bcdb3716";
                textFormat.color = fixColor ? inlineColor : element.format.color;
                textFormat.size = element.format.size - 4;
                // Wrap width is the room left on the current line minus padding and gap on both
                // sides. For example, remaining 200 gives 200 - 4 - 8 = 188, and the first line is
                // indented by startOffset 2 + 4 = 6.
                _inline.maxWidth = (int)(_element.remaining - inlinePadding.x * 2 - inlineGap.x * 2);
                _inline.textField.startOffset = inlinePadding.x + inlineGap.x;
                _inline.richTextField.textField.maxWidth = _inline.maxWidth;
                _inline.textFormat = textFormat;
                _inline.richTextField.htmlText = CodeEditorFGUI.SyntaxHighlightContent(_lexer, _element.text);
                _inline.visible = true;
                // Width adds padding and gap on both sides again: a textWidth of 100 gives 112.
                _inline.width = _inline.textWidth + inlinePadding.x * 2 + inlineGap.x * 2;
                _inline.height = _inline.textHeight;
                _root.width = _inline.width;
                _root.height = _inline.height;
                // For wrapped code, the element's baseline is taken from the first line so it
                // lines up with the text before it.
                _multiline = _inline.textField.lines.Count > 1;
                if (_multiline)
                {
                    var lineInfo = _inline.textField.lines[0];
                    element.SetBaseline(lineInfo.y + lineInfo.baseline);
                }
                UpdateInlineBackground();
            }
        }
        /// <summary>
        /// After Dispose the root is null, so the instance cannot be shown again.
        /// </summary>
        public void Dispose()
        {
            _codeEditor?.Dispose();
            _codeEditor = null;
            _root?.Dispose();
            _root = null;
        }

        /// <summary>
        /// Detaches the instance from its owner and element but keeps the built views for the next
        /// Create.
        /// </summary>
        public void Release()
        {
            _inline.textField.startOffset = 0;
            _owner = null;
            _element = null;
        }

        public void Remove()
        {
            // Removes the root only when it is attached to a parent.
            if (_root.displayObject.parent != null) _owner.RemoveChild(_root.displayObject);
        }

        public void SetPosition(float x, float y)
        {
            // Wrapped inline code starts at the row's left edge; its first line is pushed right by
            // startOffset instead.
            if (!_isBlock && _multiline) x = 0;
            _root.SetXY(x, y);
        }

        public NewlineOutput ProcessNewLines(NewlineContext context)
        {
            // Only wrapped inline code takes part in newline processing; every other case returns
            // null.
            if (_isBlock) return null;
            if (!_multiline) return null;
            if (_inline.textField.lines.Count <= 1) return null;

            // Lays the text out again at the owner's full row width. The first line starts at the
            // current x offset plus padding and gap, so it continues right after the preceding
            // text.
            _inline.maxWidth = (int)(context.rectWidth - inlinePadding.x * 2 - inlineGap.x * 2);
            _inline.richTextField.textField.maxWidth = _inline.maxWidth;
            _inline.textField.EnableCharPositionSupport();
            _inline.textField.startOffset = context.offset.x + inlinePadding.x + inlineGap.x;
            _inline.textField.ForceRedraw();
            _inline.width = _inline.textWidth + inlinePadding.x * 2 + inlineGap.x * 2;
            _inline.height = _inline.textHeight;
            _root.width = _inline.width;
            _root.height = _inline.height;

            var lines = _inline.textField.lines;
            var lastLine = lines[lines.Count - 1];

            // Following text resumes after the end of the last line plus padding and gap. For
            // example, a last line at x 0 with width 80 gives 86. The y offset is the context's y
            // plus the last line's y, less 2.
            var offsetX = lastLine.x + lastLine.width + inlinePadding.x + inlineGap.x; //字符串尾巴的末尾 + pdding + 间距
            var offsetY = context.offset.y + lastLine.y - 2;
            UpdateInlineBackground();
            return new NewlineOutput { newOffsetX = offsetX, newOffsetY = offsetY };
        }

        public void Recreate(RichTextField owner, HtmlElement element)
        {
            // Block code keeps its layout; only inline code is rebuilt.
            if (block)
            {
                return;
            }
            Release();
            Create(owner, element);
        }

        private void UpdateInlineBackground()
        {
            // Old backgrounds are disposed first so repeated layouts do not stack graphs.
            foreach (var bg in _inlineBackgrounds)
            {
                bg.Dispose();
            }
            _inlineBackgrounds.Clear();

            var rects = new List<Rect>();
            if (_inline.textField.lines.Count > 0)
            {
                var lastline = _inline.textField.lines[_inline.textField.lines.Count - 1];
                // On a single line the shape ends at startOffset plus the line width, because that
                // line starts at startOffset. On a wrapped text the last line starts at 0, so its
                // own width marks the end.
                var width = _inline.textField.lines.Count == 1 ? lastline.width + _inline.textField.startOffset : lastline.width;
                _inline.textField.GetLinesShape(0, _inline.textField.startOffset, _inline.textField.lines.Count - 1, width, false, rects);
            }
            for (int i = 0; i < rects.Count; i++)
            {
                var rect = rects[i];
                // Zero-area rectangles, such as empty lines, get no background.
                if (Mathf.Abs(rect.width * rect.height) > 0)
                {
                    // Each rectangle widens by inlinePadding on both sides. Lines after the first
                    // move down and shrink by the line spacing so stacked backgrounds do not
                    // touch.
                    rect.x -= inlinePadding.x;
                    rect.width += inlinePadding.x * 2;
                    if (i != 0)
                    {
                        rect.y += _inline.textFormat.lineSpacing;
                        rect.height -= _inline.textFormat.lineSpacing;
                    }
                    var graph = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                    graph.SetSize(rect.width, rect.height);
                    graph.xy = rect.position;
                    graph.shape.DrawRoundRect(0, inlineBgColor, inlineBgColor, corners[0], corners[1], corners[2], corners[3]);
                    // The graph is inserted before the inline field in its parent's child order,
                    // so it draws beneath the text. The index is clamped at 0.
                    var index = _inline.displayObject.parent.GetChildIndex(_inline.displayObject);
                    _inline.displayObject.parent.AddChildAt(graph.displayObject, Mathf.Max(0, index - 1));
                    _inlineBackgrounds.Add(graph);
                }
            }
        }
    }
}
