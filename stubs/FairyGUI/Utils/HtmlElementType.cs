// Stand-in for FairyGUI's HtmlElementType (the UI library is not here): the kinds of parsed HTML elements.
namespace FairyGUI.Utils
{
    public enum HtmlElementType
    {
        Text,
        Link,
        Image,
        Input,
        Select,
        Object,
        LinkEnd,
        Code,
        Div,
        Span,
        Table,
        Video,
        Vidoe
    }
}
