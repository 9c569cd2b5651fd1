/*
 * Mediator for a popup shown before running a hardware program, in one of two states: connected
 * and runnable (state 1) or not connected (any other value). OnRegister announces the popup, picks
 * the state and board name from its arguments, sets the text and controller, and sends a show
 * tracking event. Each of the three buttons sends a click tracking event with the stored board
 * name and hides the window with its own result: close gives 0, connect gives 1 and run gives 2.
 */
using FairyGUI;
using Scripts.Application;
using Scripts.Hotfix.Hardware;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupClickRunNotice.Hardware", 0)]
    public class PopupClickRunNoticeMediator : VeryMediator
    {
        public override string MediatorName => "PopupClickRunNotice";
        private GButton _closeBtn;
        private GButton _runBtn;
        private GButton _connectBtn;
        /// <summary>
        /// Board name resolved in OnRegister and reused by every click tracking call.
        /// </summary>
        private string _matchBoard;
        private GTextField _desc;
        PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            _closeBtn = Window.contentPane.GetChild("CloseBtn").asButton;
            _closeBtn.onClick.Set(ClickCloseBtn);
            _runBtn = Window.contentPane.GetChild("RunBtn").asButton;
            _runBtn.onClick.Set(ClickRunBtn);
            _connectBtn = Window.contentPane.GetChild("ConnectBtn").asButton;
            _connectBtn.onClick.Set(ClickConnectBtn);
            _desc = Window.contentPane.GetChild("Desc").asTextField;
        }

        public override void OnRegister(object[] args)
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupClickRunNotice.Hardware", null);
            // Defaults to state 0 and the DravilixDog test name when fewer than two args are
            // given.
            int state = 0;string matchBoard = Hardware.DravilixDog.BOARD_INFO.TestOkName; 
            if (args != null && args.Length > 1)
            {
                // args[0] must be a boxed int, and args[1] is converted with ToString before the
                // board lookup; for example, args {1, x} gives state 1 and the connected text.
                state = (int)args[0];
                matchBoard = HardwareManager.Instance.GetTestOkName(args[1].ToString());
            }
            _matchBoard = matchBoard;
            // Any state other than 1 maps to controller index 0, which is the disconnected layout.
            Window.contentPane.GetController("state").SetSelectedIndex(state == 1 ? 1 : 0);
            _desc.text = state == 1 ? "连接成功，点击【开始】按钮立即体验吧" : "需要先连接主控板才能运行程序哦";
            (Facade.RetrieveProxy("CourseProxy") as CourseProxy)?.LearningProxy.TrackHardwareNotice(state == 1 ? "coding_hardware_runnable_popup_show" : "coding_hardware_disconnected_popup_show", matchBoard, null);
        }

        void ClickCloseBtn()
        {
            // The state is read back from the controller instead of a field, so the close event
            // matches whichever layout is shown.
            var state = Window.contentPane.GetController("state").selectedIndex;
            (Facade.RetrieveProxy("CourseProxy") as CourseProxy)?.LearningProxy.TrackHardwareNotice(state == 1 ? "coding_hardware_runnable_popup_click" : "coding_hardware_disconnected_popup_click", _matchBoard, "cancel");
            Window.result = 0;
            Window.Hide();
        }

        void ClickRunBtn()
        {
            (Facade.RetrieveProxy("CourseProxy") as CourseProxy)?.LearningProxy.TrackHardwareNotice("coding_hardware_runnable_popup_click", _matchBoard, "start");
            Window.result = 2;
            Window.Hide();
        }

        void ClickConnectBtn()
        {
            (Facade.RetrieveProxy("CourseProxy") as CourseProxy)?.LearningProxy.TrackHardwareNotice("coding_hardware_disconnected_popup_click", _matchBoard, "start");
            Window.result = 1;
            Window.Hide();
        }
    }
}
