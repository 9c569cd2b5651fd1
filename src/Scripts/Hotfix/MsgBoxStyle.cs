namespace Scripts.Hotfix
{
    /// <summary>
    /// Message-box layouts by their "Component.Package" name, as the message-box helpers take them
    /// (the numbered ones, e.g. "MsgBoxStyle7.Common", are written out by their callers).
    /// </summary>
    public static class MsgBoxStyle
    {
        /// <summary>The plain message box of the Common package.</summary>
        public const string Common = "MsgBoxStyle.Common";
    }
}
