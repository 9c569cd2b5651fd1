// Stand-in for FairyGUI's GObject (the UI library is not here): one node of the display tree with
// name, data, text, visibility, position, size and events. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The base of every UI object: a node of the display tree.</summary>
    public class GObject : EventDispatcher
    {
        /// <summary>
        /// Keeps an object's position, size, scale and flags in plain fields and reports changes
        /// only by events, with nothing drawn. Every position and size setter goes through
        /// SetPosition or SetSize, which notify the group and the relation dependents. Coordinate
        /// conversions walk the parent chain and apply each node's position and scale.
        /// </summary>
        private static uint _nextId;

        private float _x;
        private float _y;
        private float _z;
        private float _width;
        private float _height;
        private float _scaleX = 1;
        private float _scaleY = 1;
        private float _pivotX;
        private float _pivotY;
        private bool _pivotAsAnchor;
        private float _alpha = 1;
        private float _rotation;
        private bool _visible = true;
        private bool _gearVisible = true;
        private bool _touchable = true;
        private bool _grayed;
        private GGroup _group;
        private Relations _relations;
        private List<GObject> _dependents;

        public GObject()
        {
            _nextId++;
            id = "_n" + _nextId;
            name = string.Empty;
            displayObject = new DisplayObject();
            displayObject.gOwner = this;
        }

        /// <summary>A unique id made when the object is made.</summary>
        public string id { get; private set; }

        public string name;

        public int sourceWidth;
        public int sourceHeight;
        public int initWidth;
        public int initHeight;
        public int minWidth;
        public int maxWidth;
        public int minHeight;
        public int maxHeight;

        /// <summary>The package item the object was made from, if any.</summary>
        public PackageItem packageItem;

        public GComponent parent { get; internal set; }

        /// <summary>The url an object pool made it from.</summary>
        internal string poolURL;

        public DisplayObject displayObject { get; protected set; }

        public bool isDisposed { get; private set; }

        public bool draggable;
        public Rect? dragBounds;
        public bool focusable;
        public string cursor;
        public IFilter filter;
        public int sortingOrder;

        public EventListener onClick { get { return GetListener("onClick"); } }
        public EventListener onRightClick { get { return GetListener("onRightClick"); } }
        public EventListener onTouchBegin { get { return GetListener("onTouchBegin"); } }
        public EventListener onTouchMove { get { return GetListener("onTouchMove"); } }
        public EventListener onTouchEnd { get { return GetListener("onTouchEnd"); } }
        public EventListener onRollOver { get { return GetListener("onRollOver"); } }
        public EventListener onRollOut { get { return GetListener("onRollOut"); } }
        public EventListener onAddedToStage { get { return GetListener("onAddedToStage"); } }
        public EventListener onRemovedFromStage { get { return GetListener("onRemovedFromStage"); } }
        public EventListener onKeyDown { get { return GetListener("onKeyDown"); } }
        public EventListener onClickLink { get { return GetListener("onClickLink"); } }
        public EventListener onPositionChanged { get { return GetListener("onPositionChanged"); } }
        public EventListener onSizeChanged { get { return GetListener("onSizeChanged"); } }
        public EventListener onDragStart { get { return GetListener("onDragStart"); } }
        public EventListener onDragMove { get { return GetListener("onDragMove"); } }
        public EventListener onDragEnd { get { return GetListener("onDragEnd"); } }
        public EventListener onFocusIn { get { return GetListener("onFocusIn"); } }
        public EventListener onFocusOut { get { return GetListener("onFocusOut"); } }
        public EventListener onBeforeSizeChanged { get { return GetListener("onBeforeSizeChanged"); } }

        /// <summary>The component a window or popup is anchored to (null: GRoot).</summary>
        public GComponent anchorParent;

        /// <summary>The tree node shown by this object when it is a cell of a GTree.</summary>
        public GTreeNode treeNode { get; internal set; }

        public float xMin
        {
            get { return x; }
        }

        public float xMax
        {
            get { return x + width; }
        }

        public float yMin
        {
            get { return y; }
        }

        public float yMax
        {
            get { return y + height; }
        }

        /// <summary>The size with the scale applied.</summary>
        public Vector2 GetScaledSize()
        {
            return new Vector2(width * scaleX, height * scaleY);
        }

        internal override EventDispatcher bubbleParent
        {
            get
            {
                if (parent != null)
                {
                    return parent;
                }

                return this is GRoot ? Stage.inst : null;
            }
        }

        public float x
        {
            get { return _x; }
            set { SetPosition(value, _y, _z); }
        }

        public float y
        {
            get { return _y; }
            set { SetPosition(_x, value, _z); }
        }

        public float z
        {
            get { return _z; }
            set { SetPosition(_x, _y, value); }
        }

        public Vector2 xy
        {
            get { return new Vector2(_x, _y); }
            set { SetPosition(value.x, value.y, _z); }
        }

        public Vector3 position
        {
            get { return new Vector3(_x, _y, _z); }
            set { SetPosition(value.x, value.y, value.z); }
        }

        public void SetXY(float xv, float yv)
        {
            SetPosition(xv, yv, _z);
        }

        /// <summary>
        /// topLeftValue is ignored here. In FairyGUI, when pivotAsAnchor is set, a true value
        /// treats the point as the top-left corner and shifts it by the pivot.
        /// </summary>
        public void SetXY(float xv, float yv, bool topLeftValue)
        {
            SetPosition(xv, yv, _z);
        }

        public void SetPosition(float xv, float yv, float zv)
        {
            if (_x == xv && _y == yv && _z == zv)
            {
                return;
            }

            float dx = xv - _x;
            float dy = yv - _y;
            _x = xv;
            _y = yv;
            _z = zv;
            if (_group != null && this is GGroup == false)
            {
                _group.SetBoundsChangedFlag();
            }

            if (this is GGroup group)
            {
                group.MoveChildren(dx, dy);
            }

            DispatchEvent("onPositionChanged");
        }

        public float width
        {
            get { return _width; }
            set { SetSize(value, _height); }
        }

        public float height
        {
            get { return _height; }
            set { SetSize(_width, value); }
        }

        public Vector2 size
        {
            get { return new Vector2(_width, _height); }
            set { SetSize(value.x, value.y); }
        }

        public float actualWidth
        {
            get { return _width * Math.Abs(_scaleX); }
        }

        public float actualHeight
        {
            get { return _height * Math.Abs(_scaleY); }
        }

        public void SetSize(float wv, float hv)
        {
            SetSize(wv, hv, false);
        }

        /// <summary>
        /// ignorePivot is ignored here, and the pivot never moves the object. FairyGUI shifts the
        /// position by the pivot times the size change unless ignorePivot is set or the pivot is an
        /// anchor.
        /// </summary>
        public virtual void SetSize(float wv, float hv, bool ignorePivot)
        {
            if (wv < minWidth)
            {
                wv = minWidth;
            }
            else if (maxWidth > 0 && wv > maxWidth)
            {
                wv = maxWidth;
            }

            if (hv < minHeight)
            {
                hv = minHeight;
            }
            else if (maxHeight > 0 && hv > maxHeight)
            {
                hv = maxHeight;
            }

            if (_width == wv && _height == hv)
            {
                return;
            }

            DispatchEvent("onBeforeSizeChanged");
            float dw = wv - _width;
            float dh = hv - _height;
            _width = wv;
            _height = hv;
            HandleSizeChanged();
            if (_dependents != null)
            {
                foreach (GObject d in _dependents.ToArray())
                {
                    if (!d.isDisposed && d._relations != null)
                    {
                        d._relations.OnTargetSizeChanged(this, dw, dh);
                    }
                }
            }

            DispatchEvent("onSizeChanged");
        }

        /// <summary>Called after the size changed.</summary>
        protected virtual void HandleSizeChanged()
        {
        }

        public float scaleX
        {
            get { return _scaleX; }
            set { SetScale(value, _scaleY); }
        }

        public float scaleY
        {
            get { return _scaleY; }
            set { SetScale(_scaleX, value); }
        }

        public Vector2 scale
        {
            get { return new Vector2(_scaleX, _scaleY); }
            set { SetScale(value.x, value.y); }
        }

        public void SetScale(float wv, float hv)
        {
            _scaleX = wv;
            _scaleY = hv;
        }

        public Vector2 pivot
        {
            get { return new Vector2(_pivotX, _pivotY); }
            set { SetPivot(value.x, value.y, _pivotAsAnchor); }
        }

        public float pivotX
        {
            get { return _pivotX; }
            set { SetPivot(value, _pivotY, _pivotAsAnchor); }
        }

        public float pivotY
        {
            get { return _pivotY; }
            set { SetPivot(_pivotX, value, _pivotAsAnchor); }
        }

        public bool pivotAsAnchor
        {
            get { return _pivotAsAnchor; }
            set { _pivotAsAnchor = value; }
        }

        public void SetPivot(float xv, float yv)
        {
            SetPivot(xv, yv, false);
        }

        public void SetPivot(float xv, float yv, bool asAnchor)
        {
            _pivotX = xv;
            _pivotY = yv;
            _pivotAsAnchor = asAnchor;
        }

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        public float rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public float rotationX;
        public float rotationY;

        /// <summary>The object's own visibility flag.</summary>
        public bool visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    if (parent != null)
                    {
                        parent.SetBoundsChangedFlag();
                    }

                    if (_group != null)
                    {
                        _group.SetBoundsChangedFlag();
                    }
                }
            }
        }

        /// <summary>Visible by its own flag, its display gear and its group's.</summary>
        public bool internalVisible
        {
            get { return _visible && _gearVisible && (_group == null || _group.internalVisible); }
        }

        /// <summary>False while its display gear hides it (its controller is on another page), whatever its own flag says.</summary>
        public bool gearVisible
        {
            get { return _gearVisible; }
        }

        public bool touchable
        {
            get { return _touchable; }
            set { _touchable = value; }
        }

        public bool grayed
        {
            get { return _grayed; }
            set { _grayed = value; }
        }

        public bool enabled
        {
            get { return !_grayed && _touchable; }
            set
            {
                grayed = !value;
                touchable = value;
            }
        }

        public GGroup group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    if (_group != null)
                    {
                        _group.SetBoundsChangedFlag();
                    }

                    _group = value;
                    if (_group != null)
                    {
                        _group.SetBoundsChangedFlag();
                    }
                }
            }
        }

        internal void AddRelationDependent(GObject obj)
        {
            if (_dependents == null)
            {
                _dependents = new List<GObject>();
            }

            if (!_dependents.Contains(obj))
            {
                _dependents.Add(obj);
            }
        }

        internal void RemoveRelationDependent(GObject obj)
        {
            if (_dependents != null)
            {
                _dependents.Remove(obj);
            }
        }

        public Relations relations
        {
            get
            {
                if (_relations == null)
                {
                    _relations = new Relations(this);
                }

                return _relations;
            }
        }

        /// <summary>The text the object shows (empty for objects without text).</summary>
        public virtual string text
        {
            // This is empty here, while FairyGUI's base GObject gives null and leaves text to its
            // subclasses.
            get { return string.Empty; }
            set { }
        }

        /// <summary>The icon URL the object shows (null for objects without icon).</summary>
        public virtual string icon
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// The URL that makes this object's item again: "ui://" + package id + item id, or
        /// "ui://Package/Name" where the package names no id of its own (package.json).
        /// </summary>
        public string resourceURL
        {
            get
            {
                if (packageItem == null)
                {
                    return null;
                }

                UIPackage pkg = packageItem.owner;
                return pkg.id != pkg.name ? "ui://" + pkg.id + packageItem.id : UIPackage.GetItemURL(pkg.name, packageItem.name);
            }
        }

        public string gameObjectName
        {
            get { return displayObject != null ? displayObject.gameObject.name : null; }
            set
            {
                if (displayObject != null)
                {
                    displayObject.gameObject.name = value;
                }
            }
        }

        /// <summary>True while the object hangs under GRoot.inst.</summary>
        public bool onStage
        {
            get
            {
                GObject node = this;
                while (node.parent != null)
                {
                    node = node.parent;
                }

                return node is GRoot;
            }
        }

        /// <summary>
        /// This is always GRoot.inst here. FairyGUI walks up the parents, returns the GRoot found
        /// there, and falls back to GRoot.inst.
        /// </summary>
        public GRoot root
        {
            get { return GRoot.inst; }
        }

        public bool focused
        {
            get { return Stage.inst.focus == displayObject; }
        }

        public void RequestFocus()
        {
            Stage.inst.SetFocus(displayObject);
        }

        private static GObject _dragging;

        /// <summary>
        /// This only marks the object and fires onDragStart. No touch is followed, so the object
        /// never moves, unlike FairyGUI, which drags it with the given touch.
        /// </summary>
        public void StartDrag(int touchId)
        {
            _dragging = this;
            DispatchEvent("onDragStart");
        }

        public void StopDrag()
        {
            if (_dragging == this)
            {
                _dragging = null;
                DispatchEvent("onDragEnd");
            }
        }

        public void Center()
        {
            Center(false);
        }

        /// <summary>Puts the object in the middle of its parent (or of GRoot).</summary>
        public void Center(bool restraint)
        {
            GComponent r = parent != null ? parent : GRoot.inst;
            SetXY((int)((r.width - width) / 2), (int)((r.height - height) / 2));
            if (restraint)
            {
                AddRelation(r, RelationType.Center_Center);
                AddRelation(r, RelationType.Middle_Middle);
            }
        }

        public void MakeFullScreen()
        {
            SetSize(GRoot.inst.width, GRoot.inst.height);
        }

        public void AddRelation(GObject target, RelationType relationType)
        {
            AddRelation(target, relationType, false);
        }

        public void AddRelation(GObject target, RelationType relationType, bool usePercent)
        {
            relations.Add(target, relationType, usePercent);
        }

        public void RemoveRelation(GObject target, RelationType relationType)
        {
            relations.Remove(target, relationType);
        }

        /// <summary>Removes the object from its parent, if any.</summary>
        public void RemoveFromParent()
        {
            if (parent != null)
            {
                parent.RemoveChild(this);
            }
        }

        /// <summary>Takes the object off the display tree (out of its parent, wherever that is).</summary>
        public void RemoveFromStage()
        {
            RemoveFromParent();
        }

        public virtual void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
            RemoveFromParent();
            if (_relations != null)
            {
                _relations.Dispose();
            }

            GTween.Kill(this);
            RemoveEventListeners();
        }

        /// <summary>The point of this object's space in GRoot's (stage) space.</summary>
        public Vector2 LocalToGlobal(Vector2 pt)
        {
            // Only each node's position and scale count here, all the way up the chain. A point
            // (3, 4) in a child at (10, 5) with scale 2 gives (16, 13); under a parent at (100, 0)
            // with scale 1 that becomes (116, 13). FairyGUI goes through the display objects' full
            // transforms, pivot and rotation included, to stage coordinates.
            GObject node = this;
            while (node != null)
            {
                pt.x = pt.x * node._scaleX + node._x;
                pt.y = pt.y * node._scaleY + node._y;
                node = node.parent;
            }

            return pt;
        }

        /// <summary>The point of the stage in this object's space.</summary>
        public Vector2 GlobalToLocal(Vector2 pt)
        {
            List<GObject> chain = new List<GObject>();
            GObject node = this;
            while (node != null)
            {
                chain.Add(node);
                node = node.parent;
            }

            for (int i = chain.Count - 1; i >= 0; i--)
            {
                GObject n = chain[i];
                pt.x = (pt.x - n._x) / (n._scaleX == 0 ? 1 : n._scaleX);
                pt.y = (pt.y - n._y) / (n._scaleY == 0 ? 1 : n._scaleY);
            }

            return pt;
        }

        public Rect LocalToGlobal(Rect rect)
        {
            Vector2 a = LocalToGlobal(new Vector2(rect.xMin, rect.yMin));
            Vector2 b = LocalToGlobal(new Vector2(rect.xMax, rect.yMax));
            return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
        }

        public Rect GlobalToLocal(Rect rect)
        {
            Vector2 a = GlobalToLocal(new Vector2(rect.xMin, rect.yMin));
            Vector2 b = GlobalToLocal(new Vector2(rect.xMax, rect.yMax));
            return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
        }

        /// <summary>
        /// r is ignored here, and the result equals LocalToGlobal. FairyGUI converts to the given
        /// GRoot's space (GRoot.inst when null), dividing out its content scale.
        /// </summary>
        public Vector2 LocalToRoot(Vector2 pt, GRoot r)
        {
            return LocalToGlobal(pt);
        }

        public Vector2 RootToLocal(Vector2 pt, GRoot r)
        {
            return GlobalToLocal(pt);
        }

        /// <summary>The point of this object's space in the target's space (GRoot when null).</summary>
        public Vector2 TransformPoint(Vector2 pt, GObject targetSpace)
        {
            Vector2 g = LocalToGlobal(pt);
            return targetSpace != null ? targetSpace.GlobalToLocal(g) : g;
        }

        public Rect TransformRect(Rect rect, GObject targetSpace)
        {
            Vector2 a = TransformPoint(new Vector2(rect.xMin, rect.yMin), targetSpace);
            Vector2 b = TransformPoint(new Vector2(rect.xMax, rect.yMax), targetSpace);
            return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
        }

        public GComponent asCom { get { return this as GComponent; } }
        /// <summary>This object as a placeholder of a run-time made object, or null.</summary>
        public ComponentProxy asComponentProxy { get { return this as ComponentProxy; } }
        public GButton asButton { get { return this as GButton; } }
        public GLabel asLabel { get { return this as GLabel; } }
        public GProgressBar asProgress { get { return this as GProgressBar; } }
        public GSlider asSlider { get { return this as GSlider; } }
        public GComboBox asComboBox { get { return this as GComboBox; } }
        public GTextField asTextField { get { return this as GTextField; } }
        public GRichTextField asRichTextField { get { return this as GRichTextField; } }
        public GTextInput asTextInput { get { return this as GTextInput; } }
        public GLoader asLoader { get { return this as GLoader; } }
        public GLoader3D asLoader3D { get { return this as GLoader3D; } }
        public GList asList { get { return this as GList; } }
        public GGraph asGraph { get { return this as GGraph; } }
        public GGroup asGroup { get { return this as GGroup; } }
        public GImage asImage { get { return this as GImage; } }
        public GMovieClip asMovieClip { get { return this as GMovieClip; } }
        public GTree asTree { get { return this as GTree; } }

        public GTweener TweenMove(Vector2 endValue, float duration)
        {
            return GTween.To(xy, endValue, duration).SetTarget(this, TweenPropType.XY);
        }

        public GTweener TweenMoveX(float endValue, float duration)
        {
            return GTween.To(_x, endValue, duration).SetTarget(this, TweenPropType.X);
        }

        public GTweener TweenMoveY(float endValue, float duration)
        {
            return GTween.To(_y, endValue, duration).SetTarget(this, TweenPropType.Y);
        }

        public GTweener TweenScale(Vector2 endValue, float duration)
        {
            return GTween.To(scale, endValue, duration).SetTarget(this, TweenPropType.Scale);
        }

        public GTweener TweenScaleY(float endValue, float duration)
        {
            return GTween.To(_scaleY, endValue, duration).SetTarget(this, TweenPropType.ScaleY);
        }

        public GTweener TweenResize(Vector2 endValue, float duration)
        {
            return GTween.To(size, endValue, duration).SetTarget(this, TweenPropType.Size);
        }

        public GTweener TweenFade(float endValue, float duration)
        {
            return GTween.To(_alpha, endValue, duration).SetTarget(this, TweenPropType.Alpha);
        }

        public GTweener TweenRotate(float endValue, float duration)
        {
            return GTween.To(_rotation, endValue, duration).SetTarget(this, TweenPropType.Rotation);
        }

        /// <summary>
        /// Applies a page change of one of the parent's controllers (display gear). As in FairyGUI, the
        /// gear shows or hides the object apart from its own visible flag: setting one leaves the other.
        /// </summary>
        internal virtual void HandleControllerChanged(Controller c)
        {
            // Only the display gear is applied here. FairyGUI also moves, resizes and restyles the
            // object by its other gears on a page change.
            if (gearDisplay != null && gearDisplay.controller == c)
            {
                _gearVisible = gearDisplay.Matches(c);
                if (parent != null)
                {
                    parent.SetBoundsChangedFlag();
                }
            }
        }

        /// <summary>A layout's "visible only on these pages of that controller" rule.</summary>
        internal DisplayGear gearDisplay;

        /// <summary>Called when the parent adds it to a tree under GRoot.</summary>
        internal virtual void OnAddedToStage()
        {
            DispatchEvent("onAddedToStage");
        }

        internal virtual void OnRemovedFromStage()
        {
            DispatchEvent("onRemovedFromStage");
        }

        public override string ToString()
        {
            return GetType().Name + " '" + name + "'";
        }
    }
}
