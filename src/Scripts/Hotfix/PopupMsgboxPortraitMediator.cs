/*
 * Shows a confirmation popup with the proxy's makeupCostCoin in the "num" text. It hides the
 * window with result 1 when OK is clicked and 0 when cancel is clicked, so whoever opened the
 * window can read the choice from PopupWindow.result.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupMsgboxPortrait.3DPlayer")]
    public class PopupMsgboxPortraitMediator : VeryMediator
    {
        public override string MediatorName => nameof(PopupMsgboxPortraitMediator);

        private PopupWindow window => ViewComponent as PopupWindow;

        private GButton btnOk;
        private GButton btnCancel;
        private GTextField num;
        private Player3DProxy proxy;

        public override void OnCreate()
        {
            proxy = Facade.RetrieveProxy(Player3DProxy.NAME) as Player3DProxy;
            btnCancel = window.contentPane.GetChild("btn_cancel").asButton;
            btnOk = window.contentPane.GetChild("btn_ok").asButton;
            num = window.contentPane.GetChild("num").asTextField;

            btnCancel.onClick.Set(OnCancelClick);
            btnOk.onClick.Set(OnOkClick);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // The cost is read on each registration, so it reflects the proxy's value every time
            // the popup is shown.
            num.text = proxy.makeupCostCoin.ToString();
        }

        private void OnOkClick(EventContext context)
        {
            window.result= 1;
            window.Hide();
        }

        private void OnCancelClick(EventContext context)
        {
            window.result = 0;
            window.Hide();
        }
    }
}
