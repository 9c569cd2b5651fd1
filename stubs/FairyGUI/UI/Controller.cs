// Stand-in for FairyGUI's Controller (the UI library is not here): named pages of a component,
// one selected; setting selectedIndex/selectedPage fires onChanged, SetSelected* does not.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>A set of pages of a component, one of them selected.</summary>
    public class Controller : EventDispatcher
    {
        private static int _nextPageId;

        private readonly List<string> _pageIds = new List<string>();
        private readonly List<string> _pageNames = new List<string>();
        private int _selectedIndex = -1;
        private int _previousIndex = -1;

        public string name;
        public bool changing { get; private set; }

        public GComponent parent { get; internal set; }

        /// <summary>
        /// Controllers of the parent's children that take this one's page index on every change
        /// (FairyGUI's change-page action with target page "~1"): the child's name and its controller's.
        /// </summary>
        internal readonly List<KeyValuePair<string, string>> pageActions = new List<KeyValuePair<string, string>>();

        public EventListener onChanged { get { return GetListener("onChanged"); } }

        public int pageCount
        {
            get { return _pageIds.Count; }
        }

        /// <summary>The selected page's index; setting it fires onChanged when it changes.</summary>
        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex != value)
                {
                    if (value > _pageIds.Count - 1)
                    {
                        throw new IndexOutOfRangeException("" + value);
                    }

                    changing = true;
                    _previousIndex = _selectedIndex;
                    _selectedIndex = value;
                    Apply();
                    DispatchEvent("onChanged");
                    changing = false;
                }
            }
        }

        /// <summary>Selects a page without firing onChanged.</summary>
        public void SetSelectedIndex(int value)
        {
            if (_selectedIndex != value)
            {
                if (value > _pageIds.Count - 1)
                {
                    throw new IndexOutOfRangeException("" + value);
                }

                changing = true;
                _previousIndex = _selectedIndex;
                _selectedIndex = value;
                Apply();
                changing = false;
            }
        }

        /// <summary>The selected page's name; setting it fires onChanged when it changes.</summary>
        public string selectedPage
        {
            get { return _selectedIndex == -1 ? null : _pageNames[_selectedIndex]; }
            set
            {
                int i = _pageNames.IndexOf(value);
                if (i == -1)
                {
                    i = 0;
                }

                selectedIndex = i;
            }
        }

        /// <summary>Selects a page by name without firing onChanged.</summary>
        public void SetSelectedPage(string value)
        {
            int i = _pageNames.IndexOf(value);
            if (i == -1)
            {
                i = 0;
            }

            SetSelectedIndex(i);
        }

        public string selectedPageId
        {
            get { return _selectedIndex == -1 ? null : _pageIds[_selectedIndex]; }
            set
            {
                int i = _pageIds.IndexOf(value);
                if (i != -1)
                {
                    selectedIndex = i;
                }
            }
        }

        public int previsousIndex
        {
            get { return _previousIndex; }
        }

        public string previousPage
        {
            get { return _previousIndex == -1 || _previousIndex >= _pageNames.Count ? null : _pageNames[_previousIndex]; }
        }

        public string GetPageName(int index)
        {
            return _pageNames[index];
        }

        public string GetPageId(int index)
        {
            return _pageIds[index];
        }

        public string GetPageIdByName(string aName)
        {
            int i = _pageNames.IndexOf(aName);
            return i != -1 ? _pageIds[i] : null;
        }

        public bool HasPage(string aName)
        {
            return _pageNames.IndexOf(aName) != -1;
        }

        public void AddPage(string name)
        {
            AddPageAt(name ?? string.Empty, _pageIds.Count);
        }

        public void AddPageAt(string name, int index)
        {
            string nid = "_" + (_nextPageId++);
            if (index == _pageIds.Count)
            {
                _pageIds.Add(nid);
                _pageNames.Add(name);
            }
            else
            {
                _pageIds.Insert(index, nid);
                _pageNames.Insert(index, name);
            }

            if (_selectedIndex == -1)
            {
                _selectedIndex = 0;
            }
        }

        public void RemovePage(string name)
        {
            int i = _pageNames.IndexOf(name);
            if (i != -1)
            {
                RemovePageAt(i);
            }
        }

        public void RemovePageAt(int index)
        {
            _pageIds.RemoveAt(index);
            _pageNames.RemoveAt(index);
            if (_selectedIndex >= _pageIds.Count)
            {
                selectedIndex = _selectedIndex - 1;
            }
            else
            {
                Apply();
            }
        }

        private void Apply()
        {
            if (parent != null)
            {
                parent.ApplyController(this);
                foreach (KeyValuePair<string, string> action in pageActions)
                {
                    Controller cc = (parent.GetChild(action.Key) as GComponent)?.GetController(action.Value);
                    if (cc != null && cc != this && !cc.changing && _selectedIndex < cc.pageCount)
                    {
                        cc.selectedIndex = _selectedIndex;
                    }
                }
            }
        }
    }
}
