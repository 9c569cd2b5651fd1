/*
 * Sets up the prompt-tips panel for a class view that is not a question: it wraps the "promptTips"
 * child in a PromptTipsView, then, when the guard passes, builds new PromptData and either
 * requests the project prompt config or passes an empty CRM prompt list, which this class ignores.
 */
using FairyGUI;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class FindErrorClassViewController : ClassViewController
    {
        public const string TAG = "[FindErrorClassViewController]";
        protected override bool isQuestion => false;

        public Question question;

        private GComponent _tipsView;

        private GComponent classView;
        
        public FindErrorClassViewController(GComponent view, VeryFS.Framework.Runtime.MVC.VeryMediator mediator) : base(view, mediator)
        {

        }

        public override void InitPromptTips()
        {
            // Cleared first so that, when the guard below fails, no prompt data from an earlier
            // view is left behind.
            _appProxy.PromptDatas = null;
            _tipsView = ViewComponent.GetChild("promptTips").asCom;
            _promptTipsView = new PromptTipsView(_tipsView);
            
            // In debug mode this branch runs even when question or _learningUnit is null.
            if ((_learningUnit != null && question != null) || _courseProxy.IsDebug)
            {
                // With no question the id falls back to 0, so in debug mode PromptData gets
                // question id 0.
                _questionId = question?.id ?? 0;
                
                _appProxy.PromptDatas = new PromptData(_appProxy.UserId, _learningUnit?.classId ?? 0, _learningUnit?.templateId ?? 0, _learningUnit?.unitId ?? 0, _questionId);
                _appProxy.PromptDatas.Init(false);
                
                if (_learningUnit != null)
                {
                    _appProxy.GetProjectPromptConfig(_appProxy.UserId, _learningUnit.classId, _learningUnit.unitId, _questionId);
                }
                else
                {
                    HandleCrmPrompt(new System.Collections.Generic.List<Prompt>());
                }
                
            }
        }

        /// <summary>
        /// Left empty, so CRM prompts are dropped, including the empty list passed in debug mode.
        /// </summary>
        protected override void HandleCrmPrompt(System.Collections.Generic.List<Prompt> crmPrompt)
        {

        }
        
        
    }
}
