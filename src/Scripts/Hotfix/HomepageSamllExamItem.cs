/*
 * Exam variant of the special item: it only switches the "type" controller to the exam page, and
 * all loading and click handling come from HomepageSpecialItem.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    internal class HomepageSamllExamItem : HomepageSpecialItem
    {
        private Controller dotController;

        public HomepageSamllExamItem(GComponent root) : base(root)
        {
            var ctrl = root.GetController("type");
            ctrl.SetSelectedPage("exam");
        }

        protected override async void SetContent(IProxy proxy)
        {
            base.SetContent(proxy);
        }
    }
}
