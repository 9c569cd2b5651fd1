/*
 * String constants naming three windows, each nested in a class of its own so that a call site
 * reads WinName.PopupLoading.Common.
 */
namespace Dravilix.Morton3D.Player
{
    /// <summary>Names of the windows the course player opens, as "View.Package".</summary>
    public static class WinName
    {
        public static class PopupLoading
        {
            public const string Common = "PopupLoading.Common";
        }

        public static class PopupCommonCodeLoading
        {
            public const string Common = "PopupCommonCodeLoading.Common";
        }

        public static class MsgBoxStyle3
        {
            public const string Common = "MsgBoxStyle3.Common";
        }
    }
}
