using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The drop-down list of the subjects combo box ("SubjectsCombo_popup"); a plain component
    /// whose list the combo box fills.
    /// </summary>
    public class ComboDropdownWindow : GComponent
    {
    }
}
