// Stand-in for FairyGUI's GLabel (the UI library is not here): a component whose title and icon
// are its children "title" and "icon" when the layout has them.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A component with a title and an icon.</summary>
    public class GLabel : GComponent
    {
        protected string _title = string.Empty;
        protected string _icon;

        /// <summary>The title; also the text of a child named "title".</summary>
        public string title
        {
            get
            {
                GTextField tf = GetTextField();
                return tf != null ? tf.text : _title;
            }
            set
            {
                _title = value ?? string.Empty;
                GObject t = GetChild("title");
                if (t != null)
                {
                    t.text = _title;
                }
            }
        }

        public override string text
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>The icon URL; also the url of a child named "icon".</summary>
        public override string icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                GObject i = GetChild("icon");
                if (i != null)
                {
                    i.icon = value;
                }
            }
        }

        public Color titleColor
        {
            get
            {
                GTextField tf = GetTextField();
                return tf != null ? tf.color : Color.black;
            }
            set
            {
                GTextField tf = GetTextField();
                if (tf != null)
                {
                    tf.color = value;
                }
            }
        }

        public int titleFontSize
        {
            get
            {
                GTextField tf = GetTextField();
                return tf != null ? tf.textFormat.size : 0;
            }
            set
            {
                GTextField tf = GetTextField();
                if (tf != null)
                {
                    tf.textFormat.size = value;
                }
            }
        }

        /// <summary>The text field showing the title (the "title" child, or its own title), or null.</summary>
        public GTextField GetTextField()
        {
            GObject t = GetChild("title");
            if (t is GTextField tf)
            {
                return tf;
            }

            if (t is GLabel l)
            {
                return l.GetTextField();
            }

            if (t is GButton b)
            {
                return b.GetTextField();
            }

            return null;
        }
    }
}
