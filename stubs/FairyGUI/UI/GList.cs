// Stand-in for FairyGUI's GList (the UI library is not here): a component whose children are
// items made from defaultItem (or itemProvider) for numItems, each passed to itemRenderer; a click
// on an item selects it and fires onClickItem with the item as data. Every item is real (a
// virtual list makes all its items), so child index and item index are the same.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>
    /// Keeps a list's items as real children: setting numItems builds or pools items from
    /// itemProvider or defaultItem, then calls itemRenderer on each and lays them out at once.
    /// Clicks on children go through OnClickItem to the selection list and then to onClickItem.
    /// </summary>
    public delegate void ListItemRenderer(int index, GObject item);

    public delegate string ListItemProvider(int index);

    /// <summary>A list of items.</summary>
    public class GList : GComponent
    {
        private readonly GObjectPool _pool = new GObjectPool();
        private readonly List<GObject> _selected = new List<GObject>();
        private readonly EventCallback1 _clickItem;
        private readonly EventCallback1 _rightClickItem;
        private bool _virtual;
        private bool _loop;
        private int _rendering;
        private ListLayoutType _layout;
        private int _lineGap;
        private int _columnGap;

        public string defaultItem;
        public ListItemRenderer itemRenderer;
        public ListItemProvider itemProvider;
        public ListSelectionMode selectionMode;
        public bool foldInvisibleItems;
        public bool autoResizeItem = true;
        public bool scrollItemToViewOnClick = true;
        public Controller selectionController;

        /// <summary>When true the list leaves its items where they are.</summary>
        public bool disableAutoLayout;

        /// <summary>The last item clicked, or null.</summary>
        public GObject touchItem { get; private set; }

        /// <summary>The size of the default item (from its layout), or zero.</summary>
        public Vector2 defaultItemSize
        {
            get
            {
                PackageItem pi = defaultItem != null ? UIPackage.GetItemByURL(defaultItem) : null;
                return pi != null ? new Vector2(pi.width, pi.height) : Vector2.zero;
            }
        }

        public void ScrollToViewEx(int index, bool ani)
        {
            ScrollToView(index, ani, true);
        }
        /// <summary>
        /// These are plain fields here, so setting lineCount or columnCount lays nothing out until
        /// the next Arrange; FairyGUI's properties mark the list for a new layout when they change.
        /// </summary>
        public int lineCount;
        public int columnCount;

        public EventListener onClickItem { get { return GetListener("onClickItem"); } }

        public GList()
        {
            _clickItem = OnClickItem;
            _rightClickItem = OnRightClickItem;
        }

        public ListLayoutType layout
        {
            get { return _layout; }
            set
            {
                _layout = value;
                Arrange();
            }
        }

        public int lineGap
        {
            get { return _lineGap; }
            set
            {
                _lineGap = value;
                Arrange();
            }
        }

        public int columnGap
        {
            get { return _columnGap; }
            set
            {
                _columnGap = value;
                Arrange();
            }
        }

        /// <summary>
        /// This only sets a flag here. A FairyGUI virtual list makes items just for the visible
        /// part, recycles them while scrolling, and logs an error when the list cannot scroll.
        /// </summary>
        public void SetVirtual()
        {
            _virtual = true;
        }

        public void SetVirtualAndLoop()
        {
            _virtual = true;
            _loop = true;
        }

        /// <summary>The number of items; setting it adds or removes items and renders each.</summary>
        public int numItems
        {
            get { return numChildren; }
            set
            {
                _rendering++;
                try
                {
                    int cnt = numChildren;
                    if (value > cnt)
                    {
                        for (int i = cnt; i < value; i++)
                        {
                            AddItemFromPool(itemProvider != null ? itemProvider(i) : defaultItem);
                        }
                    }
                    else
                    {
                        RemoveChildrenToPool(value, cnt - 1);
                    }
                }
                finally
                {
                    _rendering--;
                }

                RenderAll();
                Arrange();
            }
        }

        private void RenderAll()
        {
            if (itemRenderer == null)
            {
                return;
            }

            int n = numChildren;
            for (int i = 0; i < n && i < numChildren; i++)
            {
                itemRenderer(i, ProvidedItemAt(i));
            }
        }

        /// <summary>
        /// The item at <paramref name="index"/>; in a virtual list whose itemProvider now names
        /// another resource for that index, the item is first swapped for one of that resource (as
        /// a virtual list's refresh does).
        /// </summary>
        private GObject ProvidedItemAt(int index)
        {
            GObject item = GetChildAt(index);
            if (!_virtual || itemProvider == null)
            {
                return item;
            }

            string url = UIPackage.NormalizeURL(itemProvider(index) ?? defaultItem);
            if (url == null || url == item.poolURL)
            {
                return item;
            }

            _rendering++;
            try
            {
                RemoveChildToPoolAt(index);
                item = AddChildAt(GetFromPool(url), index);
            }
            finally
            {
                _rendering--;
            }

            return item;
        }

        public void RefreshVirtualList()
        {
            RenderAll();
            Arrange();
        }

        /// <summary>
        /// Where the pool gives nothing, this stub makes a plain GButton tagged with the url;
        /// FairyGUI returns null in that case.
        /// </summary>
        public GObject GetFromPool(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                url = defaultItem;
            }

            GObject obj = string.IsNullOrEmpty(url) ? null : _pool.GetObject(url);
            if (obj == null)
            {
                obj = new GButton();
                obj.poolURL = url ?? string.Empty;
            }

            obj.visible = true;
            return obj;
        }

        public void ReturnToPool(GObject obj)
        {
            if (obj is GButton b)
            {
                b.selected = false;
            }

            _selected.Remove(obj);
            _pool.ReturnObject(obj);
        }

        public GObject AddItemFromPool()
        {
            return AddChild(GetFromPool(null));
        }

        public GObject AddItemFromPool(string url)
        {
            return AddChild(GetFromPool(url));
        }

        internal override void OnChildAdded(GObject child)
        {
            child.onClick.AddInternal(_clickItem);
            child.onRightClick.AddInternal(_rightClickItem);
            if (_rendering == 0)
            {
                Arrange();
            }
        }

        public override GObject RemoveChildAt(int index, bool dispose)
        {
            GObject child = base.RemoveChildAt(index, dispose);
            _selected.Remove(child);
            if (_rendering == 0)
            {
                Arrange();
            }

            return child;
        }

        public void RemoveChildToPoolAt(int index)
        {
            GObject child = RemoveChildAt(index);
            ReturnToPool(child);
        }

        public void RemoveChildToPool(GObject child)
        {
            RemoveChild(child);
            ReturnToPool(child);
        }

        public void RemoveChildrenToPool()
        {
            RemoveChildrenToPool(0, -1);
        }

        public void RemoveChildrenToPool(int beginIndex, int endIndex)
        {
            if (endIndex < 0 || endIndex >= numChildren)
            {
                endIndex = numChildren - 1;
            }

            for (int i = beginIndex; i <= endIndex; ++i)
            {
                RemoveChildToPoolAt(beginIndex);
            }
        }

        /// <summary>The index of the first selected item, or -1; setting it selects that item only.</summary>
        public int selectedIndex
        {
            get
            {
                for (int i = 0; i < numChildren; i++)
                {
                    if (_selected.Contains(GetChildAt(i)))
                    {
                        return i;
                    }
                }

                return -1;
            }
            set
            {
                if (value >= 0 && value < numChildren)
                {
                    if (selectionMode != ListSelectionMode.Single)
                    {
                        ClearSelection();
                    }

                    AddSelection(value, false);
                }
                else
                {
                    ClearSelection();
                }
            }
        }

        public List<int> GetSelection()
        {
            return GetSelection(null);
        }

        public List<int> GetSelection(List<int> result)
        {
            if (result == null)
            {
                result = new List<int>();
            }

            for (int i = 0; i < numChildren; i++)
            {
                if (_selected.Contains(GetChildAt(i)))
                {
                    result.Add(i);
                }
            }

            return result;
        }

        /// <summary>
        /// Any item, not only a button, goes into _selected here. FairyGUI keeps selection in the
        /// buttons' selected flags, so an item that is not a button cannot be selected there.
        /// </summary>
        public void AddSelection(int index, bool scrollItToView)
        {
            if (selectionMode == ListSelectionMode.None || index < 0 || index >= numChildren)
            {
                return;
            }

            if (selectionMode == ListSelectionMode.Single)
            {
                ClearSelection();
            }

            GObject obj = GetChildAt(index);
            if (!_selected.Contains(obj))
            {
                _selected.Add(obj);
            }

            SetItemSelected(obj, true);
            if (scrollItToView)
            {
                ScrollToView(index);
            }

            UpdateSelectionController(index);
        }

        public void RemoveSelection(int index)
        {
            if (index < 0 || index >= numChildren)
            {
                return;
            }

            GObject obj = GetChildAt(index);
            _selected.Remove(obj);
            SetItemSelected(obj, false);
        }

        public void ClearSelection()
        {
            foreach (GObject obj in _selected.ToArray())
            {
                SetItemSelected(obj, false);
            }

            _selected.Clear();
        }

        public void SelectNone()
        {
            ClearSelection();
        }

        private static void SetItemSelected(GObject obj, bool value)
        {
            if (obj is GButton b && b.mode != ButtonMode.Common)
            {
                b.selected = value;
            }
        }

        private void UpdateSelectionController(int index)
        {
            if (selectionController != null && !selectionController.changing && index < selectionController.pageCount)
            {
                selectionController.selectedIndex = index;
            }
        }

        internal override void HandleControllerChanged(Controller c)
        {
            base.HandleControllerChanged(c);
            if (c == selectionController && c.selectedIndex >= 0 && c.selectedIndex < numChildren)
            {
                if (selectionMode == ListSelectionMode.Single)
                {
                    ClearSelection();
                }

                GObject obj = GetChildAt(c.selectedIndex);
                if (!_selected.Contains(obj))
                {
                    _selected.Add(obj);
                }

                SetItemSelected(obj, true);
            }
        }

        /// <summary>
        /// In Multiple mode a click toggles the item here, with no Shift or Ctrl handling. FairyGUI
        /// selects only the clicked item unless a modifier is held, and toggles this way only in
        /// Multiple_SingleClick.
        /// </summary>
        private void OnClickItem(EventContext context)
        {
            GObject item = context.sender as GObject;
            if (item == null || item.parent != this)
            {
                return;
            }

            int index = GetChildIndex(item);
            touchItem = item;
            if (selectionMode != ListSelectionMode.None)
            {
                bool multi = selectionMode == ListSelectionMode.Multiple || selectionMode == ListSelectionMode.Multiple_SingleClick;
                if (multi && _selected.Contains(item))
                {
                    RemoveSelection(index);
                }
                else
                {
                    AddSelection(index, false);
                }
            }

            if (scrollItemToViewOnClick)
            {
                ScrollToView(index);
            }

            OnItemClicked(item);
            DispatchEvent("onClickItem", item);
        }

        /// <summary>Called after a click selected an item, before onClickItem.</summary>
        internal virtual void OnItemClicked(GObject item)
        {
        }

        private void OnRightClickItem(EventContext context)
        {
            GObject item = context.sender as GObject;
            if (item != null && item.parent == this)
            {
                DispatchEvent("onRightClickItem", item);
            }
        }

        public void ScrollToView(int index)
        {
            ScrollToView(index, false, false);
        }

        public void ScrollToView(int index, bool ani)
        {
            ScrollToView(index, ani, false);
        }

        public void ScrollToView(int index, bool ani, bool setFirst)
        {
            if (index >= 0 && index < numChildren)
            {
                scrollPane.ScrollToView(GetChildAt(index), ani, setFirst);
            }
        }

        /// <summary>
        /// This is always the same index here, since every item is a child; in a FairyGUI virtual
        /// list the two differ by the first item shown.
        /// </summary>
        public int ChildIndexToItemIndex(int index)
        {
            return index;
        }

        public int ItemIndexToChildIndex(int index)
        {
            return index;
        }

        /// <summary>Sizes the list to show all its items.</summary>
        public void ResizeToFit()
        {
            ResizeToFit(-1, 0);
        }

        /// <summary>Sizes the list to show this many items (all of them when -1).</summary>
        public void ResizeToFit(int itemCount)
        {
            ResizeToFit(itemCount, 0);
        }

        public void ResizeToFit(int itemCount, int minSize)
        {
            Arrange();
            int n = itemCount < 0 || itemCount > numChildren ? numChildren : itemCount;
            float max = 0;
            bool horizontal = _layout == ListLayoutType.SingleRow || _layout == ListLayoutType.FlowVertical;
            for (int i = 0; i < n; i++)
            {
                GObject obj = GetChildAt(i);
                max = Math.Max(max, horizontal ? obj.x + obj.width : obj.y + obj.height);
            }

            max = Math.Max(max, minSize);
            if (horizontal)
            {
                width = max;
            }
            else
            {
                height = max;
            }
        }

        /// <summary>Places the items one after another by the layout and gaps.</summary>
        private void Arrange()
        {
            // autoResizeItem is read nowhere here, so items keep their own size. FairyGUI
            // stretches them to the view width in a single column, or to the view height in a
            // single row, when it is set.
            if (disableAutoLayout)
            {
                return;
            }

            float cx = 0;
            float cy = 0;
            float lineSize = 0;
            int inLine = 0;
            foreach (GObject obj in _children)
            {
                if (foldInvisibleItems && !obj.visible)
                {
                    continue;
                }

                switch (_layout)
                {
                    case ListLayoutType.SingleColumn:
                        obj.SetXY(obj.x, cy);
                        cy += obj.height + _lineGap;
                        break;
                    case ListLayoutType.SingleRow:
                        obj.SetXY(cx, obj.y);
                        cx += obj.width + _columnGap;
                        break;
                    case ListLayoutType.FlowHorizontal:
                    case ListLayoutType.Pagination:
                        if (inLine > 0 && ((columnCount > 0 && inLine >= columnCount) || (columnCount <= 0 && width > 0 && cx + obj.width > width)))
                        {
                            cx = 0;
                            cy += lineSize + _lineGap;
                            lineSize = 0;
                            inLine = 0;
                        }

                        obj.SetXY(cx, cy);
                        cx += obj.width + _columnGap;
                        lineSize = Math.Max(lineSize, obj.height);
                        inLine++;
                        break;
                    case ListLayoutType.FlowVertical:
                        if (inLine > 0 && ((lineCount > 0 && inLine >= lineCount) || (lineCount <= 0 && height > 0 && cy + obj.height > height)))
                        {
                            cy = 0;
                            cx += lineSize + _columnGap;
                            lineSize = 0;
                            inLine = 0;
                        }

                        obj.SetXY(cx, cy);
                        cy += obj.height + _lineGap;
                        lineSize = Math.Max(lineSize, obj.width);
                        inLine++;
                        break;
                }
            }
        }
    }
}
