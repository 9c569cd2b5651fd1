// Stand-in for FairyGUI's IHtmlPageContext (the UI library is not here): makes and frees the objects of HTML elements.
namespace FairyGUI.Utils
{
    public interface IHtmlPageContext
    {
        IHtmlObject CreateObject(RichTextField owner, HtmlElement element);

        void FreeObject(IHtmlObject obj);

        NTexture GetImageTexture(HtmlImage image);

        void FreeImageTexture(HtmlImage image, NTexture texture);
    }
}
