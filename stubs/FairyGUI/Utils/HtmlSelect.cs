// Stand-in for FairyGUI's HtmlSelect (the UI library is not here): the combo box of a <select> of rich text.
namespace FairyGUI.Utils
{
    /// <summary>Shows a select element.</summary>
    public class HtmlSelect : IHtmlObject
    {
        private HtmlElement _element;

        public GComboBox comboBox { get; private set; }

        public HtmlSelect()
        {
            comboBox = new GComboBox();
        }

        public DisplayObject displayObject
        {
            get { return comboBox.displayObject; }
        }

        public HtmlElement element
        {
            get { return _element; }
        }

        public float width
        {
            get { return comboBox.width; }
        }

        public float height
        {
            get { return comboBox.height; }
        }

        public void Create(RichTextField owner, HtmlElement element)
        {
            _element = element;
            // Defaults of 100 by 20 and no items here; the real FairyGUI HtmlSelect defaults to
            // the combo box's source size and also sets its items and values from the element.
            comboBox.SetSize(element.GetInt("width", 100), element.GetInt("height", 20));
            comboBox.value = element.GetString("value");
        }

        public void SetPosition(float x, float y)
        {
            comboBox.SetXY(x, y);
        }

        public void Add()
        {
        }

        public void Remove()
        {
        }

        public void Release()
        {
            comboBox.RemoveEventListeners();
            _element = null;
        }

        public void Dispose()
        {
            comboBox.Dispose();
            comboBox = null;
        }

        public NewlineOutput ProcessNewLines(NewlineContext context)
        {
            return null;
        }

        public void Recreate(RichTextField owner, HtmlElement element)
        {
        }
    }
}
