/*
 * Online-judge quest entry on the QuestSpecialItem template with the type controller set to oj. A
 * click runs the base handler and then reports the entry under Name.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    internal class HomepageOJItemQuest : HomepageOJItem
    {
        public override string Name => "walnut_oj";

        public HomepageOJItemQuest() : base(FairyGUI.UIPackage.CreateObject("Universal", "QuestSpecialItem").asCom)
        {
            root.GetController("type").selectedPage = "oj";
        }

        protected override void OnClickSpecialItem()
        {
            base.OnClickSpecialItem();

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            courseProxy.LearningProxy.TrackExtensionEntryClicked(Name);
        }
    }
}
