// Stand-in for FairyGUI's ObjectType (the UI library is not here): the kind of a UI object in a package.
namespace FairyGUI
{
    public enum ObjectType
    {
        Image,
        MovieClip,
        Swf,
        Graph,
        Loader,
        Group,
        Text,
        RichText,
        InputText,
        Component,
        List,
        Label,
        Button,
        ComboBox,
        ProgressBar,
        Slider,
        ScrollBar,
        Tree,
        Loader3D
    }
}
