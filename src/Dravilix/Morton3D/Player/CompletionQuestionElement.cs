/*
 * Renders fill-in-the-blank text inputs from a CompletionQuestionTemplate and checks each typed
 * string against that blank's accepted answers. OnRender creates one input per template blank
 * through CreateTextBlank, which keeps _blanks and _answers aligned by index. Focus handlers show
 * an editing state, clear earlier wrong marks through Reset, and enable OK only when no blank is
 * empty. OnAnswer marks each blank right or wrong, commits the typed strings and sets _needReset
 * on any miss. ClearChildren empties both lists and the flag.
 */
using FairyGUI;
using System.Collections.Generic;
using System.Linq;

namespace Dravilix.Morton3D.Player
{
    public class CompletionQuestionElement : QuestionElement
    {
        private List<FairyGUI.GLabel> _blanks;
        /// <summary>
        /// _answers[i] holds the accepted strings for _blanks[i].
        /// </summary>
        private List<List<string>> _answers;

        private bool _needReset = false;

        public CompletionQuestionElement() : base("CompletionQuestionElement")
        {
            _blanks = new List<GLabel>(); 
            _answers = new List<List<string>>();
        }

        /// <summary>
        /// Each blank is compared against its accepted strings with exact string equality. Example:
        /// accepted ["3","three"] and ["5"], with "three" and "6" typed, gives wrongIndex [1,0],
        /// submitted ["three","6"] and a false result. A right blank stops taking focus, so it
        /// cannot be edited afterward.
        /// </summary>
        protected override bool OnAnswer()
        {
            var result = true;
            var submitted = new List<string>();
            var wrongIndex = new List<int>();
            for(var i = 0; i < _blanks.Count; i++)
            {
                var str = _blanks[i].text;

                if (_answers[i].Contains(str))
                {
                    _blanks[i].GetController("answer").SetSelectedIndex(2);
                    _blanks[i].GetChild("title").asTextInput.focusable = false;
                    wrongIndex.Add(1);
                }
                else
                {
                    result = false;
                    _needReset = true;
                    _blanks[i].GetController("answer").SetSelectedIndex(1);
                    wrongIndex.Add(0);
                }

                submitted.Add(str);
            }
            _question.CommitAnswer(new CompletionQuestionAnswer(result, submitted, wrongIndex, _wrongTimes + 1), 
                EventBuilder.EventType.QuestionEnd);
            return result;
        }

        private void CreateOptionBlank(Morton3D.Player.CompletionQuestionTemplate.BlankOption opt)
        {
        }

        /// <summary>
        /// The blank and its accepted answers are appended together, which keeps the index pairing
        /// that OnAnswer depends on.
        /// </summary>
        private void CreateTextBlank(Morton3D.Player.CompletionQuestionTemplate.BlankOption opt)
        {
            var compenent = UIPackage.CreateObject("Morton", "QTextInput").asLabel;
            compenent.text = "";
            compenent.titleFontSize = opt.fontSize;
            compenent.titleColor = opt.textColor;
            compenent.size = opt.size;
            compenent.xy = opt.pos;

            go.asCom.AddChild(compenent);
            _children.Add(compenent);
            _blanks.Add(compenent);
            _answers.Add(opt.answers.ToList());


            // Answer page 3 marks the blank as being edited. Focusing any blank also clears
            // answerStat and any stale wrong marks.
            compenent.onFocusIn.Add(() => {
                compenent.GetController("answer").SetSelectedIndex(3);
                go.asCom.GetController("answerStat").SetSelectedIndex(0);
                Reset();
            });
            // OK stays disabled while any blank is empty. For example, with two blanks and only
            // one filled, leaving either blank disables it.
            compenent.onFocusOut.Add(() =>
            {
                compenent.GetController("answer").SetSelectedIndex(0);
                foreach (var blank in _blanks)
                {
                    if (string.IsNullOrEmpty(blank.text))
                    {
                        SetBtnOkAvailable(false);
                        return;
                    }
                }
                SetBtnOkAvailable(true);
            });
        }

        protected void CreateOption(Morton3D.Player.QuestionTemplate.OptionDefine define, bool displayNumber, int index)
        {
        }

        protected override void OnRender(Question question)
        {
            var castTemplate = question.template as CompletionQuestionTemplate;
            if (castTemplate is not null)
            {
                // Each blank is built with CreateTextBlank whatever its answerType. A template of
                // another type renders nothing.
                foreach (var opt in castTemplate.completionBlanks)
                {
                    if (opt.answerType == "CONTENT")
                        CreateTextBlank(opt);
                    else
                        CreateTextBlank(opt);
                }
            }
        }
        protected override void ClearChildren()
        {
            _needReset = false;
            _blanks.Clear();
            _answers.Clear();
            base.ClearChildren();
        }

        /// <summary>
        /// Clears only wrong marks (page 1), then drops the flag so later focus events skip the
        /// loop.
        /// </summary>
        private void Reset()
        {
            if(_needReset)
            {
                foreach(var blank in _blanks)
                {
                    if(blank.GetController("answer").selectedIndex == 1)
                    {
                        blank.GetController("answer").SetSelectedIndex(0);
                    }
                }
                _needReset = false;
            }
        }
    }
}
