/*
 * Holds board settings with defaults: the root anchor name and board name fall back to the
 * constants, while Subject and UserId start empty.
 */
namespace HardwarePlugin.Boards.PriviLio
{
    public sealed class PriviLioBoardConfig
    {
        public const string DefaultBoardRootAnchorName = "PriviLioBoard";
        public const string DefaultBoardName = "DRAVILIX_AI";

        public string BoardRootAnchorName { get; set; } = DefaultBoardRootAnchorName;
        public string Subject { get; set; } = string.Empty;
        public string Board { get; set; } = DefaultBoardName;
        public string UserId { get; set; } = string.Empty;
    }
}
