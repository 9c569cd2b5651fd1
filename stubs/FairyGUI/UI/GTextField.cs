// Stand-in for FairyGUI's GTextField (the UI library is not here): a text object; its text is
// kept and laid out by its TextField node; nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI object showing a text.</summary>
    public class GTextField : GObject
    {
        protected TextField _textField;
        protected string _text = string.Empty;
        protected bool _ubbEnabled;
        private Dictionary<string, string> _templateVars;

        public GTextField()
        {
            CreateDisplayObject();
        }

        /// <summary>Makes the display node (a TextField here; a RichTextField or InputTextField in subclasses).</summary>
        protected virtual void CreateDisplayObject()
        {
            _textField = new TextField();
            _textField.gOwner = this;
            displayObject = _textField;
        }

        /// <summary>The text field node that lays the text out.</summary>
        public TextField textField
        {
            get { return _textField; }
        }

        public override string text
        {
            get { return GetText(); }
            set
            {
                _text = value ?? string.Empty;
                SetTextToDisplay();
            }
        }

        protected virtual string GetText()
        {
            return _text;
        }

        protected virtual void SetTextToDisplay()
        {
            string t = _templateVars != null ? ParseTemplate(_text) : _text;
            // With UBB on, the parsed markup is put into the plain text property here, unlike
            // FairyGUI, which assigns it to the field's htmlText so the tags are rendered.
            _textField.text = _ubbEnabled ? Utils.UBBParser.inst.Parse(Utils.XMLUtils.EncodeString(t)) : t;
        }

        public Dictionary<string, string> templateVars
        {
            get { return _templateVars; }
            set
            {
                _templateVars = value;
                FlushVars();
            }
        }

        /// <summary>Sets a {name} variable of the text; call FlushVars to apply.</summary>
        public GTextField SetVar(string name, string value)
        {
            if (_templateVars == null)
            {
                _templateVars = new Dictionary<string, string>();
            }

            _templateVars[name] = value;
            return this;
        }

        public void FlushVars()
        {
            SetTextToDisplay();
        }

        /// <summary>The text with each {name} or {name=default} replaced by its variable.</summary>
        protected string ParseTemplate(string template)
        {
            StringBuilder sb = new StringBuilder();
            int pos1 = 0;
            while (true)
            {
                int pos2 = template.IndexOf('{', pos1);
                if (pos2 == -1)
                {
                    sb.Append(template, pos1, template.Length - pos1);
                    break;
                }

                if (pos2 > 0 && template[pos2 - 1] == '\\')
                {
                    sb.Append(template, pos1, pos2 - pos1 - 1);
                    sb.Append('{');
                    pos1 = pos2 + 1;
                    continue;
                }

                sb.Append(template, pos1, pos2 - pos1);
                int end = template.IndexOf('}', pos2);
                if (end == -1)
                {
                    sb.Append(template, pos2, template.Length - pos2);
                    break;
                }

                string tag = template.Substring(pos2 + 1, end - pos2 - 1);
                string def = string.Empty;
                int eq = tag.IndexOf('=');
                if (eq != -1)
                {
                    def = tag.Substring(eq + 1);
                    tag = tag.Substring(0, eq);
                }

                string v;
                sb.Append(_templateVars != null && _templateVars.TryGetValue(tag, out v) ? v : def);
                pos1 = end + 1;
            }

            return sb.ToString();
        }

        public TextFormat textFormat
        {
            get { return _textField.textFormat; }
            set { _textField.textFormat = value; }
        }

        public Color color
        {
            get { return _textField.textFormat.color; }
            // Only the shared format's color is changed, and the format is not set back on the
            // field, unlike FairyGUI, which assigns the changed format again so the text is
            // redrawn.
            set { _textField.textFormat.color = value; }
        }

        public AlignType align
        {
            get { return _textField.align; }
            set { _textField.align = value; }
        }

        public VertAlignType verticalAlign
        {
            get { return _textField.verticalAlign; }
            set { _textField.verticalAlign = value; }
        }

        public bool singleLine
        {
            get { return _textField.singleLine; }
            set { _textField.singleLine = value; }
        }

        public bool UBBEnabled
        {
            get { return _ubbEnabled; }
            set { _ubbEnabled = value; }
        }

        public AutoSizeType autoSize
        {
            get { return _textField.autoSize; }
            set
            {
                _textField.autoSize = value;
                _textField.wordWrap = value != AutoSizeType.Both;
                _textField.ApplyFormat();
            }
        }

        public float textWidth
        {
            get { return _textField.textWidth; }
        }

        public float textHeight
        {
            get { return _textField.textHeight; }
        }

        public int maxWidth
        {
            get { return _textField.maxWidth; }
            set { _textField.maxWidth = value; }
        }
    }
}
