// Stand-in for FairyGUI's PackageItemType (the UI library is not here): the kind of a package item.
namespace FairyGUI
{
    public enum PackageItemType
    {
        Image,
        MovieClip,
        Sound,
        Component,
        Atlas,
        Font,
        Swf,
        Misc,
        Unknown,
        Spine,
        DragoneBones
    }
}
