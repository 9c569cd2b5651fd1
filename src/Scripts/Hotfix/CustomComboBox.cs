using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The packages' combo boxes (subjects, area codes, works and mistakes filters): a combo box
    /// that shows the hand cursor, as the app's buttons do. UniversalInitialization registers it
    /// as their extension.
    /// </summary>
    public class CustomComboBox : GComboBox
    {
        public CustomComboBox()
        {
            cursor = "clickhand";
        }
    }
}
