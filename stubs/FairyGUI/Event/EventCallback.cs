// Stand-in for FairyGUI's event callback delegates (the UI library is not here).
namespace FairyGUI
{
    /// <summary>An event handler that takes no argument.</summary>
    public delegate void EventCallback0();

    /// <summary>An event handler that gets the event's context.</summary>
    public delegate void EventCallback1(EventContext context);
}
