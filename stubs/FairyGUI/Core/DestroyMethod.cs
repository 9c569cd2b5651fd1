// Stand-in for FairyGUI's DestroyMethod (the UI library is not here): how a texture is released.
namespace FairyGUI
{
    public enum DestroyMethod
    {
        Destroy,
        Unload,
        None,
        ReleaseTemp,
        Custom
    }
}
