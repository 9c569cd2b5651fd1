/*
 * Shows a run error message in a popup whose single button tells the rest of the program to go
 * back to code editing and then hides the popup.
 */
using FairyGUI;
using Scripts.Application;
using ScratchIDE.Proxy;
using System;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using String = System.String;

namespace Scripts.Hotfix
{
    [View("PopupRunError.CppNewIDE")]
    public class PopupRunError : VeryMediator
    {

        private GTextField msgCom;

        public override string MediatorName => nameof(PopupRunError);
        private PopupWindow window => ViewComponent as PopupWindow;
        public override void OnCreate()
        {
            // The text field is cached once at creation so each later OnRegister only has to set
            // its text.
            msgCom = window.contentPane.GetChild("msg").asTextField;
            GButton modifyButton = window.contentPane.GetChild("btn_modify").asButton;
            modifyButton.onClick.Set(() =>
            {
                // PopupVirtualCarUI handles this notification by closing itself, so the simulation
                // closes along with this popup.
                Facade.SendNotification(MVCConst.EVT_MODIFY_CPP_CODE_CLICK);
                window.Hide();
            });

        }
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // args[0] is the error text; PopupVirtualCarUI opens this window with a one-element
            // array holding it.
            string error = args[0].ToString();
            msgCom.text = error;
           
        }
        
    }
}
