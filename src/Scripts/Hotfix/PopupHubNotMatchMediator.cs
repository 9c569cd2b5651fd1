/*
 * Shows a popup comparing the board that is present with the board that is wanted, each drawn as
 * an icon component plus a name text. OnCreate links the OK and Close buttons to dialog results
 * and caches the four child views. OnRegister relies on those cached fields: it sends the show
 * notification, then fills both sides from HardwareManager lookups keyed by board identifier.
 */
namespace Scripts.Hotfix
{
    using FairyGUI;
    using Scripts.Application;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;

    [View("PopupHubNotMatch.Hardware", 0)]
    public class PopupHubNotMatchMediator : VeryMediator
    {
        public override string MediatorName => "PopupHubNotMatch";
        private PopupWindow Window => this.ViewComponent as PopupWindow;
        public override void OnCreate()
        {
            var window = this.Window.contentPane;
            this.Window.LinkButtonResult("btnOk", (int)DialogResult.OK);
            this.Window.LinkButtonResult("btnClose", (int)DialogResult.Close);

            _boardIconCurrent = window.GetChild("currentBoard").asCom;
            _boardNameCurrent = window.GetChild("currentName").asTextField;
            _boardIconWant = window.GetChild("wantBoard").asCom;
            _boardNameWant = window.GetChild("wantName").asTextField;
        }
        private GComponent _boardIconCurrent;
        private GTextField _boardNameCurrent;
        private GComponent _boardIconWant;
        private GTextField _boardNameWant;
        public override void OnRegister(object[] args)
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupHubNotMatch.Hardware");
            var boardCurrent = "controlBoardZeroPlus";
            var boardWant = "controlBoardMinipro";
            // Both identifiers are replaced only when at least two arguments arrive; a non-string
            // argument becomes null through the as cast rather than throwing.
            if (args != null && args.Length > 1)
            {
                boardCurrent = args[0] as string;
                boardWant = args[1] as string;
            }
            _boardIconCurrent.GetChild("icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(boardCurrent);
            // The boardType controller page is chosen by the name that GetBoardTips returns, and
            // stat is reset to None for each icon.
            _boardIconCurrent.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(boardCurrent));
            _boardIconCurrent.GetController("stat").SetSelectedIndex((int)BoardStatFlag.None);
            _boardNameCurrent.text = HardwareManager.Instance.GetBoardShowName(boardCurrent);

            _boardIconWant.GetChild("icon").asLoader.url = HardwareManager.Instance.GetBoardIcon(boardWant);
            _boardIconWant.GetController("boardType").SetSelectedPage(HardwareManager.Instance.GetBoardTips(boardWant));
            _boardIconWant.GetController("stat").SetSelectedIndex((int)BoardStatFlag.None);
            _boardNameWant.text = HardwareManager.Instance.GetBoardShowName(boardWant);
        }
    }
}
