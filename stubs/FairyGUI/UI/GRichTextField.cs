// Stand-in for FairyGUI's GRichTextField (the UI library is not here): a text object whose text is
// HTML (or UBB); the tags are parsed into elements and the plain text is laid out.
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>A UI object showing rich (HTML) text.</summary>
    public class GRichTextField : GTextField
    {
        public RichTextField richTextField { get; private set; }

        protected override void CreateDisplayObject()
        {
            richTextField = new RichTextField();
            richTextField.gOwner = this;
            _textField = richTextField.textField;
            _textField.gOwner = this;
            displayObject = richTextField;
        }

        /// <summary>When true the text is shown as it is, without reading HTML.</summary>
        public bool HtmlDisabled;

        protected override void SetTextToDisplay()
        {
            string t = templateVars != null ? ParseTemplate(_text) : _text;
            if (HtmlDisabled)
            {
                richTextField.text = t;
                return;
            }

            richTextField.htmlText = _ubbEnabled ? Utils.UBBParser.inst.Parse(t) : t;
        }

        public Dictionary<uint, Emoji> emojies
        {
            get { return richTextField.emojies; }
            set { richTextField.emojies = value; }
        }
    }
}
