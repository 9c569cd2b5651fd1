/*
 * Builds a choice question's option buttons from a ChoiceQuestionTemplate, grades the options the
 * learner selected, and commits the result to the question. OnRender records which option indices
 * are answers and calls CreateOption once per option. When there is exactly one answer, it also
 * binds every button to its own page of a shared controller. Clicking an option clears earlier
 * wrong marks through ResetOptions and turns the OK button on or off. OnAnswer marks each option
 * right or wrong and sets _needReset on failure. ClearChildren drops the options, the extra
 * controller and the flag before the next render.
 */
using FairyGUI;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{

    public class ChoiceQuestionElement : QuestionElement
    {
        /// <summary>
        /// Indices of template options flagged isAnswer. They double as indices into _options,
        /// because both are built in the same loop in OnRender.
        /// </summary>
        protected List<int> _answerIndex;
        /// <summary>
        /// Buttons in creation order, so _options[i] is template option i.
        /// </summary>
        protected List<GButton> _options;
        /// <summary>
        /// Exists only for single-answer questions; ClearChildren removes it from the component and
        /// sets it back to null.
        /// </summary>
        protected Controller _optionController;

        /// <summary>
        /// Set after a failed submission so that the next option click clears the wrong marks,
        /// once.
        /// </summary>
        protected bool _needReset = false;

        public ChoiceQuestionElement() : base("ChoiceQuestionElement")
        {
            _answerIndex = new List<int>();
            _options = new List<GButton>();
            _optionController = null;        
        }

        /// <summary>
        /// The index argument both picks the corner-mark label from OPTION_INDEX_MAP and must match
        /// the button's position in _options, since grading compares _options positions with
        /// _answerIndex.
        /// </summary>
        protected void CreateOption(Dravilix.Morton3D.Player.QuestionTemplate.OptionDefine define, bool displayNumber, int index, bool showFrame = true)
        {
            var compenent = UIPackage.CreateObject("Morton", "QOption").asButton;
            ((GTextField)compenent.GetChild("title")).text = define.text;
            var gtxt = compenent.GetChild("title").asTextField;
            gtxt.verticalAlign = VertAlignType.Middle;
            var format = gtxt.textFormat;
            format.color = define.textColor;
            format.size= define.fontSize;
            format.align = FairyGUI.AlignType.Center;
            
            // The "frame" controller may be missing from the button. Page 0 shows the border and
            // page 1 hides it.
            var frameStyle = compenent.GetController("frame");
            if(frameStyle != null)
                frameStyle.selectedIndex = showFrame ? 0 : 1;
            // An option with an image keeps the button's own size and is scaled uniformly by
            // define.scale. An option without one takes define.size directly.
            if (define.image != null)
            {
                var loader = compenent.GetChild("icon").asLoader;
                loader.url = define.image.GetResourcePath();
                compenent.scale = new Vector2(define.scale, define.scale);
            }
            else
            {
                compenent.size = define.size;
            }

            compenent.xy = define.pos;

            // Page 0 of "index" shows the corner marks. All four mark variants get the same label,
            // so the number stays visible whatever answer state is displayed.
            if(displayNumber)
            {
                compenent.GetController("index").SetSelectedIndex(0);
                compenent.GetChild("cornerMarkRaw").asCom.GetChild("index").asTextField.text = OPTION_INDEX_MAP[index];
                compenent.GetChild("cornerMarkSelected").asCom.GetChild("index").asTextField.text = OPTION_INDEX_MAP[index];
                compenent.GetChild("cornerMarkWrong").asCom.GetChild("index").asTextField.text = OPTION_INDEX_MAP[index];
                compenent.GetChild("cornerMarkRight").asCom.GetChild("index").asTextField.text = OPTION_INDEX_MAP[index];
            }
            else
            {
                compenent.GetController("index").SetSelectedIndex(1);
            }
            
            go.asCom.AddChild(compenent);
            _children.Add(compenent);
            _options.Add(compenent);

            // Options already marked right (answer page 2) count as chosen even though OnAnswer
            // deselected them. This lets a resubmission that only adds the missing answers enable
            // OK.
            compenent.onClick.Add(() => {
                go.asCom.GetController("answerStat").SetSelectedIndex(0);
                ResetOptions();
                foreach (var btn in _options)
                {
                    if ((btn.GetController("button").selectedIndex == 1) || btn.GetController("answer").selectedIndex == 2)
                    {
                        SetBtnOkAvailable(true);
                        return;
                    }
                }
                SetBtnOkAvailable(false);
            });
        }

        /// <summary>
        /// A selected answer is marked right (page 2) and locked against further clicks. A selected
        /// non-answer is marked wrong (page 1) and fails the result. Every selected button is then
        /// deselected. An unselected answer not already marked right also fails the result. Example
        /// with answers {0,2}: selecting 0 and 1 gives selectedIndex [0,1], wrongIndex [1,0],
        /// false. Then selecting only 2 gives [0,2], [1,1], true, because option 0 is picked up
        /// through its page-2 mark.
        /// </summary>
        protected override bool OnAnswer()
        {
            var result = true;
            var selectedIndex = new List<int>();
            var wrongIndex = new List<int>();
            for (var i = 0; i < _options.Count; i++)
            {
                if (_options[i].selected)
                {
                    selectedIndex.Add(i);
                    // Despite the list's name, 1 here means the option is a correct answer and 0
                    // means it is not.
                    wrongIndex.Add(_answerIndex.Contains(i) ? 1 : 0);
                    if (_answerIndex.Contains(i))
                    {
                        _options[i].GetController("answer").SetSelectedIndex(2);
                        _options[i].changeStateOnClick = false;
                    }
                    else
                    {
                        _options[i].GetController("answer").SetSelectedIndex(1);
                        result = false;
                    }
                    _options[i].selected = false;
                    continue;
                }
                if (_answerIndex.Contains(i) &&
                    _options[i].GetController("answer").selectedIndex != 2)
                    result = false;
                else if(_options[i].GetController("answer").selectedIndex == 2)
                {
                    selectedIndex.Add(i);
                    wrongIndex.Add(_answerIndex.Contains(i) ? 1 : 0);
                }
            }
            // The attempt number sent is _wrongTimes + 1, so the first attempt is 1 when
            // _wrongTimes starts at 0.
            _question.CommitAnswer(new ChoiceQuestionAnswer(result, selectedIndex, wrongIndex, _wrongTimes + 1),
                EventBuilder.EventType.QuestionEnd);
            if (!result)
            {
                _needReset = true;
            }
            return result;
        }

        protected override void OnRender(Question question)
        {
            // Only the answer list is cleared here. _options is emptied by ClearChildren, so
            // CreateOption appends to whatever that list still holds.
            _answerIndex.Clear();
            var castTemplate = question.template as ChoiceQuestionTemplate;
            if (castTemplate is not null)
            {
                for(var i = 0; i < castTemplate.options.Length; i++)
                {
                    var opt = castTemplate.options[i];
                    if (opt.isAnswer)
                        _answerIndex.Add(i);
                    CreateOption(opt, castTemplate.showSequenceNumber, i, castTemplate.showBorder);
                }
            }
            else
            {
                Debug.LogError("choice question on render with other question type");
            }

            // Page "0" means no option is chosen, and page i+1 belongs to option i. For example,
            // three options give pages "0" to "3".
            if(_answerIndex.Count == 1)
            {
                _optionController = new Controller();
                _optionController.name = "optionStatus";
                _optionController.AddPage("0");
                go.asCom.AddController(_optionController);
                for(var i = 0; i < _options.Count; i++)
                {
                    _optionController.AddPage((i+1).ToString());
                    _options[i].relatedController = _optionController;
                    _options[i].relatedPageId = _optionController.GetPageId(i + 1);
                }

            }

            // Moves the right and wrong tags to the end of the child list so they are drawn above
            // the option buttons just added.
            go.asCom.SetChildIndex(go.asCom.GetChild("rightTag"), go.asCom.numChildren);
            go.asCom.SetChildIndex(go.asCom.GetChild("wrongTag"), go.asCom.numChildren);
        }

        /// <summary>
        /// The controller is removed from the component before the base clear runs. _answerIndex is
        /// rebuilt by OnRender instead.
        /// </summary>
        protected override void ClearChildren()
        {
            if(_optionController != null)
            {
                go.asCom.RemoveController(_optionController);
                _optionController = null;
            }
            _options.Clear();
            _needReset = false;
            base.ClearChildren();
        }

        /// <summary>
        /// Only wrong marks (page 1) go back to page 0. Right marks (page 2) stay, keeping their
        /// options credited and locked.
        /// </summary>
        private void ResetOptions()
        {
            if (_needReset)
            {
                foreach (var opt in _options)
                {
                    if (opt.GetController("answer").selectedIndex == 1)
                    {
                        opt.GetController("answer").SetSelectedIndex(0);
                    }
                }
                _needReset = false;
            }
        }



    }


}
