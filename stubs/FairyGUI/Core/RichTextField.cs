// Stand-in for FairyGUI's RichTextField display node (the UI library is not here): parses its HTML
// with HtmlParser.inst into elements, lays out the plain text and makes the elements' objects
// through the page context.
using System.Collections.Generic;
using FairyGUI.Utils;

namespace FairyGUI
{
    /// <summary>The display node of rich text: HTML elements over a text field.</summary>
    public class RichTextField : Container
    {
        private readonly List<HtmlElement> _elements = new List<HtmlElement>();
        private string _htmlText = string.Empty;

        public RichTextField()
        {
            textField = new TextField();
            htmlParseOptions = new HtmlParseOptions();
            htmlPageContext = HtmlPageContext.inst;
        }

        public TextField textField { get; private set; }

        public IHtmlPageContext htmlPageContext;

        public HtmlParseOptions htmlParseOptions;

        /// <summary>
        /// Nothing in this stub reads emojies, so emoji codes stay as plain text. In FairyGUI, the
        /// text field replaces the codes listed here with images.
        /// </summary>
        public Dictionary<uint, Emoji> emojies;

        public override float width
        {
            get { return gOwner != null ? gOwner.width : textField.textWidth; }
            set
            {
                if (gOwner != null)
                {
                    gOwner.width = value;
                }
            }
        }

        public override float height
        {
            get { return gOwner != null ? gOwner.height : textField.textHeight; }
            set
            {
                if (gOwner != null)
                {
                    gOwner.height = value;
                }
            }
        }

        public string text
        {
            get { return textField.text; }
            set
            {
                _htmlText = value ?? string.Empty;
                CleanupObjects();
                _elements.Clear();
                textField.htmlElements.Clear();
                textField.text = _htmlText;
            }
        }

        /// <summary>The HTML source; setting it parses it into elements and plain text.</summary>
        public string htmlText
        {
            get { return _htmlText; }
            set
            {
                _htmlText = value ?? string.Empty;
                CleanupObjects();
                _elements.Clear();
                HtmlParser.inst.Parse(_htmlText, textField.textFormat, _elements, htmlParseOptions);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (HtmlElement e in _elements)
                {
                    e.charIndex = sb.Length;
                    if (e.type == HtmlElementType.Text)
                    {
                        sb.Append(e.text);
                    }
                }

                string plain = sb.ToString();
                textField.htmlElements.Clear();
                textField.htmlElements.AddRange(_elements);
                textField.html = true;
                textField.text = plain;
                CreateObjects();
            }
        }

        public HtmlElement GetHtmlElement(string name)
        {
            foreach (HtmlElement e in _elements)
            {
                if (e.name != null && string.Equals(e.name, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    return e;
                }
            }

            return null;
        }

        private Shape _marker;

        /// <summary>The shape behind marked text (made when create is true), or null.</summary>
        public Shape GetMarker(bool create)
        {
            if (_marker == null && create)
            {
                _marker = new Shape();
            }

            return _marker;
        }

        private void CreateObjects()
        {
            if (htmlPageContext == null)
            {
                return;
            }

            foreach (HtmlElement e in _elements)
            {
                if (e.htmlObject == null && e.isEntity)
                {
                    e.htmlObject = htmlPageContext.CreateObject(this, e);
                    if (e.htmlObject != null)
                    {
                        e.htmlObject.Add();
                    }
                }
            }
        }

        private void CleanupObjects()
        {
            foreach (HtmlElement e in _elements)
            {
                if (e.htmlObject != null && htmlPageContext != null)
                {
                    e.htmlObject.Remove();
                    htmlPageContext.FreeObject(e.htmlObject);
                }

                e.htmlObject = null;
            }
        }

        public override void Dispose()
        {
            CleanupObjects();
            base.Dispose();
        }
    }
}
