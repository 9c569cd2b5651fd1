// Stand-in for FairyGUI's HtmlInput (the UI library is not here): the text input of an <input> of rich text.
namespace FairyGUI.Utils
{
    /// <summary>Shows an input element.</summary>
    public class HtmlInput : IHtmlObject
    {

        private RichTextField _owner;
        private HtmlElement _element;

        public GTextInput textInput { get; private set; }

        public HtmlInput()
        {
            textInput = (GTextInput)UIObjectFactory.NewObject(ObjectType.InputText);
        }

        public DisplayObject displayObject
        {
            get { return textInput.displayObject; }
        }

        public HtmlElement element
        {
            get { return _element; }
        }

        public float width
        {
            get { return textInput.width; }
        }

        public float height
        {
            get { return textInput.height; }
        }

        /// <summary>Sets the input from the element: type (password), value, width, height.</summary>
        public void Create(RichTextField owner, HtmlElement element)
        {
            _owner = owner;
            _element = element;
            string type = element.GetString("type");
            if (type != null)
            {
                type = type.ToLowerInvariant();
            }

            textInput.displayAsPassword = type == "password";
            textInput.maxLength = element.GetInt("maxlength", int.MaxValue);
            textInput.textFormat = element.format;
            textInput.text = element.GetString("value");
            int w = element.GetInt("width", 0);
            int h = element.GetInt("height", 0);
            // A zero width becomes 100 here; the real FairyGUI HtmlInput derives it from the
            // line's free space or half the field, draws a border, and shows nothing for type
            // hidden.
            textInput.SetSize(w == 0 ? 100 : w, h == 0 ? element.format.size + 10 : h);
        }

        public void SetPosition(float x, float y)
        {
            textInput.SetXY(x, y);
        }

        public void Add()
        {
        }

        public void Remove()
        {
        }

        public void Release()
        {
            textInput.RemoveEventListeners();
            textInput.text = null;
            _owner = null;
            _element = null;
        }

        public void Dispose()
        {
            textInput.Dispose();
            textInput = null;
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
