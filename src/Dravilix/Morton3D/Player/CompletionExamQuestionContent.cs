using System.Collections.Generic;
using System.Linq;
using FairyGUI;
using Scripts.Hotfix;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Fill-in-the-blank question in the question popup: one text box per configured blank. A
    /// blank is right when its text matches one of its accepted answers exactly, including case;
    /// the answer is ready once every blank holds text. Blanks take text from the system
    /// keyboard or, when chosen, from the app's own keyboard.
    /// </summary>
    public class CompletionExamQuestionContent : ExamQuestionContent
    {
        private readonly List<GLabel> _blanks = new List<GLabel>();

        /// <summary>Accepted answers for each blank, at the same index as the blanks.</summary>
        private readonly List<List<string>> _answers = new List<List<string>>();

        private eKeyboardType _keyboardType = eKeyboardType.System;

        public CompletionExamQuestionContent(GComponent root, Question question, EQuestionContentMode mode) : base(root,
            question, mode)
        {
        }

        protected override string TAG => "CompletionExamQuestionContent";

        /// <summary>The blank boxes in configured order; each has a "title" text input.</summary>
        public List<GLabel> Blanks
        {
            get { return _blanks; }
        }

        protected override void OnRender()
        {
            _blanks.Clear();
            _answers.Clear();
            var template = question.template as CompletionQuestionTemplate;
            if (template == null)
            {
                Debug.LogError("completion question on render with other question type");
                return;
            }
            foreach (var opt in template.completionBlanks)
            {
                CreateBlank(opt);
            }
            UpdateAnswerReady();
        }

        private void CreateBlank(CompletionQuestionTemplate.BlankOption opt)
        {
            var blank = UIPackage.CreateObject("Morton", "QTextInput").asLabel;
            blank.gameObjectName = $"ht_completionBlank_{_blanks.Count + 1}";
            blank.text = "";
            if (opt.fontSize > 0)
            {
                blank.titleFontSize = opt.fontSize;
            }
            blank.titleColor = opt.textColor;
            blank.size = opt.size;
            blank.xy = opt.pos;
            content.AddChild(blank);
            _blanks.Add(blank);
            _answers.Add(opt.answers != null ? opt.answers.ToList() : new List<string>());

            var input = blank.GetChild("title").asTextInput;
            input.keyboardInput = _keyboardType != eKeyboardType.DraviLix;
            // Answer review shows the accepted answers; nothing is typed there.
            input.focusable = !isAnswerMode;
            input.onChanged.Add(UpdateAnswerReady);
            // Focusing a blank shows its editing state and clears a wrong mark left from the last
            // check.
            input.onFocusIn.Add(() => { SetBlankState(blank, BlankState.Editing); });
            input.onFocusOut.Add(() => { SetBlankState(blank, BlankState.Normal); });
        }

        /// <summary>
        /// Switches every blank between the system keyboard and the app's own keyboard (which
        /// then types into the focused blank).
        /// </summary>
        public void OnKeyboardTypeChanged(eKeyboardType keyboardType)
        {
            _keyboardType = keyboardType;
            foreach (var blank in _blanks)
            {
                blank.GetChild("title").asTextInput.keyboardInput = keyboardType != eKeyboardType.DraviLix;
            }
        }

        public override void OnAnswer(EventBuilder.EventType eventType)
        {
            // The count is bumped before committing, so the first submission carries 1.
            _answerCount++;
            question.CommitAnswer(BuildAnswer(), eventType);
        }

        public override BaseQuestionAnswer GetAnswerEx()
        {
            return BuildAnswer();
        }

        /// <summary>Marks each blank right or wrong.</summary>
        public override void BeginCheckAnswer()
        {
            for (int i = 0; i < _blanks.Count; i++)
            {
                SetBlankState(_blanks[i], IsBlankRight(i) ? BlankState.Right : BlankState.Wrong);
            }
        }

        /// <summary>Wrong blanks are emptied for another try; right ones keep their text.</summary>
        public override void EndCheckAnswer()
        {
            for (int i = 0; i < _blanks.Count; i++)
            {
                if (!IsBlankRight(i))
                {
                    _blanks[i].text = "";
                    SetBlankState(_blanks[i], BlankState.Normal);
                }
            }
            UpdateAnswerReady();
        }

        /// <summary>Shows the first accepted answer of each blank, marked right.</summary>
        protected override void OnSetAnswer()
        {
            for (int i = 0; i < _blanks.Count; i++)
            {
                _blanks[i].text = _answers[i].Count > 0 ? _answers[i][0] : "";
                SetBlankState(_blanks[i], BlankState.Right);
            }
        }

        private CompletionQuestionAnswer BuildAnswer()
        {
            bool isRight = true;
            var submitted = new List<string>();
            var checks = new List<int>();
            for (int i = 0; i < _blanks.Count; i++)
            {
                bool right = IsBlankRight(i);
                isRight &= right;
                submitted.Add(_blanks[i].text);
                checks.Add(right ? 1 : 0);
            }
            return new CompletionQuestionAnswer(isRight, submitted, checks, _answerCount);
        }

        private bool IsBlankRight(int index)
        {
            return _answers[index].Contains(_blanks[index].text);
        }

        private void UpdateAnswerReady()
        {
            IsAnswerReady = _blanks.Count > 0 && _blanks.All(b => !string.IsNullOrEmpty(b.text));
        }

        /// <summary>Pages of a blank's "answer" controller.</summary>
        private enum BlankState
        {
            Normal = 0,
            Wrong = 1,
            Right = 2,
            Editing = 3,
        }

        private static void SetBlankState(GLabel blank, BlankState state)
        {
            var controller = blank.GetController("answer");
            if (controller != null)
            {
                controller.SetSelectedIndex((int)state);
            }
        }
    }
}
