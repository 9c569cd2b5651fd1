/*
 * Runs a survey question on top of the choice-question base. Options come from a
 * SurveyQuestionTemplate and earlier selections are restored. In a radio-type survey the option
 * buttons share one controller. Every answer is recorded as right, and checking shows no feedback.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    //调研题
    public class SurveyExamQuestionContent : ChoiceExamQuestionContent
    {
        public SurveyExamQuestionContent(GComponent root, Question question, EQuestionContentMode mode) : base(root, question, mode)
        {
        }

        /// <summary>
        /// Rebuilds the option list from scratch, and option i starts selected when the last answer
        /// contains index i. A template of any other type only logs an error and leaves no options.
        /// </summary>
        protected override void OnRender()
        {
            _answerIndex.Clear();
            _options.Clear();
            ChoiceQuestionAnswer lastAnswer = null;
            if (question.LastAnswer != null) lastAnswer = question.LastAnswer as ChoiceQuestionAnswer;
            var template = question.template as SurveyQuestionTemplate;
            if (template != null)
            {
                for (int i = 0; i < template.options.Length; i++)
                {
                    var item = template.options[i];
                    bool selected = false;
                    if (lastAnswer != null && lastAnswer.HasOption(i))
                    {
                        selected = true;
                    }
                    CreateOption(item, template.showSequenceNumber, i, selected, selected);
                }
                // Page "0" stands for no choice and page i + 1 belongs to option i, so 3 options
                // give pages "0" to "3". A button with a related controller selects its page when
                // clicked and shows as selected only on that page, so at most one option is
                // chosen.
                if (template.choiceType == SurveyQuestionTemplate.ChoiceType.RADIO)
                {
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
            else
            {
                Debug.LogError("survey question on render with other question type");
            }
        }

        /// <summary>
        /// Collects the selected indices; each gets status 1 when it appears in _answerIndex,
        /// otherwise 0. isRight is always true, and the commit is sent as AutoSave whatever
        /// eventType is passed.
        /// </summary>
        public override void OnAnswer(EventBuilder.EventType eventType)
        {
            bool isRight = true;
            List<int> options = new List<int>();
            List<int> status = new List<int>();
            for (int i = 0; i < _options.Count; i++)
            {
                if (_options[i].selected)
                {
                    options.Add(i);
                    status.Add(_answerIndex.Contains(i) ? 1 : 0);
                }
            }
            _answerCount++;
            question.CommitAnswer(new ChoiceQuestionAnswer(isRight, options, status, _answerCount), EventBuilder.EventType.AutoSave);
        }

        /// <summary>
        /// Builds the same result as OnAnswer without committing it or changing _answerCount.
        /// </summary>
        public override BaseQuestionAnswer GetAnswerEx()
        {
            bool isRight = true;
            List<int> options = new List<int>();
            List<int> status = new List<int>();
            for (int i = 0; i < _options.Count; i++)
            {
                if (_options[i].selected)
                {
                    options.Add(i);
                    status.Add(_answerIndex.Contains(i) ? 1 : 0);
                }
            }
            return new ChoiceQuestionAnswer(isRight, options, status, _answerCount);
        }

        /// <summary>
        /// Checking plays no feedback and leaves feedbackDelayDuration unchanged.
        /// </summary>
        public override void BeginCheckAnswer() { }

        public override void EndCheckAnswer() { }
    }
}
