// Stand-in for FairyGUI's GComboBox (the UI library is not here): a choice of items with values;
// choosing (selectedIndex set by the host, then onChanged.Call()) shows the item as title.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A drop-down list of choices.</summary>
    public class GComboBox : GComponent
    {
        private string[] _items = new string[0];
        private string[] _values = new string[0];
        private string[] _icons;
        private int _selectedIndex = -1;
        private string _title = string.Empty;

        public int visibleItemCount = 10;
        public PopupDirection popupDirection;
        public GComponent dropdown;
        public Controller selectionController;

        public EventListener onChanged { get { return GetListener("onChanged"); } }

        public GComboBox()
        {
            dropdown = new GComponent();
            dropdown.name = "dropdown";
            GList list = new GList();
            list.name = "list";
            dropdown.AddChild(list);
        }

        public string[] items
        {
            get { return _items; }
            set
            {
                _items = value ?? new string[0];
                if (_items.Length > 0)
                {
                    if (_selectedIndex >= _items.Length)
                    {
                        _selectedIndex = _items.Length - 1;
                    }
                    else if (_selectedIndex == -1)
                    {
                        _selectedIndex = 0;
                    }

                    title = _items[_selectedIndex];
                }
                else
                {
                    _selectedIndex = -1;
                    title = string.Empty;
                }
            }
        }

        public string[] values
        {
            get { return _values; }
            set { _values = value ?? new string[0]; }
        }

        public string[] icons
        {
            get { return _icons; }
            set { _icons = value; }
        }

        /// <summary>The chosen index; setting it shows that item (without onChanged).</summary>
        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                {
                    return;
                }

                _selectedIndex = value;
                title = _selectedIndex >= 0 && _selectedIndex < _items.Length ? _items[_selectedIndex] : string.Empty;
                if (selectionController != null && _selectedIndex >= 0 && _selectedIndex < selectionController.pageCount)
                {
                    selectionController.selectedIndex = _selectedIndex;
                }
            }
        }

        public string value
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _values.Length ? _values[_selectedIndex] : null; }
            set
            {
                int index = Array.IndexOf(_values, value);
                if (index == -1 && value == null)
                {
                    index = Array.IndexOf(_values, string.Empty);
                }

                selectedIndex = index;
            }
        }

        public string title
        {
            get { return _title; }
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

        public Color titleColor
        {
            get
            {
                GTextField tf = GetChild("title") as GTextField;
                return tf != null ? tf.color : Color.black;
            }
            set
            {
                GTextField tf = GetChild("title") as GTextField;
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
                GTextField tf = GetChild("title") as GTextField;
                return tf != null ? tf.textFormat.size : 0;
            }
            set
            {
                GTextField tf = GetChild("title") as GTextField;
                if (tf != null)
                {
                    tf.textFormat.size = value;
                }
            }
        }

        public void UpdateDropdownList()
        {
        }

        public GTextField GetTextField()
        {
            return GetChild("title") as GTextField;
        }
    }
}
