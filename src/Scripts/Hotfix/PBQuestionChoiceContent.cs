/*
 * Renders a choice question's options as a grid of toggle buttons inside the shared question
 * frame, grades the selection, and reports it for tracking and events. Render builds the buttons
 * and lays them out through UpdateOptionsHeight, which runs again whenever an option image reports
 * its loaded size. Clicks enforce single selection when the question needs it and refresh the
 * commit state. On commit the base class calls BeginCheckAnswer, which fills _varDic and
 * _answerDetails; BuildEventAnswer and the wrong-answer path read these later. A wrong answer
 * either shuffles the options with a fade animation or clears them, then hands off to the base
 * feedback.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class PBQuestionChoiceContent : PBQuestionContent
    {
        /// <summary>
        /// Upper bound, in pixels, that an option image can raise the shared button height to in
        /// UpdateOptionsHeight; text can still make buttons taller than this.
        /// </summary>
        private const int OptionBtnMaxHeight = 264;
        /// <summary>
        /// Passed as the quiz type when the base class tracks a submitted answer.
        /// </summary>
        public override string QuizType => "choice";
        // 选项按钮列表
        private List<GButton> _optionButtons = new List<GButton>();
        
        // 构造函数
        public PBQuestionChoiceContent(GComponent frame, ProgramReadingTemplate readingTemplate) : 
            base(frame,readingTemplate)
        {
        }
        
        /// <summary>
        /// Grades the selection: the answer is right only if the selected buttons are exactly the
        /// options marked as answers, so one missing or one extra choice makes it wrong. Every
        /// button's state goes into _varDic under a 1-based index. Each selected button gets a
        /// right or wrong mark and an _answerDetails entry keyed by option uuid.
        /// </summary>
        public override bool BeginCheckAnswer()
        {
            bool isRight = true;
            int index = 0;
            // Cleared so that details from an earlier attempt do not carry into this one.
            _answerDetails.Clear();
            foreach (var btn in _optionButtons)
            {
                index++;
                _varDic[$"var_out_{_questionTemplate.commonConfig.questionId}_Option_{index}"] = btn.selected;
                var optionDef = btn.data as PBOptionDefine;
                if (btn.selected)
                {
                    if (!optionDef.answer)
                    {
                        isRight = false;
                    }
                    // Only chosen buttons get a right or wrong mark here; an unchosen correct
                    // option is not revealed.
                    btn.GetController("answer").SetSelectedPage(optionDef.answer ? "right" : "wrong");
                    // Stores the 1-based position, but BuildEventAnswer only checks whether the
                    // key is present.
                    _answerDetails[optionDef.uuid] = index;
                }
                else
                {
                    if (optionDef.answer)
                    {
                        isRight = false;
                    }
                }
            }
            return isRight;
        }

        // 渲染内容
        public override void Render()
        {
            // The base render loads the result effect, scrolls to the top and sets the title
            // before the options are built.
            base.Render();
            _questionTypeCtrl.SetSelectedPage(_questionTemplate.IsSingleChoice ? "singleSelect" : "multiSelect");
            var container = _contentRoot.GetChild("content").asCom;
            // Disposes the buttons from any earlier render; the height is zeroed before the layout
            // pass sets it again.
            container.RemoveChildren(0, -1, true);
            container.height = 0;
            var columns = _questionTemplate.optionsArrangementType.columns;
            int colSpacing = 10;
            int rowSpacing = 10;
            float containerWidth = container.width;
            float totalSpacing = ((columns - 1) * colSpacing);
            float usableWidth = containerWidth - totalSpacing;
            // Example: a 600 px container with 3 columns gives (600 - 20) / 3 ≈ 193.3 px per
            // button. UpdateOptionsHeight later resets the widths using a container width 3 px
            // smaller.
            float buttonWidth = usableWidth / columns;

            var options = _questionTemplate.pBOptionDefines;
            _optionButtons.Clear();
            for (int i = 0; i < options.Length; i++)
            {
                // Each option gets a new button from the shared UI package; its data field carries
                // the option definition that grading and tracking read back.
                var optionBtn = UIPackage.CreateObject("Morton", "PBChoice").asButton;
                PBOptionDefine optionDef = options[i];
                container.AddChild(optionBtn);
                _optionButtons.Add(optionBtn);
                // FadeOutButtons relies on this 1-based name to find the last button, btn_n, whose
                // tween end triggers the base wrong feedback.
                optionBtn.name = $"btn_{i + 1}";
                optionBtn.width = buttonWidth;
                optionBtn.data = optionDef;
                var textfield = optionBtn.GetChild("title").asTextField;
                textfield.align = (optionDef.hAlign == HAlign.Left) ?
                     AlignType.Left : (optionDef.hAlign == HAlign.Center ? AlignType.Center : AlignType.Right);
                textfield.verticalAlign = (optionDef.vAlign == VAlign.Top) ? VertAlignType.Top :
                    (optionDef.vAlign == VAlign.Center ? VertAlignType.Middle : VertAlignType.Bottom);
                // Option HTML goes through the same escaping converter that the title uses.
                textfield.text = CreateRichText(options[i].content);
                textfield.autoSize = AutoSizeType.None;
                // With the bottom relation removed and a size relation added, the text field
                // follows the button's size instead of stretching it, so UpdateOptionsHeight
                // controls the height.
                optionBtn.RemoveRelation(textfield, RelationType.BottomExt_Bottom);
                textfield.AddRelation(optionBtn, RelationType.Size);
                optionBtn.onClick.Add(OnClickOption);
                var optionIconLoader = optionBtn.GetChild("icon").asLoader;
                // Option images can finish loading after this render; when the loader reports a
                // real size, the layout runs again.
                optionIconLoader.onSizeChanged.Add(OnOptionIconSizeChanged);
                if (optionDef.image != null)
                {
                    optionBtn.icon = optionDef.image.GetResourcePath();
                    // For options with an image, the scale button opens a popup showing the same
                    // image path.
                    optionBtn.GetController("showScale").SetSelectedPage("true");
                    optionBtn.GetChild("btnScale").asButton.onClick.Add(() =>
                    {
                        VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { optionDef.image.GetResourcePath() }, true);
                    });
                }
            }
            // Lays the options out once now; each image that loads later triggers another pass.
            UpdateOptionsHeight();
        }

        /// <summary>
        /// Ignores size events that arrive before the image has a width. After that it switches the
        /// loader to shrink-only scaling and unsubscribes, so it acts once per loader. It then
        /// reruns the layout so the shared height can grow to fit the image.
        /// </summary>
        private void OnOptionIconSizeChanged(EventContext context)
        {
            GLoader loader = context.sender as GLoader;
            if(loader.sourceWidth > 0)
            {
                loader.fill = FillType.Scale;
                loader.shrinkOnly = true;
                loader.autoSize = false;
                loader.onSizeChanged.Remove(OnOptionIconSizeChanged);
                UnityEngine.Debug.Log($"width:{ loader.width.ToString()  }  , height:{loader.height.ToString() }");
                UpdateOptionsHeight();
            }
        }

        /// <summary>
        /// In single-choice mode, clicking one option clears every other option and leaves the
        /// clicked button's own state as the click set it. The commit button is then shown or
        /// hidden.
        /// </summary>
        private void OnClickOption(EventContext context)
        {
            if (_questionTemplate.IsSingleChoice)
            {
                var clickBtn = context.sender as GButton;
                foreach (var btn in _optionButtons) {
                    if(btn != clickBtn)
                    {
                        btn.selected = false;
                    }
                }
            }
            UpdateCommitBtnState();
        }

     

        /// <summary>
        /// Gives all buttons one shared height: it first finds the tallest need over all buttons,
        /// then sizes each button and places it by row and column, centring a partly filled last
        /// row. It then resizes the container and the content root, capping the latter at
        /// contentMaxHeight.
        /// </summary>
        private void UpdateOptionsHeight()
        {
            var container = _contentRoot.GetChild("content").asCom;
            var columns = _questionTemplate.optionsArrangementType.columns;
            int colSpacing = 10;
            int rowSpacing = 10;
            float containerWidth = container.width - 3;
            float totalSpacing = ((columns - 1) * colSpacing);
            float usableWidth = containerWidth - totalSpacing;
            float buttonWidth = usableWidth / columns;
            var options = _questionTemplate.pBOptionDefines;
            // Example: 5 options in 3 columns gives Ceiling(5 / 3) = 2 rows.
            int rows = (int)Math.Ceiling((float)options.Length / columns);
            float x = 0;
            float y = 0;
            float btnHeight = 0;
            for (int i = 0; i < _optionButtons.Count; i++)
            {
                var btn = _optionButtons[i];
                var textfield = btn.GetChild("title").asTextField;
                var iconLoader = btn.GetChild("icon").asLoader;
                float textBtnHeight = textfield.y + textfield.textHeight + 20;
                if(textBtnHeight > btnHeight)
                {
                    // Text height plus 20 px padding; the largest over all buttons is kept.
                    btnHeight = textBtnHeight;
                }
                // An image taller than the current height raises it, but only up to
                // OptionBtnMaxHeight. Text heights of 80 with a 500 px image give 264, while a 200
                // px image gives 200.
                if(iconLoader.sourceHeight > btnHeight)
                {
                    if (iconLoader.sourceHeight < OptionBtnMaxHeight) btnHeight = iconLoader.sourceHeight;
                    else btnHeight = UnityEngine.Mathf.Max(OptionBtnMaxHeight, btnHeight);
                }
            }

            for (int i = 0; i < _optionButtons.Count; i++)
            {
                // Buttons fill row by row: with 3 columns, index 4 is row 1, column 1.
                int row = i / columns;
                int col = i % columns;
                var btn = _optionButtons[i];
                btn.height = btnHeight;
                PBOptionDefine opDef = btn.data as PBOptionDefine;
                var IconLoader = btn.GetChild("icon").asLoader;
                if(IconLoader.sourceWidth > 0)
                {
                    // A loaded image is fitted inside the button, keeping 10 px free on the right
                    // and 12 px at the bottom.
                    IconLoader.SetSize(buttonWidth - IconLoader.x - 10, btnHeight - IconLoader.y - 12);
                }
                btn.SetSize(buttonWidth, btnHeight);
                // 计算x坐标
                float posX = x + col * (buttonWidth + colSpacing);
                float posY = y + row * (btnHeight + rowSpacing);
                // 最后一行选项居中
                if (row == rows - 1)
                {
                    // The last row holds Length - (rows - 1) * columns buttons; with 5 options in
                    // 3 columns that is 2.
                    int countInLastRow = options.Length - (rows * columns - columns);
                    if (countInLastRow < columns)
                    {
                        // 最后不满一行，需要居中
                        // 计算整行按钮总宽度（含间距）
                        // 重新计算居中后的x坐标
                        float offset = (containerWidth - (countInLastRow * buttonWidth) - ((countInLastRow - 1) * colSpacing)) / 2;
                        // Example: a 600 px width and two 193.3 px buttons in the last row give
                        // (600 - 386.7 - 10) / 2 ≈ 101.7 px shift to the right.
                        posX += offset;
                    }
                }


                btn.x = posX;
                btn.y = posY;
            }

            // Fits the container to the placed buttons. The content root is then made 20 px taller
            // than the container but no taller than contentMaxHeight, so longer content has to
            // scroll.
            UIUtil.UpdateComponentSize(container, false);
            container.height += 10; //adjust for rowspacing
            _contentRoot.height = container.height + 20;
            if(_contentRoot.height > contentMaxHeight)
            {
                _contentRoot.height = contentMaxHeight;
            }
        }


        /// <summary>
        /// Shows the commit button only while at least one option is selected; the base
        /// OnClickCommit ignores clicks while this page is "false".
        /// </summary>
        protected override void UpdateCommitBtnState()
        {
            base.UpdateCommitBtnState();
            bool hasAnyOption = false;
            foreach (var btn in _optionButtons)
            {
                if (btn.selected)
                {
                    hasAnyOption = true;
                    break;
                }
            }
            _commitBtnCtrl.SetSelectedPage(hasAnyOption ? "true" : "false");
        }

        /// <summary>
        /// Clears both the right/wrong mark and the selection of every option before a retry that
        /// does not shuffle.
        /// </summary>
        private void ResetButtons()
        {
            foreach (var btn in _optionButtons)
            {
                btn.GetController("answer").SetSelectedPage("none");
                btn.selected = false;
            }
        }

        /// <summary>
        /// The commiting page is set to false first. If the question still allows more errors and
        /// asks for a reset, the options are shuffled by an animation that calls the base feedback
        /// when it ends. Otherwise they are cleared and the base feedback runs at once.
        /// </summary>
        protected override void WrongFeedback()
        {
            _commitingCtrl.SetSelectedPage("false");
            if(_questionTemplate.WrongTimes < _questionTemplate.maxErrorCount && _questionTemplate.resetOptionsOnError)
            {
                FadeOutButtons();
            }
            else
            {
                ResetButtons();
                base.WrongFeedback();
            }
        }


        /// <summary>
        /// Drops all buttons below the container, then waits for the tween plus 100 ms. Each button
        /// then gets a randomly chosen slot from the old layout, its state is cleared, and it
        /// slides back up after a staggered delay. Buttons are handled in reading order: top to
        /// bottom, then left to right.
        /// </summary>
        private async void FadeOutButtons()
        {
            var container = _contentRoot.GetChild("content").asCom;
            float containerHeight = container.height;
            var sorted = _optionButtons.OrderBy(v => v.position.y).ThenBy(v => v.position.x).ToList();
            float fadeDuration = 0.25f;
            foreach (var button in sorted)
            {
                button.TweenMoveY(button.y + containerHeight + 50, fadeDuration); // 垂直方向渐隐
            }
            //等待动画完成后，再重新排序
            await FSTask.Delay((int)(fadeDuration * 1000) + 100);
            int n = sorted.Count;
            int[] indexList = new int[n];
            for (int i = 0; i < n; i++) indexList[i] = i;

            // Fisher-Yates 洗牌算法
            Random rand = new System.Random();
            for (int i = indexList.Length - 1; i > 0; i--)
            {
                int j = rand.Next(0, i + 1);
                int temp = indexList[i];
                indexList[i] = indexList[j];
                indexList[j] = temp;
            }

            UnityEngine.Vector2[] randomPositions = new UnityEngine.Vector2[n];
            // Button k takes the old position of sorted[indexList[k]]. Every button moved down by
            // the same amount, so the slide up puts each one back on a grid slot. Example:
            // indexList {2,0,1} sends the first button to the third slot.
            for (int i = 0; i < n; i++) randomPositions[i] = sorted[indexList[i]].position;
            int index = 0;
            foreach (var button in sorted)
            {
                button.position = randomPositions[index++];
                button.GetController("answer").SetSelectedPage("none");
                button.selected = false;
                // The delay grows by 0.05 s per target slot index, so with n buttons the last one
                // starts (n - 1) * 0.05 s late.
                button.TweenMoveY(button.y - containerHeight - 50, fadeDuration)
                    .OnComplete(() =>
                    {
                        // Only btn_n, the last button created in Render, triggers the base
                        // feedback, so it runs once per shuffle.
                        if (button.name == $"btn_{sorted.Count}")
                        {
                            base.WrongFeedback();
                        }
                    })
                    .SetDelay(indexList[index - 1] * 0.05f); // 错开效果更好
            }
        }
        /// <summary>
        /// Reports the selected options, in button order, as an array of uuid and content pairs;
        /// setting the array type keeps the result an array even when nothing is selected.
        /// </summary>
        protected override JsonData BuildTrackAnswer()
        {
            var answer = new JsonData();
            answer.SetJsonType(JsonType.Array);
            foreach (var btn in _optionButtons)
            {
                PBOptionDefine option = btn.data as PBOptionDefine;
                if (btn.selected)
                {
                    answer.Add(new JsonData()
                    {
                        ["uuid"] = option.uuid,
                        ["content"] = option.content,
                    });
                }
            }
            return answer;
        }

        /// <summary>
        /// Lists the 0-based indices of the options found in _answerDetails, so it reflects the
        /// selection at the last BeginCheckAnswer rather than the current buttons.
        /// </summary>
        public override JsonData BuildEventAnswer()
        {
            var answer = base.BuildEventAnswer();
            answer.SetJsonType(JsonType.Array);
            for (int i = 0; i < _questionTemplate.pBOptionDefines.Length; i++)
            {
                PBOptionDefine option = _questionTemplate.pBOptionDefines[i];
                if (_answerDetails.ContainsKey(option.uuid))
                {
                    answer.Add(i);
                }
            }
            return answer;
        }
    }
}
