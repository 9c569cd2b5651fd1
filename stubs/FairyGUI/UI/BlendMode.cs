// Stand-in for FairyGUI's BlendMode (the UI library is not here): how an object is blended (nothing is drawn).
namespace FairyGUI
{
    public enum BlendMode
    {
        Normal,
        None,
        Add,
        Multiply,
        Screen,
        Erase,
        Mask,
        Below,
        Off,
        One_OneMinusSrcAlpha,
        Custom1,
        Custom2,
        Custom3
    }
}
