// Stand-in for FairyGUI's GComponent (the UI library is not here): a node with children (by name
// and index), controllers, transitions and a scroll pane. Its children come from a layout file.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI object that holds other objects.</summary>
    public class GComponent : GObject
    {
        internal readonly List<GObject> _children = new List<GObject>();
        internal readonly List<Controller> _controllers = new List<Controller>();
        internal readonly List<Transition> _transitions = new List<Transition>();
        private ScrollPane _scrollPane;

        public bool opaque = true;
        public bool tabStopChildren;
        public Margin margin;
        public bool fairyBatching;
        public DisplayObject mask;
        public bool reversedMask;
        public Vector2 clipSoftness;

        public EventListener onDrop { get { return GetListener("onDrop"); } }

        internal override IEnumerable<EventDispatcher> broadcastChildren
        {
            get { return _children; }
        }

        /// <summary>The displayObject's container (the same object here).</summary>
        public Container container
        {
            get { return displayObject as Container; }
        }

        /// <summary>The root display node of the component (its container here).</summary>
        public Container rootContainer
        {
            get { return displayObject as Container; }
        }

        public GComponent()
        {
            displayObject = new Container();
            displayObject.gOwner = this;
        }

        public int numChildren
        {
            get { return _children.Count; }
        }

        public GObject AddChild(GObject child)
        {
            return AddChildAt(child, _children.Count);
        }

        /// <summary>Adds (or moves) a child to an index.</summary>
        public virtual GObject AddChildAt(GObject child, int index)
        {
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            if (index < 0 || index > _children.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Invalid child index: " + index + ">" + _children.Count);
            }

            if (child.parent == this)
            {
                SetChildIndex(child, index);
                return child;
            }

            if (child.parent != null)
            {
                child.parent.RemoveChild(child);
            }

            // Only the list and the parent change here. FairyGUI also puts the child's display
            // object into this container, which this stub never does.
            _children.Insert(index, child);
            child.parent = this;
            OnChildAdded(child);
            SetBoundsChangedFlag();
            if (onStage)
            {
                NotifyAdded(child);
            }

            return child;
        }

        /// <summary>Called after a child was added.</summary>
        internal virtual void OnChildAdded(GObject child)
        {
        }

        private static void NotifyAdded(GObject child)
        {
            child.OnAddedToStage();
            if (child is GComponent com)
            {
                foreach (GObject c in com._children.ToArray())
                {
                    NotifyAdded(c);
                }
            }
        }

        private static void NotifyRemoved(GObject child)
        {
            child.OnRemovedFromStage();
            if (child is GComponent com)
            {
                foreach (GObject c in com._children.ToArray())
                {
                    NotifyRemoved(c);
                }
            }
        }

        public GObject RemoveChild(GObject child)
        {
            return RemoveChild(child, false);
        }

        public GObject RemoveChild(GObject child, bool dispose)
        {
            int index = _children.IndexOf(child);
            if (index != -1)
            {
                RemoveChildAt(index, dispose);
            }

            return child;
        }

        public GObject RemoveChildAt(int index)
        {
            return RemoveChildAt(index, false);
        }

        public virtual GObject RemoveChildAt(int index, bool dispose)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Invalid child index: " + index + ">" + _children.Count);
            }

            GObject child = _children[index];
            bool wasOnStage = onStage;
            _children.RemoveAt(index);
            child.parent = null;
            if (child.group != null && child.group.parent == null)
            {
                child.group = null;
            }

            SetBoundsChangedFlag();
            if (wasOnStage)
            {
                NotifyRemoved(child);
            }

            if (dispose)
            {
                child.Dispose();
            }

            return child;
        }

        public void RemoveChildren()
        {
            RemoveChildren(0, -1, false);
        }

        public void RemoveChildren(int beginIndex, int endIndex, bool dispose)
        {
            if (endIndex < 0 || endIndex >= _children.Count)
            {
                endIndex = _children.Count - 1;
            }

            for (int i = beginIndex; i <= endIndex; ++i)
            {
                RemoveChildAt(beginIndex, dispose);
            }
        }

        public GObject GetChildAt(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Invalid child index: " + index + ">" + _children.Count);
            }

            return _children[index];
        }

        /// <summary>The first child with this name, or null.</summary>
        public GObject GetChild(string name)
        {
            foreach (GObject child in _children)
            {
                if (child.name == name)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>A descendant by a dotted path of names, e.g. "panel.list.title"; null if missing.</summary>
        public GObject GetChildByPath(string path)
        {
            string[] names = path.Split('.');
            GComponent gcom = this;
            GObject obj = null;
            for (int i = 0; i < names.Length; ++i)
            {
                obj = gcom.GetChild(names[i]);
                if (obj == null)
                {
                    return null;
                }

                if (i != names.Length - 1)
                {
                    gcom = obj as GComponent;
                    if (gcom == null)
                    {
                        return null;
                    }
                }
            }

            return obj;
        }

        public GObject GetVisibleChild(string name)
        {
            foreach (GObject child in _children)
            {
                if (child.internalVisible && child.name == name)
                {
                    return child;
                }
            }

            return null;
        }

        public GObject GetChildInGroup(GGroup group, string name)
        {
            foreach (GObject child in _children)
            {
                if (child.group == group && child.name == name)
                {
                    return child;
                }
            }

            return null;
        }

        public GObject[] GetChildren()
        {
            return _children.ToArray();
        }

        public int GetChildIndex(GObject child)
        {
            return _children.IndexOf(child);
        }

        public void SetChildIndex(GObject child, int index)
        {
            int oldIndex = _children.IndexOf(child);
            if (oldIndex == -1)
            {
                throw new ArgumentException("Not a child of this container");
            }

            if (index < 0)
            {
                index = 0;
            }
            else if (index >= _children.Count)
            {
                index = _children.Count - 1;
            }

            if (oldIndex == index)
            {
                return;
            }

            _children.RemoveAt(oldIndex);
            _children.Insert(index, child);
        }

        public int SetChildIndexBefore(GObject child, int index)
        {
            int oldIndex = _children.IndexOf(child);
            if (oldIndex < index)
            {
                index--;
            }

            SetChildIndex(child, index);
            return _children.IndexOf(child);
        }

        public bool IsAncestorOf(GObject obj)
        {
            GObject p = obj != null ? obj.parent : null;
            while (p != null)
            {
                if (p == this)
                {
                    return true;
                }

                p = p.parent;
            }

            return false;
        }

        public List<Controller> Controllers
        {
            get { return _controllers; }
        }

        public void AddController(Controller controller)
        {
            _controllers.Add(controller);
            controller.parent = this;
        }

        /// <summary>The controller with this name, or null.</summary>
        public Controller GetController(string name)
        {
            foreach (Controller c in _controllers)
            {
                if (c.name == name)
                {
                    return c;
                }
            }

            return null;
        }

        public void RemoveController(Controller c)
        {
            if (_controllers.Remove(c))
            {
                c.parent = null;
            }
        }

        /// <summary>Called by a controller of this component after its page changed.</summary>
        internal virtual void ApplyController(Controller c)
        {
            foreach (GObject child in _children.ToArray())
            {
                child.HandleControllerChanged(c);
            }
        }

        public List<Transition> Transitions
        {
            get { return _transitions; }
        }

        /// <summary>The transition with this name, or null.</summary>
        public Transition GetTransition(string name)
        {
            foreach (Transition t in _transitions)
            {
                if (t.name == name)
                {
                    return t;
                }
            }

            return null;
        }

        public Transition GetTransitionAt(int index)
        {
            return _transitions[index];
        }

        internal void AddTransition(Transition t)
        {
            _transitions.Add(t);
        }

        /// <summary>The scroll pane of the component (made on first use).</summary>
        public ScrollPane scrollPane
        {
            get
            {
                if (_scrollPane == null)
                {
                    // Made on demand here, so GetFirstChildInView and IsChildInView always get a
                    // pane. In FairyGUI, scrollPane is null unless the component was set up to
                    // scroll.
                    _scrollPane = new ScrollPane(this);
                }

                return _scrollPane;
            }
        }

        public float viewWidth
        {
            // Plain width here, with margins and the scroll pane ignored, and viewHeight below
            // does the same with height. FairyGUI returns the scroll pane's view size, or the size
            // less the margins.
            get { return width; }
            set { width = value; }
        }

        public float viewHeight
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>
        /// Empty in this stub, so nothing is recalculated. FairyGUI marks the bounds dirty so the
        /// content size and scroll pane get updated, and EnsureBoundsCorrect below, also empty
        /// here, does that update.
        /// </summary>
        public void SetBoundsChangedFlag()
        {
        }

        public void EnsureBoundsCorrect()
        {
        }

        /// <summary>The bounds of the visible children: x, y, right and bottom.</summary>
        internal Rect ChildrenBounds()
        {
            float right = 0;
            float bottom = 0;
            foreach (GObject child in _children)
            {
                if (!child.internalVisible)
                {
                    continue;
                }

                right = Math.Max(right, child.x + child.actualWidth);
                bottom = Math.Max(bottom, child.y + child.actualHeight);
            }

            return new Rect(0, 0, right, bottom);
        }

        /// <summary>The index of the first child inside the scroll view, or -1.</summary>
        public int GetFirstChildInView()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                if (scrollPane.IsChildInView(_children[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public bool IsChildInView(GObject child)
        {
            return scrollPane.IsChildInView(child);
        }

        /// <summary>Moves a child to an index even past the usual bounds checks (clamped).</summary>
        public void SetChildIndexForce(GObject child, int index)
        {
            // Does just what SetChildIndex does here, since that ignores sortingOrder. In
            // FairyGUI, SetChildIndex leaves a child with a nonzero sortingOrder in place, and
            // this call moves it anyway.
            SetChildIndex(child, index);
        }

        /// <summary>Compares children by sortingOrder (for SortChildren).</summary>
        public static readonly Comparison<GObject> knownSortingCompare = (a, b) => a.sortingOrder.CompareTo(b.sortingOrder);

        /// <summary>Sorts the children (a stable sort).</summary>
        public void SortChildren(Comparison<GObject> comparison)
        {
            List<GObject> sorted = new List<GObject>(_children);
            List<KeyValuePair<int, GObject>> keyed = new List<KeyValuePair<int, GObject>>();
            for (int i = 0; i < sorted.Count; i++)
            {
                keyed.Add(new KeyValuePair<int, GObject>(i, sorted[i]));
            }

            keyed.Sort((x, y) =>
            {
                int c = comparison(x.Value, y.Value);
                return c != 0 ? c : x.Key.CompareTo(y.Key);
            });
            _children.Clear();
            foreach (KeyValuePair<int, GObject> kv in keyed)
            {
                _children.Add(kv.Value);
            }
        }

        /// <summary>
        /// Empty here. With fairyBatching on, FairyGUI marks the container's batching for
        /// recalculation.
        /// </summary>
        public void InvalidateBatchingState(bool childChanged)
        {
        }

        /// <summary>Called after the object was built from its package item (for extensions).</summary>
        public virtual void ConstructFromResource()
        {
        }

        internal override void OnAddedToStage()
        {
            base.OnAddedToStage();
            foreach (Transition t in _transitions)
            {
                t.OnOwnerAddedToStage();
            }
        }

        public override void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            foreach (Transition t in _transitions)
            {
                t.Stop(false, false);
            }

            base.Dispose();
            foreach (GObject child in _children.ToArray())
            {
                child.Dispose();
            }

            _children.Clear();
        }
    }
}
