// Stand-in for FairyGUI's GScrollBar (the UI library is not here): a scroll bar component.
namespace FairyGUI
{
    /// <summary>The scroll bar of a scroll pane.</summary>
    public class GScrollBar : GComponent
    {
        public bool gripDragging { get; internal set; }
    }
}
