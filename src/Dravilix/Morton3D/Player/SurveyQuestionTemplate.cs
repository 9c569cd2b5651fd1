/*
 * Survey question template that reuses the choice template's parsing. It adds only whether the
 * survey is single or multiple choice, then pairs itself with the survey content view.
 */
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using UnityEngine;
using System;

namespace Dravilix.Morton3D.Player
{
    public class SurveyQuestionTemplate : ChoiceQuestionTemplate
    {
        public enum ChoiceType
        {
            RADIO,
            MULTIPLE_CHOICE
        }

        public ChoiceType choiceType;

        public SurveyQuestionTemplate(IConfig config) : base(config)
        {
            name = "SurveyQuestion";
            IConfig dnd = config.Read("questionItem");
                
            // choiceType must be exactly RADIO or MULTIPLE_CHOICE; Enum.Parse throws on anything
            // else.
            choiceType = (ChoiceType)Enum.Parse(typeof(ChoiceType), dnd.ReadString("choiceType"));
        }

        public override ExamQuestionContent CreateExamQuestionContent(GComponent root, Question q, EQuestionContentMode mode)
        {
            return new SurveyExamQuestionContent(root, q, mode);
        }
    }
    
}
