using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The right/wrong state panel of a code IDE: 1 right, -1 wrong, 0 none. Its "state"
    /// controller shows page 0 (none), 1 (right) or 2 (wrong) where the layout has one.
    /// </summary>
    public class RightState
    {
        /// <summary>Set when the OJ result is shown as a compare with the reference codes.</summary>
        public static bool _isOJCompare;

        private readonly GComponent _view;

        /// <summary>1 right, -1 wrong, 0 none.</summary>
        public int State { get; private set; }

        public RightState(GComponent view)
        {
            _view = view;
        }

        /// <summary>Shows <paramref name="state"/>; <paramref name="animate"/> plays the panel's transition.</summary>
        public void SetState(int state, bool animate)
        {
            State = state;
            if (_view == null)
                return;
            _view.visible = state != 0;
            Controller ctrl = _view.GetController("state");
            int page = state > 0 ? 1 : state < 0 ? 2 : 0;
            if (ctrl != null && page < ctrl.pageCount)
                ctrl.selectedIndex = page;
            if (animate)
                _view.GetTransition("show")?.Play();
        }

        /// <summary>Shows the wrong state.</summary>
        public void SetErrorState()
        {
            SetState(-1, false);
        }
    }
}
