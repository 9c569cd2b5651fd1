/*
 * Shows a popup recommending a move to another class unit after leaving a class, and records
 * analytics for its display and button presses. OnCreate wires the ok, cancel and close buttons
 * and caches the text fields. OnRegister fills them from positional arguments and stores the unit
 * that both tracking paths read. Each button writes a result code on the PopupWindow and sets the
 * static MannualHide flag before hiding.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupLeaveClassRecommend.Main")]
    public class PopupLeaveClassRecommendMediator : VeryMediator
    {
        #region ========== Override ==========
        public override string MediatorName => "PopupLeaveClassRecommendMediator";
        GComponent ContentPane
        {
            get { return (ViewComponent as Window).contentPane; }
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            PopupWindow window = ViewComponent as PopupWindow;
            ContentPane.GetChild("okButton").onClick.Add(() =>
            {
                // Result codes set by the three buttons: 1 for ok, 0 for cancel, -1 for close.
                window.result = 1;
                MannualHide = true;
                Hide();

                // The lock state tracked here is the unit's own isUnlock, not the args[3] flag
                // that drives the isUnlock controller.
                TrackButtonClick(_toUnit.isUnlock, true);
            });

            ContentPane.GetChild("cancelButton").onClick.Add(() =>
            {
                window.result = 0;
                MannualHide = true;
                Hide();

                TrackButtonClick(_toUnit.isUnlock, false);
            });

            _closeBtn = ContentPane.GetChildByPath("frame.btn_close").asButton;
            _closeBtn.onClick.Add(() =>
            {
                // The close button records no click event, unlike ok and cancel.
                window.result = -1;
                MannualHide = true;
                Hide();
            });

            _subjectNameTxt = ContentPane.GetChild("subjectName").asTextField;
            _courseNameTxt = ContentPane.GetChild("courseName").asTextField;
            _unlockTimeTxt = ContentPane.GetChild("unlockTime").asTextField;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, "OnRegister");

            // Cleared on every show so MannualHide is true only after one of this popup's buttons
            // has hidden it.
            MannualHide = false;

            _subjectNameTxt.text = args[0] as string;
            _courseNameTxt.text = args[1] as string;
            _unlockTimeTxt.text = args[2] as string;

            // args[3] and args[4] are unboxed directly, so they must be bools; args[5] must be a
            // LeaveClassRecommendUnit because the tracking code dereferences it.
            bool isUnlock = (bool)args[3];
            ContentPane.GetController("isUnlock").SetSelectedPage(isUnlock ? "true" : "false");

            bool isHideCloseBtn = (bool)args[4];
            _closeBtn.visible = !isHideCloseBtn;

            _toUnit = args[5] as LeaveClassRecommendUnit;

            //神策埋点
            {
                const string evtUnlockPromptName = "u3d_class_unlockPrompt_show";
                const string evtUnlockPromptForwardName = "u3d_class_toNextClassPop_show";

                Dictionary<string, object> evtProps = _appProxy.BuildCommonTrackProperties(true);
                evtProps["unitNum"] = _toUnit.unitId;
                evtProps["unitName"] = _toUnit.unitName;

                // forwardType 'direct' selects the next-class event name; any other value,
                // including 'mixed', uses the unlock-prompt name.
                bool isUnlockForwardType = _toUnit.forwardType == "direct";

                SensorsAnalytics.SensorsDataAPI.Track(isUnlockForwardType ? evtUnlockPromptForwardName : evtUnlockPromptName, evtProps);
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
        }

        void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        void TrackButtonClick(bool isUnlock, bool isOk)
        {
            const string evtUnlockPromptName = "u3d_class_unlockPrompt_button_click";
            const string evtUnlockPromptForwardName = "u3d_class_toNextClassPop_button_click";
            bool isUnlockForwardType = _toUnit.forwardType == "direct";
            string eventName = isUnlockForwardType ? evtUnlockPromptForwardName : evtUnlockPromptName;

            Dictionary<string, object> evtProps = _appProxy.BuildCommonTrackProperties(true);

            // buttonName: ok on an unlocked unit gives 'study', ok on a locked one gives 'check',
            // and cancel gives 'exit'.
            string btnName = isOk ? (isUnlock ? "study" : "check") : "exit";
            evtProps["buttonName"] = btnName;
            // lockStatus is sent only for 'mixed' units.
            if (_toUnit.forwardType == "mixed") evtProps["lockStatus"] = isUnlock ? "unlock" : "lock";

            SensorsAnalytics.SensorsDataAPI.Track(eventName, evtProps);
        }

        #endregion
        /// <summary>
        /// Static, so it is shared by all instances and readable by other code after the popup
        /// hides.
        /// </summary>
        public static bool MannualHide;
        GTextField _subjectNameTxt;
        GTextField _courseNameTxt;
        GTextField _unlockTimeTxt;
        GButton _closeBtn;
        AppProxy _appProxy;
        LeaveClassRecommendUnit _toUnit;
    }
}
