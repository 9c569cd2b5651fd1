// Stand-in for FairyGUI's GroupLayoutType (the UI library is not here): how a group lays out its members.
namespace FairyGUI
{
    public enum GroupLayoutType
    {
        None,
        Horizontal,
        Vertical
    }
}
