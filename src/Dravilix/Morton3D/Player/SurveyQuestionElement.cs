/*
 * A choice-question element for surveys, where every submitted answer is recorded as correct.
 * OnRender builds the options from a SurveyQuestionTemplate and, for single-choice surveys, links
 * them to one controller. OnAnswer commits the selected indices, and OnAnswerRightAsync waits for
 * the feedback animation before handing over to ProcessFeedback.
 */
using Dravilix.Morton3D.Runtime;
using FairyGUI;

namespace Dravilix.Morton3D.Player
{
    public class SurveyQuestionElement : ChoiceQuestionElement
    {
        public SurveyQuestionElement()
        {
            name = nameof(SurveyQuestionElement);
        }

        protected override bool OnAnswer()
        {
            //只要进入答题逻辑，都算对
            bool currentChoiceRes =true;

            var choices = new System.Collections.Generic.List<int>();
            // Holds one entry per selected option: 1 if that index is in _answerIndex and 0 if
            // not. It is kept in step with choices.
            var userChoices = new System.Collections.Generic.List<int>();
            for (int i = 0; i < _options.Count; ++i)
            {
                if (_options[i].selected)
                {
                    choices.Add(i);
                    userChoices.Add(_answerIndex.Contains(i) ? 1 : 0);
                }
            }

            // The attempt count passed is _wrongTimes + 1.
            _question.CommitAnswer(new ChoiceQuestionAnswer(currentChoiceRes, choices, userChoices, _wrongTimes + 1));


            if (!currentChoiceRes)
            {
                _needReset = true;
            }

            return currentChoiceRes;
        }

        protected override void OnRender(Question question)
        {
            if (question.template is SurveyQuestionTemplate template)
            {
                for (int i = 0; i < template.options.Length; ++i)
                {
                    var opt = template.options[i];
                    CreateOption(opt, template.showSequenceNumber, i, template.showBorder);
                }

                if (template.choiceType == SurveyQuestionTemplate.ChoiceType.RADIO)
                {
                    // Page "0" means no option is chosen, and page i+1 belongs to option i.
                    // Linking every option to one controller lets only one option be selected at a
                    // time.
                    _optionController = new Controller();
                    _optionController.name = "optionStatus";
                    _optionController.AddPage("0");
                    go.asCom.AddController(_optionController);

                    for (int i = 0; i < _options.Count; ++i)
                    {
                        _optionController.AddPage((i + 1).ToString());
                        _options[i].relatedController = _optionController;
                        _options[i].relatedPageId = _optionController.GetPageId(i + 1);
                    }
                }
            }
            else // question type error
            {
                UnityEngine.Debug.LogError("Survey question on render with other question type");
            }

            // A child index of numChildren brings the right and wrong tags in front of the options
            // just created.
            go.asCom.SetChildIndex(go.asCom.GetChild("rightTag"), go.asCom.numChildren);
            go.asCom.SetChildIndex(go.asCom.GetChild("wrongTag"), go.asCom.numChildren);
        }

        protected override async void OnAnswerRightAsync(bool isRight)
        {
            if (_stemSound != null)
            {
                _stemSound.Stop();
                _stemSound = null;
            }

            FullScreenMask(true);
            // The cast applies before the multiply, so the duration is rounded to whole seconds
            // first. For example, 1.4 s gives (int)1.9 = 1, which is 1000 ms, and 1.6 s gives 2000
            // ms.
            int delay = (int)(GetFeedbackAnimationDuration() + 0.5f) * 1000;

            await VeryFS.Utilities.Async.FSTask.Delay(delay);

            ProcessFeedback(isRight);
        }
    }
}
