/*
 * Renders a fill-in-the-blank question in one of two ways and grades what was typed. In COMPLETION
 * mode it shows flowing text with input boxes in place of the blanks. In COMPLETION_ONE mode it
 * shows one scrollable multi-line input. Render builds the inputs into _blankInputs, then
 * InitInputCommonEvent wires focus, click-mask and custom keyboard handling onto each one, and
 * commit state, grading, answer tracking and removal all walk that same list. BeginCheckAnswer
 * checks each blank against its option, writes per-blank results into _varDic and _answerDetails,
 * and evaluates the template's judgeCondition when a blank failed. OnUpdate handles backspace-hold
 * clearing and caret tracking each frame, and OnRemove restores the caret size that Render saved
 * and disposes the inputs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
#pragma warning disable CS0108
    public class PBQuestionBlankContent : PBQuestionContent
    {
#pragma warning restore CS0108
        /// <summary>
        /// Every input the current mode built, in layout order; index i here is blank number i + 1
        /// in the _varDic keys and in the var_blank_n judge-condition variable names.
        /// </summary>
        List<GLabel> _blankInputs = new List<GLabel>();
        /// <summary>
        /// Text box currently treated as focused. The focus-in handler sets it; focus-out (only
        /// without the event layer), ClearFocus and OnRemove clear it. OnUpdate does nothing while
        /// it is null.
        /// </summary>
        GTextInput _focusInput;
        /// <summary>
        /// Last caret index OnUpdate saw in COMPLETION_ONE mode, used to notice caret moves between
        /// frames.
        /// </summary>
        int _caretPosition;
        /// <summary>
        /// Seconds Backspace has been held. After a clear it is set to float.MinValue, so holding
        /// on cannot clear a second time until the key is released and it returns to 0.
        /// </summary>
        float _keyBackSpaceHoldTime = 0;
        /// <summary>
        /// Holds the global UIConfig.inputCaretSize from before Render changed it to 2, so OnRemove
        /// can put it back.
        /// </summary>
        float _caretSize = UIConfig.inputCaretSize;

        /// <summary>
        /// Minimum vertical touch travel, in pixels, before a drag on the single input counts as
        /// scrolling.
        /// </summary>
        const float INPUT_SCROLL_THRESHOLD = 10f;

        /// <summary>
        /// Touch position at the last processed move, reset on touch begin; the caret index and
        /// text box captured at touch begin let the move handler put the caret back while dragging.
        /// </summary>
        Vector2 _inputTouchStartPos;
        int _inputCaretPosOnTouchBegin;
        GTextInput _scrollInputBox;
        /// <summary>
        /// Empty component that every inline input and text piece is related to (top and left), so
        /// moving it in UpdateLayout shifts the whole layout; in COMPLETION_ONE it follows the size
        /// of the container's "empty" child instead.
        /// </summary>
        private GComponent _anchor = null;

        /// <summary>
        /// Container holding the single input of COMPLETION_ONE; _singleInput is that input, whose
        /// scroll pane the wheel and touch handlers move.
        /// </summary>
        GComponent _singleInputContainer = null;
        GComponent _singleInput = null;
        /// <summary>
        /// Lower bound for _contentRoot height after RenderCompletions, and the height OnRemove
        /// resets the single-input container to.
        /// </summary>
        int _contentRootMinH = 68;
        /// <summary>
        /// Incremented on every UpdateLayout call, so a delayed call that a newer one has
        /// superseded gives up.
        /// </summary>
        private int _layoutId = 0;

        public override string QuizType => "gap";
        /// <summary>
        /// Builds a new array on each access, so callers cannot change _blankInputs through it.
        /// </summary>
        public GLabel[] blankInputs => _blankInputs.ToArray();
        public GComponent CompletionRoot { get; private set; }
        public GComponent Anchor => _anchor;

        public PBQuestionBlankContent(GComponent frame, ProgramReadingTemplate readingTemplate) : base(frame, readingTemplate)
        {
            // Looked up once; CompletionRoot is the same "content" component that both render
            // methods clear and refill.
            CompletionRoot = _contentRoot.GetChild("content").asCom;
            _singleInputContainer = _contentRoot.GetChildByPath("singleInputContainer").asCom;
        }

        /// <summary>
        /// Returns the input whose PBBlankOption has the given uuid, or null when none matches or
        /// there are no inputs; inputs without an option are skipped and the first match wins.
        /// </summary>
        public GLabel FromUUId(string uuid)
        {
            foreach (var input in _blankInputs)
            {
                PBBlankOption opt = input.data as PBBlankOption;
                if (opt != null)
                {
                    if (opt.uuid == uuid)
                    {
                        return input;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the anchor to offset and resizes the content area, optionally after delay seconds.
        /// The delay counts down by frame time, with one end-of-frame wait per loop. Each call
        /// increments _layoutId, so an older call still waiting returns without doing anything and
        /// only the newest layout applies. Only COMPLETION mode is affected, and as async void it
        /// cannot be awaited by callers.
        /// </summary>
        public async void UpdateLayout(Vector2 offset, float delay = 0)
        {
            _layoutId++;
            if (delay > 0)
            {
                int id = _layoutId;
                while (id == _layoutId && delay > 0)
                {
                    delay -= Time.deltaTime;
                    await (new WaitForEndOfFrame()).AsTask();
                }
                if (id != _layoutId) return;
            }

            // Example: content measured at 200 with offset.y 20 grows to 240, so _contentRoot
            // becomes 260; a result above 305 caps it at 305, and exactly 305 leaves it unchanged.
            // No minimum height is applied here, unlike in RenderCompletions.
            if (_questionTemplate.answerMode == eAnswerMode.COMPLETION)
            {
                var container = _contentRoot.GetChild("content").asCom;
                _anchor.xy = offset;
                UIUtil.UpdateComponentSize(container);
                container.height += offset.y * 2;
                if (container.height > 305)
                {
                    _contentRoot.height = 305;
                }
                else if (container.height < 305)
                {
                    _contentRoot.height = container.height + 20;
                }
            }
        }

        /// <summary>
        /// Runs the base render, then builds inputs for the current answer mode;
        /// InitInputCommonEvent must follow, since it only wires inputs already in _blankInputs.
        /// For any other mode no inputs are built or wired. The global caret size is saved, then
        /// set to 2 for every text input until OnRemove restores it.
        /// </summary>
        public override void Render()
        {
            base.Render();
            switch (_questionTemplate.answerMode)
            {
                case eAnswerMode.COMPLETION:
                    {
                        RenderCompletions();
                        break;
                    }
                case eAnswerMode.COMPLETION_ONE:
                    {
                        RenderCompletonOne();
                        break;
                    }
            }
            InitInputCommonEvent();

            _caretSize = UIConfig.inputCaretSize;
            UIConfig.inputCaretSize = 2f;
        }

        /// <summary>
        /// Returns true when the question counts as correct; any exception is logged and reported
        /// as false. Each blank passes if blankAnswer contains its text, otherwise if answerRegex
        /// finds at least one match; with neither it fails. Results go to the blank's "answer"
        /// controller, to _varDic under keys built from questionId and the 1-based blank number,
        /// and to _answerDetails keyed by uuid.
        /// </summary>
        public override bool BeginCheckAnswer()
        {
            try
            {
                bool isRight = true;
                // Cleared first so that BuildEventAnswer reports only this check.
                _answerDetails.Clear();

                for (int i = 0; i < _blankInputs.Count; ++i)
                {
                    bool blankRight = true;
                    var blank = _blankInputs[i];
                    var input = blank.text;

                    // Strips U+2006 characters on iPhone before comparing; BuildTrackAnswer does
                    // the same, so tracked text and graded text agree.
                    if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        input = input.Replace("\u2006", string.Empty);
                    }

                    PBBlankOption opt = blank.data as PBBlankOption;
                    // Inputs without an option are skipped entirely: no controller page, no
                    // variables and no answer details.
                    if (opt == null) { continue; }
                    // A blank whose text blankAnswer contains passes without trying the regex;
                    // otherwise Regex.Matches searches anywhere in the text, so a pattern is only
                    // anchored if it has its own anchors.
                    if (opt.blankAnswer.Contains(input)) { }
                    else if (!string.IsNullOrEmpty(opt.answerRegex))
                    {
                        int c = Regex.Matches(input, opt.answerRegex).Count;
                        if (c == 0)
                        {
                            isRight = false;
                            blankRight = false;
                        }
                    }
                    else
                    {
                        isRight = false;
                        blankRight = false;
                    }

                    // Example: with questionId 7, the second blank (i = 1) writes
                    // var_out_7_Blank_2_isRight, var_out_7_Blank_2_answerPattern holding the typed
                    // text, and var_out_7_Blank_2_answerPattern_init set to true.
                    int questionId = _questionTemplate.commonConfig.questionId;
                    blank.GetController("answer").selectedPage = blankRight ? "right" : "wrong";
                    _varDic[string.Format("var_out_{0}_Blank_{1}_isRight", questionId, i + 1)] = blankRight;
                    _varDic[string.Format("var_out_{0}_Blank_{1}_answerPattern", questionId, i + 1)] = input;
                    _varDic[string.Format("var_out_{0}_Blank_{1}_answerPattern_init", questionId, i + 1)] = true;

                    // For each feedback entry, keys Blank_n_answerPattern_regex_j are probed for j
                    // from 1 up to that entry's key count. Each non-empty regex stores whether it
                    // matched the text, plus an _init flag. Errors here are logged and do not stop
                    // this blank's grading or its answer details.
                    try
                    {
                        QuestionFeedback[] questionFeedbacks = _questionTemplate.commonConfig?.questionFeedbacks;
                        if (questionFeedbacks != null)
                        {
                            foreach (QuestionFeedback questionFeedback in questionFeedbacks)
                            {
                                JsonData conditionScriptParams = questionFeedback.conditionScriptParams;
                                if (conditionScriptParams != null && conditionScriptParams.Keys != null)
                                {
                                    int count = conditionScriptParams.Keys.Count;
                                    for (int j = 0; j < count; j++)
                                    {
                                        string key = string.Format("Blank_{0}_answerPattern_regex_{1}", i + 1, j + 1);
                                        if (conditionScriptParams.Keys.Contains(key))
                                        {
                                            var regex = conditionScriptParams.ReadString(key);
                                            if (!string.IsNullOrEmpty(regex))
                                            {
                                                int matchCount = Regex.Matches(input, regex).Count;
                                                key = string.Format("var_out_{0}_Blank_{1}_answerPattern_regex_{2}", questionId, i + 1, j + 1);
                                                _varDic[key] = matchCount > 0;
                                                key = string.Format("var_out_{0}_Blank_{1}_answerPattern_regex_{2}_init", questionId, i + 1, j + 1);
                                                _varDic[key] = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"CompletionExamQuestionContent-BeginCheckAnswer-{e}");
                    }
                    // answerDetails
                    _answerDetails[opt.uuid] = new JsonData
                    {
                        ["content"] = input,
                        ["uuid"] = opt.uuid,
                        ["isRight"] = blankRight ? 1 : 0,
                    };
                }

                // Fallback: judgeCondition, after AddSuffixToVariables, is split on "||var" and
                // each piece gets back the "var" the split removed. Example, ignoring the
                // suffixing: var_blank_1_num>3||var_blank_2_str=="a" gives var_blank_1_num>3 and
                // var_blank_2_str=="a". Conditions are tried in order, and the first one that
                // evaluates true makes the answer right.
                if (!isRight)
                {
                    string judgeCondition = _questionTemplate.judgeCondition;
                    {
                        if (!string.IsNullOrEmpty(judgeCondition))
                        {
                            judgeCondition = ProgramReadingUtil.AddSuffixToVariables(judgeCondition);
                            string[] conditions = judgeCondition.Split("||var");
                            for (int i = 0; i < conditions.Length; i++)
                            {
                                if (!conditions[i].StartsWith("var"))
                                {
                                    conditions[i] = "var" + conditions[i];
                                }
                            }
                            foreach (var condition in conditions)
                            {
                                // Each condition gets its own matheval Expression, and only the
                                // blank variables whose names appear in its text are bound.
                                org.matheval.Expression e = new org.matheval.Expression(condition);

                                // Set when a blank referenced as var_blank_n_num does not parse as
                                // a float. That condition is then skipped, and the blank is shown
                                // as wrong unless it is already right.
                                bool canResovle = false;
                                for (int i = 0; i < _blankInputs.Count; i++)
                                {
                                    var blank = _blankInputs[i];
                                    var input = blank.text;
                                    var numVarName = $"var_blank_{i + 1}_num";
                                    var strVarName = $"var_blank_{i + 1}_str";
                                    Controller answerCtrl = blank.GetController("answer");
                                    if (condition.Contains(numVarName))
                                    {
                                        // float.TryParse uses the current culture; for example
                                        // "3.5" binds 3.5, while "abc" or an empty blank cannot be
                                        // bound.
                                        if (float.TryParse(input, out var number))
                                        {
                                            e.Bind(numVarName, number);
                                        }
                                        else
                                        {
                                            canResovle = true;
                                            if (answerCtrl.selectedPage != "right")
                                                blank.GetController("answer").selectedPage = "wrong";
                                        }
                                    }

                                    if (condition.Contains(strVarName))
                                    {
                                        e.Bind(strVarName, input);
                                    }
                                }
                                if (!canResovle)
                                {
                                    // The evaluation result is cast to bool. A failure anywhere in
                                    // evaluation is caught by the outer handler, which returns
                                    // false.
                                    isRight = (bool)e.Eval();
                                    if (isRight)
                                    {
                                        // On a passing condition the pages are reset. Blanks whose
                                        // name appears in judgeCondition become right, and the
                                        // rest return to empty or raw, replacing the wrong marks
                                        // set earlier. The remaining conditions are not evaluated.
                                        for (int i = 0; i < _blankInputs.Count; i++)
                                        {
                                            var blank = _blankInputs[i];
                                            var IsEmpty = string.IsNullOrEmpty(blank.text);
                                            blank.GetController("answer").selectedPage = IsEmpty ? "empty" : "raw";
                                            if (judgeCondition.Contains($"var_blank_{i + 1}"))
                                            {
                                                blank.GetController("answer").selectedPage = "right";
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                return isRight;
            }
            catch (Exception e)
            {
                Debug.LogError($"[PBQuestionContent] BeginCheckAnswer expeption:{e}");
                return false;
            }
        }


        /// <summary>
        /// Lays out the question title as flowing text with inputs in place of blanks, by hand.
        /// paraX/paraY act as a cursor moving left to right, wrapping to a new row of height inputH
        /// (58) past the right edge. Consecutive text clips share one UBB rich text field until a
        /// blank or a wrap. Every object is related to _anchor, and _contentRoot is finally sized
        /// to the measured content, at most 305 and at least _contentRootMinH.
        /// </summary>
        void RenderCompletions()
        {
            _questionTypeCtrl.SetSelectedPage("multiBlank");
            var container = _contentRoot.GetChild("content").asCom;
            // Disposes everything from a previous render, including the old anchor.
            container.RemoveChildren(0, -1, true);
            container.height = 0;
            var content = _questionTemplate.GetQuestionTitleHtml();

            _blankInputs.Clear();
            // The anchor is added first, at the container's origin, so later children can be
            // related to it.
            _anchor = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            container.AddChild(_anchor);

            var paragraphInfos = ProgramReadingUtil.ExtractParagraphs(content);
            GComponent paragraph = container;
            float paraX = 0;
            float paraY = 10;
            float inputH = 58;
            float inputYOffset = -7;
            // Wrapping is measured against the container width as it is at this moment.
            float rightLimit = paragraph.width;
            const float KInputMargin = 6;

            foreach (ParagraphInfo paragraphInfo in paragraphInfos)
            {
                string finalText = "";
                GRichTextField richText = null;
                // Each paragraph starts at the left edge; the inputH advance at the end of each
                // paragraph puts the next one on a new row.
                paraX = 0;

                foreach (var clip in paragraphInfo.ContentInfos)
                {
                    if (clip.IsBlank)
                    {
                        // A blank ends the current text field: the cursor moves past its measured
                        // width plus the margin, and the next text clip starts a new field.
                        if (richText != null)
                            paraX = richText.x + richText.textWidth + KInputMargin;
                        finalText = "";
                        richText = null;

                        var option = _questionTemplate.GetPBBlankOption(clip.BlankId);
                        // A blank with no matching option gets no input, though the cursor has
                        // already moved past the preceding text.
                        if (option == null)
                        {
                            continue;
                        }
                        GLabel input = UIPackage.CreateObject("Morton", "PRTextInput").asLabel;
                        input.data = option;
                        paragraph.AddChild(input);
                        _blankInputs.Add(input);
                        input.SetXY(paraX, paraY + inputYOffset);
                        input.width = option.width;
                        input.AddRelation(_anchor, RelationType.Top_Top);
                        input.AddRelation(_anchor, RelationType.Left_Left);
                        var inputBox = input.GetChild("title").asTextInput;
                        // Newlines are allowed only when the option enables them.
                        inputBox.singleLine = !(option?.enableNewline ?? false);
                        inputBox.promptText = "";
                        // Each edit re-checks whether all blanks are filled, so the commit button
                        // follows.
                        inputBox.onChanged.Add(() =>
                        {
                            UpdateCommitBtnState();
                        });

                        // The wrap check runs after placing the input. Example: with rightLimit
                        // 600, paraX 480 and width 120, 480 + 120 + 6 = 606 > 600, so the input
                        // moves to (0, paraY + 58 - 7) and the cursor to 126. An input wider than
                        // the row is still placed and extends past it.
                        paraX += input.width + KInputMargin;
                        if (paraX > rightLimit)
                        {
                            paraX = 0;
                            paraY += inputH;
                            input.SetXY(paraX, paraY + inputYOffset);
                            paraX += input.width + KInputMargin;
                        }
                    }
                    else
                    {
                        // A new text field starts at the cursor, sizes itself to its text and
                        // reads UBB tags.
                        if (richText == null)
                        {
                            richText = UIObjectFactory.NewObject(ObjectType.RichText).asRichTextField;
                            paragraph.AddChild(richText);
                            richText.SetXY(paraX, paraY);
                            richText.autoSize = AutoSizeType.Both;
                            richText.AddRelation(_anchor, RelationType.Top_Top);
                            richText.AddRelation(_anchor, RelationType.Left_Left);
                            var format = richText.textFormat;
                            richText.UBBEnabled = true;
                            format.size = 20;
                        }

                        // Each clip is wrapped in [b] and [color] UBB tags, with <, >, [ and ]
                        // replaced by entities so the clip's own characters are not read as
                        // markup. finalText carries the markup of earlier clips in the same field,
                        // because the field's text is replaced rather than appended.
                        var bold = clip.IsBold ? "[b]" : "";
                        var boldEnd = clip.IsBold ? "[/b]" : "";
                        var color = $"[color=#{ColorUtility.ToHtmlStringRGB(clip.UColor)}]";
                        var colorEnd = "[/color]";
                        var escapedText = clip.Text.Replace("<", "&lt;");
                        escapedText = escapedText.Replace(">", "&gt;");
                        escapedText = escapedText.Replace("[", "&#91;");
                        escapedText = escapedText.Replace("]", "&#93;");
                        var lineText = finalText + bold + color + escapedText + colorEnd + boldEnd;
                        richText.text = lineText;
                        // When the whole field would pass rightLimit, the clip is split. For each
                        // line the search starts from the longest remaining substring and shortens
                        // it until one fits; the rest continues in a new field on the next row.
                        // Example: if only the first 12 characters fit after the earlier text,
                        // they stay here and the search restarts at character 12 on a fresh row
                        // with no earlier markup.
                        if (richText.x + richText.textWidth > rightLimit)
                        {
                            #region 文本折行

                            var textLength = clip.Text.Length;
                            var start_i = 0;
                            while (start_i < textLength)
                            {
                                for (int end_i = textLength; end_i >= start_i; end_i--)
                                {
                                    var clipText = clip.Text.Substring(start_i, (end_i - start_i));
                                    clipText = clipText.Replace("<", "&lt;").Replace(">", "&gt;").Replace("[", "&#91;").Replace("]", "&#93;");
                                    lineText = finalText + bold + color + clipText + colorEnd + boldEnd;
                                    richText.text = lineText;
                                    // Each candidate rewrites the field and measures textWidth
                                    // again, so every length tried costs a text layout.
                                    float offset = richText.x + richText.textWidth;
                                    if (offset <= rightLimit)
                                    {
                                        paraX = offset;
                                        start_i = end_i;
                                        break;
                                    }
                                }

                                if (start_i < textLength)
                                {
                                    richText = UIObjectFactory.NewObject(ObjectType.RichText).asRichTextField;
                                    paragraph.AddChild(richText);
                                    richText.autoSize = AutoSizeType.Both;
                                    var textFmt = richText.textFormat;
                                    richText.UBBEnabled = true;
                                    textFmt.size = 20;
                                    paraX = 0;
                                    paraY += inputH;
                                    finalText = string.Empty;
                                    richText.SetXY(paraX, paraY);
                                    richText.AddRelation(_anchor, RelationType.Top_Top);
                                    richText.AddRelation(_anchor, RelationType.Left_Left);
                                }
                            }

                            // The last piece's markup is kept so a following clip extends the same
                            // field.
                            finalText = lineText;
                            #endregion
                        }
                        else
                        {
                            // No wrap is needed, so the cursor follows the text directly, with no
                            // margin, unlike after an input.
                            paraX = richText.x + richText.textWidth;
                            finalText = lineText;
                        }
                    }
                }

                // Because this advance runs after every paragraph, the last row also leaves inputH
                // of space before the container is measured.
                paraY += inputH;
            }

            // Sets the container height from its children, before the padding and the cap below.
            UIUtil.UpdateComponentSize(container);

            // 增加 10px 的顶部和底部 空行
            container.height += 20;

            // 当页面内容过长时，内容默认会超出问题区域
            // 调整为超出时，内容区域高度调整为 305，内容调整为滚动
            if (container.height > 305)
            {
                // Example: measured 180 + 20 = 200 gives _contentRoot 205; 400 gives 305; exactly
                // 305 leaves _contentRoot as it was.
                _contentRoot.height = 305;
            }
            else if (container.height < 305)
            {

                // 如果 container 的内容不足验，高度调整为刚好可以容下 container 的高度
                // 视觉是没区别，但是容器好看些
                _contentRoot.height = container.height + 5;
            }

            // The floor applies after the cap, so a short question still gets at least 68.
            _contentRoot.height = Mathf.Max(_contentRootMinH, _contentRoot.height);
        }

        /// <summary>
        /// Clamps caretIndex into the charPositions range before indexing, so a negative index
        /// reads the first entry and a caret past the end reads the last.
        /// </summary>
        TextField.CharPosition GetCharPosition(TextField textField, int caretIndex)
        {
            if (caretIndex < 0)
                caretIndex = 0;
            else if (caretIndex >= textField.charPositions.Count)
                caretIndex = textField.charPositions.Count - 1;
            return textField.charPositions[caretIndex];
        }

        /// <summary>
        /// Runs on each edit of the single input. It grows the box to its text height (at least
        /// 29), copies the container height to _contentRoot, and scrolls the pane so the caret's
        /// line stays in view. Example: a caret on line index 2 of 5 lines scrolls to (2 + 1) / 5 =
        /// 60%. It ends by refreshing the commit button, as the inline inputs do.
        /// </summary>
        void OnSingleInputBoxChanged(EventContext context)
        {
            GTextInput input = context.sender as GTextInput;
            if (input.textHeight >= 0)
                input.height = Mathf.Max(29, input.textHeight);
            var chIndex = input.inputTextField.caretPosition;
            short lineIndex = GetCharPosition(input.textField, chIndex).lineIndex;
            _contentRoot.height = _singleInputContainer.height;
            _singleInput.scrollPane.SetPercY((lineIndex + 1f) / input.textField.lines.Count, false);
            UpdateCommitBtnState();
        }

        /// <summary>
        /// Touch handlers kept in fields so OnRemove can detach the same delegate instances; they
        /// stay null off mobile, and OnRemove checks for that.
        /// </summary>
        EventCallback1 _onInputScrollBegin;
        EventCallback1 _onInputScrollMove;
        EventCallback1 _onInputScrollEnd;

        float nextWheelTime;

        /// <summary>
        /// Builds the single-input mode. The inline content is cleared, and one PRTextInput2 goes
        /// into _singleInputContainer, using the first entry of pBBlankOptions as its option. The
        /// container's bottom follows the input as it grows. The anchor is added to _contentRoot's
        /// parent, placed over the container and sized by its "empty" child. The mouse wheel and,
        /// on mobile, touch drags scroll the input's own pane.
        /// </summary>
        void RenderCompletonOne()
        {
            var container = _contentRoot.GetChild("content").asCom;
            container.RemoveChildren(0, -1, true);
            container.height = 0;

            _blankInputs.Clear();
            _anchor = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _contentRoot.parent.AddChild(_anchor);

            var sic = _singleInputContainer;
            sic.visible = true;
            var input = UIPackage.CreateObject("Morton", "PRTextInput2").asLabel;
            sic.AddChild(input);
            input.width = sic.width;
            _blankInputs.Add(input);
            sic.AddRelation(input, RelationType.BottomExt_Bottom);
            _singleInput = input;

            var emptyCtrl = sic.GetChild("empty");
            _anchor.data = 0f;
            _anchor.xy = _contentRoot.xy + sic.xy;
            _anchor.width = sic.width;
            _anchor.height = emptyCtrl.height;
            _anchor.AddRelation(emptyCtrl, RelationType.Size);

            var question = _questionTemplate;
            {
                // Only the first option is used; any further options get no input.
                var option = question.pBBlankOptions?[0];
                input.data = option;
                _questionTypeCtrl.SetSelectedPage("oneBlank");
                input.text = string.Empty;
                UIUtil.UpdateComponentSize(_contentRoot);

                var inputBox = input.GetChild("title").asTextInput;
                inputBox.onChanged.Add(OnSingleInputBoxChanged);

                inputBox.displayObject.onMouseWheel.Add(OnMouseWheel);
                inputBox.singleLine = !(option?.enableNewline ?? false);
                inputBox.inputTextField.keepCaretAtLast = true;

                // A drag becomes a scroll only after moving more than 10 pixels vertically and
                // more than twice its horizontal travel. Example: a move of (4, 12) qualifies,
                // since 12 > 10 and 12 > 8, while (8, 12) does not, since 12 <= 16. After that,
                // each move shifts the pane and puts the caret back where the touch began, so the
                // drag does not select text.
                if (UnityEngine.Application.isMobilePlatform)
                {
                    _onInputScrollBegin = (EventContext evt) =>
                    {
                        _inputTouchStartPos = Stage.inst.touchPosition;
                        _isVerticalScrolling = false;
                        _inputCaretPosOnTouchBegin = inputBox.caretPosition;
                        _scrollInputBox = inputBox;
                    };

                    _onInputScrollMove = (EventContext evt) =>
                    {
                        Vector2 pos = Stage.inst.touchPosition;
                        Vector2 delta = pos - _inputTouchStartPos;

                        if (!_isVerticalScrolling)
                        {
                            if (Mathf.Abs(delta.y) <= INPUT_SCROLL_THRESHOLD || Mathf.Abs(delta.y) <= Mathf.Abs(delta.x) * 2)
                                return;
                            _isVerticalScrolling = true;
                        }

                        _scrollInputBox?.SetSelection(_inputCaretPosOnTouchBegin, 0);
                        ScrollPane pane = _singleInput?.scrollPane;
                        if (pane != null)
                        {
                            // The pane moves opposite to the finger's y delta; for example,
                            // dragging down 15 pixels lowers posY by 15.
                            pane.posY -= delta.y;
                        }

                        // Resetting the start point makes the next move use only the new travel,
                        // not the total since the touch began.
                        _inputTouchStartPos = pos;
                    };

                    _onInputScrollEnd = (EventContext evt) =>
                    {
                        _isVerticalScrolling = false;
                    };

                    inputBox.onTouchBegin.Add(_onInputScrollBegin);
                    inputBox.onTouchMove.Add(_onInputScrollMove);
                    inputBox.onTouchEnd.Add(_onInputScrollEnd);
                }

                var answerCtrl = input.GetController("answer");
                // Keeps the container's answer controller on the input's page, so grading marks on
                // the input also show on the container.
                answerCtrl.onChanged.Add(() =>
                {
                    sic.GetController("answer").selectedPage = answerCtrl.selectedPage;
                });
            }
        }

        /// <summary>
        /// Scrolls the single input's pane one step per wheel event. A negative delta scrolls up;
        /// zero or positive scrolls down, and dividing by devicePixelRatio does not change the
        /// sign. Only RenderCompletonOne registers it.
        /// </summary>
        void OnMouseWheel(EventContext context)
        {
            var inputEvt = context.inputEvent;
            float wheelDelta = inputEvt.mouseWheelDelta / Stage.devicePixelRatio;
            if (wheelDelta < 0)
            {
                _singleInput?.scrollPane.ScrollUp(1, false);
            }
            else
            {
                _singleInput?.scrollPane.ScrollDown(1, false);
            }
        }

        /// <summary>
        /// Undoes Render. It restores the saved global caret size, detaches the touch handlers only
        /// when they were created, removes and disposes every input, and resets the single-input
        /// container to its minimum height and "empty" page.
        /// </summary>
        public override void OnRemove()
        {
            base.OnRemove();
            _focusInput = null;
            _keyBackSpaceHoldTime = 0;
            UIConfig.inputCaretSize = _caretSize;
            foreach (var input in _blankInputs)
            {
                var inputBox = input.GetChild("title")?.asTextInput;
                if (inputBox != null && _onInputScrollBegin != null)
                {
                    inputBox.onTouchBegin.Remove(_onInputScrollBegin);
                    inputBox.onTouchMove.Remove(_onInputScrollMove);
                    inputBox.onTouchEnd.Remove(_onInputScrollEnd);
                }
                input.RemoveFromParent();
                input.Dispose();
            }
            _blankInputs.Clear();
            _singleInputContainer.height = _contentRootMinH;
            _singleInputContainer.GetController("answer").selectedPage = "empty";
        }

        /// <summary>
        /// The commit button is enabled only when every blank has text; with no blanks at all, 0 ==
        /// 0, so it is enabled.
        /// </summary>
        protected override void UpdateCommitBtnState()
        {
            base.UpdateCommitBtnState();
            int nonEmptyBlanks = 0;
            foreach (var input in _blankInputs)
            {
                if (!string.IsNullOrEmpty(input.text))
                {
                    ++nonEmptyBlanks;
                }
            }
            bool isCommitable = nonEmptyBlanks == _blankInputs.Count;
            _commitBtnCtrl.SetSelectedPage(isCommitable ? "true" : "false");
        }

        /// <summary>
        /// Switches every blank between the system keyboard and the in-app one; keyboardInput is
        /// off only for DraviLix. The choice is also stored on each option, so the next click on
        /// the input's mask applies it again.
        /// </summary>
        public void OnKeyboardTypeChanged(eKeyboardType keyboardType)
        {
            foreach (var input in _blankInputs)
            {
                GTextInput inputBox = input.GetChild("title").asTextInput;
                inputBox.keyboardInput = !(keyboardType == eKeyboardType.DraviLix);

                PBBlankOption opt = input.data as PBBlankOption;
                opt.keyboardType = keyboardType;
            }
        }
        /// <summary>
        /// Wires each input. Clicking clickMask hides the mask and focuses the box. Focus-in
        /// records _focusInput, marks the input "focusIn" and, on mobile with the system keyboard
        /// off, opens or refreshes the custom keyboard popup. Focus-out, only without the event
        /// layer, restores the mask, resets the page and closes the popup. lockEnglishInput
        /// restricts the platform keyboard type or the IME.
        /// </summary>
        void InitInputCommonEvent()
        {
            foreach (GLabel input in _blankInputs)
            {
                PBBlankOption opt = input.data as PBBlankOption;
                GTextInput inputBox = input.GetChild("title").asTextInput;
                var clickMask = input.GetChild("clickMask");
                clickMask.onClick.Add(() =>
                {
                    inputBox.keyboardInput = !(opt.keyboardType == eKeyboardType.DraviLix);
                    inputBox.RequestFocus();
                    clickMask.visible = false;
                });
                inputBox.onFocusIn.Add(() =>
                {
                    // While the commit button is hidden, focus is dropped at once and nothing else
                    // runs.
                    if (!_commitBtn.visible)
                    {
                        Stage.inst.focus = null;
                        return;
                    }

                    // With the event layer on, focus-out does not reset pages, so the previously
                    // focused input is reset here when focus moves to another one. A repeated
                    // focus-in on the same box returns early. Unless ReplacePBWebview is set,
                    // focus is not accepted until the reading popup's browser exists.
                    if (GlobalDefine.EnableDiyKeyboardEventLayer)
                    {
                        PopupProgramReadingMediator readingMediator = VeryFacade.Instance.RetrieveMediator("PopupProgramReading") as PopupProgramReadingMediator;
                        if (GlobalDefine.ReplacePBWebview ? false : readingMediator?.browserContent?.Browser == null)
                        {
                            VeryFacade.Instance.ShowHint("数据准备中...");
                            return;
                        }

                        if (_focusInput == inputBox)
                        {
                            return;
                        }

                        if (_focusInput != null)
                        {
                            string page = string.IsNullOrEmpty(_focusInput.text) ? "empty" : "raw";
                            _focusInput.parent.GetController("answer").selectedPage = page;
                        }
                    }

                    _focusInput = inputBox;
                    input.GetController("answer").selectedPage = "focusIn";
                    // 移动端弹出原生输入法，和移动端的选择键盘多端冲突
                    if (UnityEngine.Application.isMobilePlatform && !inputBox.keyboardInput)
                    {
                        // Settings passed to the keyboard popup. An already open popup is
                        // refreshed with them; otherwise a new one opens and is given either the
                        // reading popup's browser or its task root, depending on ReplacePBWebview.
                        var windowData = new Dictionary<string, object>
                        {
                            { "moveUpView", _questionFrame.parent },
                            { "inputBox", inputBox },
                            { "lockEngligh", opt.lockEnglishInput },
                            { "enableNewline", opt.enableNewline },
                            { "theme", "cpp" },
                            { "enableEventLayer", GlobalDefine.EnableDiyKeyboardEventLayer },
                            { "bottomRef", input },
                            { "bottomRefOffset", 5f }
                        };
                        PopupDiyKeyboardMediator keyboardMediator = VeryFacade.Instance.RetrieveMediator(PopupDiyKeyboardMediator.NAME) as PopupDiyKeyboardMediator;
                        if (keyboardMediator != null)
                        {
                            keyboardMediator.Refresh(new object[] { windowData });
                        }
                        else
                        {
                            if (GlobalDefine.EnableDiyKeyboardEventLayer && !GlobalDefine.ReplacePBWebview)
                            {
                                PopupProgramReadingMediator readingMediator = VeryFacade.Instance.RetrieveMediator("PopupProgramReading") as PopupProgramReadingMediator;
                                windowData.Add("browsers", new EmbeddedBrowser[] { readingMediator.browserContent.Browser });
                            }

                            if (GlobalDefine.ReplacePBWebview)
                            {
                                var readingMediator = VeryFacade.Instance.RetrieveMediator("PopupProgramReading") as PopupProgramReadingMediator;
                                windowData.Add("objects", new GObject[] { readingMediator.TaskTarget.root });
                            }

                            // The keyboard hint shows only once, tracked by the app proxy's
                            // preference flag.
                            VeryFacade.Instance.ShowWindowAsync("PopupDiyKeyboard.Main", new object[] { windowData }, false);
                            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                            if (!appProxy.HasDiyKeyboardToastPref())
                            {
                                appProxy.SetDiyKeyboardToastPref(1);
                                VeryFacade.Instance.ShowHint("当前键盘为【星河键盘】");
                            }
                        }
                    }
                });
                // With the event layer on, this handler does nothing; the page reset happens on
                // the next focus-in or in ClearFocus.
                inputBox.onFocusOut.Add((EventContext ctx) =>
                {
                    if (!GlobalDefine.EnableDiyKeyboardEventLayer)
                    {
                        _focusInput = null;
                        clickMask.visible = true;
                        string page = string.IsNullOrEmpty(inputBox.text) ? "empty" : "raw";
                        input.GetController("answer").selectedPage = page;
                        PopupDiyKeyboardMediator keyboardMediator = VeryFacade.Instance.RetrieveMediator(PopupDiyKeyboardMediator.NAME) as PopupDiyKeyboardMediator;
                        if (keyboardMediator != null)
                            VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_POPUP_DIY_KEY_BOARD");
                    }
                });

                // Picks a platform keyboard type on Android and iPhone and disables the IME on
                // other platforms.
                if (opt.lockEnglishInput)
                {
                    if (UnityEngine.Application.platform == RuntimePlatform.Android)
                    {
                        inputBox.keyboardType = 3;
                    }
                    else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        inputBox.keyboardType = 1;
                    }
                    else
                    {
                        inputBox.disableIME = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text of every blank in order as a JSON array, with the same U+2006 stripping
        /// on iPhone as grading. It reads the inputs directly, so it does not depend on
        /// BeginCheckAnswer having run.
        /// </summary>
        protected override JsonData BuildTrackAnswer()
        {
            JsonData answer = new JsonData();
            answer.SetJsonType(JsonType.Array);
            for (int i = 0; i < _blankInputs.Count; i++)
            {
                GLabel blank = _blankInputs[i];
                string input = blank.text;
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    input = input.Replace("\u2006", string.Empty);
                }
                answer.Add(input);
            }

            return answer;
        }

        /// <summary>
        /// Appends the per-blank details from the last BeginCheckAnswer (content, uuid, isRight as
        /// 1 or 0) to the base answer as an array; before any check it adds nothing.
        /// </summary>
        public override JsonData BuildEventAnswer()
        {
            JsonData answer = base.BuildEventAnswer();
            answer.SetJsonType(JsonType.Array);
            foreach (var item in _answerDetails)
            {
                answer.Add(item.Value);
            }
            return answer;
        }

        /// <summary>
        /// True while any of the three mouse buttons is held; while it is, OnUpdate only records
        /// the caret and dispatches no onChanged.
        /// </summary>
        bool IsMousePressed()
        {
            return Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
        }

        /// <summary>
        /// Runs each frame, but only while an input is focused. Holding Backspace for more than 3
        /// seconds clears the focused box and raises onChanged, so size and commit state update. In
        /// COMPLETION_ONE, when the caret has moved since the last frame and no mouse button is
        /// down, onChanged is raised again. That runs OnSingleInputBoxChanged, which scrolls the
        /// pane to the caret's line.
        /// </summary>
        public override void OnUpdate()
        {
            if (_focusInput != null)
            {
                if (UnityEngine.Input.GetKey(KeyCode.Backspace))
                {
                    _keyBackSpaceHoldTime += Time.deltaTime;
                    if (_keyBackSpaceHoldTime > 3)
                    {
                        _keyBackSpaceHoldTime = float.MinValue;
                        _focusInput.text = "";
                        _focusInput.inputTextField.DispatchEvent("onChanged", null);
                    }
                }
                else if (UnityEngine.Input.GetKeyUp(KeyCode.Backspace))
                {
                    _keyBackSpaceHoldTime = 0;
                }

                if (_questionTemplate.answerMode == eAnswerMode.COMPLETION_ONE)
                {
                    if (_caretPosition != _focusInput.inputTextField.caretPosition && !IsMousePressed())
                    {
                        _caretPosition = _focusInput.inputTextField.caretPosition;
                        if (string.IsNullOrEmpty(_focusInput.text))
                        {
                            // An empty box is only assigned empty text; onChanged is not raised
                            // for it.
                            _focusInput.text = "";
                        }
                        else
                        {
                            _focusInput.inputTextField.DispatchEvent("onChanged", null);
                        }
                    }
                    else if (IsMousePressed())
                    {
                        _caretPosition = _focusInput.inputTextField.caretPosition;
                    }
                }
            }
        }
        /// <summary>
        /// Set once the current touch qualifies as a vertical drag; cleared on touch begin and
        /// touch end.
        /// </summary>
        bool _isVerticalScrolling = false;

        /// <summary>
        /// After the base wrong feedback, the commit button shows as disabled until the next edit
        /// runs UpdateCommitBtnState again.
        /// </summary>
        protected override void WrongFeedback()
        {
            base.WrongFeedback();
            _commitBtnCtrl.SetSelectedPage("false");
        }

        /// <summary>
        /// Forgets the focused input and returns its page to empty or raw, unless grading already
        /// marked it right or wrong. The controller is read from the text box's parent, the label
        /// the render methods built; the engine's own focus is not touched.
        /// </summary>
        public void ClearFocus()
        {
            if (_focusInput != null)
            {
                var page = _focusInput.parent.GetController("answer").selectedPage;
                if (page != "right" && page != "wrong")
                {
                    var p = string.IsNullOrEmpty(_focusInput.text) ? "empty" : "raw";
                    _focusInput.parent.GetController("answer").selectedPage = p;
                }
                _focusInput = null;
            }
        }
    }
}
