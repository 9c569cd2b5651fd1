/*
 * Places the first quest widget beside the n9 child of the find-error popup's topbar. The topbar
 * must exist, because asCom is dereferenced without a null check.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupFindError.FindError")]
    public class PopupFindErrorQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupFindErrorQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            GComponent topbar = Window.contentPane.GetChild("topbar").asCom;
            _questWidgets[0].AddAsSibling(topbar.GetChild("n9"), topbar);
        }
    }
}
