// Stand-in for FairyGUI's TextField display node (the UI library is not here): holds the text and
// lays it out in lines with fixed-width glyphs (half the font size for narrow characters, the full
// size for wide ones), so that callers can ask for lines and character positions.
using System;
using System.Collections.Generic;
using FairyGUI.Utils;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The display node of a text: its text, format, lines and character positions.</summary>
    public class TextField : DisplayObject
    {
        /// <summary>One laid-out line.</summary>
        public class LineInfo
        {
            public float x;
            public float width;
            public float height;
            public float textHeight;
            public float baseline;
            public int charIndex;
            public int charCount;
            public float y;
            public float y2;
        }

        /// <summary>Where one character sits.</summary>
        public struct CharPosition
        {
            public int charIndex;
            public short lineIndex;
            public float offsetX;
            public float width;
            public short imgIndex;
        }

        private string _text = string.Empty;
        private TextFormat _textFormat = new TextFormat();
        private readonly List<LineInfo> _lines = new List<LineInfo>();
        private readonly List<CharPosition> _charPositions = new List<CharPosition>();
        /// <summary>
        /// EnableCharPositionSupport sets this flag, but nothing reads it. This stub fills
        /// charPositions on every layout. FairyGUI's TextField keeps character positions only after
        /// support is enabled.
        /// </summary>
        private bool _charPositionSupport;

        public AlignType align;
        public VertAlignType verticalAlign;
        public bool singleLine;
        public bool wordWrap;
        public int maxWidth;
        public AutoSizeType autoSize;
        public bool html;
        public float startOffset;
        public bool keepLastlineHeight = true;
        public bool useDLineChars;
        public int startRenderLine;
        public int renderLines;
        public BaseFont font = new BaseFont();
        public List<HtmlElement> htmlElements = new List<HtmlElement>();

        /// <summary>Raised after the text was laid out again.</summary>
        public event Action OnLinesChanged;

        public string text
        {
            get { return _text; }
            set
            {
                _text = value ?? string.Empty;
                Layout();
            }
        }

        /// <summary>The text as laid out (the same text here).</summary>
        public string parsedText
        {
            get { return _text; }
        }

        public TextFormat textFormat
        {
            get { return _textFormat; }
            set
            {
                _textFormat = value ?? new TextFormat();
                Layout();
            }
        }

        public float textWidth { get; private set; }

        public float textHeight { get; private set; }

        public List<LineInfo> lines
        {
            get { return _lines; }
        }

        public List<CharPosition> charPositions
        {
            get { return _charPositions; }
        }

        public void EnableCharPositionSupport()
        {
            _charPositionSupport = true;
            if (_charPositions.Count == 0)
            {
                // The text's lines and positions are there from now on, even before its first change.
                Layout();
            }
        }

        public void ApplyFormat()
        {
            Layout();
        }

        public void Redraw()
        {
            Layout();
        }

        public void ForceRedraw()
        {
            Layout();
        }

        public void UpdateElements()
        {
        }

        /// <summary>The width that one character takes.</summary>
        internal float CharWidth(char c)
        {
            float size = _textFormat.size;
            return (c < 0x2E80 ? size * 0.5f : size) + _textFormat.letterSpacing;
        }

        /// <summary>Rectangles covering the text from (line1, x1) to (line2, x2).</summary>
        public void GetLinesShape(int startLine, float startCharX, int endLine, float endCharX, bool clipped, List<Rect> resultRects)
        {
            for (int i = startLine; i <= endLine && i < _lines.Count; i++)
            {
                LineInfo line = _lines[i];
                float x1 = i == startLine ? startCharX : 0;
                float x2 = i == endLine ? endCharX : line.width;
                resultRects.Add(new Rect(x1, line.y, Math.Max(0, x2 - x1), line.height));
            }
        }

        /// <summary>Breaks the text into lines (at new lines, and at maxWidth when wrapping).</summary>
        private void Layout()
        {
            _lines.Clear();
            _charPositions.Clear();
            float lineHeight = _textFormat.size;
            float gap = _textFormat.lineSpacing;
            float wrapWidth = wordWrap && !singleLine ? (maxWidth > 0 ? maxWidth : (gOwner != null ? gOwner.width : 0)) : 0;
            LineInfo line = NewLine(0, 0, lineHeight);
            float x = startOffset;
            float maxW = 0;
            for (int i = 0; i < _text.Length; i++)
            {
                char c = _text[i];
                if (c == '\n' && !singleLine)
                {
                    AddChar(i, x, 0);
                    line.charCount++;
                    line.width = x;
                    maxW = Math.Max(maxW, x);
                    line = NewLine(i + 1, line.y + lineHeight + gap, lineHeight);
                    x = 0;
                    continue;
                }

                float w = CharWidth(c);
                if (wrapWidth > 0 && x + w > wrapWidth && line.charCount > 0)
                {
                    line.width = x;
                    maxW = Math.Max(maxW, x);
                    line = NewLine(i, line.y + lineHeight + gap, lineHeight);
                    x = 0;
                }

                AddChar(i, x, w);
                line.charCount++;
                x += w;
            }

            line.width = x;
            maxW = Math.Max(maxW, x);
            AddChar(_text.Length, x, 0);
            textWidth = maxW;
            textHeight = line.y + lineHeight;
            if (gOwner != null && (autoSize == AutoSizeType.Both || autoSize == AutoSizeType.Height))
            {
                gOwner.SetSize(autoSize == AutoSizeType.Both ? textWidth + 4 : gOwner.width, textHeight + 4);
            }

            if (OnLinesChanged != null)
            {
                OnLinesChanged();
            }
        }

        private LineInfo NewLine(int charIndex, float y, float lineHeight)
        {
            LineInfo line = new LineInfo();
            line.charIndex = charIndex;
            line.y = y;
            line.height = lineHeight;
            line.textHeight = lineHeight;
            line.baseline = lineHeight * 0.8f;
            line.y2 = y;
            _lines.Add(line);
            return line;
        }

        private void AddChar(int index, float x, float w)
        {
            CharPosition cp = new CharPosition();
            cp.charIndex = index;
            cp.lineIndex = (short)(_lines.Count - 1);
            cp.offsetX = x;
            cp.width = w;
            cp.imgIndex = 0;
            _charPositions.Add(cp);
        }
    }
}
