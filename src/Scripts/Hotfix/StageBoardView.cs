using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>The stage's drawing board: whether it takes mouse and touch input.</summary>
    public class StageBoardView
    {
        private readonly GComponent _container;

        public StageBoardView(GComponent container)
        {
            _container = container;
        }

        /// <summary>True while the board takes mouse and touch input.</summary>
        public bool MouseEnabled
        {
            get => _container != null && _container.touchable;
            set
            {
                if (_container != null)
                {
                    _container.touchable = value;
                }
            }
        }
    }
}
