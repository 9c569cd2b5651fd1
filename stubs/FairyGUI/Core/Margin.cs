// Stand-in for FairyGUI's Margin (the UI library is not here): the four margins of a component.
namespace FairyGUI
{
    public struct Margin
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }
}
