/*
 * Builds one button per option of a choice template, restores the last answer's selection, and
 * grades the selection against the options flagged as correct. OnRender calls CreateOption in
 * template order, filling _options and _answerIndex, which every later method indexes in parallel.
 * In answer mode options are read-only and show correct and user-choice marks; otherwise clicks
 * update IsAnswerReady. BeginCheckAnswer marks results, EndCheckAnswer clears them and may shuffle
 * option positions after a wrong answer. OnAnswer and GetAnswerEx build the same
 * ChoiceQuestionAnswer, but only OnAnswer counts the attempt and commits it.
 */
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Vector2 = UnityEngine.Vector2;
using static Dravilix.Morton3D.Player.Config.Question;

namespace Dravilix.Morton3D.Player
{
    public class ChoiceExamQuestionContent : ExamQuestionContent
    {
        /// <summary>
        /// Holds the indices of template options flagged isAnswer; it is rebuilt in OnRender and
        /// used for grading and result marks.
        /// </summary>
        protected List<int> _answerIndex;
        /// <summary>
        /// Option buttons in template order, so index i always means template option i, even after
        /// EndCheckAnswer shuffles their positions.
        /// </summary>
        protected List<GButton> _options;
        /// <summary>
        /// Created only when exactly one option is correct.
        /// </summary>
        protected Controller _optionController;

        public ChoiceExamQuestionContent(GComponent root, Question question, EQuestionContentMode mode) : base(root,
            question, mode)
        {
            _answerIndex = new List<int>();
            _options = new List<GButton>();
            _optionController = null;
        }

        /// <summary>
        /// 根据配置创建选项
        /// </summary>
        /// <param name="define">配置</param>
        /// <param name="displayNumber">显示选项序号</param>
        /// <param name="index">选项序号</param>
        /// <param name="userSelected">该选项是否被用户选择</param>
        /// <param name="isAnswer">该选项是否为正确答案</param>
        protected void CreateOption(QuestionTemplate.OptionDefine define, bool displayNumber, int index, bool userSelected,
            bool isAnswer)
        {
            // Picks the component by features. For example, an option with no image, zero size, no
            // audio and no numbering, outside answer mode with horizontal layout, gets
            // EQOption2_auto_FunC.
            var strType = (isAnswerMode || displayNumber || define.audio != null || define.image != null)
                ? "EQOption"
                : "EQOption2";
            if (define.image == null && define.size.Equals(Vector2.zero))
            {
                strType = (isAnswerMode || displayNumber || define.audio != null)
                    ? "EQOption_auto"
                    : "EQOption2_auto";
            }

            if (_layOutType == LayOutType.HORIZONTAL || _layOutType == LayOutType.VERTICAL)
            {
                strType = strType + "_FunC";
            }

            var option = UIPackage.CreateObject("Morton", strType).asButton;
            option.gameObjectName = $"ht_choiceOption_{index + 1}";
            // Options are drawn at 0.75 scale, so the sizes and font sizes below are divided by
            // 0.75 to appear at their configured values.
            option.scale = Vector2.one * 0.75f;

            var indexComponent = option.GetChild("index");

            // Re-widens the option whenever the index label changes size.
            indexComponent.onSizeChanged.Add(() => { AdjustSizeOnIndexChanged(option); });

            var auxiliaryBtnCtl = option.GetController("auxiliaryBtn");
            // The auxiliary slot starts on none; zoom or voice may replace it below.
            auxiliaryBtnCtl.SetSelectedPage("none");

            var frameCtl = option.GetController("frame");
            if (frameCtl != null)
            {
                frameCtl.selectedIndex = 0;
            }

            if (define.image != null)
            {
                var imageComponent = option.GetChild("image").asLabel;
                var imageComponent1 = imageComponent.GetChild("icon");
                (imageComponent1 as CustomGLoader).DownloadCallback = (isOK, texture) =>
                {
                    // For example, a 200x100 texture with scale 0.6 gives a 160x80 label (0.6 /
                    // 0.75 = 0.8).
                    if (texture != null)
                    {
                        //图片尺寸根据截图窗口大小动态调整
                        imageComponent.size = new Vector2(texture.width, texture.height) * define.scale / 0.75f;
                    }
                };

                imageComponent1.onSizeChanged.Add(() =>
                {
                    if (define.audio == null)
                    {
                        // The zoom button is offered only for images without audio whose scaled
                        // width and height both reach 120; options with audio keep the voice page.
                        if (imageComponent1.width * define.scale >= 120 && imageComponent1.height * define.scale >= 120)
                        {
                            auxiliaryBtnCtl.SetSelectedPage("zoom");
                        }
                        else
                        {
                            auxiliaryBtnCtl.SetSelectedPage("none");
                        }
                    }
                });

                imageComponent.icon = define.image.GetResourcePath();
                // Sets an initial size from the loader's current size until the download callback
                // resizes it.
                imageComponent.size = imageComponent1.size * define.scale / 0.75f;

                imageComponent1.scale = Vector2.one * define.scale / 0.75f;

                var btnZoom = option.GetChild("btnZoom").asButton;
                btnZoom.onClick.Add((evt) =>
                {
                    // Keeps the click from reaching the option, so zooming never toggles its
                    // selection.
                    evt.StopPropagation();
                    var url = define.image.GetResourcePath();
                    _ = VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { url }, true);
                });
            }
            else
            {
                if (!define.size.Equals(Vector2.zero))
                {
                    // For example, a size of 300x90 becomes 400x120 and displays as 300x90 after
                    // scaling.
                    option.size = define.size / 0.75f;
                }
            }

            option.xy = define.pos;

            if (displayNumber)
            {
                option.GetController("index").SetSelectedIndex(0);
                // The label text comes from OPTION_INDEX_MAP by option index.
                option.GetChild("index").asTextField.text = OPTION_INDEX_MAP[index];
            }
            else
            {
                option.GetController("index").SetSelectedIndex(1);
            }

            content.AddChild(option);

            var title = option.GetChild("title").asTextField;
            title.verticalAlign = VertAlignType.Middle;

            var fmt = title.textFormat;
            fmt.color = define.textColor;
            // For example, font size 24 becomes 32, and 25 rounds up from 33.3 to 34.
            fmt.size = (int)System.Math.Ceiling(define.fontSize / 0.75f);
            fmt.align = AlignType.Center;
            title.text = define.text;
            _options.Add(option);

            var btnVoice = option.GetChild("btnVoice").asButton;
            // Voice clicks never toggle the option, whether or not the option has audio.
            btnVoice.onClick.Add((evt) => { evt.StopPropagation(); });
            if (define.audio != null)
            {
                auxiliaryBtnCtl.SetSelectedPage("voice");

                if (!isAnswerMode)
                {
                    // Auto-play is queued only outside answer mode.
                    AddAutoAudio(btnVoice, define.audio.GetResourcePath());
                }

                btnVoice.onClick.Add(() =>
                {
                    PlayAudio(btnVoice, define.audio.GetResourcePath());
                });
            }

            // 答案模式下的选项要重置一次用户选择，
            // 因为用户选项可能和正确答案一致被选中了
            if (isAnswerMode)
            {
                // The index label stays shown (page 0) for correct, user-selected or numbered
                // options; all other options get page 1.
                var itype = isAnswer || userSelected || displayNumber ? 0 : 1;
                option.GetController("index").SetSelectedIndex(itype);

                option.GetChild("raw").onClick.Add((evt) => { evt.StopPropagation(); });

                option.selected = false;

                // Page 2 marks a correct option, 1 the user's choice, 0 neither; correct wins when
                // both apply.
                option.GetController("answer").selectedIndex = isAnswer ? 2
                    : userSelected ? 1 : 0;

                // When numbering is shown, the label is prefixed with the option letter and a
                // space.
                var header = displayNumber ? OPTION_INDEX_MAP[index] + " " : "";
                if (isAnswer)
                    option.GetChild("index").asTextField.text = header + "正确答案";
                else if (userSelected)
                    option.GetChild("index").asTextField.text = header + "我的选择";
            }
            else
            {
                // Readiness is recomputed on every click: true if any option's button controller
                // is on page 1, false otherwise.
                option.onClick.Add(() =>
                {
                    HotLog.LogTrack("ChoiceExamQuestion", "option clicked:" + option.gameObjectName);
                    foreach (var op in _options)
                    {
                        if (op.GetController("button").selectedIndex != 1)
                            continue;
                        IsAnswerReady = true;
                        return;
                    }

                    IsAnswerReady = false;
                });
                // Restores the previous answer's selection.
                option.selected = userSelected;
            }
        }

        /// <summary>
        /// 绘制答题选项模式
        /// </summary>
        protected override void OnRender()
        {
            // Both lists are cleared so that a re-render rebuilds them in template order.
            _answerIndex.Clear();
            _options.Clear();
            ChoiceQuestionAnswer choiceAns = null;
            if (question.LastAnswer != null)
            {
                choiceAns = question.LastAnswer as ChoiceQuestionAnswer;
            }

            var tcfg = question.template as ChoiceQuestionTemplate;
            if (tcfg != null)
            {
                for (int i = 0; i < tcfg.options.Length; i++)
                {
                    var option = tcfg.options[i];
                    if (option.isAnswer)
                    {
                        _answerIndex.Add(i);
                    }

                    bool userSelected = false;
                    if (choiceAns != null && choiceAns.HasOption(i))
                    {
                        userSelected = true;
                    }

                    // The previous selection is taken from HasOption on the option index.
                    CreateOption(option, tcfg.showSequenceNumber, i, userSelected, option.isAnswer);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("choice question on render with other question type");
            }

            //如果试题是单选择   给选项添加状态关联
            if (_answerIndex.Count == 1)
            {
                // With a single correct answer, the options share an optionStatus controller. Page
                // 0 belongs to no option and page i+1 belongs to option i, so the buttons are
                // linked to one controller page at a time.
                _optionController = new Controller();
                _optionController.name = "optionStatus";
                _optionController.AddPage("0");
                content.AddController(_optionController);

                for (int i = 0; i < _options.Count; i++)
                {
                    _optionController.AddPage((i + 1).ToString());
                    _options[i].relatedController = _optionController;
                    _options[i].relatedPageId = _optionController.GetPageId(i + 1);
                }
            }
        }

        /// <summary>
        /// 提交用户选项
        /// </summary>
        public override void OnAnswer(EventBuilder.EventType eventType)
        {
            // The answer is right only when the selected set equals _answerIndex. optionIsRight
            // gets one 0/1 entry per selected option, in order. For example, correct {0,2} and
            // selected {0,1} give selections [0,1], optionIsRight [1,0] and right false.
            bool right = true;
            List<int> selections = new List<int>();
            List<int> optionIsRight = new List<int>();
            for (int i = 0; i < _options.Count; i++)
            {
                if (_options[i].selected)
                {
                    selections.Add(i);

                    if (!_answerIndex.Contains(i))
                    {
                        right = false;
                        optionIsRight.Add(0);
                    }
                    else
                    {
                        optionIsRight.Add(1);
                    }
                }
                else
                {
                    if (_answerIndex.Contains(i))
                    {
                        right = false;
                    }
                }
            }

            // The count rises before the commit, so the first submission carries 1.
            _answerCount++;
            question.CommitAnswer(new ChoiceQuestionAnswer(right, selections, optionIsRight, _answerCount), eventType);
        }

        /// <summary>
        /// 开始对题 答案模式已经由Dialog进入
        /// </summary>
        public override void BeginCheckAnswer()
        {
            // In Question and QuickQA modes only selected options are marked, 2 when correct and 1
            // when wrong, and the my controller is reset. Other modes mark every option and
            // rewrite the index label of correct and selected ones.
            if (contentMode == EQuestionContentMode.Question
                || contentMode == EQuestionContentMode.QuickQA)
            {
                //在线试题或秒问模式先显示生选择，在显示对错图标
                for (int i = 0; i < _options.Count; i++)
                {
                    if (_options[i].selected)
                    {
                        _options[i].GetController("answer").selectedIndex = _answerIndex.Contains(i) ? 2 : 1;
                    }

                    _options[i].GetController("my").selectedIndex = 0;
                }
            }
            else
            {
                for (int i = 0; i < _options.Count; i++)
                {
                    var option = _options[i];
                    option.GetController("answer").selectedIndex = _answerIndex.Contains(i) ? 2
                        : option.selected ? 1 : 0;

                    if (_answerIndex.Contains(i))
                        option.GetChild("index").asTextField.text = OPTION_INDEX_MAP[i] + " 正确答案";
                    else if (option.selected)
                        option.GetChild("index").asTextField.text = OPTION_INDEX_MAP[i] + " 我的选择";
                }
            }
        }

        /// <summary>
        /// 结束对题 重置状态
        /// </summary>
        public override async void EndCheckAnswer()
        {
            // Clears selections and all marks so the question can be answered again.
            for (int i = 0; i < _options.Count; i++)
            {
                _options[i].selected = false;
                _options[i].GetController("answer").selectedIndex = 0;
                _options[i].GetController("my").selectedIndex = 0;
            }

            IsAnswerReady = false;

            var qcfg = (question.template as ChoiceQuestionTemplate).commonConfig;
            // Positions are shuffled only when the result is not 1 and resetOptionsOnError is set.
            if (question.IsRight != 1)
            {
                if (qcfg.resetOptionsOnError)
                {
                    // 隐藏所有选项
                    for (int i = 0; i < _options.Count; i++)
                    {
                        _options[i].TweenFade(0f, 0.25f);
                    }

                    // 等待淡出动画完成
                    await FSTask.Delay(300);

                    // 随机排列所有选项
                    var originalPositions = new Vector2[_options.Count];
                    // Only positions move; each button keeps its index in _options and thus its
                    // template option, so grading and SetVarValues are unaffected.
                    for (int i = 0; i < _options.Count; i++)
                    {
                        originalPositions[i] = _options[i].xy;
                    }

                    var random = new System.Random();
                    // This is a Fisher–Yates shuffle: each i swaps with a random j in [0, i].
                    for (int i = originalPositions.Length - 1; i > 0; i--)
                    {
                        int j = random.Next(0, i + 1);
                        // 交换位置
                        var temp = originalPositions[i];
                        originalPositions[i] = originalPositions[j];
                        originalPositions[j] = temp;
                    }

                    // 设置选项到新的随机位置
                    for (int i = 0; i < _options.Count; i++)
                    {
                        _options[i].xy = originalPositions[i];
                    }

                    // 显示所有选项
                    for (int i = 0; i < _options.Count; i++)
                    {
                        _options[i].TweenFade(1f, 0.25f);
                    }
                }
            }
        }

        /// <summary>
        /// 由子类实现当前题目的答案对象生成方法
        /// </summary>
        /// <returns></returns>
        public override BaseQuestionAnswer GetAnswerEx()
        {
            // Grades exactly like OnAnswer but leaves _answerCount unchanged.
            bool right = true;
            List<int> selections = new List<int>();
            List<int> optionIsRight = new List<int>();
            for (int i = 0; i < _options.Count; i++)
            {
                if (_options[i].selected)
                {
                    selections.Add(i);

                    if (!_answerIndex.Contains(i))
                    {
                        right = false;
                        optionIsRight.Add(0);
                    }
                    else
                    {
                        optionIsRight.Add(1);
                    }
                }
                else
                {
                    if (_answerIndex.Contains(i))
                    {
                        right = false;
                    }
                }
            }

            var answer = new ChoiceQuestionAnswer(right, selections, optionIsRight, _answerCount);
            return answer;
        }

        protected override void OnSetAnswer()
        {
            // Selection is cleared first, so the selected branch below never applies; correct
            // options get page 2 and the rest get 0.
            for (int i = 0; i < _options.Count; i++)
            {
                var option = _options[i];
                option.selected = false;

                option.GetController("answer").selectedIndex = _answerIndex.Contains(i) ? 2
                    : option.selected ? 1 : 0;

                if (_answerIndex.Contains(i))
                    option.GetChild("index").asTextField.text = OPTION_INDEX_MAP[i] + " 正确答案";
            }
        }

        private void AdjustSizeOnIndexChanged(FairyGUI.GComponent option)
        {
            var indexComponent = option.GetChild("index");
            var btnVoice = option.GetChild("btnVoice").asButton;

            // The needed width is the index label plus 88 when the voice button is visible, else
            // plus 48. For example, a 70-wide label with voice needs 158, so an option 140 wide
            // grows to 158. The option never shrinks here.
            var maxWidth = indexComponent.size.x + (btnVoice.visible ? 88 : 48);
            if (maxWidth > option.width)
            {
                GLabel image = option.GetChild("image").asLabel;
                // During the resize, the image is related centre-to-centre to the option and the
                // pivot is moved to the middle; both are restored afterwards.
                image.AddRelation(option, RelationType.Center_Center);
                var pivotx = option.pivotX;
                option.pivotX = 0.5f;
                option.width = maxWidth;
                option.pivotX = pivotx;
                image.RemoveRelation(option, RelationType.Center_Center);
            }
        }

        public override void SetVarValues()
        {
            for (int i = 0; i < _options.Count; i++)
            {
                // Names use 1-based option numbers; for example, question id 7 and option index 0
                // give var_out_7_Option_1.
                string varName = $"var_out_{question.id}_Option_{i + 1}";
                SetVarValue(varName, _options[i].selected == true);
            }
        }
    }
}
