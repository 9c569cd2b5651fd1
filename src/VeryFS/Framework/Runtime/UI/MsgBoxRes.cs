namespace VeryFS.Framework.Runtime
{
    /// <summary>The results of a message box.</summary>
    public enum MsgBoxRes
    {
        CLOSE = -1,
        CANCEL = 0,
        OK = 1,
    }
}
