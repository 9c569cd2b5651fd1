// Stand-in for FairyGUI's ButtonMode (the UI library is not here): how a button keeps its selected state.
namespace FairyGUI
{
    public enum ButtonMode
    {
        Common,
        Check,
        Radio
    }
}
