// Stand-in for FairyGUI's HtmlParser (the UI library is not here): reads HTML into elements, runs
// of text with their format and entities (images, inputs, links...). Subclasses handle more tags
// through ProcessTag and see every run of text through AppendText.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI.Utils
{
    /// <summary>Parses HTML into HtmlElements.</summary>
    public class HtmlParser
    {
        /// <summary>The format of the text being read.</summary>
        public class TextFormat2 : TextFormat
        {
            public bool colorChanged;
        }

        public static HtmlParser inst = new HtmlParser();

        protected List<TextFormat2> _textFormatStack = new List<TextFormat2>();
        protected int _textFormatStackTop;
        protected TextFormat2 _format = new TextFormat2();
        protected List<HtmlElement> _elements;
        protected HtmlParseOptions _defaultOptions = new HtmlParseOptions();
        protected HtmlParseOptions _parseOptions;
        protected TextFormat _defaultFormat;
        protected int _skipText;
        protected bool _ignoreWhiteSpace;
        protected bool _skipNextCR;

        /// <summary>Reads the source into elements (appended to the list).</summary>
        public virtual void Parse(string aSource, TextFormat defaultFormat, List<HtmlElement> elements, HtmlParseOptions parseOptions)
        {
            _parseOptions = parseOptions ?? _defaultOptions;
            _elements = elements;
            _defaultFormat = defaultFormat ?? new TextFormat();
            _textFormatStackTop = 0;
            _format.CopyFrom(_defaultFormat);
            _format.colorChanged = false;
            _skipText = 0;
            _skipNextCR = false;
            _ignoreWhiteSpace = _parseOptions.ignoreWhiteSpace;
            List<string> careTags = _parseOptions.careTags;
            string text;

            XMLIterator.Begin(aSource ?? string.Empty, _parseOptions.lowerCaseName);
            while (XMLIterator.NextTag())
            {
                if (_skipText == 0)
                {
                    text = ReadText();
                    if (text.Length > 0)
                    {
                        if (_skipNextCR && text[0] == '\n')
                        {
                            text = text.Substring(1);
                        }

                        if (text.Length > 0)
                        {
                            AppendText(text);
                        }
                    }
                }

                _skipNextCR = false;
                string tag = XMLIterator.tagName;
                XMLTagType tagType = XMLIterator.tagType;
                if (tagType == XMLTagType.Comment || tagType == XMLTagType.Instruction)
                {
                    continue;
                }

                if (tagType == XMLTagType.CDATA)
                {
                    if (_skipText == 0)
                    {
                        string src = XMLIterator.GetTagSource();
                        AppendText(src.Length >= 12 ? src.Substring(9, src.Length - 12) : string.Empty);
                    }

                    continue;
                }

                if (careTags != null && !careTags.Contains(tag))
                {
                    if (_skipText == 0)
                    {
                        AppendText(XMLIterator.GetTagSource());
                    }

                    continue;
                }

                if (!ProcessTag(tag))
                {
                    DefaultTag(tag);
                }
            }

            if (_skipText == 0)
            {
                text = ReadText();
                if (text.Length > 0)
                {
                    if (_skipNextCR && text[0] == '\n')
                    {
                        text = text.Substring(1);
                    }

                    if (text.Length > 0)
                    {
                        AppendText(text);
                    }
                }
            }

            _elements = null;
        }

        private string ReadText()
        {
            if (_parseOptions.parseRawText)
            {
                return XMLUtils.DecodeString(XMLIterator.GetRawText());
            }

            string text = XMLIterator.GetText(false);
            if (_ignoreWhiteSpace)
            {
                text = System.Text.RegularExpressions.Regex.Replace(text, "\\s+", " ");
            }

            return text;
        }

        /// <summary>Handles a tag that the default parser does not know; true when handled.</summary>
        protected virtual bool ProcessTag(string tag)
        {
            return false;
        }

        private void DefaultTag(string tag)
        {
            bool start = XMLIterator.tagType == XMLTagType.Start;
            bool end = XMLIterator.tagType == XMLTagType.End;
            switch (tag)
            {
                case "b":
                case "strong":
                    StyleTag(start, end, f => f.bold = true);
                    break;
                case "i":
                case "em":
                    StyleTag(start, end, f => f.italic = true);
                    break;
                case "u":
                    StyleTag(start, end, f => f.underline = true);
                    break;
                case "strike":
                case "s":
                case "del":
                    StyleTag(start, end, f => f.strikethrough = true);
                    break;
                case "sub":
                case "sup":
                    // Sub and sup only push an unchanged format here, so their text looks normal;
                    // the real FairyGUI parser sets the format's special style to subscript or
                    // superscript.
                    StyleTag(start, end, f => { });
                    break;
                case "font":
                    if (start)
                    {
                        PushTextFormat();
                        string size = XMLIterator.GetAttribute("size");
                        if (!string.IsNullOrEmpty(size))
                        {
                            int v;
                            if (int.TryParse(size, out v))
                            {
                                _format.size = size[0] == '+' || size[0] == '-' ? _format.size + v : v;
                            }
                        }

                        string color = XMLIterator.GetAttribute("color");
                        if (!string.IsNullOrEmpty(color))
                        {
                            _format.color = ToolSet.ConvertFromHtmlColor(color);
                            _format.colorChanged = true;
                        }

                        string face = XMLIterator.GetAttribute("face");
                        if (!string.IsNullOrEmpty(face))
                        {
                            _format.font = face;
                        }
                    }
                    else if (end)
                    {
                        PopTextFormat();
                    }

                    break;
                case "br":
                    AppendText("\n");
                    break;
                case "img":
                    if (start || XMLIterator.tagType == XMLTagType.Void)
                    {
                        HtmlElement element = HtmlElement.GetElement(HtmlElementType.Image);
                        element.FetchAttributes();
                        element.name = element.GetString("name");
                        element.format.align = _format.align;
                        _elements.Add(element);
                    }

                    break;
                case "a":
                    if (start)
                    {
                        PushTextFormat();
                        _format.underline = _format.underline || _parseOptions.linkUnderline;
                        if (!_format.colorChanged && _parseOptions.linkColor.a != 0)
                        {
                            _format.color = _parseOptions.linkColor;
                        }

                        HtmlElement element = HtmlElement.GetElement(HtmlElementType.Link);
                        element.FetchAttributes();
                        element.name = element.GetString("name");
                        element.format.align = _format.align;
                        _elements.Add(element);
                    }
                    else if (end)
                    {
                        PopTextFormat();
                        _elements.Add(HtmlElement.GetElement(HtmlElementType.LinkEnd));
                    }

                    break;
                case "input":
                    {
                        HtmlElement element = HtmlElement.GetElement(HtmlElementType.Input);
                        element.FetchAttributes();
                        element.name = element.GetString("name");
                        element.format.CopyFrom(_format);
                        _elements.Add(element);
                    }

                    break;
                case "select":
                    if (start || XMLIterator.tagType == XMLTagType.Void)
                    {
                        HtmlElement element = HtmlElement.GetElement(HtmlElementType.Select);
                        element.FetchAttributes();
                        element.name = element.GetString("name");
                        element.format.CopyFrom(_format);
                        _elements.Add(element);
                        if (start)
                        {
                            // The option tags are skipped as text here and never collected; the
                            // real FairyGUI parser reads each option's value and text into the
                            // element's items and values.
                            _skipText++;
                        }
                    }
                    else if (end)
                    {
                        _skipText--;
                    }

                    break;
                case "p":
                case "ui":
                case "div":
                case "li":
                    if (start)
                    {
                        if (!IsNewLine())
                        {
                            AppendText("\n");
                        }

                        if (tag == "p")
                        {
                            PushTextFormat();
                            string align = XMLIterator.GetAttribute("align");
                            if (align == "center")
                            {
                                _format.align = AlignType.Center;
                            }
                            else if (align == "right")
                            {
                                _format.align = AlignType.Right;
                            }
                        }
                    }
                    else if (end)
                    {
                        AppendText("\n");
                        _skipNextCR = true;
                        if (tag == "p")
                        {
                            PopTextFormat();
                        }
                    }

                    break;
                case "center":
                    if (start)
                    {
                        PushTextFormat();
                        _format.align = AlignType.Center;
                    }
                    else if (end)
                    {
                        PopTextFormat();
                    }

                    break;
                case "html":
                case "body":
                    _ignoreWhiteSpace = true;
                    break;
                case "head":
                case "style":
                case "script":
                case "form":
                    if (start)
                    {
                        _skipText++;
                    }
                    else if (end)
                    {
                        _skipText--;
                    }

                    break;
                case "object":
                    if (start || XMLIterator.tagType == XMLTagType.Void)
                    {
                        HtmlElement element = HtmlElement.GetElement(HtmlElementType.Object);
                        element.FetchAttributes();
                        element.name = element.GetString("name");
                        _elements.Add(element);
                    }

                    break;
            }
        }

        private void StyleTag(bool start, bool end, System.Action<TextFormat2> apply)
        {
            if (start)
            {
                PushTextFormat();
                apply(_format);
            }
            else if (end)
            {
                PopTextFormat();
            }
        }

        protected void PushTextFormat()
        {
            TextFormat2 tf;
            if (_textFormatStack.Count <= _textFormatStackTop)
            {
                tf = new TextFormat2();
                _textFormatStack.Add(tf);
            }
            else
            {
                tf = _textFormatStack[_textFormatStackTop];
            }

            tf.CopyFrom(_format);
            tf.colorChanged = _format.colorChanged;
            _textFormatStackTop++;
        }

        protected void PopTextFormat()
        {
            if (_textFormatStackTop > 0)
            {
                TextFormat2 tf = _textFormatStack[_textFormatStackTop - 1];
                _format.CopyFrom(tf);
                _format.colorChanged = tf.colorChanged;
                _textFormatStackTop--;
            }
        }

        /// <summary>True when the text so far ends a line (or there is none).</summary>
        protected bool IsNewLine()
        {
            if (_elements.Count > 0)
            {
                HtmlElement element = _elements[_elements.Count - 1];
                if (element != null && element.text != null)
                {
                    return element.text.EndsWith("\n");
                }

                return false;
            }

            return true;
        }

        /// <summary>Adds a run of text: to the last text element when its format is the same, else as a new one.</summary>
        protected virtual void AppendText(string text)
        {
            HtmlElement element = _elements.Count > 0 ? _elements[_elements.Count - 1] : null;
            if (element != null && element.type == HtmlElementType.Text && element.format.EqualStyle(_format))
            {
                element.text += text;
                return;
            }

            element = HtmlElement.GetElement(HtmlElementType.Text);
            element.text = text;
            element.format.CopyFrom(_format);
            _elements.Add(element);
        }
    }
}
