/*
 * Shows a prompt popup whose only wired control, btnOk, closes it with the OK dialog result;
 * nothing else is set up.
 */
namespace Scripts.Hotfix
{
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;

    [View("PopupHubPrompt.Hardware", 0)]
    public class PopupHubPromptMediator : VeryMediator
    {
        public override string MediatorName => "PopupHubPrompt";
        private PopupWindow Window => this.ViewComponent as PopupWindow;
        public override void OnCreate()
        {
            this.Window.LinkButtonResult("btnOk", (int)DialogResult.OK);
        }
    }
}
