/*
 * Shows a popup whose body is an image-and-text mix built from caller-supplied elements, with an
 * optional title, and hides it on its close button or certain notifications. OnCreate looks up the
 * content and frame children once, OnRegister builds the mix control into that content from its
 * args, and OnRemove disposes it.
 */
using System.Collections.Generic;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class PopupContentViewMediator : VeryMediator
    {
        override public string MediatorName { get { return "PopupContentViewMediator"; } }
        /// <summary>
        /// The view cast to PopupWindow; null if the view component is of another type.
        /// </summary>
        protected PopupWindow Window {get{return this.ViewComponent as PopupWindow;}}
        protected GComponent _contentCom;
        protected GComponent _frame;
        protected GButton _btnClose;
        protected List<MixElement> _elementsData;
        protected ImgTxtMixViewControl _imgTxtMixViewControl;
        
        public override void OnCreate()
        {
            _contentCom = this.Window.contentPane.GetChild("content").asCom;
            _frame = this.Window.contentPane.GetChild("frame").asCom;
            // Keeps the window from being brought to the front when it is clicked.
            this.Window.bringToFontOnClick = false;
            _btnClose = _frame.GetChild("btn_close").asButton;
            // The close button hides the window directly, without the notification that Hide
            // sends.
            _btnClose.onClick.Add(() =>
            {
                this.Window.Hide();
            });
        }

        /// <summary>
        /// args[0] 传入弹窗content的数据
        /// </summary>
        /// <param name="args"></param>
        public override void OnRegister(params object[] args)
        {
            base.OnRegister(args);
            // Cleared first so a registration without args keeps no element list from an earlier
            // one.
            _elementsData = null;
            if (args == null || args.Length == 0)
                return ;
            // Expects a List<MixElement> in args[0]; any other type throws InvalidCastException
            // here.
            _elementsData = (List<MixElement>)args[0];
            _imgTxtMixViewControl = new ImgTxtMixViewControl(this._contentCom, 150, 520, _elementsData, null, false, true);
            
            /// 传入弹窗的名字
            if(args.Length >= 2)
            {
                // The frame itself is the label, so its title shows the optional args[1] string.
                _frame.asLabel.title = (string)args[1];
            }
        }
        
        public override void OnRemove()
        {
            base.OnRemove();
            // Null-conditional because the control exists only after OnRegister received at least
            // one arg.
            this._imgTxtMixViewControl?.Dispose();
        }

        protected virtual void Hide()
        {
            (this.ViewComponent as PopupWindow).Hide();
            // Besides hiding, tells other listeners that the popup closed.
            this.Facade.SendNotification("EVT_ON_POPUP_TASK_CLOSE");
        }

        static readonly string[] notificationInterests = new string[] {
            "EVENT_LEAVE_QUESTION",
            "EVT_AUDIO_STOPPED",
            "ESCAPEKEYDOWN"
        };
        
        override public string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        override public void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}",
                MediatorName,
                notification.Name);
            // Leaving the question or pressing escape hides the popup; audio stopping is listened
            // for but does nothing.
            switch (notification.Name)
            {
                case "EVENT_LEAVE_QUESTION":
                case "ESCAPEKEYDOWN":
                    Hide();
                    break;
                case "EVT_AUDIO_STOPPED":
                    break;
                default:
                    break;
            }
        }
    }
}
