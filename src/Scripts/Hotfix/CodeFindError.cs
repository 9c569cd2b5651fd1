/*
 * Builds a code-reading find-error question. Init clears the previous editors and reads a
 * CodeFindErrorInitConfig. SetCodes then lays out one read-only code editor per CodeConfig in a
 * grid, or one editor sized to fit its content for LongCode. For each editor, the answer
 * coordinates with a matching materialId are sorted into text order. They become hot areas over
 * the highlighted rectangles, and they cut the parsed text into a Code made of plain pieces and
 * hot-area placeholders. When a CodeFindErrorHotArea is marked corrected it calls UpdateCode,
 * which rebuilds that editor's text from its Code. _editorMap and _codeMap, both keyed by code id,
 * link each hot area back to its editor and its pieces.
 */
using FairyGUI;
using FairyGUI.Utils;
using Scripts.Hotfix;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 代码场景专属的热区，继承基类
    /// </summary>
    public class CodeFindErrorHotArea : QuestionHotArea
    {
        public int startRow;             // 行列坐标
        public int endRow;
        public int startColumn;
        public int endColumn;
        public string? value;            // 错误值
        public string? correctAnswer;    // 正确答案
        public CodeFindErrorHotArea(QuestionFindError findError, string id, string linkGroupId, string materialId) : base(
            findError, id, linkGroupId, materialId)
        {
        }
        public override void SetCorrected()
        {
            // The base call runs first so the area's state is already Corrected when UpdateCode
            // rebuilds the text, because BuildCode reads that state to choose correctAnswer.
            base.SetCorrected();
            if (findError is CodeFindError codeFindError)
            {
                codeFindError.UpdateCode(this);
            }
        }
    }

    /// <summary>
    /// 代码场景的基类，对位置、代码、坐标相关的进行初始化，不含回调、总数等系统相关方法
    /// </summary>
    public class CodeFindError : QuestionFindError
    {
        public enum AnswerDisplayType
        {
            None,           // 不正确不做显示 （真正的错误不显示）
            Immediate,      // 错误点识别后立即展示查白效果
            Complete,       // 完成之后展示查白效果
        }
        public enum Layout
        {
            LongCode,       // 长代码超出的部分滚动查看
            Grid1x2,        // 横屏2列
            Grid2x2,        // 横屏4小格
            Grid2x3,        // 横屏 6 小格
        }
        /// <summary>
        /// materialID: 代码标识
        /// codeString: 代码字符串
        /// startRow/endRow/startCol/endCol：错误点在代码里面的起始行坐标、结束行坐标、起始列坐标、结束性坐标
        /// errorValue: 错误值
        /// </summary>
        public class AnswerCoordinate
        {
            public string id = null!;              // 热区ID
            public string linkGroupId = null!;     // 热区组ID
            public string materialId = null!;      // 代码ID
            public int startRow;                   // 行列坐标
            public int endRow;
            /// <summary>
            /// A negative startCol means no column was given: SetCodes then places the error at the
            /// first character of the row that is not a space or tab.
            /// </summary>
            public int startCol = -1;
            public int endCol = -1;
            public string value = null!;
            public string correctAnswer = null!;   // 正确答案
        }
        public class CodeConfig
        {
            public string id = null!;   // 代码Id
            public string code = null!; // 代码内容
        }

        public class CodeFindErrorInitConfig : InitConfig
        {
            public int fontSize;
            public Layout layout;
            public AnswerDisplayType displayType;
            public CodeConfig[] codeConfigs = null!;
            public List<AnswerCoordinate> coordinates = new();
        }
        public AnswerDisplayType answerDisplayType => _displayType;

        private int _fontSize;
        private Layout _layout;
        private float _margin;
        private AnswerDisplayType _displayType;
        /// <summary>
        /// One static theme is shared by every editor this class creates.
        /// </summary>
        private static InGameCodeEditor.CodeEditorTheme CodeEditorTheme = new()
        {
            lineHighlightColor = new Color32(240, 241, 243, 0),     // 不明显
            lineNumberBackgroundColor = new Color32(240, 241, 243, 255),
            backgroundColor = Color.white
        };
        /// <summary>
        /// Both maps are keyed by CodeConfig.id and filled in SetCodes with Dictionary.Add, so two
        /// code configs with the same id throw.
        /// </summary>
        private Dictionary<string, InGameCodeEditor.CodeEditorFGUI> _editorMap = new();
        private Dictionary<string, Code> _codeMap = new();
        public CodeFindError(GComponent parent, float margin = 24) : base(parent)
        {
            _fontSize = 20;
            _margin = margin;
        }

        public void Dispose()
        {
            foreach (var entry in _editorMap)
            {
                entry.Value.Dispose();
            }
            _editorMap.Clear();
            // _parent and _root are disposed and _root is nulled, so UnInit calls this as its last
            // step.
            _parent.Dispose();
            _root.Dispose();
            _root = null;
        }

        public override void Init(InitConfig config)
        {
            base.Init(config);
            // Clearing areas, code pieces and editors lets Init run again for a new question
            // without keeping old hot areas or hitting duplicate map keys.
            _areas.Clear();
            _codeMap.Clear();
            foreach (var entry in _editorMap)
            {
                entry.Value.Dispose();
            }
            _editorMap.Clear();

            // The config must be a CodeFindErrorInitConfig: any other type yields null here and
            // the next line throws.
            CodeFindErrorInitConfig codeFindErrorConfig = config as CodeFindErrorInitConfig;
            _fontSize = codeFindErrorConfig.fontSize;
            _layout = codeFindErrorConfig.layout;
            _displayType = codeFindErrorConfig.displayType;

            if (codeFindErrorConfig.layout == Layout.LongCode)
            {
                // LongCode uses only the first code config. It gives it the id "longcode" when
                // none is set, and points every coordinate at that id so all of them land in the
                // single editor.
                CodeConfig codeConfig = codeFindErrorConfig.codeConfigs[0];
                if (string.IsNullOrEmpty(codeConfig.id))
                {
                    codeConfig.id = "longcode";
                }
                foreach (var item in codeFindErrorConfig.coordinates)
                {
                    item.materialId = codeConfig.id;
                }
                SetCodes(codeFindErrorConfig.coordinates, new[]{ codeConfig});
            }
            else
            {
                SetCodes(codeFindErrorConfig.coordinates, codeFindErrorConfig.codeConfigs);
                _scaler.SetSize(0, 0);
            }
        }
        public override void UnInit()
        {
            base.UnInit();
            Dispose();
        }
        protected override (int, List<string>, List<int>) DoDetect()
        {
            // The detector gets a flag that is true only for the Immediate display type.
            return _errorDetector.Detect(this, _displayType == AnswerDisplayType.Immediate) ;
        }
        // 答对题目所有热区直接显示为查白
        public void CorrectAll()
        {
            // First every area is marked corrected, and each one rebuilds its editor's text. Only
            // then does the second pass call SetRemaining on all of them.
            foreach (var item in _areas)
            {
                item.SetCorrected();
            }
            foreach (var item in _areas)
            {
                item.SetRemaining();
            }
        }
        // 更新代码为正确状态 - 根据热区正确答案回调代码的ID
        public void UpdateCode(CodeFindErrorHotArea hotArea)
        {
            // An area with no error value or no correct answer leaves the editor text unchanged.
            if (hotArea == null || string.IsNullOrEmpty(hotArea.value) || string.IsNullOrEmpty(hotArea.correctAnswer))
            {
                return;
            }
            if (_editorMap.TryGetValue(hotArea.materialId, out InGameCodeEditor.CodeEditorFGUI? editor))
            {
                if (_codeMap.TryGetValue(hotArea.materialId, out var code))
                {
                    editor.Text = code.BuildCode();
                }
                else
                {
                    HotLog.Debug("[QuestionFindError]Correct found no code with materialId " + hotArea.materialId);
                }
            }
            else
            {
                HotLog.Debug("[QuestionFindError]Correct found no target with materialId " + hotArea.materialId);
            }
        }
        private void SetCodes(List<AnswerCoordinate> coordinates, CodeConfig[] codes)
        {
            // These defaults apply to LongCode: one column, the configured font size and spacing
            // 20. Each grid layout below overrides them with font size 26 and its own column
            // count.
            int column = 1, fontSize = this._fontSize;
            int lineSpacing = 20;
            var lineNumberItem = "ui://FindError/FELineNumber";
            switch (_layout)
            {
                case Layout.Grid1x2:
                    column = 2;
                    fontSize = 26;
                    break;
                case Layout.Grid2x2:
                    column = 2;
                    fontSize = 26;
                    lineSpacing = 22;
                    lineNumberItem = "ui://FindError/FELineNumberSingle";       // 单间距
                    break;
                case Layout.Grid2x3:
                    column = 3;
                    fontSize = 26;
                    lineSpacing = 26;
                    lineNumberItem = "ui://FindError/FELineNumberSingle";       // 单间距
                    break;
            }

            // Rows are rounded up. For example, 5 codes in Grid2x3 give 3 columns and
            // CeilToInt(5/3) = 2 rows.
            int row = Mathf.CeilToInt((float)(codes.Length) / column);

            var width = _root.width / column;
            // Draws column-1 vertical divider lines, each at a multiple of the cell width.
            for (var i = 1; i < column; i++)
            {
                var splitLine = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                splitLine.DrawRect(1, _root.height, 0, Color.white, ToolSet.ConvertFromHtmlColor("#D9D9D9"));
                splitLine.x = width * i;
                _root.AddChild(splitLine);
            }
            for (var i = 1; i < row; i++)
            {
                var splitLine = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                splitLine.DrawRect(_root.width, 1, 0, Color.white, ToolSet.ConvertFromHtmlColor("#D9D9D9"));
                splitLine.y = _root.height * 0.5f;
                _root.AddChild(splitLine);
            }

            var grid_width = _root.width / column;
            var grid_height = _root.height / row;
            for (var i = 0; i < codes.Length; i++)
            {
                var config = codes[i];
                if (string.IsNullOrEmpty(config.id))
                {
                    throw new Exception("[QuestionFindError]code config must has id");
                }

                // Cells fill row by row. For example, i = 4 with 3 columns is column 1, row 1, at
                // (grid_width, grid_height).
                var pos = new Vector2((i % column) * grid_width, (i / column) * grid_height);

                var com = UIPackage.CreateObject("FindError", "FESourceCode").asCom;
                var editor = new InGameCodeEditor.CodeEditorFGUI(com);
                var code = new Code(this);

                editor.LineNumberList.RemoveChildrenToPool();
                editor.LineNumberList.itemProvider = idx => lineNumberItem;
                editor.EditorTheme = CodeEditorTheme;
                editor.showLock = false;
                editor.SetFont("Menlo-Bold.bcdb3716");
                editor.CodeFontSize = fontSize;
                editor.SetLineSpacing(lineSpacing);
                // The editor is read-only and unwrapped. The coordinates below are resolved
                // against activeTextField's parsed text and lines after this refresh.
                editor.SetInputEditable(false);
                editor.SetNoWrap(true);
                editor.SetTextOnly(true);
                editor.Text = config.code;
                editor.Refresh(true);

                // 构建热区坐标 - 接口参数 AnswerCoordinate[] coordinates 依次选取，需要按切割、跳过处理
                var listCoordinates = new List<AnswerCoordinate>();
                // Only coordinates whose materialId equals this code's id are kept. maxColumn
                // records their largest startCol.
                int maxColumn = int.MinValue;
                foreach (var item in coordinates)
                {
                    if (item.materialId != config.id)
                    {
                        continue;
                    }
                    if (item.startCol > maxColumn)
                    {
                        maxColumn = item.startCol;
                    }
                    listCoordinates.Add(item);
                }
                // maxColumn becomes the larger of 10 and the widest startCol plus 2, so startRow *
                // maxColumn + startCol orders by row, then column. For example, with startCols up
                // to 15, maxColumn is 17, and (2,3) gets key 37, before (3,0) with key 51.
                maxColumn = Mathf.Max(10, maxColumn + 2);
                listCoordinates.Sort((x, y) => (x.startRow * maxColumn + x.startCol) < (y.startRow * maxColumn + y.startCol) ? -1 : 1);

                int start = 0;
                var codeText = editor.activeTextField.parsedText;
                var lines = editor.activeTextField.lines;
                foreach (var item in listCoordinates)
                {
                    // startRow is a zero-based index into the text field's lines.
                    TextField.LineInfo line = lines[item.startRow];

                    int startIndex = 0;
                    if (item.startCol >= 0)
                    {
                        // Here startIndex is an absolute offset into codeText: the line's first
                        // character index plus the column.
                        startIndex = line.charIndex + item.startCol;
                    }
                    else
                    {
                        startIndex = SkipCharIndexIfNeeded(codeText, line.charIndex, line.charCount);
                    }

                    // Text between the previous cut and this error becomes a plain piece, followed
                    // by a placeholder carrying the hot area id.
                    int length = startIndex - start;
                    if (length > 0)
                    {
                        code.AddSeperateCode(new SeperateCode()
                        {
                            value = codeText.Substring(start, length),
                        });
                    }
                    code.AddSeperateCode(new SeperateCode()
                    {
                        id = item.id,
                    });

                    // The cut skips item.value.Length characters. For example, in "int a = 1;" an
                    // error at column 8 with value "1" yields "int a = ", a placeholder, then
                    // start 9, which leaves ";" for the next piece.
                    start = startIndex + item.value.Length;

                    // The highlight range can produce several rectangles. Each one gets its own
                    // hot area carrying the same id and answer data.
                    var rects = editor.BuildRects(new InGameCodeEditor.HighlightData
                    {
                        startLine = item.startRow,
                        endLine = item.endRow,
                        startColumn = item.startCol,
                        endColumn = item.endCol
                    });
                    foreach (var rect in rects) {
                        var area = new CodeFindErrorHotArea(this, item.id, item.linkGroupId, item.materialId)
                        {
                            startRow = item.startRow,
                            endRow = item.endRow,
                            startColumn = item.startCol,
                            endColumn = item.endCol,
                            value = item.value,
                            correctAnswer = item.correctAnswer
                        };

                        area.gObject.xy = rect.position;
                        area.gObject.size = rect.size;

                        area.SetIsTopShow(); // 设置热区在代码上层
                        editor.Code.AddChild(area.gObject);
                        _areas.Add(area);
                    }
                }

                // The trailing piece keeps the rest of the parsed text.
                int length2 = codeText.Length - start;
                if (length2 > 0)
                {
                    code.AddSeperateCode(new SeperateCode()
                    {
                        value = codeText.Substring(start, length2),
                    });
                }

                // Each editor is offset by the margin inside its cell and shrunk by the margin, so
                // neighbouring cells keep a gap.
                com.xy = pos + new Vector2(_margin, _margin);
                com.size = new Vector2(grid_width - _margin, grid_height - _margin);
                _root.AddChild(com);

                _editorMap.Add(config.id, editor);
                _codeMap.Add(config.id, code);

                // LongCode fits the editor to its content and sizes the question to the panel plus
                // the margin. Grid cells instead scroll by touch within their fixed cell.
                if (_layout == Layout.LongCode)
                {
                    editor.ResizeToFit(0, true);
                    SetSize(new Vector2(_margin, _margin) + editor.Panel.size);
                }
                else
                {
                    editor.Code.scrollPane.touchEffect = true;
                }
            }
        }

        /// <summary>
        /// Returns the index of the first character in the line that is neither a space nor a tab.
        /// It falls back to charIndex when the line is blank or lies outside the string.
        /// </summary>
        private int SkipCharIndexIfNeeded(string str, int charIndex, int charCount)
        {
            for (var i = 0; i < charCount; i++)
            {
                var chr = charIndex + i;
                if (chr >= 0 && chr < str.Length)
                {
                    char ch = str[chr];
                    if (ch != ' ' && ch != '\t')
                    {
                        return chr;
                    }
                }
            }
            return charIndex;
        }
        // 代码拆分
        public class SeperateCode
        {
            public string? id;
            public string? value;
        }
        // 代码的拆分，标记哪一部分的代码热区需要已更新
        public class Code
        {
            private CodeFindError _findError;
            private List<SeperateCode> _seperateCodes = new();
            public Code(CodeFindError findError)
            {
                _findError = findError;
            }
            public void AddSeperateCode(SeperateCode seperateCode)
            {
                _seperateCodes.Add(seperateCode);
            }
            public string BuildCode()
            {
                string result = string.Empty;
                foreach (var item in _seperateCodes)
                {
                    // A placeholder whose id does not resolve to a CodeFindErrorHotArea
                    // contributes nothing. Plain pieces with empty text are skipped.
                    if (!string.IsNullOrEmpty(item.id))
                    {
                        if (_findError.FindHotArea(item.id) is CodeFindErrorHotArea area)
                        {
                            // A corrected area shows its correct answer, and any other state shows
                            // the original wrong value, so the rebuilt text tracks each area's
                            // current state.
                            result += area.state == QuestionHotArea.State.Corrected ? area.correctAnswer : area.value;
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.value))
                    {
                        result += item.value;
                    }
                }
                return result;
            }
        }
    }
}
