// Stand-in for FairyGUI's IHtmlObject (the UI library is not here): the object that shows an HTML element.
namespace FairyGUI.Utils
{
    /// <summary>Shows one HTML element of a rich text.</summary>
    public interface IHtmlObject
    {
        float width { get; }

        float height { get; }

        DisplayObject displayObject { get; }

        HtmlElement element { get; }

        void Create(RichTextField owner, HtmlElement element);

        void SetPosition(float x, float y);

        void Add();

        void Remove();

        void Release();

        void Dispose();

        /// <summary>Lays the object out inline; returns where the following text goes, or null.</summary>
        NewlineOutput ProcessNewLines(NewlineContext context);

        void Recreate(RichTextField owner, HtmlElement element);
    }
}
