// Stand-in for FairyGUI's ListLayoutType (the UI library is not here): how a list lays out its items.
namespace FairyGUI
{
    public enum ListLayoutType
    {
        SingleColumn,
        SingleRow,
        FlowHorizontal,
        FlowVertical,
        Pagination
    }
}
