// Stand-in for FairyGUI's PopupDirection (the UI library is not here): where a popup opens next to its target.
namespace FairyGUI
{
    public enum PopupDirection
    {
        Auto,
        Up,
        Down
    }
}
