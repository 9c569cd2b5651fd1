/*
 * Shows a popup with a feedback text and an optional downloaded image, and sizes the image loader
 * to the texture it receives. OnCreate finds the text field and loader and hooks the download
 * callback, so it must run before OnRegister, which fills both from its arguments and sends a
 * tracking event. OnRemove clears the image and reports the hide.
 */
using FairyGUI;
using Newtonsoft.Json;
using PureMVC.Patterns.Mediator;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupImageFeedback.Morton")]
    public class PopupImageFeedbackMediator : VeryMediator
    {
        private GTextField text;
        private GLoader image;
        private string imgUrl = "";

        public override string MediatorName => "PopupImageFeedbackMediator";

        static readonly string[] notificationInterests = 
        {
        };

        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            Window.LinkButtonResult("btnOk");
            text = Window.contentPane.GetChildByPath("content.imageText.text").asTextField;
            image = Window.contentPane.GetChildByPath("content.imageText.image").asLoader;
            (image as CustomGLoader).DownloadCallback = (isOk, texture) =>
            {
                // The loader takes the height of the loaded image, so a 300-pixel-tall image gives
                // a 300-high loader; with no texture it shrinks to 1.
                if (texture != null)
                {
                    image.height = image.image.height;
                }
                else
                {
                    image.height = 1f;
                }
            };
        }
        
        public override void OnRegister(object[] args)
        {
            var content = "";
            this.imgUrl = "";
            // Both values are read only when exactly two arguments arrive, content first and URL
            // second; any other count leaves both empty.
            if (args != null && args.Length == 2)
            {
                content = (string)args[0];
                this.imgUrl = (string)args[1];
            }

            if (string.IsNullOrEmpty(content))
            {
                text.text = "";
            }
            else
            {
                text.text = content;
            }

            if (string.IsNullOrEmpty(imgUrl))
            {
                image.url = null;
                // Without a URL the loader gets zero height, so no blank space is left for an
                // image.
                image.height = 0;
            }
            else
            {
                image.url = imgUrl;
            }
            
            // The null-conditional call skips tracking when no CourseProxy is registered.
            var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            proxy?.LearningProxy.TrackMortonQuestionAnswerCheckEvent();
        }

        public override void OnRemove()
        {
            image.url = null;
            FeedbackTrack.TrackHide();
        }

        /// <summary>
        /// The list is empty, so no notifications are routed to this mediator.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }
    }
}
