using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The mask that marks one object of the screen as selected (e.g. a guided button) and dims
    /// the rest. One for the whole app.
    /// </summary>
    public class GPopupMask
    {
        private static GPopupMask _inst;

        public static GPopupMask inst
        {
            get
            {
                if (_inst == null)
                    _inst = new GPopupMask();
                return _inst;
            }
        }

        /// <summary>The selected object, or null.</summary>
        public GObject Selected { get; private set; }

        /// <summary>Clears the selection.</summary>
        public void UnSelect()
        {
            Selected = null;
        }
    }
}
