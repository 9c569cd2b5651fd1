namespace Scripts.Hotfix
{
    /// <summary>The pointer phase of a live-room brush message (0 press, 1 move, 2 release).</summary>
    public enum MouseStatus
    {
        MouseDown = 0,
        MouseDrag = 1,
        MouseUp = 2,
    }
}
