using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// An icon cut to its component's mask (e.g. a round avatar): the icon URL goes to the
    /// "icon" loader inside.
    /// </summary>
    public class MaskedIcon : GComponent
    {
        public override string icon
        {
            get
            {
                GLoader loader = GetChild("icon") as GLoader;
                return loader != null ? loader.url : null;
            }
            set
            {
                GLoader loader = GetChild("icon") as GLoader;
                if (loader != null)
                {
                    loader.url = value;
                }
            }
        }
    }
}
