/*
 * Mediates a protocol prompt popup: agree and disagree buttons are linked to EAgreement results,
 * and the rich text prompt, set from a single string argument, opens a web view when a link in it
 * is clicked. The web view's title is picked by matching the clicked URL against the known
 * protocol and qualification URLs.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("PopupProtocol.Common")]
    public class PopupProtocolMediator : VeryMediator
    {
        private GRichTextField promptText;
        private static readonly string[] notificationInterests = new string[]
        {
        };

        public override string MediatorName => "PopupProtocolMediator";

        public override void OnCreate()
        {
            (ViewComponent as PopupWindow).LinkButtonResult("agreeButton", (int)EAgreement.Yes);
            (ViewComponent as PopupWindow).LinkButtonResult("disagreeButton", (int)EAgreement.No);
            promptText = ViewComponent.GetChildAt(0).asCom.GetChild("prompt").asRichTextField;
            promptText.onClickLink.Add(OnClickLink);
            HtmlParseOptions options = promptText.richTextField.htmlParseOptions;
            options.linkColor = new Color(1f, 0.45f, 0.28f, 1);
            GObject closeBtn = ViewComponent.GetChildAt(0).asCom.GetChildByPath("frame.closeBtn");
            // The frame close button is optional and is only hooked when present.
            if(closeBtn != null)
                closeBtn.onClick.Add((() => 
                {
                    (ViewComponent as PopupWindow).Hide();
                }));
        }
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Any other argument count leaves the prompt text unchanged.
            if(args != null && args.Length == 1)
            {
                promptText.text = (string)args[0];
            }
        }
        private void OnClickLink(EventContext context)
        {
            // context.data holds the href of the clicked link.
            HotLog.Info("OnClickLink: " + (string)context.data);
            string Url = (string)context.data;
            LitJson.JsonData data = new LitJson.JsonData();
            // Default title for a URL that matches none of the known ones; the first match below
            // replaces it.
            data["title"] = I18NEx.Str("PrivacyProtect").ToString();
            // Plain string equality: a URL that differs only in query or letter case falls back to
            // the default title.
            if (Url == UIUtil.UserProtocolUrl)
            {

               data["title"] = I18NEx.Str("UserProtocol").ToString();
            }
            else if (Url == UIUtil.PrivacyUrl)
            {
                data["title"] = I18NEx.Str("PrivacyProtocol").ToString();
            }
            else if (Url == UIUtil.ChildrenPrivacyUrl)
            {
                data["title"] = I18NEx.Str("ChildPrivacyProtocol").ToString();
            }
            //消费者权益
            else if (Url == Scripts.Application.Models.GlobalSettings.PurchasePrivacyUrl)
            {
                data["title"] = I18NEx.Str("PurchaseProtocol").ToString();
            }
            else if(Url == Scripts.Application.Models.GlobalSettings.QualificationUrl)
            {
                data["title"] = I18NEx.Str("QualificationCertificate").ToString();
            }
            // The URL is passed as received; only the title depends on the match.
            data["url"] = (string)context.data;
            Facade.ShowWindowAsync("PopupWebView.Common", data, true);
        }
        public override void OnRemove()
        {
            base.OnRemove();
        }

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
