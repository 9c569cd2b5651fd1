// Stand-in for FairyGUI's XMLTagType (the UI library is not here): the kind of tag the iterator stands on.
namespace FairyGUI.Utils
{
    public enum XMLTagType
    {
        Start,
        End,
        Void,
        CDATA,
        Comment,
        Instruction
    }
}
