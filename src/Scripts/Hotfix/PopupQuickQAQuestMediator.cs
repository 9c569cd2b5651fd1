/*
 * Each time a quest is entered, places the quest widget to the right of the n6 title in the
 * QuickQA view's topbar. The widget is detached when the popup window leaves the stage.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupQuickQA.FindError")]
    public class PopupQuickQAQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupQuickQAQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            Window.onRemovedFromStage.Add(OnRemoveFromStage);
        }

        protected override void OnEnterQuest()
        {
            base.OnEnterQuest();
            GComponent topbarCom = null;
            // The topbar lives inside the first content child whose package item name contains
            // QuickQAView, and without such a child the placement is skipped.
            for (int i = 0; i < Window.contentPane.numChildren; i++)
            {
                var child = Window.contentPane.GetChildAt(i);
                if (child.packageItem != null && 
                    child.packageItem.name.Contains("QuickQAView"))
                {
                    topbarCom = child.asCom.GetChild("topbar").asCom;
                    break;
                }
            }

            if (topbarCom != null)
            {
                GObject title = topbarCom.GetChild("n6");
                if (title != null)
                {
                    var go = _questWidgets[0].Component;
                    _questWidgets[0].AnchorTo(title, topbarCom);
                    // The widget goes ten pixels right of the title and is vertically centred on
                    // it, raised by one pixel; for example, a title at x 100 with width 200 gives
                    // x 310.
                    go.x = title.x + title.width + 10;
                    go.y = title.y + (title.height - go.height) * 0.5f - 1;
                    // Replaces the left-edge relation with one to the title's right edge, so the
                    // widget moves when the title's width changes.
                    go.RemoveRelation(title, RelationType.Left_Left);
                    go.AddRelation(title, RelationType.Left_Right);
                }
            }
        }

        void OnRemoveFromStage()
        {
            HotLog.LogTrack(MediatorName, "OnRemoveFromStage");
            _questWidgets[0].Component.RemoveFromParent();
        }
    }
}
