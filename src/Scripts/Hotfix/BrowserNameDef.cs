/*
 * Groups five string constants, turtle, ide, popupH5, task and imitation, for callers to compare
 * against.
 */
namespace Scripts.Hotfix {
    public class BrowserNameDef {
        public const string Turtle = "turtle";
        public const string Ide = "ide";
        public const string PopupH5 = "popupH5";
        public const string Task = "task";
        
        public const string Imitation = "imitation";
    }
}
