// Stand-in for FairyGUI's tween callbacks (the UI library is not here).
namespace FairyGUI
{
    public delegate void GTweenCallback();

    public delegate void GTweenCallback1(GTweener tweener);
}
