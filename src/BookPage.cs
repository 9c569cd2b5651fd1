/*
 * Fills a FairyGUI page component with its 1-based number and sets its "style" controller by page
 * parity.
 */
using FairyGUI;

internal class BookPage
{
    private Controller _style;
    private GoWrapper _modelWrapper;
    private GObject _pageNumber;
    private GComponent _view;

    public BookPage()
    {
    }

    public void Render(int pageIndex, GComponent obj)
    {
        _view = obj;
        _style = _view.GetController("style");
        _pageNumber = _view.GetChild("pn");
        _pageNumber.text = (pageIndex + 1).ToString();
        // Even indexes (pages 1, 3, …) select style 1; odd indexes select style 0.
        if (pageIndex % 2 == 0)
            _style.selectedIndex = 1;
        else
            _style.selectedIndex = 0;
    }
}
