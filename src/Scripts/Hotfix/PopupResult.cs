using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>The result popups shown at the end of a question, one per package.</summary>
    public static class PopupResult
    {
        /// <summary>The pass popup of the course player.</summary>
        public class Morton : WindowHandle
        {
            public override string ViewName
            {
                get { return "PopupResult.Morton"; }
            }
        }
    }
}
