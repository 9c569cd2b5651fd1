/*
 * Runs an in-game code editor on FairyGUI, where a transparent GTextInput takes typing and caret
 * input while a GRichTextField underneath shows the same text wrapped in lexer-produced color
 * tags; in text-only mode the rich field becomes the only visible, touchable text. The constructor
 * hooks LateUpdate into Stage.inst.afterUpdate, so Dispose must be called to unhook it. Each
 * LateUpdate compares the active field's text with a cache, and on a change or a pending
 * delayedRefresh it re-highlights, regroups wrapped visual lines into logical lines (lineDatas),
 * refills the line-number and indent-guide lists and moves the current-line bar. Requests queued
 * through AddHighlight are turned into rectangles for the HighlightsLayer at the end of that same
 * pass, after lineDatas is current. Vertical scrolling of the code pane is copied into the
 * line-number and indent lists, which do not scroll on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using FairyGUI.Utils;
using InGameCodeEditor.Lexer;
using UnityEngine;

namespace InGameCodeEditor
{
    public class CodeEditorFGUI
    {
        /// <summary>
        /// One logical line, meaning text up to a '\n', which can cover several wrapped visual
        /// lines; y and height span all of them, charIndex and charCount index into the active
        /// field's parsedText, and line is the 1-based number shown in the gutter, so
        /// lineDatas[line - 1] is the entry itself.
        /// </summary>
        class LineData
        {
            public int line;
            public float y;
            public float height;
            public int charIndex;
            public int charCount;
        }

        public const string TAG = "[CodeEditorFGUI]";

        /// <summary>
        /// Edit-mode input field; its glyphs are drawn at alpha 0, so what the user sees is the
        /// highlighted rich text below while this field still owns the caret and keystrokes.
        /// </summary>
        GTextInput inputField;
        /// <summary>
        /// Receives the colorized markup; its HTML parser is given the same careTags list as the
        /// lexer so both treat the same tag names specially.
        /// </summary>
        GRichTextField inputHighlightText;
        GGraph background;
        GGraph lineHighlight;
        GGraph lineNumberBackground;
        GObject bottomGap;
        GList lineNumberList;
        GComponent code;
        GComponent panel;
        /// <summary>
        /// Wrapper retargeted by SetTextOnly to whichever field is active; used here to hit-test a
        /// pointer position into a character index.
        /// </summary>
        OptimizedTextField optimizedText;
        /// <summary>
        /// Last text seen by LateUpdate; a mismatch marks both the highlight and the line layout
        /// for rebuilding.
        /// </summary>
        string cachedText;
        bool isTextOnly;
        public HighlightsLayer highlights;
        GList indentList;
        /// <summary>
        /// The indent list's x at creation, used as the base from which horizontal scrolling of the
        /// code pane is subtracted.
        /// </summary>
        float indentListOffsetX;
        /// <summary>
        /// Character index whose logical line gets the current-line bar; set from the caret, from a
        /// pointer hit-test in text-only mode, or from a clicked line number.
        /// </summary>
        int currentCharIndex;
        /// <summary>
        /// Index into lineDatas of the highlighted line, or -1 when none was found; mirrored into
        /// lineNumberList.selectedIndex.
        /// </summary>
        int currentLineIndex;

        /// <summary>
        /// Setting reapplies the colors at once; a null theme leaves the current colors as they are
        /// because ApplyTheme returns early.
        /// </summary>
        public CodeEditorTheme EditorTheme
        {
            set
            {
                editorTheme = value;
                ApplyTheme();
            }
            get => this.editorTheme;
        }

        public GComponent Code => code;
        public GComponent Panel => panel;
        public GList LineNumberList => lineNumberList;

        /// <summary>
        /// Setting swaps the lexer's delimiters and matchers (both null for a null theme) but does
        /// not re-highlight existing text; that happens on the next text change or on
        /// Refresh(true).
        /// </summary>
        public CodeLanguageTheme LanguageTheme
        {
            get => this.languageTheme;
            set
            {
                this.languageTheme = value;
                this.ApplyLanguage();
            }
        }

        public string Text
        {
            set { InternalText = value; }
            get => InternalText;
        }

        /// <summary>
        /// Updates the size in both fields and only schedules the refresh instead of running it.
        /// </summary>
        public int CodeFontSize
        {
            get => codeFontSize;
            set
            {
                codeFontSize = value;
                if (inputField != null)
                {
                    TextFormat textFormat = inputField.textFormat;
                    textFormat.size = value;
                    inputField.textFormat = textFormat;
                }

                if (inputHighlightText != null)
                {
                    TextFormat textFormat = inputHighlightText.textFormat;
                    textFormat.size = value;
                    inputHighlightText.textFormat = textFormat;
                }

                // For an empty editor, assigning a non-empty value and then the empty string makes
                // both fields take a text assignment under the new size even though the visible
                // value stays empty; lineDirty forces the gutter rebuild.
                if (string.IsNullOrEmpty(InternalText))
                {
                    InternalText = "string";
                    InternalText = string.Empty;
                    lineDirty = true;
                }

                this.delayedRefresh = true;
            }
        }

        /// <summary>
        /// Read only when a line-number item is filled: true selects index 0 of its "locked"
        /// controller, false index 1, so existing items change only when the list is refilled.
        /// </summary>
        public bool showLock
        {
            set => _showLock = value;
            get => _showLock;
        }

        /// <summary>
        /// Writes both fields directly, so the rich field shows plain text until the next
        /// LateUpdate replaces it with highlighted markup. Before inputField exists the setter does
        /// nothing and the getter returns empty. Only a non-empty value schedules a refresh;
        /// clearing relies on LateUpdate noticing the text change.
        /// </summary>
        string InternalText
        {
            get { return inputField != null ? inputField.text : string.Empty; }
            set
            {
                if (inputField == null)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(value))
                {
                    this.inputField.text = value;
                    this.inputHighlightText.text = value;
                    this.delayedRefresh = true;
                }
                else
                {
                    this.inputField.text = string.Empty;
                    this.inputHighlightText.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// All layout queries (lines, charPositions, parsedText, width) go through this, so in
        /// text-only mode they describe the rich field and otherwise the input field; null only
        /// while the chosen field is unset.
        /// </summary>
        public TextField activeTextField
        {
            get
            {
                if (isTextOnly)
                {
                    return inputHighlightText != null ? inputHighlightText.textField : null;
                }

                return inputField != null ? inputField.textField : null;
            }
        }

        /// <summary>
        /// Owned per instance; its matchers come from ApplyLanguage.
        /// </summary>
        InputStringLexer lexer = new InputStringLexer();

        /// <summary>
        /// Visual line count recorded after the last gutter rebuild.
        /// </summary>
        int lineCount = 0;
        /// <summary>
        /// Caret position state filled by UpdateCurrentLineColumnIndent; currentLine is the 1-based
        /// visual line of the caret.
        /// </summary>
        int currentLine = 0;
        int currentColumn = 0;
        /// <summary>
        /// Net count of indent-increase minus indent-decrease characters before the caret, never
        /// below zero.
        /// </summary>
        int currentIndent = 0;
        /// <summary>
        /// Last non-empty parsed text that was highlighted, letting an unforced refresh skip
        /// re-lexing unchanged text.
        /// </summary>
        string lastText = null;
        /// <summary>
        /// Consumed by LateUpdate, so many changes within one frame lead to a single Refresh(true).
        /// </summary>
        bool delayedRefresh = false;
        CodeEditorTheme editorTheme = DefaultConfigs.EditorTheme;
        CodeLanguageTheme languageTheme = DefaultConfigs.LanguageTheme;
        int codeFontSize = 24;
        bool _showLock = true;
        List<HighlightData> highlightDatas = new List<HighlightData>();
        List<IndentItem> indents = new List<IndentItem>();
        /// <summary>
        /// When true, UpdateCurrentLineNumbers rebuilds lineDatas, indents and both lists; cleared
        /// at the end of that rebuild.
        /// </summary>
        bool lineDirty = false;
        List<LineData> lineDatas = new List<LineData>();

        /// <summary>
        /// Expects the panel to hold "code", "bg", "lineList" and "indentList", and the code
        /// component to hold "inputText", "txtHighlight" and "imageLineHighlight"; "lineBg" may be
        /// absent, and "bottomGap" is null-checked wherever it is used.
        /// </summary>
        public CodeEditorFGUI(GComponent panel)
        {
            Stage.inst.afterUpdate += LateUpdate;
            // Both assignments change static lexer settings, so they apply to every editor
            // instance and every other user of those lexers.
            MatchLexer.FGUIHtmlColor = true;
            InputStringLexer.careTags = careTags;
            this.panel = panel;
            code = panel.GetChild("code").asCom;
            highlights = new HighlightsLayer(new Vector2(7f, 1f));
            code.AddChild(highlights.root);
            // Drag-to-scroll by touch is turned on only on mobile platforms.
            code.scrollPane.touchEffect = Application.isMobilePlatform;

            bottomGap = code.GetChild("bottomGap");

            inputField = code.GetChild("inputText").asTextInput;
            inputField.hideInput = true;
            inputField.inputTextField.supportCaretOnNotEditable = true;
            inputField.inputTextField.keepCaretAtLast = true;
            // Remove before Add keeps a single handler even if the same child is wired more than
            // once.
            inputField.onClick.Remove(OnInputFieldClicked);
            inputField.onClick.Add(OnInputFieldClicked);

            inputHighlightText = code.GetChild("txtHighlight").asRichTextField;
            inputHighlightText.onClick.Remove(OnHighlightInputFieldClicked);
            inputHighlightText.onClick.Add(OnHighlightInputFieldClicked);
            lineHighlight = code.GetChild("imageLineHighlight").asGraph;
            background = panel.GetChild("bg").asGraph;
#pragma warning disable 0618
            // The obsolete-member warning is suppressed around these parse options; the careTags
            // list here is the same one given to InputStringLexer above.
            inputHighlightText.richTextField.htmlParseOptions.parseRawText = true;
            inputHighlightText.richTextField.htmlParseOptions.lowerCaseName = false;
            inputHighlightText.richTextField.htmlParseOptions.careTags = careTags;
#pragma warning restore 0618

            lineNumberBackground = panel.GetChild("lineBg")?.asGraph;
            lineNumberList = panel.GetChild("lineList").asList;
            // Items are placed by hand in OnFillLineNumber, and wheel scrolling is off because
            // OnCodeScroll drives this list's position from the code pane.
            lineNumberList.itemRenderer = OnFillLineNumber;
            lineNumberList.onClickItem.Remove(OnClickLineNumber);
            lineNumberList.onClickItem.Add(OnClickLineNumber);
            lineNumberList.disableAutoLayout = true;
            lineNumberList.scrollPane.mouseWheelEnabled = false;
            lineNumberList.scrollPane.snapToItem = false;
            lineNumberList.scrollItemToViewOnClick = false;

            code.onTouchBegin.Remove(OnTouchCode);
            code.onTouchBegin.Add(OnTouchCode);

            code.scrollPane.onScroll.Remove(OnCodeScroll);
            code.scrollPane.onScroll.Add(OnCodeScroll);

            // Pushes the default size of 24 into both text formats before any text is shown.
            CodeFontSize = codeFontSize;

            optimizedText = new OptimizedTextField(code, inputField, (l, c) =>
            {
                if (isTextOnly)
                {
                    return;
                }
            });
            // The indent list must exist before SetTextOnly and any scroll callback, and
            // SetTextOnly needs optimizedText already built because it retargets it.
            OnIndentCreate();
            SetTextOnly(false);

            ApplyTheme();
            ApplyLanguage();
        }

        /// <summary>
        /// Afterward LateUpdate no longer runs; the line handlers are removed from both fields
        /// whatever the current mode, and queued indent data is dropped.
        /// </summary>
        public void Dispose()
        {
            OnIndentRemove();
            Stage.inst.afterUpdate -= LateUpdate;
            highlights.Dispose();
            inputField.textField.OnLinesChanged -= HandleLinesChanged;
            inputHighlightText.textField.OnLinesChanged -= HandleLinesChanged;
        }

        /// <summary>
        /// The wheel is tied to editability, so a read-only input also stops taking wheel events.
        /// </summary>
        public void SetInputEditable(bool editable)
        {
            inputField.editable = editable;
            inputField.mouseWheelEnabled = editable;
        }

        /// <summary>
        /// Ignored in text-only mode. Both lets the fields grow sideways with the longest line;
        /// Height keeps the width fixed so text wraps. SetTextOnly(false) later resets only the
        /// input field back to Height.
        /// </summary>
        public void SetNoWrap(bool noWrap)
        {
            if (!isTextOnly)
            {
                if (noWrap)
                {
                    inputField.autoSize = AutoSizeType.Both;
                    inputHighlightText.autoSize = AutoSizeType.Both;
                }
                else
                {
                    inputField.autoSize = AutoSizeType.Height;
                    inputHighlightText.autoSize = AutoSizeType.Height;
                }
            }
        }

        /// <summary>
        /// Clears both texts and scrolls to the top, so callers set Text after switching modes.
        /// Only the active field stays subscribed to OnLinesChanged; the -= before each += keeps
        /// repeated calls from adding duplicates.
        /// </summary>
        public void SetTextOnly(bool textOnly = false)
        {
            isTextOnly = textOnly;
            code.scrollPane.ScrollTop();
            inputField.text = inputHighlightText.text = string.Empty;
            if (isTextOnly)
            {
                // In text-only mode the input is hidden with AutoSize None, and HandleLinesChanged
                // later sets its height to the rich text height.
                inputField.visible = false;
                inputField.autoSize = AutoSizeType.None;
                inputField.textField.OnLinesChanged -= HandleLinesChanged;
                inputHighlightText.touchable = true;
                inputHighlightText.textField.OnLinesChanged -= HandleLinesChanged;
                inputHighlightText.textField.OnLinesChanged += HandleLinesChanged;
                optimizedText.ChangeTarget(inputHighlightText);
            }
            else
            {
                inputField.visible = true;
                // Transparent input over the visible rich text: clicks and typing reach the input
                // while the colored copy shows through.
                inputField.textField.alpha = 0;
                inputField.autoSize = AutoSizeType.Height;
                inputField.textField.OnLinesChanged -= HandleLinesChanged;
                inputField.textField.OnLinesChanged += HandleLinesChanged;
                inputHighlightText.touchable = false;
                inputHighlightText.textField.OnLinesChanged -= HandleLinesChanged;
                optimizedText.ChangeTarget(inputField);
            }
        }

        /// <summary>
        /// Copies the code component's left, right and bottom margins into the line-number and
        /// indent lists along with the new top, so all three start their content at the same
        /// offset; the lists' own side margins are replaced.
        /// </summary>
        public void SetTopMargin(int margin)
        {
            this.code.margin = new Margin()
            {
                left = code.margin.left,
                right = code.margin.right,
                top = margin,
                bottom = code.margin.bottom
            };
            lineNumberList.margin = new Margin()
            {
                left = code.margin.left,
                right = code.margin.right,
                top = margin,
                bottom = code.margin.bottom
            };
            indentList.margin = new Margin()
            {
                left = code.margin.left,
                right = code.margin.right,
                top = margin,
                bottom = code.margin.bottom
            };
        }

        void OnTouchCode()
        {
            if (!isTextOnly)
            {
                inputField.RequestFocus();
            }
        }

        /// <summary>
        /// Keeps the gutter and the indent guides aligned with the code as it scrolls.
        /// </summary>
        void OnCodeScroll()
        {
            lineNumberList.scrollPane.posY = code.scrollPane.posY;
            indentList.scrollPane.posY = code.scrollPane.posY;
            UpdateIndentLayout();
        }

        /// <summary>
        /// Takes the caret index the input field reports after the click as the line to highlight.
        /// </summary>
        void OnInputFieldClicked()
        {
            this.currentCharIndex = inputField.caretPosition;
            this.UpdateCurrentLineHighlight();
        }

        /// <summary>
        /// The rich field has no caret of its own, so the pointer position is hit-tested into a
        /// character index instead.
        /// </summary>
        void OnHighlightInputFieldClicked(EventContext ctx)
        {
            currentCharIndex = optimizedText.GetCharPosition(ctx.inputEvent.position).charIndex;
            this.UpdateCurrentLineHighlight();
        }

        /// <summary>
        /// Called by the active field when its line layout changes; only schedules work for the
        /// next LateUpdate.
        /// </summary>
        void HandleLinesChanged()
        {
            this.lineDirty = true;
            this.delayedRefresh = true;
            if (isTextOnly)
            {
                inputField.height = inputHighlightText.textHeight;
            }
        }

        /// <summary>
        /// Both fields get the same font so glyph positions in the hidden input line up with the
        /// visible highlighted text.
        /// </summary>
        public void SetFont(string fontName)
        {
            var textFormat = inputField.textFormat;
            textFormat.font = fontName;
            inputField.textFormat = textFormat;

            textFormat = inputHighlightText.textFormat;
            textFormat.font = fontName;
            inputHighlightText.textFormat = textFormat;
        }

        /// <summary>
        /// The line bar, gutter backgrounds and indent items each extend by half the spacing above
        /// and below a line, and bottomGap is given a height of one spacing.
        /// </summary>
        public void SetLineSpacing(int spacing)
        {
            var textFormat = inputField.textFormat;
            textFormat.lineSpacing = spacing;
            inputField.textFormat = textFormat;

            textFormat = inputHighlightText.textFormat;
            textFormat.lineSpacing = spacing;
            inputHighlightText.textFormat = textFormat;

            if (bottomGap != null)
            {
                bottomGap.height = inputField.textFormat.lineSpacing;
            }
        }

        /// <summary>
        /// Order matters: change detection first, then the refresh that rebuilds lineDatas, then
        /// highlight flushing, which reads lineDatas.
        /// </summary>
        public void LateUpdate()
        {
            if (cachedText != this.activeTextField.text)
            {
                cachedText = this.activeTextField.text;
                this.delayedRefresh = true;
                lineDirty = true;
            }

            if (delayedRefresh)
            {
                delayedRefresh = false;
                this.Refresh(true);
            }

            RefreshHighlights();
        }

        /// <summary>
        /// 刷新显示。
        /// 如果改变了文字但不想立即刷新，应该调用Text属性，而不是设置inputField.text，否则导致GRichTextField没有更新文字，然后就显示不正常。
        /// </summary>
        public void Refresh(bool forceUpdate = false)
        {
            // Works from parsedText, the field's text after its own markup parsing, rather than
            // the raw text property.
            DisplayedContentChanged(activeTextField.parsedText, forceUpdate);
        }

        /// <summary>
        /// Height is the bottom of bottomGap when present, otherwise the text field height;
        /// maxHeight of zero or less means no cap. Example: bottomGap at y 480 with height 20 gives
        /// 500, which maxHeight 300 cuts to 300.
        /// </summary>
        public void ResizeToFit(int maxHeight = 0, bool resizeWidth = false)
        {
            float height = 0f;

            if (bottomGap != null)
            {
                height = bottomGap.y + bottomGap.height;
            }
            else
            {
                height = activeTextField.height;
            }

            if (maxHeight > 0)
            {
                Panel.height = height > maxHeight ? maxHeight : height;
            }
            else
            {
                Panel.height = height;
            }

            if (resizeWidth)
            {
                Panel.width = Code.x + inputField.x + activeTextField.width;
            }
        }

        public void ShowLineHighlight(bool show)
        {
            lineHighlight.visible = show;
        }

        /// <summary>
        /// Empty text clears the rich field without updating lastText. Line data is rebuilt before
        /// the current-line bar is placed, because the bar looks up its line in lineDatas.
        /// </summary>
        void DisplayedContentChanged(string newText, bool forceUpdate)
        {
            UpdateCurrentLineColumnIndent();

            if (forceUpdate || lastText != newText)
            {
                if (string.IsNullOrEmpty(newText))
                {
                    inputHighlightText.text = string.Empty;
                }
                else
                {
                    inputHighlightText.text = SyntaxHighlightContent(newText);
                    lastText = newText;
                }
            }

            this.UpdateCurrentLineNumbers();
            this.UpdateCurrentLineHighlight();
        }

        /// <summary>
        /// Shared by all instances; its length is reset at the start of each static highlight call,
        /// so one call's result is taken with ToString before the next call begins.
        /// </summary>
        static System.Text.StringBuilder highlightedBuilder = new System.Text.StringBuilder(4096);

        /// <summary>
        /// Public and static, so changing it affects the lexer and every editor's rich-text parser
        /// at once.
        /// </summary>
        static public List<string> careTags = new List<string>
        {
            "b", "i", "u", "strike", "sub", "sup", "font", "br", "img", "a", "input", "select", "p", "ui", "div", "li",
            "html", "body", "head", "style", "script", "form"
        };

        /// <summary>
        /// Does nothing in text-only mode or when the caret lies outside the input field's
        /// charPositions, leaving the previous values in place.
        /// </summary>
        void UpdateCurrentLineColumnIndent()
        {
            if (isTextOnly)
            {
                return;
            }

            var index = this.inputField.caretPosition;
            var positions = this.inputField.inputTextField.textField.charPositions;
            if (index < 0 || index >= positions.Count)
            {
                return;
            }

            this.currentLine = this.inputField.inputTextField.textField.charPositions[this.inputField.caretPosition]
                .lineIndex + 1;
            int startCharIndex = 0;
            for (var i = 0; i < this.currentLine; ++i)
                startCharIndex += this.inputField.inputTextField.textField.lines[i].charCount;
            this.currentColumn = this.inputField.caretPosition - startCharIndex;

            this.currentIndent = 0;
            // Counts over the raw text before the caret. Example with '{' and '}': text "{ { }"
            // before the caret gives 1 + 1 - 1 = 1; a surplus of closers is clamped to 0.
            if (this.languageTheme != null && this.languageTheme.autoIndent.allowAutoIndent)
            {
                for (int i = 0; i < this.inputField.caretPosition; ++i)
                {
                    if (i >= this.inputField.text.Length)
                    {
                        continue;
                    }

                    var c = this.inputField.text[i];
                    if (c == this.languageTheme.autoIndent.indentIncreaseCharacter)
                        this.currentIndent++;
                    if (c == this.languageTheme.autoIndent.indentDecreaseCharacter)
                        this.currentIndent--;
                }

                if (this.currentIndent < 0)
                    this.currentIndent = 0;
            }
        }

        /// <summary>
        /// Returns the text unchanged when no language is set or the editor theme turns
        /// highlighting off.
        /// </summary>
        public string SyntaxHighlightContent(string inputText)
        {
            if (languageTheme == null)
                return inputText;

            if (editorTheme != null && !editorTheme.allowSyntaxHighlighting)
                return inputText;

            return SyntaxHighlightContent(lexer, inputText);
        }

        /// <summary>
        /// Copies the text between matches as is and wraps each match's [startIndex, endIndex) in
        /// its htmlColor and the closing color string; prevIndex assumes the lexer yields matches
        /// in increasing, non-overlapping order. Example: "int x" with one match 0 to 3 becomes
        /// color + "int" + end + " x".
        /// </summary>
        public static string SyntaxHighlightContent(InputStringLexer lexer, string inputText)
        {
            // Set before reading ColorEndStr so the closing string matches the color format the
            // matches use.
            MatchLexer.FGUIHtmlColor = true;
            string colorEndStr = MatchLexer.ColorEndStr;
            int prevIndex = 0;
            highlightedBuilder.Length = 0;
            foreach (var matchMaterial in lexer.LexInputString(inputText))
            {
                for (int j = prevIndex; j < matchMaterial.startIndex; j++)
                    highlightedBuilder.Append(inputText[j]);

                highlightedBuilder.Append(matchMaterial.htmlColor);

                for (int j = matchMaterial.startIndex; j < matchMaterial.endIndex; j++)
                    highlightedBuilder.Append(inputText[j]);

                highlightedBuilder.Append(colorEndStr);

                prevIndex = matchMaterial.endIndex;
            }

            for (int j = prevIndex; j < inputText.Length; j++)
                highlightedBuilder.Append(inputText[j]);

            inputText = highlightedBuilder.ToString();
            return inputText;
        }

        /// <summary>
        /// Missing optional children, such as an absent "lineBg", are skipped inside ApplyColor.
        /// </summary>
        void ApplyTheme()
        {
            if (editorTheme == null)
            {
                return;
            }

            ApplyColor(inputField, editorTheme.textColor);
            ApplyColor(inputHighlightText, editorTheme.textColor);
            ApplyColor(background, editorTheme.backgroundColor);
            ApplyColor(lineHighlight, editorTheme.lineHighlightColor);
            ApplyColor(lineNumberBackground, editorTheme.backgroundColor);
        }

        void ApplyLanguage()
        {
            char[] delimiters = null;
            MatchLexer[] matchers = null;
            if (this.languageTheme != null)
            {
                delimiters = this.languageTheme.DelimiterSymbols;
                matchers = this.languageTheme.Matchers;
            }

            this.lexer.UseMatchers(delimiters, matchers);
        }

        void ApplyColor(GTextField target, Color color)
        {
            if (target == null)
            {
                return;
            }

            target.color = color;
        }

        void ApplyColor(GGraph target, Color color)
        {
            if (target == null)
            {
                return;
            }

            target.color = color;
        }

        /// <summary>
        /// Negative columns mean the whole line, from the first non-blank character to the end of
        /// the line including the last character's width.
        /// </summary>
        public void AddHighlight(int startLine, int endLine)
        {
            AddHighlight(startLine, endLine, -1, -1);
        }

        /// <summary>
        /// Lines are 0-based indices into lineDatas (logical lines) and columns are offsets from
        /// each line's first character. The request is only queued; the next LateUpdate converts it
        /// into rectangles once and then drops it.
        /// </summary>
        public void AddHighlight(int startLine, int endLine, int startColumn, int endColumn)
        {
            highlightDatas.Add(new HighlightData
            {
                startLine = startLine,
                endLine = endLine,
                startColumn = startColumn,
                endColumn = endColumn
            });
        }

        /// <summary>
        /// Normalizes the line order, then finds one horizontal span from minX to maxX across every
        /// line in the range, so a multi-line highlight becomes a block as wide as its widest line.
        /// Shapes are taken per visual line, merged into one rectangle for several logical lines,
        /// or kept one per wrapped row for a single line. Out-of-range lines log a warning and
        /// return an empty list.
        /// </summary>
        public List<Rect> BuildRects(HighlightData highlight)
        {
            var beginLine = highlight.startLine < highlight.endLine ? highlight.startLine : highlight.endLine;
            var lastLine = highlight.startLine < highlight.endLine ? highlight.endLine : highlight.startLine;
            var result = new List<Rect>();
            if (beginLine < 0 || beginLine >= lineDatas.Count)
            {
                Debug.LogWarning($"{TAG} BuildRects invalid beginLine={beginLine} lineDatas.Count={lineDatas.Count}");
                return result;
            }

            if (lastLine < 0 || lastLine >= lineDatas.Count)
            {
                Debug.LogWarning($"{TAG} BuildRects invalid lastLine={lastLine} lineDatas.Count={lineDatas.Count}");
                return result;
            }

            float minX = float.MaxValue, maxX = float.MinValue;
            var hasLeftGap = false;
            var hasRightGap = false;
            for (var i = beginLine; i <= lastLine; ++i)
            {
                var lineData = this.lineDatas[i];
                var leftCharIndex = 0;
                var rightCharIndex = 0;
                var rightEndColumn = false;
                if (highlight.startColumn < 0)
                {
                    leftCharIndex = SkipCharIndexIfNeeded(lineData);
                }
                else
                {
                    // Columns are clamped to the line's last character. Example: charIndex 10 with
                    // charCount 6 gives last 15, and startColumn 8 gives min(15, 18) = 15.
                    var last = lineData.charIndex + lineData.charCount - 1;
                    leftCharIndex = Math.Min(last, lineData.charIndex + highlight.startColumn);
                    if (beginLine == lastLine)
                    {
                        // For a single-line range, when the character before the start is not a
                        // space or newline, left padding is dropped so the box does not spill onto
                        // that neighbor.
                        if (leftCharIndex - 1 >= lineData.charIndex && leftCharIndex - 1 <= last)
                        {
                            var c = this.activeTextField.parsedText[leftCharIndex - 1];
                            if (c != ' ' && c != '\n')
                            {
                                hasLeftGap = true;
                            }
                        }
                    }
                }

                if (highlight.endColumn < 0)
                {
                    rightEndColumn = true;
                    // Without an end column the right edge is the last character's offset plus its
                    // width.
                    rightCharIndex = lineData.charIndex + lineData.charCount - 1;
                }
                else
                {
                    var last = lineData.charIndex + lineData.charCount - 1;
                    rightCharIndex = Math.Min(last, lineData.charIndex + highlight.endColumn);
                    if (beginLine == lastLine)
                    {
                        // Otherwise the right edge is the left offset of the character at
                        // endColumn, so endColumn itself is not covered, unless the range ends on
                        // the last character of the final line, where that character's width is
                        // added. Example: columns 2 to 5 in "abcdefg" span from c up to the start
                        // of f.
                        rightEndColumn = lastLine == this.lineDatas.Count - 1 && rightCharIndex == last;
                        if (!rightEndColumn)
                        {
                            var c = this.activeTextField.parsedText[rightCharIndex];
                            if (c != ' ' && c != '\n')
                            {
                                hasRightGap = true;
                            }
                        }
                    }
                }

                var leftCharPos = this.activeTextField.charPositions[leftCharIndex];
                minX = Math.Min(minX, leftCharPos.offsetX);
                var rightCharPos = this.activeTextField.charPositions[rightCharIndex];
                maxX = Math.Max(maxX, rightCharPos.offsetX + (rightEndColumn ? rightCharPos.width : 0));
            }

            var beginLineData = this.lineDatas[beginLine];
            var endLineData = this.lineDatas[lastLine];
            // The visual line indices for GetLinesShape come from the character positions, since
            // word wrap can make a logical line span several visual lines.
            var beginIndex = this.activeTextField.charPositions[beginLineData.charIndex].lineIndex;
            // Math.Max keeps the index at the line start when charCount is 0.
            var lastIndex = this.activeTextField.charPositions[Math.Max(endLineData.charIndex,
                endLineData.charIndex + endLineData.charCount - 1)].lineIndex;

            var rectList = new List<Rect>();
            for (var i = beginIndex; i <= lastIndex; ++i)
            {
                activeTextField.GetLinesShape(i, minX, i, maxX, true, rectList);
            }

            if (rectList.Count > 0)
            {
                if (beginLine != lastLine)
                {
                    Rect shape = rectList[0];
                    for (var i = 1; i < rectList.Count; ++i)
                    {
                        Rect rect = rectList[i];
                        shape = ToolSet.Union(ref shape, ref rect);
                    }

                    if (shape.size.sqrMagnitude > 0)
                    {
                        // Shapes come in text-field coordinates; adding the input field's position
                        // moves them into the code component where the highlight layer sits.
                        shape.position += inputField.xy;
                        result.Add(this.highlights.BuildRect(shape, paddingLeft: true, paddingRight: true));
                    }
                }
                else
                {
                    foreach (var shape in rectList)
                    {
                        if (shape.size.sqrMagnitude > 0)
                        {
                            var s = shape;
                            s.position += inputField.xy;
                            result.Add(this.highlights.BuildRect(s, paddingLeft: !hasLeftGap, paddingRight: !hasRightGap));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first character that is not a space or tab, or the line start for a blank
        /// line, so whole-line highlights begin at the code rather than the indentation.
        /// </summary>
        int SkipCharIndexIfNeeded(LineData lineData)
        {
            var txt = this.activeTextField.parsedText;
            for (var i = 0; i < lineData.charCount; ++i)
            {
                var charIndex = lineData.charIndex + i;
                if (charIndex >= 0 && charIndex < txt.Length)
                {
                    var c = txt[charIndex];
                    if (c != ' ' && c != '\t')
                    {
                        return charIndex;
                    }
                }
            }

            return lineData.charIndex;
        }

        /// <summary>
        /// Each queued request is converted against the current layout and then discarded.
        /// </summary>
        void RefreshHighlights()
        {
            foreach (var highlight in highlightDatas)
            {
                var bounds = BuildRects(highlight);
                foreach (var rect in bounds)
                {
                    this.highlights.AddHighlights(rect);
                }
            }

            highlightDatas.Clear();
        }

        /// <summary>
        /// Entries are keyed by 1-based line number; cnt and offsetX grow together, and
        /// BuildIndents always adds an x of 0 first, which the renderer skips.
        /// </summary>
        void AddIndent(int line, float offsetX)
        {
            IndentItem item = this.indents.Find(x => x.line == line);
            if (item == null)
            {
                item = new IndentItem()
                {
                    line = line,
                };
                this.indents.Add(item);
            }

            item.cnt++;
            item.offsetX.Add(offsetX);
        }

        void ClearIndents()
        {
            this.indents.Clear();
        }

        /// <summary>
        /// The indent list starts at the code pane's x, takes no touches, and has its items placed
        /// by hand in OnFillIndentItem.
        /// </summary>
        void OnIndentCreate()
        {
            indentList = panel.GetChild("indentList").asList;
            indentList.x = this.code.x;
            indentListOffsetX = indentList.x;
            indentList.itemRenderer = OnFillIndentItem;
            indentList.touchable = false;
            indentList.scrollPane.mouseWheelEnabled = false;
            indentList.disableAutoLayout = true;
        }

        void OnIndentRemove()
        {
            ClearIndents();
        }

        /// <summary>
        /// Subtracting horizontal scroll makes the guides move with the code. Example: base x 40
        /// with posX 100 puts the list at -60.
        /// </summary>
        void UpdateIndentLayout()
        {
            indentList.scrollPane.posY = code.scrollPane.posY;
            indentList.x = this.indentListOffsetX - code.scrollPane.posX;
        }

        /// <summary>
        /// The container is reused between fills: all its children are hidden first, and only those
        /// needed for this line are shown again. Guides start at entry 1 because entry 0 is the x
        /// of 0 marker, and each is a 1-pixel-wide rectangle as tall as the item.
        /// </summary>
        void OnFillIndentItem(int index, GObject obj)
        {
            var com = obj.asCom;
            GObject content = com.GetChild("indentContainer");
            if (content == null)
            {
                content = UIObjectFactory.NewObject(ObjectType.Component).asCom;
                content.name = "indentContainer";
                content.SetSize(com.width, com.height);
                com.AddChild(content);
                content.AddRelation(com, RelationType.Size);
            }

            var compContent = content.asCom;
            for (int i = 0; i < compContent.numChildren; i++)
            {
                var child = compContent.GetChildAt(i);
                child.visible = false;
            }

            // The extra item added by RefreshIndents sits under the last indented line with a
            // fixed height of 50 and draws no guides.
            if (index == indents.Count)
            {
                IndentItem item = indents[index - 1];
                com.y = lineDatas[item.line - 1].y - inputField.textFormat.lineSpacing * 0.5f +
                        lineDatas[item.line - 1].height + inputField.textFormat.lineSpacing;
                com.height = 50;
            }
            else
            {
                IndentItem item = indents[index];
                com.y = lineDatas[item.line - 1].y - inputField.textFormat.lineSpacing * 0.5f;
                com.height = lineDatas[item.line - 1].height + inputField.textFormat.lineSpacing;
                for (int i = 1; i < item.cnt; i++)
                {
                    var needCreate = i >= compContent.numChildren;
                    GGraph line = null;
                    if (needCreate)
                    {
                        line = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                        line.DrawRect(1, 1, 0, Color.black, new Color32(206, 217, 225, 255));
                        compContent.AddChild(line);
                    }
                    else
                    {
                        line = compContent.GetChildAt(i).asGraph;
                    }

                    line.visible = true;
                    line.x = item.offsetX[i];
                    line.height = obj.height;
                }
            }
        }

        /// <summary>
        /// One extra item beyond the indent entries, used as the trailing filler described in
        /// OnFillIndentItem.
        /// </summary>
        void RefreshIndents()
        {
            if (indents.Count > 0)
            {
                indentList.numItems = indents.Count + 1; // default item
            }
            else
            {
                indentList.numItems = 0;
            }
        }

        /// <summary>
        /// Each indent level's guide x is the rendered offset of the character where that level
        /// begins; an index outside charPositions falls back to 0.
        /// </summary>
        void BuildIndents(int lineNumber, string characters, TextField.LineInfo line)
        {
            var beginList = CalculateIndentLevel(characters);
            AddIndent(lineNumber, 0);
            for (var j = 0; j < beginList.Count; ++j)
            {
                var charIndex = line.charIndex + beginList[j].offset;
                float x = 0;
                if (charIndex >= 0 && charIndex < activeTextField.charPositions.Count)
                {
                    x = activeTextField.charPositions[charIndex].offsetX;
                }

                AddIndent(lineNumber, x);
            }
        }

        /// <summary>
        /// Scans only the leading whitespace and stops at the first other character. A space adds
        /// 1, and a tab jumps to the next multiple of 4; each time the count reaches 4 a level is
        /// recorded at the offset where it started. Examples: eight spaces give offsets 0 and 4,
        /// and "  \t" gives a single level at 0. The local list is unrelated to the indentList
        /// field.
        /// </summary>
        List<IndentPos> CalculateIndentLevel(string lineText)
        {
            List<IndentPos> indentList = new List<IndentPos>();
            int indentCount = 0;
            int pos = 0;
            for (int i = 0; i < lineText.Length; ++i)
            {
                char c = lineText[i];
                if (c == ' ')
                {
                    if (indentCount == 0)
                    {
                        pos = i;
                    }

                    indentCount++;
                }
                else if (c == '\t')
                {
                    if (indentCount == 0)
                    {
                        pos = i;
                    }

                    indentCount += 4 - indentCount % 4;
                }
                else
                {
                    break;
                }

                if (indentCount == 4)
                {
                    indentCount = 0;
                    indentList.Add(new IndentPos()
                    {
                        offset = pos,
                    });
                }
            }

            return indentList;
        }

        /// <summary>
        /// The bar is at least as wide as the visible pane. When no line is found the bar keeps its
        /// previous position while the gutter selection is cleared to -1.
        /// </summary>
        void UpdateCurrentLineHighlight()
        {
            lineHighlight.x = 0;
            lineHighlight.width = Mathf.Max(code.width, this.activeTextField.width) - 0.5f;
            currentLineIndex = -1;
            var lineData = LineDataFromCharIndex(currentCharIndex);
            if (lineData != null)
            {
                currentLineIndex = lineDatas.IndexOf(lineData);
                lineHighlight.height = lineData.height + inputField.textFormat.lineSpacing;
                lineHighlight.y = lineData.y - inputField.textFormat.lineSpacing * 0.5f;
            }

            if (lineNumberList.selectedIndex != currentLineIndex)
            {
                lineNumberList.selectedIndex = currentLineIndex;
            }
        }

        /// <summary>
        /// Linear search for the logical line that contains the index; null only when lineDatas has
        /// no usable entry.
        /// </summary>
        LineData LineDataFromCharIndex(int charIndex)
        {
            LineData lineNumberData = null;
            for (int i = 0; i < lineDatas.Count; ++i)
            {
                var item = lineDatas[i];
                if (item.charIndex <= charIndex && charIndex < item.charIndex + item.charCount)
                {
                    lineNumberData = item;
                    break;
                }
            }

            if (lineNumberData == null && lineDatas.Count > 0) // 在玩家要输入新的一行时将line高亮在最后一行(显示换行符，看起来方便识别)
            {
                // Entries whose charIndex is -1 are skipped when falling back to the last line.
                for (var i = lineDatas.Count - 1; i >= 0; --i)
                {
                    if (lineDatas[i].charIndex == -1)
                    {
                        continue;
                    }

                    lineNumberData = lineDatas[i];
                    break;
                }
            }

            return lineNumberData;
        }

        /// <summary>
        /// The trailing gutter item is not touchable, and the range check leaves it out. In edit
        /// mode the caret moves to the clicked line's start; the bar follows on the next
        /// LateUpdate.
        /// </summary>
        void OnClickLineNumber(EventContext context)
        {
            GObject obj = context.data as GObject;
            var clickIndex = lineNumberList.GetChildIndex(obj);
            if (-1 != clickIndex)
            {
                var index = lineNumberList.ChildIndexToItemIndex(clickIndex);
                if (index >= 0 && index < lineDatas.Count)
                {
                    var lineData = lineDatas[index];
                    if (lineData.charIndex != -1)
                    {
                        if (!isTextOnly)
                        {
                            inputField.caretPosition = lineData.charIndex;
                        }

                        this.currentCharIndex = lineData.charIndex;
                        this.delayedRefresh = true;
                    }
                }
            }
        }

        /// <summary>
        /// The item at index lineDatas.Count is the filler placed under the last line with
        /// controller "type" set to 1; the others take their y and height from lineDatas so numbers
        /// line up with wrapped lines.
        /// </summary>
        void OnFillLineNumber(int index, GObject obj)
        {
            if (index == lineDatas.Count)
            {
                obj.asCom.GetController("type").selectedIndex = 1;
                obj.y = lineDatas[lineDatas.Count - 1].y + lineDatas[lineDatas.Count - 1].height + 0;
                obj.height = 50;
                obj.touchable = false;
            }
            else
            {
                obj.asCom.GetController("type").selectedIndex = 0;
                var lineData = lineDatas[index];
                obj.height = lineData.height;
                obj.y = lineData.y;
                obj.touchable = true;
                if (lineData.line >= 0)
                {
                    obj.text = $"{lineData.line}";
                }
                else
                {
                    obj.text = string.Empty;
                }

                var bg = obj.asCom.GetChild("bg");
                if (bg != null)
                {
                    bg.asGraph.color = editorTheme.lineHighlightColor;
                    bg.height = lineData.height + inputField.textFormat.lineSpacing;
                }

                obj.asCom.GetController("locked").selectedIndex = showLock ? 0 : 1;

                var title = obj.asCom.GetChild("title").asTextField;
                // When the title's size differs from codeFontSize it is updated, and the layout is
                // marked dirty so the rebuild next frame uses the new size.
                if (title.textFormat.size != codeFontSize)
                {
                    var textFormat = title.textFormat;
                    textFormat.size = codeFontSize;
                    title.textFormat = textFormat;
                    lineDirty = true;
                    this.delayedRefresh = true;
                }
            }
        }

        /// <summary>
        /// Runs only when lineDirty is set. A visual line starts a new LineData only when the
        /// previous visual line is empty or contains '\n'; otherwise it is a wrap continuation
        /// merged into the last entry. Indents are measured from the first visual line of each
        /// logical line only.
        /// </summary>
        void UpdateCurrentLineNumbers()
        {
            var n = activeTextField.lines.Count;

            int lineNumber = 1;
            var lines = activeTextField.lines;
            if (lineDirty)
            {
                ClearIndents();
                lineDatas.Clear();
                LineData lastLine = null;
                TextField.LineInfo lastLineInfo = null;
                for (int i = 0; i < lines.Count; ++i)
                {
                    var line = lines[i];

                    var prevLine = i > 0 ? lines[i - 1] : null;
                    bool createNew = true;
                    if (prevLine != null)
                    {
                        var idx = prevLine.charIndex;
                        var charCount = prevLine.charCount;
                        if (charCount != 0 && !activeTextField.parsedText.Substring(idx, charCount).Contains("\n"))
                        {
                            createNew = false;
                            if (lastLine != null)
                            {
                                // Extends the logical line from its first visual row's top to this
                                // row's bottom. Example: rows at y 0 and y 24, each 20 high, give
                                // a height of 44.
                                lastLine.charCount += line.charCount;
                                lastLine.height = (line.y + line.height) - lastLineInfo.y;
                            }
                        }
                    }

                    if (createNew)
                    {
                        lineDatas.Add(new LineData()
                        {
                            y = line.y,
                            line = lineNumber,
                            height = line.height,
                            charIndex = line.charIndex,
                            charCount = line.charCount,
                        });
                        lastLineInfo = line;
                        lastLine = lineDatas[lineDatas.Count - 1];
                        lineNumber++;

                        var lineText = activeTextField.parsedText.Substring(line.charIndex, line.charCount);
                        BuildIndents(lastLine.line, lineText, line);
                    }
                }

                RefreshIndents();

                // The extra item is the filler that OnFillLineNumber places under the last line;
                // the scroll position is copied over because this list does not scroll on its own.
                lineNumberList.numItems = lineDatas.Count + 1; // add one line to let it calculate height easily
                lineNumberList.scrollPane.posY = code.scrollPane.posY;
                UpdateIndentLayout();
                lineCount = n;
                lineDirty = false;
            }
        }
    }
}
