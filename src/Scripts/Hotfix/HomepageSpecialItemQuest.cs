/*
 * Competition quest entry on the QuestSpecialItem template with the type controller set to
 * special. It supplies the template's assessment bubble controller to the base class, and on click
 * runs the base handler and then reports the entry under Name.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    internal class HomepageSpecialItemQuest : HomepageSpecialItem
    {
        public override string Name => "competition";

        public HomepageSpecialItemQuest() : base(FairyGUI.UIPackage.CreateObject("Universal", "QuestSpecialItem").asCom)
        {
            root.GetController("type").selectedPage = "special";
            // Binds the override, so clicks run the base behaviour and then the tracking.
            root.SetClick(OnClickSpecialItem);
        }

        protected override FairyGUI.Controller CacheBubbleController()
        {
            return root.GetController("show_assess_bubble");
        }

        protected override void OnClickSpecialItem()
        {
            base.OnClickSpecialItem();

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            courseProxy.LearningProxy.TrackExtensionEntryClicked(Name);
        }
    }
}
