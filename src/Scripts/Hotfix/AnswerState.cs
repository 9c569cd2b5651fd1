namespace Scripts.Hotfix
{
    /// <summary>
    /// The order follows a reply's progress from creation through typing to parsing.
    /// </summary>
    public enum AnswerState
    {
        None,          //连接成功，日志气泡未创建
        New,           //最新一条回复消息，尚未打字完成
        Modify,        //最新一条回复消息，已经打字完成
        One_Analysis,  //最新一条回复消息，已经打字完成，且需要解析重投递
        Analysis,      //最新一条回复消息，全部解析完成
        Empty_HasData, //聊天本地IDE存储的有代码文件数据
        Empty_NoData,   //聊天本地IDE存储的还没有代码数据
    }
}
