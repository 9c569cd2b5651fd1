/*
 * Builds, lays out and runs one exam question inside a scrolling FairyGUI component. It shows the
 * stem text or a fill-in input, an optional stem picture and a grid of option buttons, and in
 * review mode it adds an answer bar and an answer picture. The constructor creates the template
 * and scales it to the root's width. Render then stacks each element downward with a running lastY
 * and sets the content height. Update, called each frame, chains queued auto-play audio and hooks
 * the fill-in input once it exists. OnAnswer writes the user's choice back into the question,
 * while IsAnswerReady reports through OnAnswerReady whether an answer is present.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using FairyGUI.Utils;
using Dravilix.Morton3D.Player;
using UnityEngine;
using VeryFS.Creation;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class CourseExamQuestionContent
    {
        /// <summary>
        /// Maps an option index to the letter shown on the option and stored in userAnswer, so
        /// option indices must stay below 26.
        /// </summary>
        protected readonly string[] OPTION_INDEX_MAP = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };
        
        protected GComponent root;
        protected ExamQuestion question;
        /// <summary>
        /// Set from the constructor's isAnalyze flag; true means review mode, where options are
        /// read-only, the answer bar is shown and no audio is queued for auto-play.
        /// </summary>
        protected bool isAnswerMode;

        protected GComponent content;
        protected GTextInput _textInput;

        protected List<GButton> _options;
        protected Controller _optionController;

        private bool isAnswerReady = false;
        public bool IsAnswerReady
        {
            get { return isAnswerReady; }
            // Fires OnAnswerReady on every assignment, even when the value does not change.
            protected set
            {
                isAnswerReady = value;
                OnAnswerReady?.Invoke(isAnswerReady);
            }
        }

        public string NoAnswerHintText
        {
            get
            {
                // Type 3 is the fill-in question (see OnAnswer), so it gets the fill-in prompt;
                // every other type gets the selection prompt.
                return question != null && question.question.questionType == 3 ? "请先填写答案" : "请先选择答案";
            }
        }

        public Action<bool> OnAnswerReady = null;
        public Action<bool> OnShowScrollDown = null;

        public CourseExamQuestionContent(GComponent root, ExamQuestion question, bool isAnalyze, Dictionary<string, ScratchOnlineRes> resDic)
        {
            this.root = root;
            this.question = question;
            isAnswerMode = isAnalyze;
            _resDic = resDic;

            GObject obj = UIPackage.CreateObject("Morton", "ExamQuestionTemplete");
            content = obj.asCom;
            root.AddChild(content);

            Vector2 contentSize = content.size;
            // contentScale maps template width onto root width, and adaptedHeight is the root
            // height in unscaled template units. Example: root 1080x1920 and template width 720
            // give a scale of 1.5 and an adaptedHeight of 720*1920/1080 = 1280, which fills
            // exactly one screen once scaled.
            float contentScale = root.size.x / content.size.x;
            this.contentScale = contentScale;
            oneScreenSize = contentSize;
            adaptedHeight = contentSize.x * root.size.y / root.size.x;
            contentSize.y = adaptedHeight;
            content.size = contentSize;
            content.SetScale(contentScale, contentScale);
            content.SetXY(0, 0);

            // In review mode the scroll-down hint stays visible until 90% of the scroll range is
            // passed; while answering it is always hidden.
            root.scrollPane.onScroll.Add(()=>
            {
                if (isAnswerMode)
                {
                    OnShowScrollDown?.Invoke(root.scrollPane.percY < 0.9f);
                }
                else
                {
                    OnShowScrollDown?.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Holds the clips queued by AddAutoAudio during Render; they play one after another
        /// through Update, and curAudio is the clip playing now.
        /// </summary>
        private Queue<EQAudioItem> autoAudioQueue = new Queue<EQAudioItem>();
        protected EQAudioItem curAudio = null;
        public void Update()
        {
            if (curAudio != null)
            {
                // A finished clip is stopped and cleared. Only an auto clip starts the next queued
                // one, so a clip played by hand does not restart the sequence.
                if (!curAudio.IsPlaying)
                {
                    curAudio.Stop();
                    var isAuto = curAudio.IsAuto;
                    curAudio = null;
                    if (isAuto)
                    {
                        PlayAutoAudio();
                    }
                }
            }

            // The input exists only after the rich text parses the input tag written by Render, so
            // the lookup is retried each frame. Once _textInput is set the retry stops, which
            // keeps the handlers from being added twice.
            if (question.question.questionType == 3 && _textInput == null)
            {
                GRichTextField field = content.GetChildByPath("title.txtStem") as GRichTextField;
                if (field != null)
                {
                    HtmlElement element = field.richTextField.GetHtmlElement("answer");
                    if (element != null && element.type == HtmlElementType.Input)
                    {
                        HtmlInput inputElement = element.htmlObject as HtmlInput;
                        _textInput = inputElement.textInput;
                        _textInput.corner = 5;
                        _textInput.onFocusIn.Add(OnTextInputFocusIn);
                        _textInput.onFocusOut.Add(OnTextInputFocusOut);
                        _textInput.onChanged.Add(OnInputTextChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Update and Render use content, so neither may be called after this sets it to null.
        /// </summary>
        public void Dispose()
        {
            if (curAudio != null)
            {
                curAudio.Stop();
                curAudio = null;
            }
            content.RemoveFromParent();
            content.Dispose();
            content = null;

            EndAnswer();
        }

        /// <summary>
        /// oneScreenSize is the template size in unscaled units. answerStartY is set by
        /// CreateAnalyze and read by ScrollToAnswer.
        /// </summary>
        private Vector2 oneScreenSize;
        private float adaptedHeight;
        private float answerStartY;

        /// <summary>
        /// Caps a picture's display width at 1.3 times its pixel width.
        /// </summary>
        const float TexGlobalScale = 1.3f;
        private float contentScale;
        private Dictionary<string, ScratchOnlineRes> _resDic;

        /// <summary>
        /// Looks up a texture already loaded under this URL and returns null if the dictionary has
        /// none; nothing is fetched here.
        /// </summary>
        private Texture2D GetImageTex(string url)
        {
            if (_resDic.TryGetValue(url, out var resource))
            {
                return resource.Tex;
            }
            return null;
        }

        /// <summary>
        /// 播放自动播放的音频
        /// </summary>
        private void PlayAutoAudio()
        {
            if (autoAudioQueue.Count > 0)
            {
                curAudio = autoAudioQueue.Dequeue();
                curAudio.Play(false);
            }
        }

        /// <summary>
        /// 播放音频
        /// </summary>
        /// <param name="button">试听按钮</param>
        /// <param name="url">音频地址</param>
        protected void PlayAudio(GButton button, string url)
        {
            // A manual play clears any pending auto-play clips. Pressing the button of the clip
            // now playing stops it without replaying, which acts as a toggle; any other button
            // stops the current clip and starts its own.
            autoAudioQueue.Clear();
            bool isSelf = false;
            if (curAudio != null)
            {
                if (curAudio.Button == button) isSelf = true;
                curAudio.Stop();
                curAudio = null;
            }
            if (isSelf)
            { }
            else
            {
                curAudio = new EQAudioItem(button, url, false);
                curAudio.Play(false);
            }
        }

        /// <summary>
        /// 添加题干播放
        /// </summary>
        /// <param name="button">试听按钮</param>
        /// <param name="url">音频地址</param>
        protected void AddAutoAudio(GButton button, string url)
        {
            autoAudioQueue.Enqueue(new EQAudioItem(button, url, true));
        }

        /// <summary>
        /// Options are scaled to 0.75, so each size is divided by 0.75 to keep the scaled option
        /// width units wide. For example, a width of 300 sets 400, which renders as 300.
        /// </summary>
        protected void CreateOption(QuestionOption define, int index, float width, bool userSelected, bool isAnswer)
        {
            string nameStr = "EQOption";
            var option = UIPackage.CreateObject("Morton", nameStr).asButton;
            option.scale = Vector2.one* 0.75f;

            GTextField label = option.GetChild("title").asTextField;
            GLabel image = option.GetChild("image").asLabel;
            label.visible = false;
            label.autoSize = AutoSizeType.Height;
            label.verticalAlign = VertAlignType.Middle;
            TextFormat format = label.textFormat;
            format.align = AlignType.Left;
            Controller colorController = option.GetController("frame");
            if (colorController != null)
            {
                colorController.selectedIndex = 0;
            }

            // A picture takes precedence over text. If both are empty, a placeholder height of
            // 320/12/0.75 (about 35.6) is used.
            if (!string.IsNullOrEmpty(define.picUrl))
            {
                GLoader imageComp = image.GetChild("icon").asLoader;
                imageComp.autoSize = false;
                imageComp.fill = FillType.Scale;
                imageComp.align = AlignType.Left;
                var tex = GetImageTex(define.picUrl);

                if (tex != null)
                {
                    imageComp.texture = new NTexture(tex);
                    // The display width in root pixels is the smaller of the option width and the
                    // capped texture width; the height keeps the aspect ratio and is converted
                    // back to option units. Example: width 300, scale 1.5 and a 200x100 texture
                    // give min(450, 260) = 260 and a height of 130, so 130/1.5/0.75 ≈ 115.6.
                    var realWidth = Mathf.Min(width * contentScale, tex.width* TexGlobalScale);
                    var realHeight = tex.height* realWidth / tex.width;
                    imageComp.width = width / 0.75f;
                    imageComp.height = realHeight / contentScale / 0.75f;
                }
                else
                {
                    imageComp.width = width / 0.75f;
                    imageComp.height = 320 / 12f / 0.75f;
                }
                image.size = imageComp.size;
            }
            else if (!string.IsNullOrEmpty(define.content))
            {
                label.visible = true;
                image.width = width / 0.75f;
                label.text = define.content;
                // The label autosizes its height to the text, and the frame follows that height.
                image.height = label.height;
                label.y = image.y;
            }
            else
            {
                image.width = width / 0.75f;
                image.height = 320 / 12f / 0.75f;
            }

            var selectController = option.GetController("index");
            selectController.SetSelectedIndex(0);
            (option.GetChild("index").asTextField).text = OPTION_INDEX_MAP[index];
            content.AddChild(option);
            _options.Add(option);

            GButton btnVoice = option.GetChild("btnVoice").asButton;
            // Stops the click from reaching the option, so tapping the voice button does not
            // toggle the selection.
            btnVoice.onClick.Add(evt =>
            {
                evt.StopPropagation();
            });
            btnVoice.visible = !string.IsNullOrEmpty(define.audioUrl);
            if (!string.IsNullOrEmpty(define.audioUrl))
            {
                // Render queues the stem clip before it creates any options, so auto-play plays
                // the stem first and then each option in order.
                if (!isAnswerMode)
                {
                    AddAutoAudio(btnVoice, define.audioUrl);
                }
                btnVoice.onClick.Add(() =>
                {
                    PlayAudio(btnVoice, define.audioUrl);
                });
            }

            if (isAnswerMode)
            {
                // In review mode, clicks on the raw child are swallowed so the option cannot be
                // toggled. The answer controller uses page 2 for every correct option, page 1 for
                // a wrong pick and page 0 otherwise, and the my controller marks the user's picks.
                option.GetChild("raw").onClick.Add(evt =>
                {
                    evt.StopPropagation();
                });
                option.selected = false;
                option.GetController("answer").selectedIndex = isAnswer ? 2 : userSelected ? 1 : 0;
                option.GetController("my").selectedIndex = userSelected ? 1 : 0;
            }
            else
            {
                // After each click, readiness is recomputed by scanning all options; it is true
                // when any option's button controller is on page 1.
                option.onClick.Add(() =>
                {
                    foreach (var comp in _options)
                    {
                        if (comp.GetController("button").selectedIndex == 1)
                        {
                            IsAnswerReady = true;
                            return;
                        }
                    }
                    IsAnswerReady = false;
                });
                option.selected = userSelected;
            }
        }

        /// <summary>
        /// Places the answer bar 20 units below lastY and the answer picture 100 units below, and
        /// records answerStartY for scrolling. The answer field is used as a texture key.
        /// </summary>
        protected void CreateAnalyze(ref float lastY)
        {
            answerStartY = lastY + 20;
            GObject obj = UIPackage.CreateObject("Morton", "EQAnswerBar");
            GComponent answerBar = obj.asCom;
            content.AddChild(answerBar);
            answerBar.SetScale(0.75f, 0.75f);
            answerBar.SetXY(0, lastY + 20);
            GButton btnVoice = answerBar.GetChild("btnVoice").asButton;
            btnVoice.visible = false;

            if (!string.IsNullOrEmpty(question.question.answer))
            {
                GLoader answerContent = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                content.AddChild(answerContent);
                answerContent.x = 0;
                answerContent.y = lastY + 100;
                answerContent.fill = FillType.Scale;
                var tex = GetImageTex(question.question.answer);

                if (tex != null)
                {
                    answerContent.texture = new NTexture(tex);
                    // The width is capped by the root width instead of the option width. Example:
                    // root width 1080, scale 1.5 and a 1000x500 texture give min(1080, 1300) =
                    // 1080 by 540, which is 720x360 in content units.
                    var realWidth = Mathf.Min(root.size.x, tex.width* TexGlobalScale);
                    var realHeight = tex.height* realWidth / tex.width;
                    answerContent.width = realWidth / contentScale;
                    answerContent.height = realHeight / contentScale;
                }
                else
                {
                    answerContent.texture = null;
                    answerContent.width = 0;
                    answerContent.height =0;
                }

                // The answer section takes at least one screen (adaptedHeight), so the answer can
                // be scrolled to the top of the view.
                lastY += Mathf.Max(answerContent.height + 100, adaptedHeight);
            }
            else
            {
                lastY += adaptedHeight;
            }
        }

        public void Render()
        {
            float lastY = 0;
            GButton btnVoice = null;
            // With no stem text the title is hidden, the standalone voice button is used instead,
            // and lastY stays at 0.
            if (string.IsNullOrEmpty(question.question.content))
            {
                content.GetChild("title").asCom.visible = false;
                btnVoice = content.GetChildByPath("btnOnlyVoice").asButton;
                btnVoice.visible = !string.IsNullOrEmpty(question.question.audioUrl);
            }
            else
            {
                content.GetChildByPath("btnOnlyVoice").asButton.visible = false;
                GComponent title = content.GetChild("title").asCom;
                GRichTextField txtStem = content.GetChildByPath("title.txtStem").asRichTextField;
                btnVoice = content.GetChildByPath("title.btnVoice").asButton;
                btnVoice.visible = !string.IsNullOrEmpty(question.question.audioUrl);
                if (question.question.questionType == 3)
                {
                    string color = "#7D97C2";
                    if (isAnswerMode)
                    {
                        color = question.userAnswer == question.question.answerContent ? "#03AB00" : "#FF4A17";
                    }

                    txtStem.touchable = !isAnswerMode;
                    // Replaces the ${answer} placeholder with an inline input prefilled with
                    // userAnswer. In review mode the border color depends on whether userAnswer
                    // exactly equals answerContent, and the stem stops taking touches.
                    txtStem.text = question.question.content.Replace("${answer}", $"<input name='answer' width='200' height='40' type='text' value='{question.userAnswer}' border-color='{color}'/>");
                }
                else
                {
                    txtStem.text = question.question.content;
                }
                content.GetController("headTxtState").selectedIndex = 1;
                // The stem is shifted right to clear the voice button when it is shown. Stems
                // taller than 40 start higher, and the title is at least 96 tall.
                txtStem.x = btnVoice.visible ? 85 : 22;
                txtStem.y = txtStem.height > 40 ? 19 : 33;
                title.visible = true;
                title.height = Mathf.Max((txtStem.height + 30), 96);
                lastY += title.height + 10;

            }
            if (!string.IsNullOrEmpty(question.question.audioUrl))
            {
                btnVoice.onClick.Add(() =>
                {
                    // Rechecks the question when the click happens, not only when the handler is
                    // added.
                    if (question != null && !string.IsNullOrEmpty(question.question.audioUrl))
                    {
                        PlayAudio(btnVoice, question.question.audioUrl);
                    }
                });
                if(!isAnswerMode)AddAutoAudio(btnVoice, question.question.audioUrl);
            }

            if (!string.IsNullOrEmpty(question.question.picUrl))
            {
                GLoader questionContent = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
                content.AddChild(questionContent);
                questionContent.x = 0;
                questionContent.y = lastY;
                questionContent.fill = FillType.Scale;
                var tex = GetImageTex(question.question.picUrl);

                if (tex != null)
                {
                    questionContent.texture = new NTexture(tex);
                    var realWidth = Mathf.Min(root.size.x, tex.width* TexGlobalScale);
                    var realHeight = tex.height* realWidth / tex.width;
                    questionContent.width = realWidth / contentScale;
                    questionContent.height = realHeight / contentScale;

                }
                else
                {
                    questionContent.texture = null;
                    questionContent.width = 0;
                    questionContent.height = 0;

                }

                lastY += questionContent.height + 10;
            }

            if (question.options.Count > 0)
            {
                _options = new List<GButton>();
                var columns = question.question.columns;
                // Column width and grid positions come from the template width. Example: width 720
                // with 2 columns gives oneWidth 320, and x positions of 10 and 370. Ceiling
                // division gives the row count, so 5 options in 2 columns make 3 rows. columns
                // must be at least 1.
                var oneWidth = oneScreenSize.x / columns - 40;
                for (int i = 0; i < question.options.Count; i++)
                {
                    // Selection is a substring test on the stored letters, which works on
                    // comma-joined values such as "A,C".
                    CreateOption(question.options[i], i, oneWidth, question.userAnswer.Contains(OPTION_INDEX_MAP[i]), question.options[i].correct);
                }
                var rows = (question.options.Count + columns - 1) / columns;

                for (int i = 0; i < rows; ++i)
                {
                    float maxHeight = 0;
                    for (int j = 0; j < columns; j++)
                    {
                        int index = i * columns + j;
                        if (index >= _options.Count) break;
                        _options[index].x = 10 + j * (oneWidth + 40);
                        _options[index].y = lastY;
                        // Each row is as tall as its tallest option after scaling, plus a 20-unit
                        // gap.
                        maxHeight = Mathf.Max(maxHeight, (_options[index].height) * _options[index].scaleY);
                    }

                    lastY += maxHeight + 20;
                }

                // For type 2, each option is linked to its own page of one shared controller, so
                // selecting one option deselects the others. Type 4 options stay independent and
                // allow several picks.
                if (question.question.questionType == 2)
                {
                    _optionController = new Controller();
                    _optionController.name = "optionStatus";
                    _optionController.AddPage("0");
                    content.AddController(_optionController);
                    for (int i = 0; i < _options.Count; ++i)
                    {
                        _optionController.AddPage((i + 1).ToString());
                        _options[i].relatedController = _optionController;
                        _options[i].relatedPageId = _optionController.GetPageId(i + 1);
                    }
                }
            }

            // The content is always at least one screen tall.
            if (lastY < adaptedHeight) lastY = adaptedHeight;
            if (isAnswerMode)
            {
                CreateAnalyze(ref lastY);
            }
            content.height = lastY;

            // Resets to the top before either scrolling to the answer or hiding the hint.
            root.scrollPane.SetPosY(0, false);

            if (isAnswerMode)
            {
                // The returned task is not awaited, so Render continues while the scroll waits.
                ScrollToAnswer();
            }
            else
            {
                OnShowScrollDown?.Invoke(false);
            }
            // Starts the auto-play queue; in review mode the queue is empty, so nothing plays.
            PlayAutoAudio();
        }

        public async FSTask ScrollToAnswer()
        {
            await FSTask.Delay(30);
            // answerStartY is in unscaled content units, so it is multiplied by the content scale
            // to get a root scroll position.
            root.scrollPane.SetPosY(answerStartY * content.scaleY, true);
        }

        public void ScrollToBottom()
        {
            root.scrollPane.ScrollBottom(true);
        }

        private void OnTextInputFocusIn()
        {
            _textInput.borderColor = ToolSet.ConvertFromHtmlColor("#297AFF");
        }

        private void OnTextInputFocusOut()
        {
            _textInput.borderColor = ToolSet.ConvertFromHtmlColor("#7D97C2");
        }

        private void OnInputTextChanged()
        {
            // Any non-empty text, whitespace included, counts as an answer.
            if (string.IsNullOrEmpty(_textInput.text)) IsAnswerReady = false;
            else IsAnswerReady = true;
        }

        /// <summary>
        /// For types 2 and 4, selected letters are joined in option order; picks 0 and 2 give "A,C"
        /// and no pick gives "". For type 3 the input text is used, or "" if the input has not been
        /// found yet. Other types leave userAnswer unchanged. Types 2 and 4 need Render to have
        /// created _options.
        /// </summary>
        public void OnAnswer()
        {
            if (question.question.questionType == 2 || question.question.questionType == 4)//选择题
            {
                string answer = "";
                for (int i = 0; i < _options.Count; i++)
                {
                    if (_options[i].selected)
                    {
                        answer += answer.Length == 0 ? OPTION_INDEX_MAP[i] : "," + OPTION_INDEX_MAP[i];
                    }
                }
                question.userAnswer = answer;
            }
            else if (question.question.questionType == 3)//填空题
            {
                string answer = "";
                if (_textInput != null) answer = _textInput.text;
                question.userAnswer = answer;
            }
        }

        /// <summary>
        /// Called at the end of Dispose; it currently does nothing.
        /// </summary>
        public void EndAnswer()
        {

        }
    }
}
