// Stand-in for FairyGUI's GButton (the UI library is not here): a component with a title and an
// icon that a click selects (check and radio modes) and that can select a page of a controller.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A clickable component.</summary>
    public class GButton : GComponent
    {
        private string _title = string.Empty;
        private string _icon;
        private bool _selected;
        private Controller _relatedController;

        public const string UP = "up";
        public const string DOWN = "down";

        public ButtonMode mode;
        public string relatedPageId;
        public bool changeStateOnClick = true;
        public GObject linkedPopup;
        public string selectedTitle;
        public string selectedIcon;

        public EventListener onChanged { get { return GetListener("onChanged"); } }

        public GButton()
        {
            onClick.AddInternal(OnClickInternal);
        }

        /// <summary>The title; also the text of a child named "title".</summary>
        public string title
        {
            get
            {
                GTextField tf = GetTextField();
                return tf != null && (!_selected || selectedTitle == null) ? tf.text : _title;
            }
            set
            {
                _title = value ?? string.Empty;
                GObject t = GetChild("title");
                if (t != null)
                {
                    t.text = _selected && selectedTitle != null ? selectedTitle : _title;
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
                    i.icon = _selected && selectedIcon != null ? selectedIcon : value;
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

        /// <summary>Selected state (check and radio modes); sets the "button" controller's page.</summary>
        public bool selected
        {
            get { return _selected; }
            set
            {
                if (mode == ButtonMode.Common || _selected == value)
                {
                    return;
                }

                _selected = value;
                // Only the up and down pages are chosen here. FairyGUI also picks over,
                // selectedOver, disabled and selectedDisabled pages from hover and grayed state.
                SetState(_selected ? DOWN : UP);
                if (selectedTitle != null)
                {
                    title = _title;
                }

                if (selectedIcon != null)
                {
                    icon = _icon;
                }

                if (_relatedController != null)
                {
                    if (_selected)
                    {
                        _relatedController.selectedPageId = relatedPageId;
                    }
                    else if (mode == ButtonMode.Check && _relatedController.selectedPageId == relatedPageId)
                    {
                        // Unchecking returns the controller to its previous page, or to page 0
                        // when there is none. FairyGUI selects page 0, or page 1 when the button's
                        // own page is page 0.
                        _relatedController.selectedIndex = -1 < _relatedController.previsousIndex ? _relatedController.previsousIndex : 0;
                    }
                }
            }
        }

        /// <summary>The controller whose page (relatedPageId) a click selects.</summary>
        public Controller relatedController
        {
            get { return _relatedController; }
            set
            {
                _relatedController = value;
                if (value != null && relatedPageId == null && value.pageCount > 0)
                {
                    relatedPageId = value.GetPageId(0);
                }
            }
        }

        /// <summary>Sets the related page by its name.</summary>
        internal void SetRelatedPage(Controller c, string pageName)
        {
            _relatedController = c;
            relatedPageId = c.GetPageIdByName(pageName) ?? pageName;
            mode = ButtonMode.Radio;
            HandleControllerChanged(c);
        }

        internal override void HandleControllerChanged(Controller c)
        {
            base.HandleControllerChanged(c);
            if (c == _relatedController && mode != ButtonMode.Common)
            {
                bool sel = relatedPageId == c.selectedPageId;
                if (sel != _selected)
                {
                    _selected = sel;
                    SetState(_selected ? DOWN : UP);
                }
            }
        }

        /// <summary>The text field showing the title, or null.</summary>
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

        /// <summary>Acts as if clicked: onClick with its handlers (clickCall) or just the state change.</summary>
        public void FireClick(bool downEffect)
        {
            FireClick(downEffect, false);
        }

        public void FireClick(bool downEffect, bool clickCall)
        {
            // downEffect is ignored in this stub. FairyGUI briefly shows the over and down pages
            // of a common-mode button before going back to up.
            if (clickCall)
            {
                onClick.Call();
            }
            else
            {
                OnClickInternal(null);
            }
        }

        private void SetState(string page)
        {
            Controller c = GetController("button");
            if (c != null && c.HasPage(page))
            {
                c.selectedPage = page;
            }
        }

        private void OnClickInternal(EventContext context)
        {
            // This early return also skips the related controller and the linked popup. FairyGUI's
            // click handler checks changeStateOnClick only for check and radio buttons.
            if (!changeStateOnClick)
            {
                return;
            }

            if (mode == ButtonMode.Check)
            {
                selected = !_selected;
                DispatchEvent("onChanged");
            }
            else if (mode == ButtonMode.Radio)
            {
                if (!_selected)
                {
                    selected = true;
                    DispatchEvent("onChanged");
                }
            }
            else if (_relatedController != null)
            {
                _relatedController.selectedPageId = relatedPageId;
            }

            if (linkedPopup != null)
            {
                GRoot.inst.TogglePopup(linkedPopup, this);
            }
        }
    }
}
