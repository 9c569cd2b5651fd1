namespace Common
{
    /// <summary>
    /// Channel a live-class message goes over (the "conversationType" number of its JSON). Names
    /// that callers spell differently for the same channel share one value.
    /// </summary>
    public enum ConversationType
    {
        None = 0,
        P2P = 1,
        Np2p = P2P,
        Group = 2,
        GroupType = Group,
        ConversationType_GROUP = Group,
        GPGroup = Group,
        Chatroom = 3,
        CHATROOM = Chatroom,
        ChatroomType = Chatroom,
        kConversationTypeChatRoom = Chatroom,
        ConversationType_ROOM = Chatroom,
        LiveRoom = 4,
        Live = LiveRoom,
        ct_GrpLiveRoom = LiveRoom,
        kConversationTypePublic = 5,
        Student = 6
    }

    /// <summary>Role of a message's sender (the "role" number of its JSON).</summary>
    public enum Role
    {
        None = 0,
        Stu = 1,
        STUDENT = Stu
    }

    /// <summary>IM service that carried a message (the "im" number of its JSON).</summary>
    public enum ImSdkType
    {
        None = 0
    }
}
