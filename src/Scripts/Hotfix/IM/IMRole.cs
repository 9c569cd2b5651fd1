namespace Scripts.Hotfix
{
    /// <summary>Role a chat message is sent as.</summary>
    public enum IMRole
    {
        STUDENT = 0,
        PARENT,
        ADMIN,
        SYSTEM
    }
}
