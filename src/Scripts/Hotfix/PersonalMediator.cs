/*
 * Connects the personal tab of the homepage view to a PersonalContent. OnCreate takes the page at
 * index TAB_INDEX of the root content list, wraps it and stores the wrapper on the page's data.
 * Incoming notifications refresh it when a user save reports 1 or a profile task succeeds.
 */
using FairyGUI;
using IDEGUI;
using Storage;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("HomepageView.Universal", LayerType.HomeBase)]
    public class PersonalMediator : VeryMediator
    {
        /// <summary>
        /// Child index of the personal page inside contentList.
        /// </summary>
        private const int TAB_INDEX = 3;

        AppProxy appProxy;
        HomepageProxy proxy;
        PersonalContent content;

        public override string MediatorName
        {
            get => "PersonalMediator";
        }

        private static readonly string[] notificationInterests =
        {
            "EVENT_CHANGE_LESSONLIST",
            "EVENT_VIEWTASK_STATUS_CHANGED",
            "EVENT_SAVEUSER_RESULT"
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_SAVEUSER_RESULT":
                {
                    // The body must be a boxed int; only 1 refreshes the page, and any other value
                    // is ignored.
                    var responseType = (int)notification.Body;
                    if (responseType == 1)
                        content.Refresh();
                    break;
                }
                case "EVENT_VIEWTASK_STATUS_CHANGED":
                {
                    // Refreshes only for a HomepageUserProfileTask with Success status; other task
                    // types and statuses are ignored.
                    bool isSuccess = notification.Body is HomepageUserProfileTask task &&
                                     task.status == RequestTask.Status.Success;
                    if (isSuccess)
                        content.Refresh();
                    break;
                }
            }
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;

            var root = ViewComponent.GetChild("root").asCom;
            var contentList = root.GetChild("contentList").asList;
            var personalPage = contentList.GetChildAt(TAB_INDEX).asCom;
            content = new PersonalContent(personalPage);
            // Lets any code holding the page component reach its PersonalContent through data.
            personalPage.data = content;

            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
        }
    }
}
