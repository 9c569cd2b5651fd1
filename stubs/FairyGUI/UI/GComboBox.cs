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
        private readonly List<string> _items = new List<string>();
        private readonly List<string> _values = new List<string>();
        private int _selectedIndex = -1;
        private string _title = string.Empty;

        public int visibleItemCount = 10;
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

        /// <summary>The item texts (the list behind items).</summary>
        public List<string> itemList
        {
            get { return _items; }
        }

        /// <summary>The item values (the list behind values).</summary>
        public List<string> valueList
        {
            get { return _values; }
        }

        public string[] items
        {
            get { return _items.ToArray(); }
            set
            {
                _items.Clear();
                if (value != null)
                {
                    _items.AddRange(value);
                }

                if (_items.Count > 0)
                {
                    if (_selectedIndex >= _items.Count)
                    {
                        _selectedIndex = _items.Count - 1;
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
            get { return _values.ToArray(); }
            set
            {
                _values.Clear();
                if (value != null)
                {
                    _values.AddRange(value);
                }
            }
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
                title = _selectedIndex >= 0 && _selectedIndex < _items.Count ? _items[_selectedIndex] : string.Empty;
                if (selectionController != null && _selectedIndex >= 0 && _selectedIndex < selectionController.pageCount)
                {
                    selectionController.selectedIndex = _selectedIndex;
                }
            }
        }

        public string value
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _values.Count ? _values[_selectedIndex] : null; }
            set
            {
                int index = _values.IndexOf(value);
                if (index == -1 && value == null)
                {
                    index = _values.IndexOf(string.Empty);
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

        public void UpdateDropdownList()
        {
        }
    }
}
