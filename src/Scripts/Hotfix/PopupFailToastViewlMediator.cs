/*
 * Shows a full-screen toast with the string from args[0] in labTip, then hides its PopupWindow
 * after FSTask.Delay(3000).
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupFailToastView.ChuangGuanSai")]
    public class PopupFailToastViewlMediator : VeryMediator
    {
        GComponent _mainView;
        
        public override string MediatorName => "PopupFailToastViewlMediator";

        public override void OnCreate()
        {
            (ViewComponent as GObject).MakeFullScreen();
            _mainView = ViewComponent.GetChildAt(0).asCom;
        }

        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // The first argument must be a string; any other type makes this cast throw.
            var tip = (string)args[0];
            _mainView.GetChild("labTip").asTextField.text = tip;

            await FSTask.Delay(3000);
            Hide();
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }
    }
}
