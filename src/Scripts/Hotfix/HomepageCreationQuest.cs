/*
 * Homepage free-creation quest entry, built from the shared QuestSpecialItem template with the
 * type controller set to creation. A click reports the entry under Name through the learning proxy
 * and then opens the free-creation popup.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    internal class HomepageCreationQuest : StatusItem
    {
        public override string Name => "free_create";

        public HomepageCreationQuest() : base(FairyGUI.UIPackage.CreateObject("Universal", "QuestSpecialItem").asCom)
        {
            root.GetController("type").selectedPage = "creation";
            root.onClick.Add(OnCreationQuestClicked);
        }

        private void OnCreationQuestClicked()
        {
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
            courseProxy.LearningProxy.TrackExtensionEntryClicked(Name);
            Facade.ShowWindowAsync("PopupFreeCreation.Universal");
        }
    }
}
