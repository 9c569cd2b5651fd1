// Stand-in for FairyGUI's ScrollPane (the UI library is not here): the scroll position of a
// component over its content (the bounds of its children); setting it fires onScroll.
using System;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Scrolls a component's content.</summary>
    public class ScrollPane : EventDispatcher
    {
        public static float TWEEN_TIME_GO = 0.5f;
        public static float TWEEN_TIME_DEFAULT = 0.3f;

        private float _xPos;
        private float _yPos;
        private static ScrollPane _draggingPane;

        public bool touchEffect = true;
        public bool bouncebackEffect = true;
        public bool mouseWheelEnabled = true;
        public bool snapToItem;
        public float decelerationRate = 0.967f;
        public float scrollStep = 25;

        public ScrollPane(GComponent owner)
        {
            this.owner = owner;
            vtScrollBar = new GScrollBar();
            vtScrollBar.name = "vtScrollBar";
            hzScrollBar = new GScrollBar();
            hzScrollBar.name = "hzScrollBar";
            header = new GComponent();
            header.name = "header";
            footer = new GComponent();
            footer.name = "footer";
        }

        public GComponent owner { get; private set; }

        /// <summary>The bars, header and footer (made empty, or a list's footer from its layout; not in the tree).</summary>
        public GScrollBar hzScrollBar { get; private set; }

        public GScrollBar vtScrollBar { get; private set; }

        public GComponent header { get; private set; }

        public GComponent footer { get; internal set; }

        public static ScrollPane draggingPane
        {
            get { return _draggingPane; }
        }

        public EventListener onScroll { get { return owner.GetEventListener("onScroll"); } }
        public EventListener onScrollEnd { get { return owner.GetEventListener("onScrollEnd"); } }
        public EventListener onPullDownRelease { get { return owner.GetEventListener("onPullDownRelease"); } }
        public EventListener onPullUpRelease { get { return owner.GetEventListener("onPullUpRelease"); } }
        public EventListener onDrag { get { return owner.GetEventListener("onDrag"); } }

        public float contentWidth
        {
            get { return owner.ChildrenBounds().width; }
        }

        public float contentHeight
        {
            get { return owner.ChildrenBounds().height; }
        }

        public float viewWidth
        {
            get { return owner.width; }
            set { owner.width = value; }
        }

        public float viewHeight
        {
            get { return owner.height; }
            set { owner.height = value; }
        }

        private float overlapWidth
        {
            get { return Math.Max(0, contentWidth - viewWidth); }
        }

        private float overlapHeight
        {
            get { return Math.Max(0, contentHeight - viewHeight); }
        }

        public float posX
        {
            get { return _xPos; }
            set { SetPosX(value, false); }
        }

        public float posY
        {
            get { return _yPos; }
            set { SetPosY(value, false); }
        }

        public void SetPosX(float value, bool ani)
        {
            // The ani flag is ignored, so the position jumps at once (the same holds in SetPosY).
            // FairyGUI tweens to the new position when ani is true.
            value = Mathf.Clamp(value, 0, overlapWidth);
            if (value != _xPos)
            {
                _xPos = value;
                Scrolled();
            }
        }

        public void SetPosY(float value, bool ani)
        {
            value = Mathf.Clamp(value, 0, overlapHeight);
            if (value != _yPos)
            {
                _yPos = value;
                Scrolled();
            }
        }

        /// <summary>
        /// Because nothing tweens here, scrollingPosX and scrollingPosY always equal posX and posY.
        /// In FairyGUI they report the in-between position while a scroll animation runs.
        /// </summary>
        public float scrollingPosX
        {
            get { return _xPos; }
        }

        public float scrollingPosY
        {
            get { return _yPos; }
        }

        public float percX
        {
            get { return overlapWidth == 0 ? 0 : _xPos / overlapWidth; }
            set { SetPercX(value, false); }
        }

        public float percY
        {
            get { return overlapHeight == 0 ? 0 : _yPos / overlapHeight; }
            set { SetPercY(value, false); }
        }

        public void SetPercX(float value, bool ani)
        {
            SetPosX(overlapWidth * Mathf.Clamp01(value), ani);
        }

        public void SetPercY(float value, bool ani)
        {
            SetPosY(overlapHeight * Mathf.Clamp01(value), ani);
        }

        public bool isBottomMost
        {
            get { return _yPos >= overlapHeight || overlapHeight <= 0; }
        }

        public bool isRightMost
        {
            get { return _xPos >= overlapWidth || overlapWidth <= 0; }
        }

        public bool isDragged
        {
            get { return _draggingPane == this; }
        }

        public Vector2 touchDragMoveVector;

        public void ScrollTop()
        {
            ScrollTop(false);
        }

        public void ScrollTop(bool ani)
        {
            SetPercY(0, ani);
        }

        public void ScrollBottom()
        {
            ScrollBottom(false);
        }

        public void ScrollBottom(bool ani)
        {
            SetPercY(1, ani);
        }

        public void ScrollLeft(float ratio, bool ani)
        {
            SetPosX(_xPos - scrollStep * ratio, ani);
        }

        public void ScrollRight(float ratio, bool ani)
        {
            SetPosX(_xPos + scrollStep * ratio, ani);
        }

        public void ScrollUp()
        {
            ScrollUp(1, false);
        }

        public void ScrollUp(float ratio, bool ani)
        {
            SetPosY(_yPos - scrollStep * ratio, ani);
        }

        public void ScrollDown()
        {
            ScrollDown(1, false);
        }

        public void ScrollDown(float ratio, bool ani)
        {
            SetPosY(_yPos + scrollStep * ratio, ani);
        }

        public void ScrollToView(GObject obj, bool ani)
        {
            ScrollToView(obj, ani, false);
        }

        /// <summary>Scrolls so that a child (or a descendant) is in view.</summary>
        public void ScrollToView(GObject obj, bool ani, bool setFirst)
        {
            Rect rect = new Rect(obj.x, obj.y, obj.width, obj.height);
            if (obj.parent != owner && obj.parent != null)
            {
                rect = obj.parent.TransformRect(rect, owner);
            }

            ScrollToView(rect, ani, setFirst);
        }

        public void ScrollToView(Rect rect, bool ani, bool setFirst)
        {
            if (setFirst || rect.y < _yPos)
            {
                SetPosY(rect.y, ani);
            }
            else if (rect.y + rect.height > _yPos + viewHeight)
            {
                SetPosY(rect.y + rect.height - viewHeight, ani);
            }

            if (setFirst || rect.x < _xPos)
            {
                SetPosX(rect.x, ani);
            }
            else if (rect.x + rect.width > _xPos + viewWidth)
            {
                SetPosX(rect.x + rect.width - viewWidth, ani);
            }
        }

        /// <summary>True when part of the child is inside the view.</summary>
        public bool IsChildInView(GObject obj)
        {
            return obj.y + obj.height >= _yPos && obj.y <= _yPos + viewHeight
                && obj.x + obj.width >= _xPos && obj.x <= _xPos + viewWidth;
        }

        public void UpdateScrollBarVisible()
        {
        }

        /// <summary>
        /// LockHeader and LockFooter do nothing here. In FairyGUI they keep the pull-down header or
        /// pull-up footer shown at the given size.
        /// </summary>
        public void LockHeader(int size)
        {
        }

        public void LockFooter(int size)
        {
        }

        private void Scrolled()
        {
            // Here onScrollEnd fires right after onScroll on every position change. In FairyGUI it
            // fires only once a tween or drag has come to rest.
            owner.DispatchEvent("onScroll");
            owner.DispatchEvent("onScrollEnd");
        }
    }
}
