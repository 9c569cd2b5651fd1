// Stand-in for FairyGUI's DisplayObject (the UI library is not here): the engine-side node behind
// a GObject. Nothing is drawn; it carries a GameObject for callers that attach components.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The display node of a UI object.</summary>
    public class DisplayObject : EventDispatcher
    {
        private GameObject _gameObject;
        private string _name;

        /// <summary>The UI object this node belongs to, or null.</summary>
        public GObject gOwner;

        public bool isDisposed { get; private set; }

        /// <summary>Called once a frame (by Stage.inst.Tick) while on the stage.</summary>
        public EventCallback0 onUpdate;

        public EventListener onClick { get { return GetListener("onClick"); } }
        public EventListener onTouchBegin { get { return GetListener("onTouchBegin"); } }
        public EventListener onTouchMove { get { return GetListener("onTouchMove"); } }
        public EventListener onTouchEnd { get { return GetListener("onTouchEnd"); } }
        public EventListener onMouseWheel { get { return GetListener("onMouseWheel"); } }
        public EventListener onFocusIn { get { return GetListener("onFocusIn"); } }

        internal override EventDispatcher listenerHost
        {
            get { return gOwner != null ? (EventDispatcher)gOwner : this; }
        }

        internal override EventDispatcher bubbleParent
        {
            get
            {
                if (gOwner != null)
                {
                    if (gOwner.parent != null)
                    {
                        return gOwner.parent.displayObject;
                    }

                    if (gOwner is GRoot)
                    {
                        return Stage.inst;
                    }
                }

                return null;
            }
        }

        public string name
        {
            get { return _name ?? (gOwner != null ? gOwner.name : null); }
            set { _name = value; }
        }

        /// <summary>The engine object of this node, made on first use.</summary>
        public GameObject gameObject
        {
            get
            {
                if (_gameObject == null)
                {
                    _gameObject = new GameObject(name ?? GetType().Name);
                }

                return _gameObject;
            }
        }

        public Transform cachedTransform
        {
            get { return gameObject.transform; }
        }

        /// <summary>The container of the owner's parent, or null.</summary>
        public Container parent
        {
            get { return gOwner != null && gOwner.parent != null ? gOwner.parent.displayObject as Container : null; }
        }

        public Transform home;

        private float _x;
        private float _y;

        /// <summary>True for the main node of a UI object (its position is the object's).</summary>
        private bool isOwnerNode
        {
            get { return gOwner != null && gOwner.displayObject == this; }
        }

        public float x
        {
            get { return isOwnerNode ? gOwner.x : _x; }
            set
            {
                if (isOwnerNode)
                {
                    gOwner.x = value;
                }
                else
                {
                    _x = value;
                }
            }
        }

        public float y
        {
            get { return isOwnerNode ? gOwner.y : _y; }
            set
            {
                if (isOwnerNode)
                {
                    gOwner.y = value;
                }
                else
                {
                    _y = value;
                }
            }
        }

        public Vector2 xy
        {
            get { return new Vector2(x, y); }
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        public virtual float width
        {
            get { return gOwner != null ? gOwner.width : 0; }
            set { }
        }

        public virtual float height
        {
            get { return gOwner != null ? gOwner.height : 0; }
            set { }
        }

        public bool visible
        {
            get { return gOwner == null || gOwner.visible; }
            set
            {
                if (gOwner != null)
                {
                    gOwner.visible = value;
                }
            }
        }

        public bool touchable = true;
        public bool focusable;
        public float alpha = 1;

        /// <summary>The mesh of the node (nothing is drawn).</summary>
        public NGraphics graphics = new NGraphics();

        public Vector3 position
        {
            get { return new Vector3(x, y, 0); }
            set { xy = new Vector2(value.x, value.y); }
        }

        public Vector2 GlobalToLocal(Vector2 point)
        {
            return gOwner != null ? gOwner.GlobalToLocal(point) : point;
        }

        /// <summary>The data of the nearest owner (this node's or a parent's) that is a T, or null.</summary>
        public T GetHitUserData<T>() where T : class
        {
            GObject g = gOwner;
            while (g != null)
            {
                if (g.data is T t)
                {
                    return t;
                }

                g = g.parent;
            }

            return null;
        }

        public void RemoveFromParent()
        {
            if (gOwner != null)
            {
                gOwner.RemoveFromParent();
            }
        }

        public virtual void Dispose()
        {
            isDisposed = true;
        }
    }
}
