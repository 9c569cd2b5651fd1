/*
 * Carries IM view options; Default builds a fresh instance on every access.
 */
using FairyGUI;

namespace Scripts.Hotfix {
    public class IMViewArgs {
        public bool ShowMixTip { get; set; }
        public string SendText { get; set; }
        public static IMViewArgs Default => new IMViewArgs();
    }

}
