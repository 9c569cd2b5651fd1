/*
 * Attaches the quest widget beside the back button of the universal mistakes view and tracks
 * activity for quests whose content type is Mistakes. It has no per-second progress report, so the
 * base's rest and exit reports are what it sends.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 改错统一版
    /// </summary>
    [View("Mistakes.Universal")]
    public class UniMistakeQuestMediator : QuestInjectMediator
    {
        public override string MediatorName => "UniMistakeQuest";

        protected override bool NeedCheckActive => true;

        public override void OnCreate()
        {
            base.OnCreate();
            var btnBack = ViewComponent.GetChild("btn_back");
            _questWidgets[0].AddAsSibling(btnBack, ViewComponent);
        }

        protected override bool IsInTargetQuest(Quest quest)
        {
            return quest != null && quest.QuestConfig.QuestContent.ContentType == QuestContentType.Mistakes;
        }
    }
}
