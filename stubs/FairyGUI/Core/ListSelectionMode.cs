// Stand-in for FairyGUI's ListSelectionMode (the UI library is not here): how a list selects its items.
namespace FairyGUI
{
    public enum ListSelectionMode
    {
        Single,
        Multiple,
        Multiple_SingleClick,
        None
    }
}
