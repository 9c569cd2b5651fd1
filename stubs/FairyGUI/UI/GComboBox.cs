// Stand-in for FairyGUI's GComboBox (the UI library is not here): a choice of items with values.
// A touch on it fills its drop-down's list, if its items changed since, with one item per choice
// (named by its value, titled by its text); the click then opens the drop-down on the root (its
// "button" controller "down" while it is open). A click on an item there closes the drop-down and
// chooses it (selectedIndex, then onChanged).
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

        private GComponent _dropdown;
        private GList _list;
        private bool _itemsUpdated = true;

        public int visibleItemCount = 10;
        public Controller selectionController;

        public EventListener onChanged { get { return GetListener("onChanged"); } }

        public GComboBox()
        {
            GComponent popup = new GComponent();
            popup.name = "dropdown";
            GList list = new GList();
            list.name = "list";
            popup.AddChild(list);
            dropdown = popup;
            onTouchBegin.AddInternal(OnTouchBeginInternal);
            onClick.AddInternal(ShowDropdown);
        }

        /// <summary>The component its list drops down in; the combo's choice is a handler on that list's onClickItem.</summary>
        public GComponent dropdown
        {
            get { return _dropdown; }
            set
            {
                _dropdown = value;
                _list = value != null ? value.GetChild("list") as GList : null;
                if (_list != null)
                {
                    _list.onClickItem.Add(OnClickItem);
                }

                if (value != null)
                {
                    value.onRemovedFromStage.AddInternal(OnDropdownClosed);
                }
            }
        }

        /// <summary>As FairyGUI opens it on touch begin, the list is filled before the touch's other handlers run.</summary>
        private void OnTouchBeginInternal(EventContext context)
        {
            UpdateDropdownList();
        }

        /// <summary>Shows the drop-down on the root.</summary>
        private void ShowDropdown(EventContext context)
        {
            if (_dropdown == null)
            {
                return;
            }

            UpdateDropdownList();
            GRoot.inst.ShowPopup(_dropdown, this);
            SetState(GButton.DOWN);
        }

        /// <summary>Chooses the clicked item: the drop-down closes, then selectedIndex, then onChanged.</summary>
        private void OnClickItem(EventContext context)
        {
            GRoot.inst.HidePopup(_dropdown);
            selectedIndex = _list.GetChildIndex((GObject)context.data);
            onChanged.Call();
        }

        private void OnDropdownClosed(EventContext context)
        {
            SetState(GButton.UP);
        }

        private void SetState(string page)
        {
            Controller c = GetController("button");
            if (c != null && c.HasPage(page))
            {
                c.selectedPage = page;
            }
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

                _itemsUpdated = true;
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

        /// <summary>Fills the drop-down's list, if the items changed since: an item per choice, named by its value, titled by its text.</summary>
        public void UpdateDropdownList()
        {
            if (_list == null || !_itemsUpdated)
            {
                return;
            }

            _itemsUpdated = false;
            _list.RemoveChildrenToPool();
            for (int i = 0; i < _items.Count; i++)
            {
                GObject item = _list.AddItemFromPool();
                item.text = _items[i];
                item.name = i < _values.Count ? _values[i] : string.Empty;
            }
        }
    }
}
