// Stand-in for FairyGUI's HtmlElement (the UI library is not here): one parsed piece of rich text
// (a run of text, a link, an image, an input...) with its format and attributes.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI.Utils
{
    /// <summary>A parsed HTML element.</summary>
    public class HtmlElement
    {
        private Hashtable _attributes;

        public HtmlElementType type;
        public string name;
        public string text;
        public TextFormat format;
        public int charIndex;
        public IHtmlObject htmlObject;
        public int status;
        public Vector2 position;

        /// <summary>The width left on the line where the element starts.</summary>
        public float remaining;

        /// <summary>The baseline of the element's line.</summary>
        public float baseline { get; private set; }

        public void SetBaseline(float value)
        {
            baseline = value;
        }

        /// <summary>The ids in the "data-mark-ids" attribute (comma separated; none when absent).</summary>
        public string[] GetMarkIds()
        {
            string s = GetString("data-mark-ids");
            return string.IsNullOrEmpty(s) ? new string[0] : s.Split(',');
        }

        public HtmlElement()
        {
            format = new TextFormat();
        }

        /// <summary>True for elements shown by an object (not a run of text or a link mark).</summary>
        public bool isEntity
        {
            get { return type != HtmlElementType.Text && type != HtmlElementType.Link && type != HtmlElementType.LinkEnd; }
        }

        public object Get(string attrName)
        {
            return _attributes != null ? _attributes[attrName] : null;
        }

        public void Set(string attrName, object attrValue)
        {
            if (_attributes == null)
            {
                _attributes = new Hashtable();
            }

            _attributes[attrName] = attrValue;
        }

        public string GetString(string attrName)
        {
            return GetString(attrName, null);
        }

        public string GetString(string attrName, string defValue)
        {
            object v = Get(attrName);
            return v != null ? v.ToString() : defValue;
        }

        public int GetInt(string attrName, int defValue)
        {
            string s = GetString(attrName);
            if (string.IsNullOrEmpty(s))
            {
                return defValue;
            }

            if (s[s.Length - 1] == '%')
            {
                s = s.Substring(0, s.Length - 1);
            }

            int v;
            return int.TryParse(s, out v) ? v : defValue;
        }

        public bool GetBool(string attrName, bool defValue)
        {
            object v = Get(attrName);
            if (v is bool b)
            {
                return b;
            }

            string s = v != null ? v.ToString() : null;
            return string.IsNullOrEmpty(s) ? defValue : s == "true" || s == "1";
        }

        /// <summary>Takes the attributes of the tag the XMLIterator stands on.</summary>
        public void FetchAttributes()
        {
            _attributes = XMLIterator.GetAttributes(_attributes);
        }

        /// <summary>Marks the baseline to be measured again (it is not measured here).</summary>
        public void InvalidateBaseline()
        {
        }

        public void Reset()
        {
            name = null;
            text = null;
            htmlObject = null;
            status = 0;
            if (_attributes != null)
            {
                _attributes.Clear();
            }
        }

        public static HtmlElement GetElement(HtmlElementType type)
        {
            HtmlElement ret = new HtmlElement();
            ret.type = type;
            if (type != HtmlElementType.Text && ret._attributes == null)
            {
                ret._attributes = new Hashtable();
            }

            return ret;
        }
    }
}
