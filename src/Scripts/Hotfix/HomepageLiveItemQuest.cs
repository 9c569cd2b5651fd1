/*
 * Live-class quest entry built on the QuestLiveItem template. A start-button click runs the base
 * handler first and then reports the click under Name through the learning proxy.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    internal class HomepageLiveItemQuest : HomepageLiveItem
    {
        public override string Name => "service_live";

        public HomepageLiveItemQuest() : base(FairyGUI.UIPackage.CreateObject("Universal", "QuestLiveItem").asCom)
        {
            root.GetController("type").selectedPage = "live";
        }

        protected override void OnStartButtonClicked()
        {
            base.OnStartButtonClicked();
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            courseProxy.LearningProxy.TrackExtensionEntryClicked(Name);
        }
    }
}
