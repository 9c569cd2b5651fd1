/*
 * Shows a hardware-error popup and reports its display and button presses to the analytics
 * service, tagging each event with whether it opened from the home page or a unit. The copy button
 * puts a link on the system clipboard, records a confirm click and quits the application, and the
 * close loader records an exit click and hides the window. Event properties start from the app
 * proxy's common set, so the proxy fetched in OnCreate must be available when OnRegister builds
 * the show event.
 */
using UnityEngine;

using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    [View("PopupHardwareErr.Universal", UIPackageCategory.Universal)]
    public class PopupHardwareErrMediator : VeryMediator
    {
        private GButton btnCopy;
        private GLoader close;
        private bool isAtHomepage;
        private AppProxy appProxy;

        public override string MediatorName { get { return "PopupHardwareErrMediator"; } }
        private PopupWindow window { get { return ViewComponent as PopupWindow; } }

        public override void OnCreate()
        {
            this.btnCopy = this.window.contentPane.GetChild("btn_copy").asButton;
            this.close = this.window.contentPane.GetChild("close").asLoader;

            this.btnCopy.onClick.Set(this.OnBtnCopyClick);
            this.close.onClick.Set(() => {
                this.TrackClose(false);
                this.window.Hide();
            });
            this.appProxy = this.Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // The first argument must be a boolean; the unboxing cast throws on anything else,
            // including null.
            this.isAtHomepage = (bool)args[0];
            Dictionary<string, object> properties = this.appProxy.BuildCommonTrackProperties(false);
            properties["position"] = this.isAtHomepage ? "homePage" : "unit";
            SensorsDataAPI.Track("coding_app_androidSimulator_popup_show", properties);
        }

        private void OnBtnCopyClick()
        {
            this.TrackClose(true);
            // The clipboard is set before Quit is requested.
            GUIUtility.systemCopyBuffer = "https://d.school-app-short.example/";
            UnityEngine.Application.Quit();
            this.window.Hide();
        }

        /// <summary>
        /// button_name is "confirm" for the copy button and "exit" for close; position matches the
        /// show event.
        /// </summary>
        private void TrackClose(bool confirm)
        {
            Dictionary<string, object> properties = this.appProxy.BuildCommonTrackProperties(false);
            properties["position"] = this.isAtHomepage ? "homePage" : "unit";
            properties["button_name"] = confirm ? "confirm" : "exit";
            SensorsDataAPI.Track("coding_app_androidSimulator_popup_click", properties);
        }
    }
}
