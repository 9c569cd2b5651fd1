namespace Scripts.Hotfix
{
    /// <summary>
    /// Roles of chat senders in a live room, as the number in their messages: the room's admin
    /// (the lecturer, shown with the teacher badge) and the class teacher (the assistant badge).
    /// </summary>
    public enum LiveCheckJoinRoomRole
    {
        Admin = 2,
        Teacher = 5,
    }
}
