/*
 * Shows an exam one question at a time from the ChapterItemExamInfo passed on register, stores
 * each answer in the question's userAnswer, and sends the whole exam for submission.
 * RefreshQuestionContent fills the title, picture and option list for selIndex and marks
 * questionOptionListLayoutDirty. The late-update hook OnUpdate then runs LayoutQuestionContent,
 * which makes each row of options the same height and stacks the title, picture and options from
 * the top. Option clicks rebuild a comma-joined letter answer, and TrySaveAnswer reads fill-in
 * answers from the embedded HTML input before moving on or submitting. OnRegister relies on the
 * widgets cached by OnCreate, and the popup hides when EXAM_SUBMIT_ANSWER_RESPONSE arrives.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [View("PopupExam.Scratch")]
    public class PopupExamMediator : VeryMediator
    {
        public override string MediatorName => "PopupExamMediator";

        /// <summary>
        /// Display labels shown on option items by position, so index 0 is labelled "A.". They must
        /// stay aligned with answerStr.
        /// </summary>
        private string[] optStr = new[] {"A.","B.","C.","D.","E.","F."};
        /// <summary>
        /// Letters written into userAnswer by OnSelectAnswer and matched by IsAnswerContain.
        /// Position i here is option i in the list.
        /// </summary>
        private string[] answerStr = new[] {"A","B","C","D","E","F"};
        
        private GComponent questionContent;
        private GRichTextField questionTitle;
        private GTextField questionType;
        private GLoader questionPic;
        private GList questionOptions;
        private GButton btnNextQuestion;
        private GButton btnSubmit;
        
        // 公共变量
        private bool questionOptionListLayoutDirty = false;
        private bool submitted = false;
        /// <summary>
        /// Real-time seconds at registration. OnClickSubmit turns the difference from this value
        /// into examInfo.costTime.
        /// </summary>
        private float startTime = 0;
        
        /// <summary>
        /// Stays null when OnRegister does not get exactly one ChapterItemExamInfo argument. In
        /// that case no question is shown and questionNum keeps its previous value.
        /// </summary>
        private ChapterItemExamInfo examInfo;
        /// <summary>
        /// Index of the question on screen. It only moves forward, through OnClickNextQuestion, and
        /// every per-question method checks it against questionNum first.
        /// </summary>
        private int selIndex;
        private int questionNum;
        
        /// <summary>
        /// Caches widgets from the view's first child and wires the handlers once. OnRegister can
        /// run for each showing and reuses these references.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            (ViewComponent as GObject).MakeFullScreen();
            var contentPane = ViewComponent.GetChildAt(0) as GComponent;
            
            btnNextQuestion = contentPane.GetChild("btnNextQuestion").asButton;
            btnNextQuestion.onClick.Add(OnClickNextQuestion);
            btnSubmit = contentPane.GetChild("btnSubmit").asButton;
            btnSubmit.onClick.Add(OnClickSubmit);
            
            questionContent = contentPane.GetChild("questionContent").asCom;
            questionType = questionContent.GetChild("questionType").asTextField;
            questionTitle = questionContent.GetChild("questionTitle").asRichTextField;
            questionPic = questionContent.GetChild("questionPic").asLoader;
            // The picture loads asynchronously after its url is set, so its final height is known
            // only later. Marking the layout dirty moves the options below the new height on the
            // next late update.
            questionPic.onSizeChanged.Add(() =>
            {
                questionOptionListLayoutDirty = true;
            });
            questionOptions = questionContent.GetChild("questionOptionList").asList;
            // Each item click rebuilds the answer from the whole current selection, not only from
            // the clicked item.
            questionOptions.onClickItem.Add(OnSelectAnswer);
        }

        /// <summary>
        /// Resets the per-showing state, reads the exam from args[0] and shows the first question.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            var scratch2DProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            
            // Paired with the removal in OnRemove. Without that removal OnUpdate would keep
            // running after the popup closes.
            AppModule.onLateUpdate += OnUpdate;
            examInfo = null;
            submitted = false;
            startTime = Time.realtimeSinceStartup;
            
            if (args != null && args.Length == 1)
            {
                examInfo = args[0] as ChapterItemExamInfo;
            }

            if (examInfo != null)
            {
                questionNum = examInfo.questions.Count;
                selIndex = 0;
                RefreshQuestionContent();
                
                questionContent.scrollPane.posY = 0;
                // Next and Submit are never visible together. For example, with 3 questions and
                // selIndex 0, Next shows and Submit hides; with a single question only Submit
                // shows.
                btnNextQuestion.visible = selIndex < questionNum - 1;
                btnSubmit.visible = selIndex >= questionNum - 1;
            }
        }

        /// <summary>
        /// Second pass after rendering, once the title, picture and item heights are real. It
        /// recomputes vertical positions and equalizes option row heights without reassigning
        /// content.
        /// </summary>
        private void LayoutQuestionContent()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                var examQuestion = examInfo.questions[selIndex];
                var question = examQuestion.question;
                var options = examQuestion.options;
                
                // Type codes 2, 3 and 4 pick the label key. Any other code leaves the label text
                // from the previous question.
                if (question.questionType == 2) // 单选题
                {
                    questionType.text = I18NEx.Str("SingleSelectQuestion");
                }
                else if (question.questionType == 3) // 填空题
                {
                    questionType.text = I18NEx.Str("FillQuestion");
                }
                else if (question.questionType == 4) // 多选题
                {
                    questionType.text = I18NEx.Str("MultiSelectQuestion");
                }
                
                var posY = questionTitle.y;
                if (!string.IsNullOrEmpty(question.content))
                {
                    // The title is measured here rather than in RefreshQuestionContent, because by
                    // now its rendered height includes the HTML input.
                    posY += questionTitle.height;
                    
                    if (question.questionType == 3)
                    {
                        // The input element exists only after the title text with the 'answer'
                        // input has been rendered. Centering is therefore applied in this pass.
                        var element = questionTitle.richTextField.GetHtmlElement("answer");
                        if (element != null && element.type == FairyGUI.Utils.HtmlElementType.Input)
                        {
                            var htmlInput = element.htmlObject as FairyGUI.Utils.HtmlInput;
                            htmlInput.textInput.align = AlignType.Center;
                        }
                    }
                }
                
                if (!string.IsNullOrEmpty(question.picUrl))
                {
                    questionPic.y = posY;
                    posY += questionPic.height;
                }

                if (options.Count > 0)
                {
                    questionOptions.y = posY;
                    
                    // Each chunk of columnCount children is treated as a row and set to its
                    // tallest item. For example, with 2 columns and heights 100, 140 and 90, items
                    // 0 and 1 become 140 and item 2 stays 90.
                    var itemArr = questionOptions.GetChildren();
                    var idx = 0;
                    while (idx < itemArr.Length)
                    {
                        float maxH = 0;
                        for (int i = idx; i < idx + questionOptions.columnCount && i < itemArr.Length; i++)
                        {
                            maxH = Mathf.Max(maxH, itemArr[i].height);
                        }
                        for (int i = idx; i < idx + questionOptions.columnCount && i < itemArr.Length; i++)
                        {
                            itemArr[i].height = maxH;
                        }

                        idx += questionOptions.columnCount;
                    }
                    
                    // Runs after the heights change so the list's own height covers every row. The
                    // next line uses that height.
                    questionOptions.ResizeToFit();
                    posY += questionOptions.height;
                }
                else
                {
                    questionOptions.y = posY;
                    questionOptions.height = 0;
                }
            }
        }

        /// <summary>
        /// Assigns all content for the current question, then marks the layout dirty. Positions set
        /// here are provisional until LayoutQuestionContent runs.
        /// </summary>
        private void RefreshQuestionContent()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                var examQuestion = examInfo.questions[selIndex];
                var question = examQuestion.question;
                var options = examQuestion.options;

                if (question.questionType == 2) // 单选题
                {
                    questionType.text = I18NEx.Str("SingleSelectQuestion");
                }
                else if (question.questionType == 3) // 填空题
                {
                    questionType.text = I18NEx.Str("FillQuestion");
                }
                else if (question.questionType == 4) // 多选题
                {
                    questionType.text = I18NEx.Str("MultiSelectQuestion");
                }
                
                var posY = questionTitle.y;

                if (!string.IsNullOrEmpty(question.content))
                {
                    questionTitle.visible = true;
                    if (question.questionType == 3) // 填空题
                    {
                        // Replaces the ${answer} placeholder with an HTML input named 'answer',
                        // prefilled with the saved userAnswer. LayoutQuestionContent and
                        // TrySaveAnswer look the input up by that name.
                        questionTitle.text = question.content.Replace("${answer}", $"<input name='answer' width='200' height='40' type='text' value='{examQuestion.userAnswer}'/>");
                    }
                    else
                    {
                        questionTitle.text = question.content;
                    }
                    
                    posY += questionTitle.height;
                }
                else
                {
                    // Clearing the text as well keeps a previous question's input element from
                    // being found by name.
                    questionTitle.visible = false;
                    questionTitle.text = "";
                }
                
                if (!string.IsNullOrEmpty(question.picUrl))
                {
                    questionPic.visible = true;
                    questionPic.y = posY;
                    // Setting url starts the load. The resulting size change triggers the relayout
                    // wired in OnCreate.
                    questionPic.url = WebAPI.AddHttpPrefix(question.picUrl);

                    posY += questionPic.height;
                }
                else
                {
                    questionPic.visible = false;
                }

                if (options.Count > 0)
                {
                    questionOptions.visible = true;
                    questionOptions.y = posY;
                    questionOptions.columnCount = question.columns;
                    questionOptions.columnGap = 20;
                    questionOptions.lineGap = 20;
                    questionOptions.layout = ListLayoutType.FlowHorizontal;
                    // Type 2 allows one selection. Every other type toggles multiple items with
                    // single clicks.
                    questionOptions.selectionMode = question.questionType == 2 ? ListSelectionMode.Single : ListSelectionMode.Multiple_SingleClick;
                    // The closure captures this question's options and columns and runs for each
                    // item when numItems is set.
                    questionOptions.itemRenderer = (index, item) =>
                    {
                        var option = options[index];
                        item.data = option;
                        // Splits the list width across the columns minus the 20 gap. For example,
                        // a width of 600 with 2 columns gives items of 280.
                        item.width = questionOptions.width / question.columns - 20;
                        item.asCom.GetChild("option").asTextField.text = optStr[index];
                        var pic = item.asCom.GetChild("pic").asLoader;
                        var content = item.asCom.GetChild("content").asTextField;
                        
                        if (!string.IsNullOrEmpty(option.picUrl))
                        {
                            content.visible = false;
                            pic.visible = true;
                            // Placeholder height until the image arrives. The load callback then
                            // replaces it with the picture height plus 80.
                            item.height = 120;

                            WebAPI.Instance.LoadImage(option.picUrl, (Texture2D uTexture) =>
                            {
                                // The item may have been reused for another option by the time the
                                // image arrives, for example after moving to the next question. In
                                // that case the stale image is dropped.
                                if (item.data != option) return;
                                if (uTexture != null)
                                {
                                    pic.texture = new NTexture(uTexture);
                                }

                                pic.height = pic.movieClip.height;
                                item.height = pic.height + 80;
                                questionOptionListLayoutDirty = true;
                            });

                            
                        }
                        else
                        {
                            content.visible = true;
                            pic.visible = false;
                            content.text = option.content;
                            item.height = content.height + 80;
                        }
                        
                        // Resets the item's result controller to its first page on every render.
                        var controller = item.asCom.GetController("result");
                        var idxSel = 0;
                        controller.SetSelectedIndex(idxSel);
                        questionOptionListLayoutDirty = true;
                    };
                    // Setting numItems calls itemRenderer once per option. The selection is
                    // cleared afterwards so only the saved answer is restored below.
                    questionOptions.numItems = options.Count;
                    questionOptions.ClearSelection();
                    
                    if(!string.IsNullOrEmpty(examQuestion.userAnswer))
                    {
                        for(int i = 0; i < options.Count; i++)
                        {
                            // Uses a substring match on the stored answer. For example, "A,C"
                            // selects indices 0 and 2.
                            if(IsAnswerContain(i, examQuestion.userAnswer))
                            {
                                questionOptions.AddSelection(i, false);
                            }
                        }
                    }
                }
                else
                {
                    questionOptions.visible = false;
                    questionOptions.numItems = 0;
                }
                // Always marks the layout dirty, so the next late update lays out even when there
                // are no options.
                questionOptionListLayoutDirty = true; // 重新计算一次宽度
            }
        }

        /// <summary>
        /// Joins the selected indices' letters in the order GetSelection returns them. For example,
        /// [0, 2] gives "A,C". An empty selection stores "", which Next and Submit treat as
        /// unanswered.
        /// </summary>
        private void OnSelectAnswer()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                var examQuestion = examInfo.questions[selIndex];
                var selection = questionOptions.GetSelection();
                var answer = "";
                
                foreach (var idx in selection)
                {
                    if (answer.Length == 0)
                    {
                        answer += answerStr[idx];
                    }
                    else
                    {
                        answer += "," + answerStr[idx];
                    }
                }
                examQuestion.userAnswer = answer;
            }
        }
        
        /// <summary>
        /// Returns false for an index past the six letters in answerStr.
        /// </summary>
        private bool IsAnswerContain(int index, string answer)
        {
            if(index >= 0 && index < answerStr.Length)
            {
                return answer.Contains(answerStr[index]);
            }
            return false;
        }

        /// <summary>
        /// Runs the layout at most once per late update, however many times the dirty flag was set
        /// since the last one.
        /// </summary>
        private void OnUpdate()
        {
            if (questionOptionListLayoutDirty)
            {
                LayoutQuestionContent();
                questionOptionListLayoutDirty = false;
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            AppModule.onLateUpdate -= OnUpdate;
        }
        
        /// <summary>
        /// The only notification this mediator reacts to, sent once submitted answers are
        /// acknowledged.
        /// </summary>
        static readonly string[] notificationInterests = new[]
        {
            "EXAM_SUBMIT_ANSWER_RESPONSE",
        };

        public override string[] ListNotificationInterests()
        {
            HotLog.Info("OldScratchCourseMediator.ListNotificationInterests");
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "EXAM_SUBMIT_ANSWER_RESPONSE")
            {
                (ViewComponent as PopupWindow).Hide();
            }
        }
        
        /// <summary>
        /// Only fill-in questions (type 3) are read here, from the 'answer' input. Choice answers
        /// are already stored by OnSelectAnswer on each click.
        /// </summary>
        private void TrySaveAnswer()
        {
            if (selIndex >= 0 && selIndex < questionNum)
            {
                var examQuestion = examInfo.questions[selIndex];
                var question = examQuestion.question;
                var options = examQuestion.options;

                if (question.questionType == 3) // 填空题
                {
                    var element = questionTitle.richTextField.GetHtmlElement("answer");
                    if (element != null && element.type == FairyGUI.Utils.HtmlElementType.Input)
                    {
                        var htmlInput = element.htmlObject as FairyGUI.Utils.HtmlInput;
                        examQuestion.userAnswer = htmlInput.textInput.text;
                    }
                }
            }
        }
        
        /// <summary>
        /// Saves first so a typed fill-in answer counts. An empty answer shows a message box and
        /// keeps the current question; on the last question the button does nothing.
        /// </summary>
        private void OnClickNextQuestion()
        {
            TrySaveAnswer();
            
            if (selIndex < questionNum - 1)
            {
                var examQuestion = examInfo.questions[selIndex];
                if (examQuestion.userAnswer == null || examQuestion.userAnswer.Length == 0)
                {
                    var warning = I18NEx.Str("ChooseAnswer");
                    if (examQuestion.question.questionType == 3) // 填空题
                    {
                        warning = I18NEx.Str("InputAnswer");
                    }

                    UIModule.MsgBox(I18NEx.Str("Error"), warning, MsgBoxType.OK);
                }
                else
                {
                    selIndex++;
                    RefreshQuestionContent();
                
                    // Scrolls back to the top so the new question starts from its beginning.
                    questionContent.scrollPane.posY = 0;
                    btnNextQuestion.visible = selIndex < questionNum - 1;
                    btnSubmit.visible = selIndex >= questionNum - 1;
                }
            }
        }

        /// <summary>
        /// Checks only the current, last question before sending. costTime is truncated to whole
        /// seconds, so 95.7 seconds becomes 95. The popup stays open until the response
        /// notification arrives.
        /// </summary>
        private void OnClickSubmit()
        {
            TrySaveAnswer();
            if (examInfo == null || selIndex < 0 || selIndex >= questionNum) return;
            var examQuestion = examInfo.questions[selIndex];
            if (examQuestion.userAnswer == null || examQuestion.userAnswer.Length == 0)
            {
                var warning = examQuestion.question.questionType == 3 ? "请先输入答案" : "请先选择答案";
                UIModule.MsgBox(I18NEx.Str("Error"), warning, MsgBoxType.OK);
            }
            else
            {
                var endTime = Time.realtimeSinceStartup;
                examInfo.costTime = (int)(endTime - startTime);
                Facade.SendNotification("CMD_EXAM_SUBMIT_ANSWER", examInfo);
            }
        }
    }
}
