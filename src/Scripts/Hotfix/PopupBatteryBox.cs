using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The low-battery popup of the Python IDE (Window_SoftPythonBattery): a popup whose caller
    /// can wait until it hides.
    /// </summary>
    public class PopupBatteryBox : UIPopup
    {
        public PopupBatteryBox(string viewName, PopupWindow window) : base(viewName, window)
        {
        }

        /// <summary>Completes with the popup's result once it hides.</summary>
        public FSTask<int> WaitHide()
        {
            return Window.WaitForHide();
        }
    }
}
