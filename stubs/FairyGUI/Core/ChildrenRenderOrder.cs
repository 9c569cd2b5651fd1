// Stand-in for FairyGUI's ChildrenRenderOrder (the UI library is not here): the order a component draws its children in.
namespace FairyGUI
{
    public enum ChildrenRenderOrder
    {
        Ascent,
        Descent,
        Arch
    }
}
