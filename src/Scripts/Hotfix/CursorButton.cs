using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A button that shows a registered mouse cursor (see Stage.RegisterCursor) while the pointer
    /// is over it. UniversalInitialization registers it as the extension of the packages' button
    /// items, e.g. <c>new CursorButton("clickhand")</c>.
    /// </summary>
    public class CursorButton : GButton
    {
        /// <param name="cursorName">The name the cursor was registered under, e.g. "clickhand".</param>
        public CursorButton(string cursorName)
        {
            cursor = cursorName;
        }
    }
}
