// Stand-in for FairyGUI's ProgressTitleType (the UI library is not here): what a progress bar's title shows.
namespace FairyGUI
{
    public enum ProgressTitleType
    {
        Percent,
        ValueAndMax,
        Value,
        Max
    }
}
